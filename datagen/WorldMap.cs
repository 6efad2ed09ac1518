using System.IO;
using RPGView;

namespace DataGen
{
    // The world map (univ\maps\global00.dat): the town and the forest as sites whose arrival scripts
    // change the map, one random encounter on the road, and the carter (act050) in the town, whose
    // reply opens the map.
    static partial class Program
    {
        // pdef1 of the carter's places in the town (Universe.cs).
        public const int PDEF_CARTER_SQUARE = 50, PDEF_CARTER_HALL = 51;
        // Sites of global00.dat.
        public const int SITE_TOWN = 0, SITE_FOREST = 1;

        class Site
        {
            public string name, model, descr;
            public float x, y;
            public ScriptInfo[] script;
        }

        static void WorldMap()
        {
            Text(@"univ\models\map\world.vel", "mesh land 40 30 0 40\n");
            Text(@"univ\models\map\town.vel", "mesh town 0 0 0 0.3\n");
            Text(@"univ\models\map\forest.vel", "mesh trees 0 0 0 0.3\n");
            Text(@"univ\models\other\player01.vel", "mesh marker 0 0 0 0.2\n");

            // Arrival: the site's map, entered at its gate (pdef1 1).
            Site[] sites =
            {
                new Site { name = "Town", model = @"map\town.vel", descr = "A market town behind a wall.", x = 8, y = 10,
                    script = new[] { Script("map", "change", 1, 1) } },
                new Site { name = "Forest", model = @"map\forest.vel", descr = "Old trees around a clearing.", x = 14, y = 18,
                    script = new[] { Script("map", "change", 2, 1) } },
            };

            using (BinaryWriter w = Bin(@"univ\maps\global00.dat"))
            {
                // GlobalMapInfo.Load. tspeed 2: ten timer ticks a map unit; tkoef 600: six minutes a tick.
                Strs(w, "The valley", @"map\world.vel");
                Ints(w, 2, 600);
                Ints(w, 0, 0, 0);

                // RandomEncounter.Load: on any road, always; Enter takes the player into the forest
                // (the scripts of site_ind) once, Ignore goes on, Disable ends it for good.
                w.Write(1);
                Strs(w, "Wolves", "Wolves howl by the road.\nLeave it and hide in the forest?");
                foreach (float f in new float[] { 11, 14, 5 })
                    w.Write(f);                                 // X, Y, R
                Ints(w, SITE_FOREST, 0, 24, 100, 0);            // site_ind, time_from, time_to, prob, prior
                w.Write(true);                                  // av_start
                w.Write(true);                                  // disable after it happens
                w.Write(true);                                  // is_question
                w.Write(true);                                  // manual_dis
                w.Write(true);                                  // can_ignore
                w.Write(0);                                     // scripts
                w.Write(false);
                w.Write(false);
                w.Write(false);
                Ints(w, 0, 0, 0, 0, 0, 0);

                w.Write(0);                                     // random sites
                w.Write(0);                                     // regions
                w.Write(sites.Length);
                foreach (Site s in sites)
                {
                    // GMSite.Load
                    Strs(w, s.name, s.model, s.descr);
                    w.Write(s.x);
                    w.Write(s.y);
                    Ints(w, 0, 0, 0);                           // rx, ry, rz
                    w.Write(true);                              // start_avail
                    w.Write(true);                              // show_locked
                    w.Write(s.script.Length);
                    foreach (ScriptInfo sc in s.script)
                        sc.Save(w);
                    Ints(w, 0, 0, 0);
                }
                Ints(w, 0, 0, 0);
            }

            ActorSpec carter = new ActorSpec { name = "Carter", com_title = "Carter", model = "person.vel", descr = "He drives a cart between the town and the forest." };
            int stand = carter.Spot("stand.spot", 0, SELF);
            carter.Spot("walk.spot", 0, SELF);
            int map = carter.Reply("Show me the map.", -1, Script("map", "show_gm", 0, 0));
            int no = carter.Reply("Not now.", -1);
            int talk = carter.Conversation("Roads", "Where to? I know every road in the valley.", map, no);
            carter.Schedule("Square", 0, 0, PDEF_CARTER_SQUARE, stand, 0, talk);
            carter.Schedule("Hall", 8, 0, PDEF_CARTER_HALL, stand, 0, talk);
            AddActor(@"univ\scen\actors\act050.dat", carter);
        }
    }
}
