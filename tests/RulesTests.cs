/*
 * Checks the game rules one case at a time on small fixtures. Most tests load the sample game
 * through SampleData.NewGame and use Mira to replace her stats, her flags and ra1, so every value
 * and roll is known; each then asserts the result of one ActorInfo call. The clock, text, duel and
 * record tests build their TimeClock, GameInfo, DuelingAI or records directly, without the sample
 * game. Record pairs each record kind with its writer and reader. The round-trip test writes a
 * filled record and a sentinel int, reads the bytes into an empty record, and expects the reader
 * to stop right at the sentinel and the re-written bytes to match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace RPGView.Tests
{
    // The rules the jobs rest on: script formulas and conditions, stat dependencies, the clock, text
    // cutting, day schedules, the duel's hits and the record writers against their readers.
    public class RulesTests
    {
        // Every roll of the game's ra1 comes out as v (or the largest value allowed below max).
        class Roll : Random
        {
            /// <summary>
            /// The value every Next(int) call hands out; only Next(int) is overridden, so other
            /// Random calls behave as a plain Random.
            /// </summary>
            int v;
            public Roll(int v) { this.v = v; }
            /// <summary>
            /// Math.Min keeps the result inside Next's range of 0 to max − 1: Roll(50).Next(101)
            /// gives 50, and Roll(50).Next(10) gives 9.
            /// </summary>
            public override int Next(int max) { return Math.Min(v, max - 1); }
        }

        static StatInfo Stat(string name, double val, int max = 100)
        {
            // The third constructor argument is fixed at 0, and the maximum defaults to 100 unless
            // given.
            return new StatInfo(name, val, 0, max);
        }

        // Mira from the sample game with her own stats replaced: a0 5, a1 8, a2 2, a3 7; the player's
        // p0 is 3 (of 10), and her flag 0 is set.
        static ActorInfo Mira(Scene s, int roll)
        {
            // List.Find gives null when no actor is named Mira, and the next line then throws, so
            // the test fails at once if the sample data lose her.
            ActorInfo a = s.ac.Find(x => x.pers.name == "Mira");
            // Stats are read by position, so a0 to a3 are 5, 8, 2 and 7 in this order, each with a
            // maximum of 100.
            a.pers.si = new List<StatInfo> { Stat("a", 5), Stat("b", 8), Stat("c", 2), Stat("d", 7) };
            a.pers.af = new List<ActorFlag> { new ActorFlag { name = "f", val = true } };
            // The player keeps a single stat, so p0 is the only player stat a formula or condition
            // can reach.
            s.p.si = new List<StatInfo> { Stat("p", 3, 10) };
            // Replacing ra1 makes every chance token and random condition in these tests depend
            // only on the roll argument.
            a.ra1 = new Roll(roll);
            return a;
        }

        /// <summary>
        /// Two rows traced: a[p0]-1 reads p0 = 3, picks a3 = 7 and gives 6; with a roll of 50, r50
        /// counts as 1, so 2+r50 gives 3, while with a roll of 51 it counts as 0, so 4*r50 gives 0.
        /// </summary>
        [Theory]
        [InlineData("2+3*4", 0, 20)]            // strictly left to right
        [InlineData("2*(3+4)-1", 0, 13)]
        [InlineData("((1+2)*3)/2", 0, 4.5)]
        [InlineData("a0*2+p0", 0, 13)]
        [InlineData("a[p0]-1", 0, 6)]           // actor stat picked by the player's stat
        [InlineData("2+r50", 50, 3)]            // r50 passes with a roll of 0..50
        [InlineData("4*r50", 51, 0)]
        public void FormulasReadNumbersStatsParenthesesAndChances(string expr, int roll, double expected)
        {
            // Each row gets its own fresh copy of the sample game, so changes to Mira or the
            // player do not carry over between rows.
            Scene s = SampleData.NewGame();
            // The third argument of Assert.Equal compares to six decimal places, so the 4.5 from
            // the division is matched without float noise.
            Assert.Equal(expected, Mira(s, roll).ParseString(expr), 6);
        }

        [Fact]
        public void DependentStatsFollowTheirFormulaAndAFullStatRaisesItsPlayerStatOnce()
        {
            Scene s = SampleData.NewGame();
            ActorInfo a = Mira(s, 0);
            // a0 is 5, so the formula gives 15 before the gain is added.
            StatInfo dbl = new StatInfo("dbl", 0, 0, 100) { depend = "a0 * 3", bonus_gain = 10 };
            StatInfo cap = new StatInfo("cap", 4, 0, 100) { depend = "max=a0+5" };
            // a0*30 is 150, above the maximum of 100, so full reaches its cap on the first solve.
            StatInfo full = new StatInfo("full", 0, 0, 100) { depend = "a0*30", pval1 = 0 };
            // The test expects effect 6 with pval1 0 to raise s.p.si[0] by one when full is at its
            // maximum.
            full.si_effect.Add(6);
            a.pers.si.AddRange(new[] { dbl, cap, full });

            a.SolveDepend(-1, 0);
            // The second solve checks that nothing piles up: dbl stays at 16.5 rather than 16.5 ×
            // 1.1 = 18.15, and the player stat stays at 4 rather than 5, though full is still at
            // its maximum.
            a.SolveDepend(-1, 0);

            Assert.Equal(16.5, dbl.Val, 6);     // 15 plus its 10% gain
            Assert.Equal(10, cap.max_val);      // "max=" sets the maximum, not the value
            Assert.Equal(4, cap.Val, 6);
            Assert.Equal(100, full.Val, 6);     // 150, held at its maximum
            Assert.Equal(4, s.p.si[0].Val, 6);  // 3 + 1, only once
        }

        /// <summary>
        /// Rows read str, op, ind, val, val2, neg, roll, expected. For prob, the chance moves from
        /// val toward val2 by p0 over its maximum, and the roll passes when it is at most the
        /// chance. For ops ending in astat, ind and val name the two actor stats compared (a0 = 5
        /// against a1 = 8).
        /// </summary>
        [Theory]
        [InlineData("pstat", "<=", 0, 3, 0, false, 0, true)]
        [InlineData("pstat", "<=", 0, 2, 0, false, 0, false)]
        [InlineData("pstat", ">=", 0, 4, 0, false, 0, false)]
        [InlineData("pstat", ">=", 0, 4, 0, true, 0, true)]
        [InlineData("pstat", "==", 0, 3, 0, true, 0, false)]
        [InlineData("pstat", "prob", 0, 20, 80, false, 38, true)]      // chance 20 + 3/10 of (80 - 20) = 38
        [InlineData("pstat", "prob", 0, 20, 80, false, 39, false)]
        [InlineData("astat", "<=astat", 0, 1, -1, false, 0, true)]     // 5 <= 8
        [InlineData("astat", ">=astat", 0, 1, -1, false, 0, false)]
        [InlineData("astat", "==", 9, 5, -1, false, 0, false)]         // no stat 9
        [InlineData("astat", "==", 9, 5, -1, true, 0, true)]
        [InlineData("icstat", "!=", 0, 5, -1, false, 0, false)]
        [InlineData("time", "hour>=", 0, 9, 0, false, 0, true)]
        [InlineData("time", "hour>=", 0, 10, 0, false, 0, false)]
        [InlineData("time", "weekday", 1, 0, 0, false, 0, true)]       // day 15
        [InlineData("time", "weekday", 2, 0, 0, false, 0, false)]
        [InlineData("random", "100", 0, 50, 0, false, 50, true)]
        [InlineData("random", "100", 0, 50, 0, false, 51, false)]
        [InlineData("act_flag", "is1", -1, 0, 0, false, 0, true)]
        [InlineData("act_flag", "is0", -1, 0, 0, true, 0, false)]      // flags ignore neg
        public void ConditionsCompareStatsTimeAndChancesAndNegTurnsThem(string str, string op, int ind, int val, int val2, bool neg, int roll, bool expected)
        {
            Scene s = SampleData.NewGame();
            ActorInfo a = Mira(s, roll);
            // Day 15 at 9:00 is what the time rows are checked against: hour>=9 passes, hour>=10
            // fails, and only weekday 1 matches.
            s.time.d = 15;
            s.time.h = 9;
            // A one-line script isolates a single condition, with neg set on it before
            // CheckScripts sees it.
            List<ScriptInfo> script = new List<ScriptInfo> { new ScriptInfo(str, op, ind, val, val2) { neg = neg } };
            Assert.Equal(expected, a.CheckScripts(script, false, 0));
        }

        // T passes, F fails, [ | ] are block condition, or and end.
        [Theory]
        [InlineData("T [ F | T ]", true)]
        [InlineData("T [ F | F ]", false)]
        [InlineData("F [ T ]", false)]       // a failure before the block stays
        [InlineData("[ T | F ] F", false)]
        [InlineData("[ F | T ] T", true)]
        [InlineData("| F ] T", true)]        // an "or" outside a block skips to its end
        public void ABlockPassesWhenAnyOfItsAlternativesPasses(string code, bool expected)
        {
            Scene s = SampleData.NewGame();
            ActorInfo a = Mira(s, 0);
            List<ScriptInfo> script = new List<ScriptInfo>();
            // Each token becomes one script line; tokens other than the five are dropped.
            foreach (string t in code.Split(' '))
            {
                // p0 is 3, so == 3 passes and == 4 fails.
                if (t == "T") script.Add(new ScriptInfo("pstat", "==", 0, 3, 0));
                if (t == "F") script.Add(new ScriptInfo("pstat", "==", 0, 4, 0));
                // In T [ F | T ], T passes, the block's first alternative F fails and its second T
                // passes, so the whole script passes.
                if (t == "[") script.Add(new ScriptInfo("block", "condition", 0, 0, 0));
                if (t == "|") script.Add(new ScriptInfo("block", "or", 0, 0, 0));
                if (t == "]") script.Add(new ScriptInfo("block", "end", 0, 0, 0));
            }
            Assert.Equal(expected, a.CheckScripts(script, false, 0));
        }

        [Theory]
        [InlineData(false, 2, 0)]       // minutes: the day turns at midnight
        [InlineData(true, 1, 24)]       // periods: the hours run on, the period turns the day
        public void SecondsCarryIntoMinutesHoursAndDays(bool per_active, int day, int hour)
        {
            // per_active is set in the initializer, before the h, m and s setters run, so the
            // carry follows the chosen mode.
            TimeClock t = new TimeClock { per_active = per_active };
            t.h = 23;
            t.m = 59;
            // new_day is cleared so that the last assert sees only the carry this test causes.
            t.new_day = false;
            // 198 stays below the carry: m is still 59 and new_minute stays false.
            t.s = 198;
            Assert.Equal(59, t.m);
            Assert.False(t.new_minute);

            // 203 carries one minute and leaves 3, so a minute is 200 counts of s. 23:59 then
            // rolls over to midnight or on to hour 24, depending on per_active.
            t.s = 203;
            Assert.True(t.new_minute);
            Assert.Equal(3, t.s);
            Assert.Equal(0, t.m);
            Assert.Equal(hour, t.h);
            Assert.Equal(day, t.d);
            Assert.Equal(!per_active, t.new_day);
        }

        [Theory]
        [InlineData(0, 5, 1, 0, 1440 + 330)]
        [InlineData(0, 8, 1, 0, 1440 + 359)]        // past its period: held at 5:59
        [InlineData(4, 5, 2, 0, 2880 + 330)]        // four periods make a day
        [InlineData(5, 13, 2, 1, 2880 + 719)]       // five periods on: next day, period 1, held at 11:59
        [InlineData(3, 23, 1, 3, 1440 + 1410)]
        public void PeriodsCarryIntoDaysAndHoldTheStampAtThePeriodsEnd(int periods, int hour, int day, int period, int stamp)
        {
            // Stamps count 1440 per day plus the minutes of the day: day 2, period 1, held at
            // 11:59, gives 2880 + 719. Period 0 ends at 5:59, period 1 at 11:59, and 23:30 falls
            // in period 3.
            TimeClock t = new TimeClock { per_active = true };
            // p is set to 0 first, so the += counts the carry from a known period.
            t.p = 0;
            t.p += periods;
            t.h = hour;
            t.m = 30;
            Assert.Equal(day, t.d);
            Assert.Equal(period, t.p);
            Assert.Equal(stamp, t.GetDateStamp());
            // The time stamp is the date stamp less its days, day × 1440.
            Assert.Equal(stamp - day * 1440, t.GetTimeStamp());
        }

        /// <summary>
        /// The cut keeps the space in the line and starts the rest after it. In hello world foo
        /// with length 8, the last space inside the first 8 characters is at index 5, so the line
        /// is hello and a space. A text that fits is returned whole, with an empty rest.
        /// </summary>
        [Theory]
        [InlineData("hello world foo", 8, "hello ", "world foo")]
        [InlineData("hello world", 5, "hello ", "world")]       // a space right at the length
        [InlineData("abcdefghij", 4, "abcd", "efghij")]         // no space: cut at the length
        [InlineData(" abcdefgh", 4, " ", "abcdefgh")]
        [InlineData("four", 4, "four", "")]
        public void LongTextIsCutAfterTheLastSpaceWithinTheLength(string text, int length, string line, string rest)
        {
            string l, r;
            // A fresh GameInfo is enough; no game data is loaded to cut text.
            new GameInfo().ParseLongStr(text, out l, out r, length);
            Assert.Equal(line, l);
            Assert.Equal(rest, r);
        }

        // Mira sells from 0:00 and closes at 21:00; added here: "Market" at 8:00 only on the second
        // day of the week, "Walk" at 8:00 with 50% every day and a higher priority, "Late" at 25:30.
        [Theory]
        [InlineData(1, 99, 9, 0, "Selling herbs")]
        [InlineData(2, 99, 9, 0, "Market")]
        [InlineData(9, 50, 9, 0, "Market")]     // a week on; Walk misses with a roll of 51 of 1..100
        [InlineData(2, 49, 9, 0, "Walk")]
        [InlineData(2, 99, 7, 59, "Selling herbs")]
        [InlineData(2, 99, 21, 0, "Closing the stall")]
        [InlineData(1, 99, 1, 29, "Selling herbs")]
        [InlineData(1, 99, 1, 30, "Late")]
        public void TheDaysScheduleIsDrawnByDayAndPriorityAndTheLastStartedOneRuns(int day, int roll, int hour, int minute, string expected)
        {
            Scene s = SampleData.NewGame();
            ActorInfo a = s.ac.Find(x => x.pers.name == "Mira");
            // Selling herbs serves as the template whose comp and animations the added entries
            // copy.
            ScheduleInfo sell = a.aai.sch.Find(x => x.name == "Selling herbs");
            Func<string, int, int, int, int, ScheduleInfo> add = (name, h, m, prob, prior) =>
            {
                ScheduleInfo n = new ScheduleInfo { name = name, time_hour = h, time_min = m, prior = prior, comp = sell.comp };
                n.anim.AddRange(sell.anim);
                // All seven day_prob entries get the same chance; Market then raises only entry 1.
                for (int i = 0; i < 7; i++)
                    n.day_prob[i] = prob;
                a.aai.sch.Add(n);
                return n;
            };
            add("Market", 8, 0, 0, 0).day_prob[1] = 100;
            add("Walk", 8, 0, 50, 1);
            // The rows expect 25:30 to start at 1:30, so hours past 24 fall early the next
            // morning: at 1:29 Selling herbs still runs, and at 1:30 Late does.
            add("Late", 25, 30, 100, 0);
            // The roll is set before DaySchedule, where the day's chances are drawn: with 99 the
            // 50% Walk is left out, and with 49 it is kept.
            a.ra1 = new Roll(roll);
            // Day 2 and day 9, a week apart, both draw on day_prob[1], so Market runs on both.
            s.time.d = day;
            a.DaySchedule(0);
            s.time.h = hour;
            s.time.m = minute;
            // SelectSchedule runs after the clock is set; at 7:59 Market has not started yet, so
            // Selling herbs, started at 0:00, still runs.
            a.SelectSchedule(false);
            Assert.Equal(expected, a.aai.sch[a.asch].name);
        }

        [Theory]
        [InlineData(0, 5, 3, false, 85)]
        [InlineData(9, 5, 3, false, 85)]       // the striker's own armor does not soften his blow
        [InlineData(0, 5, 3, true, 96)]        // blocked: 30% of 15
        [InlineData(0, 30, 3, false, 99)]      // at least 1
        [InlineData(0, 5, 7, false, 100)]      // out of range 6.5
        public void ADuelHitLosesTheArmorOfTheHitPlaceAndMostOfItWhenBlocked(int striker_armor, int armor, float distance, bool block, int health)
        {
            // Only the values each side needs are set: the striker's damage and armor, and the
            // defender's health, armor and distance.
            DuelingAI d = new DuelingAI();
            d.p[0].dval = new DuelingVals { damage = 20 };
            d.p[0].dval.armor[0] = striker_armor;
            d.p[1].dval = new DuelingVals { health = 100 };
            d.p[1].dval.armor[0] = armor;
            // Distance 3 is within reach, while 7 is past the 6.5 range, so nothing is lost.
            d.p[1].pos = distance;
            d.p[0].action = 2;                  // high strike, both standing: hits place 0
            d.p[0].recovery = false;
            // Defender action 1 blocks and 0 does not.
            d.p[1].action = block ? 1 : 0;
            // The asserts on p[1] show that 0 names p[0] as the striker. Without a block, 20 minus
            // armor 5 leaves 15, so health falls to 85; with armor 30 the loss is held at 1.
            d.Damage(0);
            Assert.Equal(health, d.p[1].dval.health);
        }

        /// <summary>
        /// Wraps the typed writer and reader calls into delegates over object, so every record kind
        /// fits one tuple type; an object of the wrong type fails at the cast.
        /// </summary>
        static Tuple<object, object, Action<object, BinaryWriter>, Action<object, BinaryReader>> R<T>(T full, T empty, Action<T, BinaryWriter> save, Action<T, BinaryReader> load)
        {
            return Tuple.Create<object, object, Action<object, BinaryWriter>, Action<object, BinaryReader>>(full, empty, (o, w) => save((T)o, w), (o, r) => load((T)o, r));
        }

        // A record filled with values that differ from the defaults, an empty one to read into, its
        // writer and its reader.
        static Tuple<object, object, Action<object, BinaryWriter>, Action<object, BinaryReader>> Record(string kind)
        {
            // One script, with non-default values in every field set here (neg among them), is
            // shared by several records, so their script lists are part of the round trip.
            ScriptInfo sc = new ScriptInfo("stat", ">=", 2, 7, 3) { spom = "x", sipom = 4, show = true, neg = true };
            switch (kind)
            {
                case "StartInfo":
                    return R(new StartInfo { name = "Gate", descr = "d", map = 2, gsite = 3, pos_x = 1.5f, pos_y = 2.5f, rot_z = 0.5f, available = true, script = { sc } },
                        new StartInfo(), (x, w) => x.Save(w), (x, r) => x.Load(r));
                case "OptionInfo":
                    return R(new OptionInfo { name = "Hard", descr = "d", active = false, oe_type = { 1, 2 }, oe_val1 = { 3, 4 }, oe_val2 = { 5, 6 }, oe_str = { "a", "b" }, script = { sc } },
                        new OptionInfo(), (x, w) => x.Save(w), (x, r) => x.Load(r));
                case "TipInfo":
                    return R(new TipInfo { name = "Tip", image = "i", line = { "one", "two" }, next = 4, run_when = 2, pause_game = true },
                        new TipInfo(), (x, w) => x.Save(w), (x, r) => x.Load(r));
                case "SituationInfo":
                    return R(new SituationInfo { name = "Sit", type = 2, spec = 3, act = { 4, 5 }, script = { sc } },
                        new SituationInfo(), (x, w) => x.Save(w), (x, r) => x.Load(r));
                // TravelWaypoint, like ScriptInfo, DuelingVals and GlobalMapControl, is checked
                // through its progress writer and reader rather than Save and Load.
                case "TravelWaypoint":
                    return R(new TravelWaypoint { name = "Way", map = 2, mp = new Microsoft.DirectX.Vector3(1, 2, 0), gp = new Microsoft.DirectX.Vector3(3, 4, 0), open_from = 5, open_to = 6, restriction = 7, assigned = true },
                        new TravelWaypoint(), (x, w) => x.SaveProgress(w), (x, r) => x.LoadProgress(r));
                case "ButtonInfo":
                    return R(new ButtonInfo("Go", 2, 3) { time = 4, id = "id", fmsg = 5, script = { sc } },
                        new ButtonInfo(), (x, w) => x.Save(w), (x, r) => x.Load(r));
                case "AcEventInfo":
                    return R(new AcEventInfo { name = "Eve", trigger = 1, reset = 2, type = 3, test = 4, index = 5, dist = 6, script = { sc } },
                        new AcEventInfo(), (x, w) => x.Save(w), (x, r) => x.Load(r));
                case "InteractionInfo":
                    return R(new InteractionInfo { name = "Ask", text = "t", description = "d", reply = "r", start_type = 1, start_itm = { new ProbListItem(2) { prob = 30 } }, script = { sc }, sound = { new SoundInfo("s.wav", 9) { prob = 3 } } },
                        new InteractionInfo(), (x, w) => x.Save(w), (x, r) => x.Load(r));
                case "ScriptInfo progress":
                    return R(new ScriptInfo("stat", "+", 2, 7, 3) { sipom = 4, neg = true },
                        new ScriptInfo(), (x, w) => x.SaveProgress(w), (x, r) => x.LoadProgress(r));
                case "StatInfo":
                    // The empty StatInfo is built with zero values, and the same extra argument 0
                    // goes to both Save and Load.
                    return R(new StatInfo("Str", 7, 1, 50) { pval1 = 2, pval2 = 3, bonus_gain = 4, cat = 5 },
                        new StatInfo("", 0, 0, 0), (x, w) => x.Save(w, 0), (x, r) => x.Load(r, 0));
                case "DuelingVals":
                    return R(new DuelingVals { armor = new[] { 1, 2, 3 }, damage = 9, blocking_eff = 50, att_delay = 200, rec_delay = 70, move_speed = 0.5f, difficulty = 0.6f, range = 5, health = 40, health_max = 90, anim = 2, combat_stat = 1, is_dead = true },
                        new DuelingVals(), (x, w) => x.SaveProgress(w), (x, r) => x.LoadProgress(r));
                case "PublicType":
                    return R(new PublicType { name = "Folk", si_ind = { 2 }, si_type = { 1 }, si_val1 = { 5 }, si_val2 = { 9 } },
                        new PublicType(), (x, w) => x.Save(w), (x, r) => x.Load(r));
                case "TransItems":
                    return R(new TransItems { iname = { new TransText { loaded = "Bread", trans = "Brot" } }, itext = { new TransText { trans = "Ein Laib." } } },
                        new TransItems(), (x, w) => x.Save(w), (x, r) => x.Load(r));
                case "GroundData2":
                    // 10 by 20: an untextured cell and one on the second shared texture, the patch's only one
                    Func<float, List<List<Vector3>>> grid = z => new List<List<Vector3>> { new List<Vector3> { new Vector3(0, 0, z), new Vector3(0, 10, z), new Vector3(0, 20, z) }, new List<Vector3> { new Vector3(10, 0, z), new Vector3(10, 10, z), new Vector3(10, 20, z) } };
                    // The points span x 0 to 10 and y 0 to 20 in 10-unit steps, matching the 10 by
                    // 20 outline and the tile size. hmap and nmap differ in z, so a swap between
                    // them would show in the bytes.
                    return R(new GroundData2 { x = new float[] { 0, 0, 10, 10 }, y = new float[] { 0, 20, 20, 0 }, tile_size_x = 10, tile_size_y = 10, tex_type = { 0 }, tex_file = { "b.dds" }, tex_sx = { 64 }, tex_sy = { 64 }, tex_ind = { 1 }, hmap = grid(2), nmap = grid(1), tmap = { new List<int> { -1, 1 } }, toffs = { new List<int> { -1, -1 } } },
                        new GroundData2(new Device(0, DeviceType.Hardware, new System.Windows.Forms.Control(), CreateFlags.SoftwareVertexProcessing), @"univ\", new List<Texture> { new Texture(), new Texture() }),
                        (x, w) => x.Save(w), (x, r) => x.Load(r, new List<string> { "a.dds", "b.dds" }));
                case "GlobalMapControl":
                    // The empty control already holds one map with one site and one encounter, the
                    // same shape as the full one, so the reader has entries to fill.
                    return R(new GlobalMapControl { gmi = { new GlobalMapInfo { ppos = new Vector3(3, 4, 0), site = { new GMSite { available = true } }, ren = { new RandomEncounter { counter = 2 } } } } },
                        new GlobalMapControl { gmi = { new GlobalMapInfo { site = { new GMSite() }, ren = { new RandomEncounter() } } } }, (x, w) => x.SaveProgress(w), (x, r) => x.LoadProgress(r));
                default:
                    // Every other kind, TimeClock among them, gets a clock with periods on.
                    TimeClock t = new TimeClock { per_active = true };
                    t.d = 3; t.h = 13; t.m = 45; t.s = 17; t.p = 2;
                    // The empty clock is also built with per_active on, which the period check
                    // after the round trip relies on.
                    return R(t, new TimeClock { per_active = true }, (x, w) => x.Save(w), (x, r) => x.Load(r));
            }
        }

        [Theory]
        [InlineData("StartInfo")]
        [InlineData("OptionInfo")]
        [InlineData("TipInfo")]
        [InlineData("SituationInfo")]
        [InlineData("TravelWaypoint")]
        [InlineData("ButtonInfo")]
        [InlineData("AcEventInfo")]
        [InlineData("InteractionInfo")]
        [InlineData("ScriptInfo progress")]
        [InlineData("StatInfo")]
        [InlineData("DuelingVals")]
        [InlineData("PublicType")]
        [InlineData("TransItems")]
        [InlineData("GroundData2")]
        [InlineData("GlobalMapControl")]
        [InlineData("TimeClock")]
        public void ARecordReadsBackWhatItsWriterWroteAndStopsAtItsEnd(string kind)
        {
            var rec = Record(kind);
            // Writes a record followed by the sentinel -12345, so a reader that stops early or
            // late finds something else where the sentinel should be.
            Func<object, byte[]> bytes = o =>
            {
                MemoryStream m = new MemoryStream();
                BinaryWriter w = new BinaryWriter(m);
                rec.Item3(o, w);
                w.Write(-12345);
                return m.ToArray();
            };
            byte[] first = bytes(rec.Item1);
            BinaryReader r = new BinaryReader(new MemoryStream(first));
            // The filled record's bytes are read into the empty one.
            rec.Item4(rec.Item2, r);
            Assert.Equal(-12345, r.ReadInt32());
            // The sentinel is the last four bytes, so the stream must now be at its end.
            Assert.Equal(first.Length, r.BaseStream.Position);
            // Writing the loaded record again must give the same bytes, so every value the writer
            // wrote must have been restored by the reader.
            Assert.Equal(first, bytes(rec.Item2));
            if (rec.Item2 is TimeClock t)
                Assert.Equal(2, t.p);           // the period is kept while periods are on
            if (rec.Item2 is PublicType pt)
                Assert.Equal(new List<int> { 9 }, pt.si_val2);  // the stats a citizen of the type gets
            if (rec.Item2 is GlobalMapControl gm)
            {
                // a save with more maps than are loaded is read to its end too
                gm.gmi.Clear();
                // The same bytes are read again after the maps are cleared.
                r = new BinaryReader(new MemoryStream(first));
                gm.LoadProgress(r);
                Assert.Equal(-12345, r.ReadInt32());
            }
            if (rec.Item2 is GroundData2 g)
            {
                // clutter of the patch's set, picked by weight each time (weight 0 never); none of an empty set
                List<ComponentInfo> ci = new List<ComponentInfo> { new ComponentInfo { cset = { 0 }, cprob = { 0 } }, new ComponentInfo { cset = { 0 }, cprob = { 1 } } };
                g.clut_type = 1;
                g.clut_dense = 500;
                g.CreateClutter(ci);
                // The count of 10 is checked after a repeated fill on the same list.
                g.CreateClutter(ci);
                Assert.Equal(10, g.clut_ci.FindAll(c => c == 1).Count);
                // An empty component list leaves no clutter positions.
                g.CreateClutter(new List<ComponentInfo>());
                Assert.Empty(g.clut_pos);
            }
            if (rec.Item2 is StartInfo st)
                Assert.True(st.script[0].neg);  // a script's negation is kept
        }
    }
}
