using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.DirectX;
using Xunit;

namespace RPGView.Tests
{
    // The cellar under the town hall: a dungeon generated from the building set univ\builds\cellar\ by the
    // reply of the hatch (pdef1 2) in the hall.
    public class DungeonTests
    {
        // The town, with the player clicking the hatch, walking to it and choosing "Climb down.".
        static Scene ClimbDown()
        {
            Scene s = SampleData.NewGame();
            SampleData.Ticks(s, 20);
            WalkToAndAnswer(s, Hatch(s), new Vector3(34, 10, 0), "Climb down.");
            return s;
        }

        // The player clicking thing a at point at, walking to it and choosing reply.
        static void WalkToAndAnswer(Scene s, ActorInfo a, Vector3 at, string reply)
        {
            s.FindSelection(at + new Vector3(0, 0, 50), at);
            s.p.ClickPerformed(at, new Vector2(512, 384));
            for (int i = 0; i < 2000 && s.p.sync_to != a.index; i++)
                s.Tick(1);
            Assert.Equal(a.index, s.p.sync_to);
            SampleData.Ticks(s, 10);
            Click(s, reply);
        }

        static ActorInfo Hatch(Scene s)
        {
            return s.ac.First(a => a.type == 1 && a.bc_pdef == 2);
        }

        static void Click(Scene s, string reply)
        {
            DirXObjects.DisplayLine l = s.com_disp.ld.First(x => x.kind == 2 && x.text == reply);
            s.FindIteSel(l.x + 5, l.y + 1, true);
        }

        // The rooms and doors as text, to compare layouts.
        static string Layout(Scene s)
        {
            return string.Join(";", s.so.room.Select(r => string.Format("{0:0.0},{1:0.0},{2:0.0},{3:0.0}", r.x1, r.y1, r.x2, r.y2)))
                + "|" + string.Join(";", s.so.door.Select(d => string.Format("{0:0.0},{1:0.0}", d.pos.X, d.pos.Y)));
        }

        // The rooms reachable from room r through doors, with the number of doors on the way.
        static Dictionary<int, int> Steps(Scene s, int r)
        {
            Dictionary<int, int> steps = new Dictionary<int, int> { { r, 0 } };
            Queue<int> q = new Queue<int>(steps.Keys);
            while (q.Count > 0)
            {
                int a = q.Dequeue();
                foreach (int d in s.so.room[a].con)
                    foreach (int n in s.so.door[d].con)
                        if (!steps.ContainsKey(n))
                        {
                            steps[n] = steps[a] + 1;
                            q.Enqueue(n);
                        }
            }
            return steps;
        }

        [Fact]
        public void HatchReplyBuildsACellarAndThePlayerWalksFromItsEntryIntoItsFarthestRoom()
        {
            Scene s = ClimbDown();
            Assert.Equal(-1, s.act_map);
            Assert.Equal("Dungeon", s.so.map_name);
            Assert.True(s.so.room.Count > 1);
            // The player stands on the stairway, inside the first room.
            BComponent stairs = s.so.bc.Single(b => b.pdef2 == 4);
            Assert.Equal(stairs.trans.X, s.p.amc.Trans.X, 2);
            Assert.Equal(stairs.trans.Y, s.p.amc.Trans.Y, 2);
            int start = s.p.amc.InRoom();
            Assert.NotEqual(-1, start);

            // The room the most doors away.
            int far = Steps(s, start).OrderBy(x => x.Value).Last().Key;
            Assert.NotEqual(start, far);

            SampleData.Ticks(s, 20);
            s.p.ClickPerformed(s.so.room[far].middle, new Vector2(512, 384));
            for (int i = 0; i < 5000 && s.p.amc.InRoom() != far; i++)
                s.Tick(1);
            Assert.Equal(far, s.p.amc.InRoom());

            // A ring of rooms in a row: from room 1 to room 0 the path takes the three doors of the
            // short side (3, 4, 5), not the four of the long one.
            s.so.room = Enumerable.Range(0, 7).Select(k => new ERectangle(10 * k, 0, 10 * k + 8, 8)).ToList();
            int[][] doors = { new[] { 5, 6 }, new[] { 4, 5 }, new[] { 1, 4 }, new[] { 1, 2 }, new[] { 2, 3 }, new[] { 3, 0 }, new[] { 6, 0 } };
            s.so.door = doors.Select(d => new ECircle(0, 0, 1) { con = d.ToList() }).ToList();
            for (int d = 0; d < doors.Length; d++)
                foreach (int r in doors[d])
                    s.so.room[r].con.Add(d);
            s.p.amc.Trans = s.so.room[1].middle;
            s.p.amc.fin_targ = s.so.room[0].middle;
            s.p.amc.FindPath();
            Assert.Equal(new List<int> { 3, 4, 5 }, s.p.amc.path);
        }

        [Fact]
        public void EveryCellarHasItsRoomsJoinedByTwoRoomDoorsAndItsEntryInsideTheFirst()
        {
            Scene s = SampleData.NewGame();
            List<ScriptInfo> script = Hatch(s).aai.ite[0].script;
            // The corridor gets a floor over its whole box, in place of its count of 0 floors.
            using (BinaryWriter w = new BinaryWriter(File.Open(Path.Combine("univ", "builds", "cellar", "corridor.bui"), FileMode.Open)))
            {
                w.BaseStream.SetLength(w.BaseStream.Length - 4);
                w.Seek(0, SeekOrigin.End);
                w.Write(1);
                foreach (Vector3 c in new[] { new Vector3(0, 0, 0), new Vector3(30, 0, 0), new Vector3(30, 12, 0), new Vector3(0, 12, 0) })
                {
                    w.Write(c.X); w.Write(c.Y); w.Write(c.Z); w.Write(0); w.Write(0); w.Write(0);
                }
                w.Write(10f); w.Write(10f);
                for (int i = 0; i < 8; i++)
                    w.Write(0);     // seed, textures, improvement, roughness, four spare
            }
            for (int seed = 1; seed <= 40; seed++)
            {
                s.so.gen_seed = seed;
                s.InitMap(-1, -1, script, false, true, -1);
                // Each floor lies under the room of its corridor.
                Assert.All(s.so.gd, f => Assert.Contains(s.so.room, r => System.Math.Abs(r.x1 - f.px) < 0.1 && System.Math.Abs(r.y1 - f.py) < 0.1));
                // Each marked cell of the grid names a component of its own type, and the entry is a door.
                Assert.All(s.so.be.SelectMany(c => c).Where(e => e.cind != -1), e => Assert.Equal(e.cind, s.so.bc[e.bcind].ci_ind));
                Assert.True(s.so.def_entry == -1 || s.so.bc[s.so.def_entry].rem_wall);
                Assert.All(s.so.door, d => Assert.Equal(2, d.con.Count));
                int start = s.p.amc.InRoom();
                Assert.NotEqual(-1, start);
                Assert.Equal(s.so.room.Count, Steps(s, start).Count);
                // Nothing blocks the cell the player stands on.
                Assert.Equal(0, s.so.be[(int)s.p.amc.Trans.X][(int)s.p.amc.Trans.Y].obst);
            }
            // A cellar of size 0 is one room with the player in it.
            script = script.Select(x => new ScriptInfo(x)).ToList();
            script[0].val = 0;
            s.InitMap(-1, -1, script, false, true, -1);
            Assert.Single(s.so.room);
            Assert.Equal(0, s.p.amc.InRoom());
            // A piece that lies east and north of its only door is not moved off the grid.
            DungGen g = new DungGen("");
            g.bui.Add(new DGBuild { x2 = 20, y2 = 20, con = { new Vector3(0, 0, 3.14159265f) } });
            g.Generate(1, 50, 1);
            Assert.Equal(0, g.mb[0].x1);
            Assert.Equal(0, g.mb[0].y1);
        }

        [Fact]
        public void TheSameSeedGivesTheSameCellarAndAnotherSeedAnother()
        {
            string[] layout = new string[3];
            int[] seeds = { 12345, 12345, 777 };
            for (int i = 0; i < 3; i++)
            {
                Scene s = SampleData.NewGame();
                s.so.gen_seed = seeds[i];
                s.InitMap(-1, -1, Hatch(s).aai.ite[0].script, false, true, -1);
                layout[i] = Layout(s);
            }
            Assert.Equal(layout[0], layout[1]);
            Assert.NotEqual(layout[0], layout[2]);
        }

        [Fact]
        public void ASavedGameInTheCellarLoadsBackIntoTheSameCellar()
        {
            Scene s = ClimbDown();
            string layout = Layout(s);
            Vector3 pos = s.p.amc.Trans;
            Directory.CreateDirectory(@"univ/scen/saves");
            s.SaveScene(3);
            string save = Path.GetFullPath(@"univ/scen/saves/save03.dat");

            Scene l = SampleData.NewGame();
            Assert.Equal("Town", l.so.map_name);
            Directory.CreateDirectory(@"univ/scen/saves");
            File.Copy(save, @"univ/scen/saves/save03.dat");
            l.LoadScene(3);
            Assert.Equal(-1, l.act_map);
            Assert.Equal(layout, Layout(l));
            Assert.Equal(pos.X, l.p.amc.Trans.X, 2);
            Assert.Equal(pos.Y, l.p.amc.Trans.Y, 2);
        }

        [Fact]
        public void SkeletonsGuardTwoSlotsWithinTheCellarsDifficultyOf80()
        {
            Scene s = SampleData.NewGame();
            List<ScriptInfo> script = Hatch(s).aai.ite[0].script;
            int seed = 0;
            do
            {
                s.so.gen_seed = ++seed;
                s.InitMap(-1, -1, script, false, true, -1);
            }
            while (s.so.bc.Count(b => b.pdef2 == 1) < 3);
            // A skeleton costs 30, so two of the three slots or more get one.
            List<BComponent> taken = s.so.bc.Where(b => b.pdef2 == 1 && b.pdef3 == 5).ToList();
            Assert.Equal(2, taken.Count);
            SampleData.Ticks(s, 20);
            List<ActorInfo> guards = s.ac.Where(a => a.pers.name == "Skeleton" && a.in_map).ToList();
            Assert.Equal(2, guards.Count);
            foreach (BComponent b in taken)
                Assert.Contains(guards, a => (a.amc.Trans - b.trans).Length() < 1);
        }

        [Fact]
        public void TheStairwayLeadsBackUpToTheHatch()
        {
            Scene s = ClimbDown();
            SampleData.Ticks(s, 20);
            ActorInfo stairway = s.ac.Single(a => a.type == 2);
            BComponent stairs = s.so.bc.Single(b => b.pdef2 == 4);
            WalkToAndAnswer(s, stairway, stairs.trans, "Climb up.");
            Assert.Equal(1, s.act_map);
            Assert.Equal("Town", s.so.map_name);
            Assert.True((s.p.amc.Trans - new Vector3(34, 10, 0)).Length() < 4);
        }
    }
}
