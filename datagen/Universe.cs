using System.Collections.Generic;
using System.IO;
using RPGView;

namespace DataGen
{
    // The universe (univ\): components, maps, models and spot files.
    static partial class Program
    {
        public const string UNIV = @".\univ\";

        // Component kinds of builds\cp_comp.dat, by index.
        public const int CI_WALL = 0, CI_GATE = 1, CI_STALL = 2, CI_BENCH = 4, CI_DOOR = 5, CI_SPOT = 6, CI_HATCH = 7, CI_STOOL = 8, CI_RING = 9, CI_POST = 3;
        // CompleteDG puts component 45 at a generated dungeon's entry as its stairway.
        public const int CI_STAIRS = 45;

        // pdef1 of the town's stalls and workbench (issue 5).
        public const int PDEF_MIRA_STALL = 500, PDEF_BENCH = 501, PDEF_TOM_STALL = 503;

        class Comp
        {
            public string name, model;
            public int pass;
            public float sx = 1, sy = 1, sz = 2;
            public List<string> anims = new List<string>();
            public List<float[]> acc = new List<float[]>();     // access points (x, y), from its origin
        }

        class Placed
        {
            public int ci, pdef1 = -1, pdef2, pdef3;
            public float x, y, rz;
            public List<float[]> acc = new List<float[]>();     // access points (x, y)
        }

        class Room
        {
            public string name;
            public float x1, y1, x2, y2;
            public List<int> doors = new List<int>();
        }

        class Door
        {
            public float x, y, r = 2;
            public List<int> rooms = new List<int>();
        }

        class Map
        {
            public string file, name;
            public int restriction, open_from = 0, open_to = 24, combat, def_entry = -1;
            public List<Placed> bc = new List<Placed>();
            public List<Room> room = new List<Room>();
            public List<Door> door = new List<Door>();
            public List<MapMusic> music = new List<MapMusic>();
        }

        static List<Comp> comps = new List<Comp>
        {
            // The dungeon's pieces have an access point each: an actor leaving a component stands on its first.
            new Comp { name = "wall", model = "wall.vel", acc = { new float[] { 1, 0 } } },
            new Comp { name = "gate", model = "gate.vel", pass = 1 },
            new Comp { name = "stall", model = "stall.vel", pass = 1 },
            new Comp { name = "post", model = "post.vel", pass = 1 },
            new Comp { name = "workbench", model = "workbench.vel", pass = 1 },
            new Comp { name = "cellar door", model = "door.vel", pass = 1, acc = { new float[] { 1, 0 } } },
            new Comp { name = "enemy spot", model = "spot.vel", pass = 1, acc = { new float[] { 1, 0 } } },
            new Comp { name = "hatch", model = "hatch.vel", pass = 1 },
            new Comp { name = "stool", model = "stool.vel", pass = 1 },
            new Comp { name = "ring", model = "ring.vel", pass = 1 },
        };

        static List<Map> maps = new List<Map>();
        static int map_archive;             // the archive's map number (maps are numbered from 1)

        static void Universe()
        {
            // Placeholder art: models and spot files in the stand-ins' text formats.
            Text(@"univ\models\player.vel", "mesh body 0 0 1 1\nmesh head 0 0 1.8 0.4\njoint 0 0 1\njoint 0 0 1.8\ntexture skin\n");
            Text(@"univ\models\person.vel", "mesh body 0 0 1 1\nmesh head 0 0 1.8 0.4\njoint 0 0 1\njoint 0 0 1.8\ntexture skin\n");
            Text(@"univ\models\furniture\wall.vel", "mesh wall 0 0 1 1\n");
            Text(@"univ\models\furniture\gate.vel", "mesh gate 0 0 1 1\n");
            Text(@"univ\models\furniture\stall.vel", "mesh stall 0 0 1 1\n");
            Text(@"univ\models\furniture\post.vel", "mesh post 0 0 1 0.3\n");
            Text(@"univ\models\furniture\workbench.vel", "mesh bench 0 0 0.5 1\n");
            Text(@"univ\models\furniture\stool.vel", "mesh stool 0 0 0.5 0.5\n");
            Text(@"univ\models\furniture\ring.vel", "mesh ring 0 0 1 1\n");
            Text(@"univ\anims\stand.spot", "actor 1 40\n");
            Text(@"univ\anims\walk.spot", "actor 2 10\n");

            Map town = new Map { file = "town.ma2", name = "Town" };
            town.room.Add(new Room { name = "Square", x1 = 0, y1 = 0, x2 = 20, y2 = 20 });
            town.room.Add(new Room { name = "Hall", x1 = 20, y1 = 0, x2 = 40, y2 = 20 });
            Join(town, 20, 10, 0, 1);
            // The wall between square and hall, open at the door.
            for (int y = 0; y <= 20; y += 2)
                if (y < 7 || y > 13)
                    town.bc.Add(new Placed { ci = CI_WALL, x = 20, y = y });
            town.bc.Add(new Placed { ci = CI_GATE, x = 2, y = 10, pdef1 = 1, acc = { new float[] { 4, 10 } } });
            // Tomas's market stall (issue 6): he stands at its access point.
            town.bc.Add(new Placed { ci = CI_STALL, x = 10, y = 16, pdef1 = 10, acc = { new float[] { 10, 14 } } });
            // Mira's and Tom's stalls and the workbench (the object icomp0000), ahead and to the right of the
            // start point, clear of the floor the window tests click.
            town.bc.Add(new Placed { ci = CI_STALL, x = 12, y = 7, pdef1 = PDEF_MIRA_STALL, acc = { new float[] { 11, 7 } } });
            town.bc.Add(new Placed { ci = CI_BENCH, x = 15, y = 4, pdef1 = PDEF_BENCH, acc = { new float[] { 14, 4 } } });
            town.bc.Add(new Placed { ci = CI_STALL, x = 17, y = 6, pdef1 = PDEF_TOM_STALL, acc = { new float[] { 17, 7 } } });
            // The hatch down to the cellar (issue 13).
            town.bc.Add(new Placed { ci = CI_HATCH, x = 34, y = 10, pdef1 = PDEF_HATCH, acc = { new float[] { 32, 10 } } });
            // The elder's stool (issue 10: pdef1 40).
            town.bc.Add(new Placed { ci = CI_STOOL, x = 4, y = 3, pdef1 = 40, acc = { new float[] { 4, 4 } } });
            // The duel ring (issue 9): Dorn waits at its access point; duels are fought along the ring's
            // rotated y axis, here west (Wren) to east (Dorn). It stands in the hall.
            town.bc.Add(new Placed { ci = CI_RING, x = 28, y = 15, rz = -1.57f, pdef1 = RING, acc = { new float[] { 28, 17 } } });
            // The carter's places (WorldMap.cs): by day in the square, from 8:00 in the hall.
            town.bc.Add(new Placed { ci = CI_POST, x = 7, y = 17, pdef1 = PDEF_CARTER_SQUARE, acc = { new float[] { 7, 16 } } });
            town.bc.Add(new Placed { ci = CI_POST, x = 26, y = 5, pdef1 = PDEF_CARTER_HALL, acc = { new float[] { 27, 5 } } });
            // The bard's post (issue 14), beside Tomas's stall, and the town's music.
            town.bc.Add(new Placed { ci = comps.FindIndex(c => c.name == "post"), x = 15, y = 16, pdef1 = PDEF_BARD_POST, acc = { new float[] { 14, 16 } } });
            town.music.Add(new MapMusic { fname = TOWN_MUSIC });
            maps.Add(town);

            Map forest = new Map { file = "forest.ma2", name = "Forest" };
            forest.room.Add(new Room { name = "Clearing", x1 = 0, y1 = 0, x2 = 30, y2 = 30 });
            forest.bc.Add(new Placed { ci = CI_GATE, x = 15, y = 2, pdef1 = 1, acc = { new float[] { 15, 4 } } });
            maps.Add(forest);

            // A combat map: combat starts on entering it. Posts (pdef1 20..29) place the fighters of datagen/Combat.cs.
            Map outskirts = new Map { file = "outskirts.ma2", name = "Outskirts", combat = 1 };
            outskirts.room.Add(new Room { name = "Field", x1 = 0, y1 = 0, x2 = 30, y2 = 30 });
            outskirts.bc.Add(new Placed { ci = comps.FindIndex(c => c.name == "post"), x = 15, y = 20, rz = -1.57f, pdef1 = 20, acc = { new float[] { 15, 19 } } });
            maps.Add(outskirts);
            while (comps.Count < CI_STAIRS)
                comps.Add(new Comp { name = "spare", model = "wall.vel" });
            comps.Add(new Comp { name = "stairs", model = "stairs.vel", pass = 1, acc = { new float[] { 2, 0 } } });
            // The living town (issue 12): Marta's places in the square (pdef1 60) and in the hall (61),
            // spots of the public jobs (pdef3 = the job's pdef: 60 shopping, 61 visiting the hall), and
            // the door in the hall (65) to the archive, a map open from 8 to 17 with its door (66).
            town.bc.Add(new Placed { ci = CI_STALL, x = 9, y = 2, pdef1 = 60, acc = { new float[] { 9, 4 } } });
            town.bc.Add(new Placed { ci = CI_STALL, x = 36, y = 18, pdef1 = 61, acc = { new float[] { 36, 16 } } });
            town.bc.Add(new Placed { ci = CI_STALL, x = 18, y = 18, pdef1 = 62, pdef3 = 60, acc = { new float[] { 18, 16 } } });
            town.bc.Add(new Placed { ci = CI_STALL, x = 2, y = 18, pdef1 = 63, pdef3 = 60, acc = { new float[] { 2, 16 } } });
            town.bc.Add(new Placed { ci = CI_STALL, x = 32, y = 2, pdef1 = 64, pdef3 = 61, acc = { new float[] { 32, 4 } } });
            town.bc.Add(new Placed { ci = CI_GATE, x = 39, y = 6, pdef1 = 65, acc = { new float[] { 37, 6 } } });
            Map archive = new Map { file = "archive.ma2", name = "Archive", open_from = 8, open_to = 17 };
            archive.room.Add(new Room { name = "Archive", x1 = 0, y1 = 0, x2 = 12, y2 = 12 });
            archive.bc.Add(new Placed { ci = CI_GATE, x = 1, y = 6, pdef1 = 66, acc = { new float[] { 3, 6 } } });
            maps.Add(archive);
            map_archive = maps.Count;

            using (BinaryWriter w = Bin(@"univ\builds\cp_comp.dat"))
            {
                w.Write(comps.Count);
                foreach (Comp c in comps)
                {
                    Strs(w, c.name, c.model);
                    Ints(w, 0, c.pass, 0, 1);   // ctype, pass, group, vis
                    w.Write(0);                 // clutter sets
                    w.Write(c.anims.Count);
                    foreach (string a in c.anims)
                    {
                        w.Write(a);
                        Ints(w, 0, 0, 0);       // phase, type, val1
                    }
                    w.Write(c.sx);
                    w.Write(c.sy);
                    w.Write(c.sz);
                    WriteAcc(w, c.acc);
                    w.Write(0);                 // spot 2 target count
                }
            }

            using (BinaryWriter w = Bin(@"univ\files\maps.dat"))
            {
                w.Write(maps.Count);
                foreach (Map m in maps)
                {
                    MapInfo mi = new MapInfo(m.file);
                    mi.mname = m.name;
                    mi.music.AddRange(m.music);
                    mi.Save(w);
                }
            }

            foreach (Map m in maps)
                WriteMap(m);
        }

        // Access points (x, y), on the floor.
        static void WriteAcc(BinaryWriter w, List<float[]> acc)
        {
            w.Write(acc.Count);
            foreach (float[] a in acc)
            {
                w.Write(a[0]);
                w.Write(a[1]);
                w.Write(0f);
            }
        }

        // A door at (x, y) between rooms a and b.
        static void Join(Map m, float x, float y, int a, int b)
        {
            Door d = new Door { x = x, y = y };
            d.rooms.Add(a);
            d.rooms.Add(b);
            m.door.Add(d);
            m.room[a].doors.Add(m.door.Count - 1);
            m.room[b].doors.Add(m.door.Count - 1);
        }

        // The editor's .ma2 layout, in the order of StaticObjects.LoadMap2.
        static void WriteMap(Map m)
        {
            using (BinaryWriter w = Bin(@"univ\maps\" + m.file))
            {
                w.Write(m.name);
                Ints(w, m.restriction, m.open_from, m.open_to);
                Ints(w, 0, 200, 200, 200);          // lighting, light colour
                Ints(w, 100, 100, 100);             // fog colour
                Ints(w, 0, 0, m.combat, 0);         // fog start, end, combat, combat where
                Ints(w, 0, 0, 0, 10, 100);          // skybox images, height, diameter
                Ints(w, 90, 120, 70);               // clutter colour
                Ints(w, 0, 0, 0, 0, 0, 0);          // time
                w.Write(m.bc.Count);
                foreach (Placed p in m.bc)
                {
                    w.Write("");
                    w.Write(p.ci);
                    foreach (float f in new[] { p.x, p.y, 0f, 0f, 0f, p.rz })
                        w.Write(f);
                    Ints(w, 0, p.pdef1, p.pdef2, p.pdef3, 0);   // storage, pdefs, variation
                    w.Write(true);                  // visible at start
                    w.Write(0);                     // improvement
                    w.Write(false);                 // removes wall
                    WriteAcc(w, p.acc);
                    w.Write(false);
                    w.Write(false);
                    w.Write(false);
                    Ints(w, 0, 0, 0);
                }
                w.Write(m.def_entry);
                Ints(w, 0, 0, 0);                   // ambient
                w.Write(m.room.Count);
                foreach (Room r in m.room)
                {
                    foreach (float f in new[] { r.x1, r.x2, r.y1, r.y2 })
                        w.Write(f);
                    w.Write(r.name);
                    w.Write(r.doors.Count);
                    foreach (int d in r.doors)
                        w.Write(d);
                    Ints(w, 0, 0, 0);
                }
                w.Write(m.door.Count);
                foreach (Door d in m.door)
                {
                    w.Write(d.x);
                    w.Write(d.y);
                    w.Write(d.r);
                    w.Write(d.rooms.Count);
                    foreach (int r in d.rooms)
                        w.Write(r);
                    Ints(w, 0, 0, 0);
                }
                w.Write(0);                         // ground
                w.Write(m.music.Count);
                foreach (MapMusic mm in m.music)
                    mm.Save(w);
                Ints(w, 0, 0, 0, 0, 0);             // tweak, viz, labels, conv, dend
            }
        }
    }
}
