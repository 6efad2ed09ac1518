/*
 * Writes a scenario file by hand with BinaryWriter in the field order GameInfo.Load reads, mixing
 * raw values with the Save methods of StartInfo, SCheats and OptionInfo, then loads it and checks
 * that the universe, scenario, start points, cheat and option come back. Each write must match the
 * reader's order and type, or every later field is misread.
 */
using System.IO;
using RPGView;
using Xunit;

namespace RPGView.Tests
{
    public class GameInfoTests
    {
        [Fact]
        public void LoadReadsUniverseScenarioAndStartsWrittenByTheRecordWriters()
        {
            // A randomly named temp folder keeps parallel or repeated runs apart; Load is given
            // this folder and finds the file under its scen subfolder.
            string dir = Path.Combine(Path.GetTempPath(), "rpgview_gi_" + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(dir, "scen"));
            using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(dir, "scen", "scenarioinfo.dat"))))
            {
                // Universe record: its directory and name, then one more string.
                w.Write(@"univ\");
                w.Write("Universe");
                w.Write("A universe");
                // ScenarioInfo, in the order of its Load.
                foreach (string s in new[] { "Scenario", "A scenario", @"univ\scen\", "player.vel", "Hero" })
                    w.Write(s);
                w.Write(0);
                foreach (string s in new[] { "", "", "" })
                    w.Write(s);
                w.Write(false);
                w.Write(true);
                w.Write(true);
                w.Write("");
                w.Write(0);
                w.Write(0);
                // The count of start points, followed by exactly that many StartInfo records.
                w.Write(2);
                new StartInfo { name = "Gate", map = 1, pos_x = 3, pos_y = 4, available = true }.Save(w);
                // Written without available, so the default false must survive the round trip
                // (checked below).
                new StartInfo { name = "Hidden", map = 2 }.Save(w);
                // Counts of 1 precede the single cheat and the single option record.
                w.Write(1);
                new SCheats { key = 'K' }.Save(w);
                w.Write(1);
                OptionInfo o = new OptionInfo { name = "Hard" };
                o.oe_type.Add(0);
                o.oe_val1.Add(1);
                o.oe_val2.Add(2);
                o.oe_str.Add("str");
                o.Save(w);
                w.Write(0);
                w.Write(0);
                w.Write(0);
                w.Write("");
                w.Write("");
                w.Write("");
                w.Write(0);
                w.Write(0);
                w.Write(0);
            }

            GameInfo gi = new GameInfo();
            gi.Load(dir);

            Assert.Single(gi.univ);
            Assert.Equal(@"univ\", gi.univ[0].dir);
            Assert.Equal("Universe", gi.univ[0].name);
            ScenarioInfo sc = Assert.Single(gi.univ[0].scen);
            Assert.Equal("Scenario", sc.name);
            Assert.Equal(@"univ\scen\", sc.dir);
            Assert.True(sc.can_fasttravel);
            Assert.Equal(2, sc.start.Count);
            Assert.Equal("Gate", sc.start[0].name);
            Assert.Equal(3f, sc.start[0].pos_x);
            Assert.True(sc.start[0].available);
            Assert.False(sc.start[1].available);
            Assert.Equal('K', sc.cheat[0].key);
            Assert.Equal("str", sc.opt[0].oe_str[0]);
            Directory.Delete(dir, true);
        }
    }
}
