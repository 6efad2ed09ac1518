/*
 * Writes the scenario's info file and the player's default animation names. The info file starts
 * with a universe header, then the scenario's own fields, its three start points, one cheat and
 * one option, in the order the loader reads them. Script is the builder the other files call for
 * script entries. Its optional arguments default to zero and empty strings, so a call names only
 * what its command uses.
 */
using System.Collections.Generic;
using System.IO;
using RPGView;

namespace DataGen
{
    // The scenario (univ\scen\): its info with start points, option and cheat, the player's spots (quests: Quests.cs).
    static partial class Program
    {
        public const string SCEN = @".\univ\scen\";

        /// <summary>
        /// Because of the defaults, a call such as Script("skill", "exp+", 0, 120) sets only str,
        /// op, ind and val and leaves spom empty and val2 zero.
        /// </summary>
        static ScriptInfo Script(string str, string op, int ind = 0, int val = 0, string spom = "", int val2 = 0)
        {
            return new ScriptInfo { str = str, op = op, ind = ind, val = val, spom = spom, val2 = val2 };
        }

        static void Scenario()
        {
            // Only the first start runs a script: ExpScript grants 120 skill EXP at once. The
            // second start also sets gsite 1.
            List<StartInfo> starts = new List<StartInfo>
            {
                new StartInfo { name = "Town square", descr = "Morning in the town square.", map = 1, pos_x = 6, pos_y = 10, available = true, script = ExpScript() },
                new StartInfo { name = "Forest clearing", descr = "A quiet clearing in the forest.", map = 2, gsite = 1, pos_x = 15, pos_y = 15, rot_z = 1.5f, available = true },
                new StartInfo { name = "Outskirts", descr = "Outside the town walls a bandit waits for travellers.", map = 3, pos_x = 15, pos_y = 8, rot_z = 1.57f, available = true },
            };
            OptionInfo option = new OptionInfo { name = "Well rested", descr = "Start with full strength.", active = false };
            SCheats cheat = new SCheats { key = 'G', descr = "Gold" };
            // The cheat adds 100 to player stat PS_MONEY, index 0, which is the money stat Shop()
            // adds. Its two scripts are in list order, so the message comes after the change.
            cheat.script.Add(Script("pstat", "+", PS_MONEY, 100));
            cheat.script.Add(Script("show", "message", 0, 0, "Gold: $100 more."));

            using (BinaryWriter w = Bin(@"univ\scen\scenarioinfo.dat"))
            {
                Strs(w, UNIV, "Sample universe", "A small universe that ships with the player.");
                // ScenarioInfo, in the order of its Load.
                Strs(w, "Sample scenario", "A town with its hall, market and cellar, a forest, and the outskirts where a bandit waits.", SCEN, @"models\player.vel", "Hero");
                w.Write(0);                             // time_type: by the minute
                Strs(w, "", "Sample", "1");             // wiki, game name, version
                w.Write(false);                         // has_ideas
                w.Write(true);                          // can_fasttravel
                w.Write(true);                          // can_skiptime
                w.Write("");
                Ints(w, 0, 0);
                // Each list is written as a count and then its records, so the reader gets 3
                // starts, then 1 cheat, then 1 option.
                w.Write(starts.Count);
                foreach (StartInfo s in starts)
                    s.Save(w);
                w.Write(1);
                cheat.Save(w);
                w.Write(1);
                option.Save(w);
                Ints(w, 0, 0, 0);
                Strs(w, "", "", "");
                Ints(w, 0, 0, 0);                       // GameInfo's reserved ints
            }

            using (BinaryWriter w = Bin(@"univ\scen\files\player_anim.dat"))
            {
                // The 4 is the number of names that follow. The third name is written even though
                // it is unused, so the fourth still lands in the combat animation's place.
                w.Write(4);
                w.Write("stand.spot");                  // def_stand
                w.Write("walk.spot");                   // def_walk
                w.Write("stand.spot");                  // (unused)
                w.Write("attack.spot");                 // PCombatInfo.combat_anim
            }
        }
    }
}
