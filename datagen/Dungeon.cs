using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.DirectX;
using RPGView;

namespace DataGen
{
    // The cellar under the town hall, a generated dungeon: its building set (univ\builds\cellar\), the
    // enemy and its job, the stairway back up (a dungeon component) and the hatch whose reply generates it.
    static partial class Program
    {
        public const string CELLAR = "cellar";
        public const int PDEF_HATCH = 2;        // pdef1 of the hatch in the town hall
        public const int JOB_GUARD = 0;         // the enemy's job, in univ\files\jobsinfo.dat
        public const int PDEF_GUARD = 5;        // the job's pdef, which PopulateDungeon puts in a slot's pdef3
        public const int SLOT_ENEMY = 1;        // pdef2 of an enemy slot (PopulateDungeon)
        public const int SLOT_STAIRS = 4;       // pdef2 CompleteDG gives the stairway

        // The script of the hatch's reply: a cellar of size 10 and difficulty 80 from the set, guarded
        // by the one job (ind the job, val its weight).
        public static List<ScriptInfo> CellarScript()
        {
            return new List<ScriptInfo>
            {
                Script("dung", "generate", 0, 10, CELLAR, 80),
                Script("dung", "enemy", JOB_GUARD, 100),
            };
        }

        static void Dungeon()
        {
            Text(@"univ\models\furniture\door.vel", "mesh door 0 0 1 1\n");
            Text(@"univ\models\furniture\spot.vel", "mesh spot 0 0 0.1 0.5\n");
            Text(@"univ\models\furniture\hatch.vel", "mesh hatch 0 0 0.1 1\n");
            Text(@"univ\models\furniture\stairs.vel", "mesh stairs 0 0 0.5 1.5\n");
            Text(@"univ\models\skeleton.vel", "mesh body 0 0 1 1\nmesh head 0 0 1.8 0.4\njoint 0 0 1\njoint 0 0 1.8\ntexture bone\n");

            // Corridors (role 1) carry the dungeon while much depth is left, rooms (role 0) end it.
            // Every door is more than 5 from the corners of its side, so the circle of 5 CompleteDG
            // gives a door reaches into the two rooms it joins and no third one.
            Piece("corridor", "Corridor", 1, 30, 12, "WE", false);
            Piece("crossing", "Crossing", 1, 12, 12, "WENS", false);
            Piece("hall", "Hall", 0, 20, 20, "WEN", true);
            Piece("chamber", "Chamber", 0, 20, 20, "W", true);

            // A group of nine: generating a dungeon unlocks actor 10 for summoning (InitMap's
            // p.sum.Unlock(10)), so the game needs eleven actors even with no others.
            ActorSpec sk = AddActor(@"univ\scen\actors\act070.dat", new ActorSpec { name = "Skeleton", model = "skeleton.vel", com_title = "Skeleton", copies = 9 });
            sk.Spot("stand.spot", 0, SELF);
            sk.Spot("walk.spot", 0, SELF);
            sk.combat.diff = 30;
            sk.combat.hp = 20;
            // Where it stands is set when a slot is filled (InitCustomers gives comp the slot's pdef1).
            sk.Schedule("Guard", 0, 0, -2, 0, 0, -1, ActorSpec.Script("combat", "enemy"));
            sk.Schedule("summon", 0, 0, -2, 0);

            public_jobs.Add(new PublicJob { name = "Cellar guard", pdef = PDEF_GUARD });
            PublicType t = new PublicType { name = "Skeletons", cit_nmr = 0, variant = 0, focus_si = -1 };
            t.js.Add(new JobSch { job = JOB_GUARD, sch = 0 });
            public_types.Add(new KeyValuePair<PublicType, ActorSpec>(t, sk));

            ActorSpec hatch = AddActor(string.Format(@"univ\scen\components\icomp{0:0000}.dat", PDEF_HATCH),
                new ActorSpec { name = "Hatch", type = 1, pdef = PDEF_HATCH, com_title = "Hatch" });
            int down = hatch.Reply("Climb down.", -1, CellarScript().ToArray());
            int leave = hatch.Reply("Leave it shut.");
            hatch.Schedule("Shut", 0, 0, -2, -1, 0, hatch.Conversation("Hatch", "A hatch in the floor, steps going down into the dark.", down, leave));

            ActorSpec stairs = AddActor(string.Format(@"univ\scen\components\dgcomp{0:000}.dat", SLOT_STAIRS),
                new ActorSpec { name = "Stairway", type = 2, pdef = SLOT_STAIRS, com_title = "Stairway" });
            int up = stairs.Reply("Climb up.", -1, Script("map", "change", 1, PDEF_HATCH));
            int stay = stairs.Reply("Stay down here.");
            stairs.Schedule("Steps", 0, 0, -2, -1, 0, stairs.Conversation("Stairway", "Stone steps lead up to the hall.", up, stay));
        }

        // One building of the set: a w×h box walled with posts every 2 units, a door in the middle of
        // each side named (W, E, S, N), one room over the whole box and, in rooms, an enemy slot in the
        // middle. A door is a connection (rem_wall) whose rotation points into the building: Generate
        // turns the first piece to face connection 0 (angle 0), so the piece lies west of it and the
        // stairway CompleteDG puts 8 west of connection 0 stands inside. Doors are passable; CompleteDG
        // takes the doors of joined buildings away, off the blueprint grid too.
        static void Piece(string file, string name, int role, int w, int h, string doors, bool slot)
        {
            List<DGComponent> c = new List<DGComponent>();
            Wall(c, doors.Contains("S"), 0, 0, w, 0);
            Wall(c, doors.Contains("N"), 0, h, w, h);
            Wall(c, doors.Contains("W"), 0, 0, 0, h);
            Wall(c, doors.Contains("E"), w, 0, w, h);
            int entry = c.Count;
            foreach (char d in doors)
            {
                float x = d == 'W' ? 0 : d == 'E' ? w : w / 2f;
                float y = d == 'S' ? 0 : d == 'N' ? h : h / 2f;
                float rz = d == 'W' ? 0 : d == 'S' ? (float)Math.PI / 2 : d == 'E' ? (float)Math.PI : 3 * (float)Math.PI / 2;
                c.Add(new DGComponent { ind = CI_DOOR, trans = new Vector3(x, y, 0), rot = new Vector3(0, 0, rz), rem_wall = true });
            }
            if (slot)
                c.Add(new DGComponent { ind = CI_SPOT, trans = new Vector3(w / 2f, h / 2f, 0), pdef2 = SLOT_ENEMY });

            using (BinaryWriter b = Bin(@"univ\builds\" + CELLAR + @"\" + file + ".bui"))
            {
                // In the order of StaticObjects.LoadBuild (DungGen's LoadBuild reads the same head).
                b.Write(c.Count);
                b.Write(w / 2f);                        // pivot: the middle of the components' bounds
                b.Write(h / 2f);
                b.Write(entry);                         // entry: the first door
                b.Write(1);
                b.Write(name);
                // Set, type, role (0 room, 1 corridor, 2 corridor end), placement (2: put in place of
                // a far room), two spare.
                Ints(b, 0, 0, role, 0, 0, 0);
                b.Write(1);                             // rooms: type, x1, y1, x2, y2
                b.Write(0);
                foreach (float f in new float[] { 0, 0, w, h })
                    b.Write(f);
                Ints(b, 0, 0, 0, 0, 0);                 // time start
                foreach (DGComponent d in c)
                    d.Save(b);
                b.Write(0);                             // ground
            }
        }

        // Posts from (x1, y1) to (x2, y2), leaving a gap round the middle for a door.
        static void Wall(List<DGComponent> c, bool door, float x1, float y1, float x2, float y2)
        {
            float len = Math.Max(x2 - x1, y2 - y1);
            for (float s = 0; s <= len; s += 2)
                if (!door || Math.Abs(s - len / 2) >= 4)
                    c.Add(new DGComponent { ind = CI_WALL, trans = new Vector3(x1 + (x2 - x1) * s / len, y1 + (y2 - y1) * s / len, 0) });
        }
    }
}
