/*
 * Builds a two-skill tree and the Strength stat its skills raise, and writes them to skills.dat
 * with one skill-point category and one tree. Each list in a record is written as its count
 * followed by its entries. Strength's index is read from player_stats.Count just before the stat
 * is added, so the skill scripts point at it whatever stats came first.
 */
using System.Collections.Generic;
using System.IO;
using RPGView;

namespace DataGen
{
    // The skill tree (univ\scen\files\skills.dat) and the player's stat its skills raise.
    static partial class Program
    {
        // Skill indices (SkillsData.sk).
        public const int SK_STRONG_ARM = 0, SK_HEAVY_LIFTER = 1;

        // Enough EXP in skill-point category 0 for one level-up (exp_base 100).
        public static List<ScriptInfo> ExpScript()
        {
            // With exp_base 100 below, 120 EXP in category 0 is enough for level 1, and the first
            // start point grants it.
            return new List<ScriptInfo> { Script("skill", "exp+", 0, 120) };
        }

        static void Skills()
        {
            // Reading Count before Add gives the new stat's index. For example, if two stats exist
            // already, Strength becomes 2 and the scripts raise stat 2.
            int strength = player_stats.Count;
            player_stats.Add(new StatInfo("Strength", 5, 0, 20) { descr = "How much you can carry.", bar_r = 200, bar_g = 60, bar_b = 60 });
            List<Skill> sk = new List<Skill>
            {
                new Skill { name = "strong_arm", disp_name = "Strong arm", disp_text = "Strength +2.", posx = 300, posy = 500 },
                new Skill { name = "heavy_lifter", disp_name = "Heavy lifter", disp_text = "Strength +3. Needs Strong arm.", posx = 700, posy = 500 },
            };
            // A skill's script is a list of script lists. Each skill here has one list: the raise
            // and then its message.
            sk[SK_STRONG_ARM].script.Add(new List<ScriptInfo>
            {
                Script("stat", "+", strength, 2),
                Script("show", "message", spom: "Strong arm learned: Strength +2."),
            });
            sk[SK_HEAVY_LIFTER].script.Add(new List<ScriptInfo>
            {
                Script("stat", "+", strength, 3),
                Script("show", "message", spom: "Heavy lifter learned: Strength +3."),
            });
            // The requirement is an index into sk, so the list's order must match the SK_
            // constants.
            sk[SK_HEAVY_LIFTER].req_skill.Add(SK_STRONG_ARM);

            // Level 1 at 100 EXP, then 50 more per level; two points a level.
            SPoint sp = new SPoint { name = "Skill", exp_base = 100, exp_lvl = 50, exp_mult = 100, sp_lvl = 2 };

            using (BinaryWriter w = Bin(@"univ\scen\files\skills.dat"))
            {
                w.Write(sk.Count);
                foreach (Skill s in sk)
                {
                    // Skill, in the order of its Load.
                    Ints(w, s.master_skill, s.tree, s.req_lvl, s.posx, s.posy, s.type);
                    Strs(w, s.icon, s.name, s.disp_name, s.disp_text);
                    // The outer count comes first, then each inner list's count before its
                    // scripts, so each skill here writes 1 and then 2.
                    w.Write(s.script.Count);
                    foreach (List<ScriptInfo> l in s.script)
                    {
                        w.Write(l.Count);
                        foreach (ScriptInfo si in l)
                            si.Save(w);
                    }
                    w.Write(s.req_skill.Count);
                    foreach (int r in s.req_skill)
                        w.Write(r);
                    Ints(w, 0, 0, 0);
                }
                // One skill-point category, sp, then one tree named Body, which draws on category
                // 0, the only category.
                w.Write(1);
                sp.Save(w);
                w.Write(1);
                w.Write("Body");                        // tree name
                w.Write(0);                             // its skill-point category
                Ints(w, 0, 0);
            }
        }
    }
}
