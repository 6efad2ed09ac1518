/*
 * Evaluates a list of ScriptInfo entries, each keyed by its str and op strings, against state held
 * in p, in this actor and in the actors of the ac list. CheckScripts walks the entries in list
 * order and ANDs each test into one result, while block entries group tests into OR alternatives
 * and an entry's neg flag inverts its test. ReverseScript walks a list of the same shape, takes
 * back its stat and counter changes and resets two def_ fields, while AddToLog appends a line to a
 * text file. The field pom and the calls to ra1 are shared with the rest of the class, and
 * CheckScripts calls itself for topic use scripts.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using DirXObjects;

namespace RPGView
{
    public partial class ActorInfo
    {
        /// <summary>
        /// Appends str plus a trailing backslash as one line to alog.txt, relative to the process's
        /// working directory; the true argument opens the file in append mode and creates it when
        /// it is absent.
        /// </summary>
        public void AddToLog(string str)
        {
            StreamWriter sw1 = new StreamWriter("alog.txt", true);
            
            sw1.WriteLine(str + @"\");
            // Closing flushes the buffered text and releases the file, so the next call can open
            // it again.
            sw1.Close();
        }

        /// <summary>
        /// Undoes the numeric effects of a script list that was applied earlier. A pstat or stat
        /// entry with op + is reversed by subtracting val from p.si[ind].Val, and one with op - by
        /// adding val back, while entries with ind -1 are passed over. Because every step is an
        /// addition, the forward walk gives the same totals as a backward one.
        /// </summary>
        public int ReverseScript(List<ScriptInfo> script)
        {
  
            
            // Entries are read in list order, and entries whose str matches none of the cases
            // below are passed over without effect.
            for (int a = 0; a < script.Count; a++)
            {
                // Example: an entry stat, +, ind 3, val 5 lowers p.si[3].Val by 5 and cancels the
                // earlier +5; pstat and stat both address p.si here.
                if ((script[a].str == "pstat" || script[a].str == "stat") && script[a].op == "+" && script[a].ind != -1)
                    p.si[script[a].ind].Val -= script[a].val; 
                if ((script[a].str == "pstat" || script[a].str == "stat") && script[a].op == "-" && script[a].ind != -1)
                    p.si[script[a].ind].Val += script[a].val;

                // Only cnt+ counter changes are reversed, and the Count guard passes over an ind
                // beyond the end of the counter list instead of reading past it.
                if (script[a].str == "teffect" && script[a].op == "cnt+")
                {
                    if (p.teffect.counter.Count > script[a].ind) p.teffect.counter[script[a].ind] -= script[a].val;
                              
                }

                // change entries are not returned to the value they held before: def_stand is set
                // to 0 and def_walk to 1 whatever was set. ind -2 targets p, -1 this actor, and 0
                // or above the actor at that position in ac.
                if (script[a].str == "change")
                {
                //reverzni prikaz ne vzdy jde vratit a nejak moc se s tim pai unikavam s tim
                    if (script[a].op == "def_stand")
                    {
                        if (script[a].ind == -2) p.def_stand = 0;
                        if (script[a].ind == -1) def_stand = 0;
                        if (script[a].ind >= 0) ac[script[a].ind].def_stand = 0;
                    }
                    else if (script[a].op == "def_walk")
                    {
                        if (script[a].ind == -2) p.def_walk = 1;
                        if (script[a].ind == -1) def_walk = 1;
                        if (script[a].ind >= 0) ac[script[a].ind].def_walk = 1;
                    }
                    else
                    { }
                }
                else
                { }


            }


            // Nothing in the loop changes this value, so callers get -1 on every call.
            return -1;
        }

        /// <summary>
        /// Returns whether the entries of script hold. ret starts true and each failing test sets
        /// it false; outside the block markers and the final always_conv override, nothing turns a
        /// false ret back to true. With always_show, entries whose show flag is set are passed over
        /// and premium tests are ignored. An empty list returns true.
        /// </summary>
        public bool CheckScripts(List<ScriptInfo> script, bool always_show, int src)
        {

            bool ret = true;

            // is_orr records whether an earlier alternative of the open block has already passed.
            bool is_orr = false;
            // is_or holds the result reached before the open block began, so a block can only pass
            // if everything before it passed.
            bool is_or = false;
            // Set by a show always_conv entry; it takes effect only after the loop, and only when
            // always_show is true.
            bool always_conv = false;
            // block_act is 0 outside a block and 1 inside one opened by block condition. Any other
            // block entry sets it to -1, and the loop then passes over every non-block entry until
            // the next block condition or block end.
            int block_act = 0;
            // neg is set when the current entry's test fails and flipped when the entry's own neg
            // flag is set, so a flagged entry fails when its test passes; it is cleared for every
            // entry.
            bool neg;
            for (int a = 0; a < script.Count; a++)
            {
                neg = false;

                

                // Worked trace: ret is true before the block, so block condition saves is_or =
                // true and resets ret. A failing test A sets ret false. block or leaves is_orr
                // false and resets ret. A passing test B keeps ret true. block end gives (true ||
                // false) && true = true. Had ret been false before the block, is_or would be false
                // and the block would yield false whatever its alternatives did.
                if (script[a].str == "block" && script[a].op == "end")
                {
                    // A block end reached while block_act is -1 or 0 changes only block_act, so a
                    // section passed over leaves ret as it was before it.
                    if (block_act == 1) //ukonceni bloku
                    {
                        // The block passes when the last alternative (ret) or an earlier one
                        // (is_orr) held, and the result before the block (is_or) held too.
                        if ((ret || is_orr) && (is_or))
                            ret = true;
                        else
                            ret = false;
                    }
                    // Leaving a block lets plain entries be evaluated again, and tests after block
                    // end are ANDed into the block's result.
                    block_act = 0;
                }
                else if (script[a].str == "block" && script[a].op == "condition")
                {
                    block_act = 1; //prvni podminka bloku
                    // Saving ret here lets the whole block be ANDed, at the block end, with
                    // everything evaluated before it.
                    is_or = ret;
                    is_orr = false;
                    // ret restarts at true, so the first alternative is judged only by its own
                    // tests.
                    ret = true;
                }
                else if (script[a].str == "block" && script[a].op == "or" && block_act == 1)
                {
                    // Once any finished alternative has passed, is_orr stays true for the rest of
                    // the block; ret then restarts at true for the next alternative.
                    if (is_orr | ret) is_orr = true;
                    ret = true;
                }
                else
                {
                    // A block entry not handled above, including a block or while no block is
                    // open, sets block_act to -1; the continue below then passes over it and over
                    // all following non-block entries.
                    if (script[a].str == "block") block_act = -1; //nenasleduje prvni podminka bloku

                    if (block_act == -1) continue;
                    // With always_show, entries flagged show are left out of the evaluation, so
                    // they cannot make the result false.
                    if (always_show && script[a].show) continue;
                // A scenario mismatch fails the whole list at once. Setting a to script.Count ends
                // the loop, so no later entry is reached, including a block end or a show
                // always_conv.
                if (script[a].str == "status" && script[a].op == "scenario==" && script[a].ind != scn.sel_scen)
                    {
                        ret = false;
                        a = script.Count;
                    } else if (script[a].str == "pstat" || script[a].str == "stat")
                    {
                        //vlastni statistiky
                      
                        if (script[a].op == "<=")
                        {
                            // Each test sets neg when its comparison fails, flips it when the
                            // entry's neg flag is set, and clears ret when neg remains set. The
                            // (int) cast compares the value truncated toward zero.
                            if ((int)p.si[script[a].ind].Val > script[a].val) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                        if (script[a].op == ">=")
                        {
                            if ((int)p.si[script[a].ind].Val < script[a].val) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                        // == fails on any difference from val after truncation, and the neg flag
                        // turns it into a not-equal test.
                        if (script[a].op == "==")
                        {
                            if ((int)p.si[script[a].ind].Val != script[a].val) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;

                        }

                        // The astat variants compare the entry of p.si at ind with this actor's
                        // pers.si entry at position val, instead of with a constant.
                        if (script[a].op == "<=astat")
                        {
                            if ((int)p.si[script[a].ind].Val > (int)pers.si[script[a].val].Val) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                        if (script[a].op == ">=astat")
                        {
                            if ((int)p.si[script[a].ind].Val < (int)pers.si[script[a].val].Val) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                        if (script[a].op == "prob")
                        {
                            // prob interpolates a threshold from val at a ratio of 0 to val2 at a
                            // ratio of 1, using p.si[ind].Val over its max_val, and keeps it in
                            // the shared field pom. If the ratio evaluates to 0.5 with val 10 and
                            // val2 60, pom is 10 + 25 = 35, and the test fails when ra1.Next(100)
                            // returns more than 35.
                            pom = script[a].val + (int)(p.si[script[a].ind].Val / p.si[script[a].ind].max_val * (script[a].val2 - script[a].val));
                            if (ra1.Next(100) > pom) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }


                    }
                    else if (script[a].str == "astat")
                    {
                        // astat tests read this actor's pers.si when val2 is -1 and the pers.si of
                        // ac[val2] when val2 is above -1. For <=, >= and ==, an ind past the end
                        // of the list counts as a failed test, because the || stops before the
                        // list is indexed.
                        if (script[a].op == "<=" && script[a].val2 == -1)
                        {
                            if (script[a].ind >= pers.si.Count || (int)pers.si[script[a].ind].Val > script[a].val) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                        if (script[a].op == ">=" && script[a].val2 == -1)
                        {
                            if (script[a].ind >= pers.si.Count || (int)pers.si[script[a].ind].Val < script[a].val) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                        // The astat-to-astat comparisons have no length check, and they compare
                        // the two Val entries without the (int) cast.
                        if (script[a].op == "<=astat" && script[a].val2 == -1)
                        {
                            if (pers.si[script[a].ind].Val > pers.si[script[a].val].Val) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                        if (script[a].op == ">=astat" && script[a].val2 == -1)
                        {
                            if (pers.si[script[a].ind].Val < pers.si[script[a].val].Val) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                        if (script[a].op == "==astat" && script[a].val2 == -1)
                        {
                            if (pers.si[script[a].ind].Val != pers.si[script[a].val].Val) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }

                        if (script[a].op == "==" && script[a].val2 == -1)
                        {
                            if (script[a].ind >= pers.si.Count || (int)pers.si[script[a].ind].Val != script[a].val) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }

                        // val2 here selects the entry in ac whose pers supplies the values, and
                        // ind still picks the position inside that si list.
                        if (script[a].op == "<=" && script[a].val2 > -1)
                        {
                            if (script[a].ind >= ac[script[a].val2].pers.si.Count || (int)ac[script[a].val2].pers.si[script[a].ind].Val > script[a].val) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                        if (script[a].op == ">=" && script[a].val2 > -1)
                        {
                            if (script[a].ind >= ac[script[a].val2].pers.si.Count || (int)ac[script[a].val2].pers.si[script[a].ind].Val < script[a].val) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                        if (script[a].op == "<=astat" && script[a].val2 > -1)
                        {
                            if (ac[script[a].val2].pers.si[script[a].ind].Val > ac[script[a].val2].pers.si[script[a].val].Val) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                        if (script[a].op == ">=astat" && script[a].val2 > -1)
                        {
                            if (ac[script[a].val2].pers.si[script[a].ind].Val < ac[script[a].val2].pers.si[script[a].val].Val) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                        if (script[a].op == "==astat" && script[a].val2 > -1)
                        {
                            if (ac[script[a].val2].pers.si[script[a].ind].Val != ac[script[a].val2].pers.si[script[a].val].Val) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }

                        if (script[a].op == "==" && script[a].val2 > -1)
                        {
                            if (script[a].ind >= ac[script[a].val2].pers.si.Count || (int)ac[script[a].val2].pers.si[script[a].ind].Val != script[a].val) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                        // This prob always reads this actor's pers, whatever val2 holds, because
                        // val2 serves as the upper end of the threshold; the arithmetic is the
                        // same as in the pstat prob above.
                        if (script[a].op == "prob")
                        {
                            pom = script[a].val + (int)(pers.si[script[a].ind].Val / pers.si[script[a].ind].max_val * (script[a].val2 - script[a].val));
                            if (ra1.Next(100) > pom) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                        // name_is compares the name at position ind with the entry's spom string,
                        // and a missing position counts as a mismatch.
                        if (script[a].op == "name_is" && script[a].val2 == -1)
                        {
                            if (script[a].ind >= pers.si.Count || pers.si[script[a].ind].name != script[a].spom) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                        if (script[a].op == "name_is" && script[a].val2 > -1)
                        {
                            if (script[a].ind >= ac[script[a].val2].pers.si.Count || ac[script[a].val2].pers.si[script[a].ind].name != script[a].spom) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                    }
                    else if (script[a].str == "icstat")
                    {
                        // icstat with val2 -1 reads this actor's pers the same way astat does. The
                        // != case appears only here; it fails when the value equals val or the
                        // position is missing.
                        if (script[a].op == "<=" && script[a].val2 == -1)
                        {
                            if (script[a].ind >= pers.si.Count || (int)pers.si[script[a].ind].Val > script[a].val) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }

                        if (script[a].op == ">=" && script[a].val2 == -1)
                        {
                            if (script[a].ind >= pers.si.Count || (int)pers.si[script[a].ind].Val < script[a].val) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                        if (script[a].op == "==" && script[a].val2 == -1)
                        {
                            if (script[a].ind >= pers.si.Count || (int)pers.si[script[a].ind].Val != script[a].val) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                        if (script[a].op == "!=" && script[a].val2 == -1)
                        {
                            if (script[a].ind >= pers.si.Count || (int)pers.si[script[a].ind].Val == script[a].val) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }

                        // With val2 above -1, every ac entry of type 1 whose bc_pdef equals val2
                        // is tested. Without the neg flag, one failing actor is enough to clear
                        // ret, and when no actor matches, the entry has no effect.
                        if (script[a].op == "<=" && script[a].val2 > -1)
                        {
                            for (int b = 0; b < ac.Count; b++)
                                if (ac[b].type == 1 && ac[b].bc_pdef == script[a].val2)
                                {
                                    if (script[a].ind >= ac[b].pers.si.Count || (int)ac[b].pers.si[script[a].ind].Val > script[a].val) neg = true; if (script[a].neg) neg = !neg;
                                    if (neg) ret = false;
                                }
                        }
                        if (script[a].op == ">=" && script[a].val2 > -1)
                        {
                            for (int b = 0; b < ac.Count; b++)
                                if (ac[b].type == 1 && ac[b].bc_pdef == script[a].val2)
                                {
                                    if (script[a].ind >= ac[b].pers.si.Count || (int)ac[b].pers.si[script[a].ind].Val < script[a].val) neg = true; if (script[a].neg) neg = !neg;
                                    if (neg) ret = false;
                                }
                        }
                        if (script[a].op == "==" && script[a].val2 > -1)
                        {
                            for (int b = 0; b < ac.Count; b++)
                                if (ac[b].type == 1 && ac[b].bc_pdef == script[a].val2)
                                {
                                    if (script[a].ind >= ac[b].pers.si.Count || (int)ac[b].pers.si[script[a].ind].Val != script[a].val) neg = true; if (script[a].neg) neg = !neg;
                                    if (neg) ret = false;
                                }
                        }

                    }
                    else if (script[a].str == "quest")
                    {
                        // Quest tests compare p.quest[ind].GetPhase() with 1, 2 and 3 for
                        // is_primed, is_started and is_finished, so any other phase fails all
                        // three.
                        if (script[a].op == "is_primed")
                        {
                            if (p.quest[script[a].ind].GetPhase() != 1) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                        if (script[a].op == "is_started")
                        {
                            if (p.quest[script[a].ind].GetPhase() != 2) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                        if (script[a].op == "is_finished")
                        {
                            if (p.quest[script[a].ind].GetPhase() != 3) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                    }
                    else if (script[a].str == "item")
                    {
                        // have and use both call ItemCheck with ind, val and val2; they differ
                        // only in the fourth argument, true for have and false for use.
                        if (script[a].op == "have")
                        {
                            //zkontroluju

                            if (!p.item.ItemCheck(script[a].ind, script[a].val, script[a].val2, true, true)) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                        if (script[a].op == "use")
                        {
                            if (!p.item.ItemCheck(script[a].ind, script[a].val, script[a].val2, false, true)) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                        if (script[a].op == "equipped")
                        {
                            // equipped asks EquipedItem with ind and val instead.
                            if (!p.item.EquipedItem(script[a].ind, script[a].val)) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }

                    } else if (script[a].str == "act_flag")
                    {
                        // Flag tests read the af list of ac[ind], or of this actor when ind is -1,
                        // at position val; these tests ignore the entry's neg flag.
                        if (script[a].op == "is1" && script[a].ind != -1 && ac[script[a].ind].pers.af[script[a].val].val == false)
                        {
                            ret = false;
                        }
                        else if (script[a].op == "is0" && script[a].ind != -1 && ac[script[a].ind].pers.af[script[a].val].val == true)
                        {
                            ret = false;
                        }
                        else if (script[a].op == "is1" && script[a].ind == -1 && pers.af[script[a].val].val == false)
                        {
                            ret = false;
                        }
                        else if (script[a].op == "is0" && script[a].ind == -1 && pers.af[script[a].val].val == true)
                        {
                            ret = false;
                        }
                        else
                        {
                        }
                         


                    } else if (script[a].str == "icomp_flag")
                    {
                     // Every ac entry of type 1 whose bc_pdef equals ind is checked. is1 fails if
                     // any of them has the flag at val false, is0 fails if any has it true, and
                     // with no match the entry has no effect.
                     if (script[a].op == "is1")
                        {
                            for (int b = 0; b < ac.Count; b++)
                              if (ac[b].type == 1 && script[a].ind == ac[b].bc_pdef && ac[b].pers.af[script[a].val].val == false)
                                {
                                    ret = false;
                                }
                        }       else if (script[a].op == "is0")
                        {
                            for (int b = 0; b < ac.Count; b++)
                              if (ac[b].type == 1 && script[a].ind == ac[b].bc_pdef && ac[b].pers.af[script[a].val].val == true)
                              {
                                  ret = false;
                              }
                        }
                    }
                    else if (script[a].str == "follow")
                    {
                        // ind above -1 checks following_p on ac[ind] and -1 checks it on this
                        // actor, while ind -2 and is_noone both fail when any ac entry of type 0
                        // has following_p set.
                        if (script[a].op == "is" && script[a].ind > -1 && ac[script[a].ind].following_p == false) { ret = false; continue; }
                        if (script[a].op == "is" && script[a].ind == -1 && following_p == false) { ret = false; continue; }
                        if (script[a].op == "is" && script[a].ind == -2) { for (int b = 0; b < ac.Count; b++) if (ac[b].type == 0 && ac[b].following_p) ret = false; continue; }
                        if (script[a].op == "is_noone") { for (int b = 0; b < ac.Count; b++) if (ac[b].type == 0 && ac[b].following_p) ret = false; continue; }
                        // is_someone runs only while ret is still true. It clears ret and restores
                        // it only if some type-0 actor has following_p set, so an earlier failure
                        // is never overturned.
                        if (script[a].op == "is_someone") { if (ret == true) { ret = false; for (int b = 0; b < ac.Count; b++) if (ac[b].type == 0 && ac[b].following_p) ret = true; } continue; }

                    }
                    else if (script[a].str == "schedule")
                    {
                        // check_act compares the asch value of ac[ind], or of this actor for ind
                        // -1, with val.
                        if (script[a].op == "check_act" && script[a].ind != -1)
                        {
                            if (ac[script[a].ind].asch != script[a].val) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                        if (script[a].op == "check_act" && script[a].ind == -1)
                        {
                            if (asch != script[a].val) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }

                        // check_icomp tests asch on every type-1 actor whose bc_pdef equals ind,
                        // and without the neg flag one mismatch clears ret.
                        if (script[a].op == "check_icomp")
                        {
                            for (int b = 0; b < ac.Count; b++)
                                if (ac[b].type == 1 && script[a].ind == ac[b].bc_pdef)
                                {
                                    if (ac[b].asch != script[a].val) neg = true; if (script[a].neg) neg = !neg;
                                    if (neg) ret = false;
                                }
                        }

                        // is_day passes when ac[ind].dsch holds any entry whose ind equals val;
                        // neg starts true and the first match clears it.
                        if (script[a].op == "is_day")
                        {
                            neg = true;
                            for (int b = 0; b < ac[script[a].ind].dsch.Count; b++)
                                if (ac[script[a].ind].dsch[b].ind == script[a].val) neg = false;

                            if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }

                    } else if (script[a].str == "skill")
                    {
                        if (script[a].op == "unlocked")
                        {
                            // unlocked reads p.skill.sk[ind].unlocked and honors the neg flag.
                            if (p.skill.sk[script[a].ind].unlocked == false) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                    }
                    else if (script[a].str == "status")
                    {
                        // clo.cat. fails when p.item.CheckSetOk(ind) returns false.
                        if (script[a].op == "clo.cat." && !p.item.CheckSetOk(script[a].ind))
                        {
                            ret = false;
                            continue;
                        }
                        // premium and premium>= behave the same and fail when p.premium is below
                        // ind. Like premium<=, they are not applied when always_show is true.
                        if (script[a].op == "premium" && p.premium < script[a].ind && always_show == false)
                        {
                            ret = false;
                            continue;
                        }
                        if (script[a].op == "premium>=" && p.premium < script[a].ind && always_show == false)
                        {
                            ret = false;
                            continue;
                        }
                        if (script[a].op == "premium<=" && p.premium > script[a].ind && always_show == false)
                        {
                            ret = false;
                            continue;
                        }

                        // Fails when ra1.Next(100) returns more than ind; with ind 30, a return of
                        // 30 still passes and 31 fails.
                        if (script[a].op == "random(100)" && ra1.Next(100) > script[a].ind)
                        {
                            ret = false;
                            continue;
                        }

                        if (script[a].op == "start=")
                        {
                            // start= compares p.scn.sel_start with ind, while the scenario== test
                            // at the top reads scn.sel_scen.
                            if (p.scn.sel_start != script[a].ind)
                            {
                                ret = false;
                                continue;
                            }
                        }

                        // comp_free fails when any other actor, meaning b differs from this
                        // actor's index, has an asch other than -1 and an Act_Sch.comp equal to
                        // ind.
                        if (script[a].op == "comp_free")
                        {
                            for (int b = 0; b < ac.Count; b++)
                                if (b != index && ac[b].asch != -1 && ac[b].Act_Sch.comp == script[a].ind)
                                    ret = false;
                            continue;
                        }
                        // false makes the list fail whatever else it holds, unless the always_conv
                        // override applies at the end.
                        if (script[a].op == "false")
                        {
                            ret = false;
                            continue;
                        }

                    }
                    else if (script[a].str == "actor")
                    {
                        // Actor tests address this actor when ind is -1 and ac[ind] otherwise.
                        // They compare clone_rank, GetCitRank, clone_org or gender with val, or
                        // for in_room compare InRoom() with p.amc.InRoom(), and none of them honor
                        // the neg flag.
                        if (script[a].op == "rank==" && script[a].ind == -1 && (script[a].val != clone_rank))
                        {
                            ret = false;
                            continue;
                        }

                        if (script[a].op == "rank==" && script[a].ind != -1 && (script[a].val != ac[script[a].ind].clone_rank))
                        {
                            ret = false;
                            continue;
                        }
                        // cit_rank== passes this actor's own index to GetCitRank when ind is -1.
                        if (script[a].op == "cit_rank==" && script[a].ind == -1 && (script[a].val != p.job.GetCitRank(index)))
                        {
                            ret = false;
                            continue;
                        }

                        if (script[a].op == "cit_rank==" && script[a].ind != -1 && (script[a].val != p.job.GetCitRank(script[a].ind)))
                        {
                            ret = false;
                            continue;
                        }
                        if (script[a].op == "clone_org" && script[a].ind == -1 && (script[a].val != clone_org))
                        {
                            ret = false;
                            continue;
                        }
                        if (script[a].op == "clone_org" && script[a].ind != -1 && (script[a].val != ac[script[a].ind].clone_org))
                        {
                            ret = false;
                            continue;
                        }

                        if (script[a].op == "in_room" && script[a].ind == -1 && (amc.InRoom() != p.amc.InRoom()))
                        {
                            ret = false;
                            continue;
                        }
                        if (script[a].op == "in_room" && script[a].ind != -1 && (ac[script[a].ind].amc.InRoom() != p.amc.InRoom()))
                        {
                            ret = false;
                            continue;
                        }
                        // bc_order== counts the so.bc entries at or before comp_act that share its
                        // pdef3, starting from -1 so that the first such entry is order 0. For
                        // example, comp_act 4 with matches at 1 and 4 gives pom 1. With comp_act
                        // -1, pom stays -1, so val -1 then passes.
                        if (script[a].op == "bc_order==" && script[a].ind == -1)
                        {
                            pom = -1;
                            if (amc.comp_act != -1)
                            {

                                for (int b = 0; b < amc.so.bc.Count; b++)
                                    if (b <= amc.comp_act && amc.so.bc[b].pdef3 == amc.so.bc[amc.comp_act].pdef3) pom++;

                            }
                            if (pom != script[a].val)
                            {
                                ret = false;
                                continue;
                            }
                        }
                        // For another actor, that actor's comp_act is used, but the bc list read
                        // is this actor's amc.so.bc.
                        if (script[a].op == "bc_order==" && script[a].ind != -1)
                        {
                            pom = -1;
                            if (ac[script[a].ind].amc.comp_act != -1)
                            {

                                for (int b = 0; b < amc.so.bc.Count; b++)
                                    if (b <= ac[script[a].ind].amc.comp_act && amc.so.bc[b].pdef3 == amc.so.bc[ac[script[a].ind].amc.comp_act].pdef3)
                                        pom++;


                            }
                            if (pom != script[a].val)
                            {
                                ret = false;
                                continue;
                            }
                        }

                        // gender== compares val with pers.gender of this actor or of ac[ind].
                        if (script[a].op == "gender==" && script[a].ind == -1 && (script[a].val != pers.gender))
                        {
                            ret = false;
                            continue;
                        }

                        if (script[a].op == "gender==" && script[a].ind != -1 && (script[a].val != ac[script[a].ind].pers.gender))
                        {
                            ret = false;
                            continue;
                        }


                    }
                    else if (script[a].str == "random")
                    {
                        // Fails when ra1.Next(100) returns more than val; with val 30, a return of
                        // 30 passes and 31 fails.
                        if (script[a].op == "100" && ra1.Next(100) > script[a].val)
                        {
                            ret = false;
                            continue;
                        }
                        // astat<= scales the threshold by val: with a Val of 20 and val 2, the
                        // return of ra1.Next(100) must not exceed 40.
                        if (script[a].op == "astat<=" && ra1.Next(100) > pers.si[script[a].ind].Val * script[a].val)
                        {
                            ret = false;
                            continue;
                        }
                        if (script[a].op == "pstat<=" && ra1.Next(100) > p.si[script[a].ind].Val * script[a].val)
                        {
                            ret = false;
                            continue;
                        }

                    }
                    else if (script[a].str == "teffect")
                    {
                        // cnt<= fails when counter[ind] exceeds val, and cnt>= fails when it is
                        // below val.
                        if (script[a].op == "cnt<=" && p.teffect.counter[script[a].ind] > script[a].val)
                        {
                            ret = false;
                            continue;
                        }
                        if (script[a].op == "cnt>=" && p.teffect.counter[script[a].ind] < script[a].val)
                        {
                            ret = false;
                            continue;
                        }
                        if (script[a].op == "is_active")
                        {
                            // is_active asks p.teffect.Is_Active(ind) and honors the neg flag.
                            if (!p.teffect.Is_Active(script[a].ind)) neg = true;
                            if (script[a].neg) neg = !neg;

                            if (neg == true) ret = false;
                        }
                    }
                    else if (script[a].str == "bgen")
                    {
                        // val2 -2 reads p.mod.bgen, and any other val2 selects an actor in the
                        // branch below. color_not fails when cmd[ind].val equals val.
                        if (script[a].val2 == -2) //muj bgen
                        {
                            if (script[a].op == "color_not" && p.mod.bgen.cmd[script[a].ind].val == script[a].val)
                            {
                                ret = false;
                                continue;
                            }
                            // mod== is the only bgen test that honors the entry's neg flag.
                            if (script[a].op == "mod==")
                            {
                                if (p.mod.bgen.bmd[script[a].ind].val != script[a].val) neg = true;
                                if (script[a].neg) neg = !neg;

                                if (neg==true) ret = false;
                            }

                            // mod>= and mod<= form one else-if chain, and each fails when
                            // bmd[ind].val lies on the wrong side of val.
                            if (script[a].op == "mod>=" && p.mod.bgen.bmd[script[a].ind].val < script[a].val)
                            {
                                ret = false;
                                continue;
                            }
                            else if (script[a].op == "mod<=" && p.mod.bgen.bmd[script[a].ind].val > script[a].val)
                            {
                                ret = false;
                                continue;
                            }
                            else
                            { }

                        } else
                        {
                            // val2 -1 is replaced by index, so ac[index] is read; any other val2
                            // reads ac[val2], and the same tests then run on that actor's
                            // mod.bgen.
                            int ind = script[a].val2;
                            if (ind == -1) ind = index;
                        
                            if (script[a].op == "color_not" && ac[ind].mod.bgen.cmd[script[a].ind].val == script[a].val)
                            {
                                ret = false;
                                continue;
                            }
                            if (script[a].op == "mod==")
                            {
                                if (ac[ind].mod.bgen.bmd[script[a].ind].val != script[a].val) neg = true;
                                if (script[a].neg) neg = !neg;
                                if (neg == true) ret = false;
                            }

                            if (script[a].op == "mod>=" && ac[ind].mod.bgen.bmd[script[a].ind].val < script[a].val)
                            {
                                ret = false;
                                continue;
                            }
                            else if (script[a].op == "mod<=" && ac[ind].mod.bgen.bmd[script[a].ind].val > script[a].val)
                            {
                                ret = false;
                                continue;
                            }
                            else
                            { }
                        }
                    }
                    else if (script[a].str == "scene")
                    {
                        // param- fails when aspot.param[ind] is below val, and an ind past the end
                        // of param leaves the test out instead of failing it.
                        if (script[a].op == "param-" && script[a].ind < aspot.param.Count && aspot.param[script[a].ind] < script[a].val)
                        {
                            ret = false;
                            continue;
                        }
                        // phase== and set== compare ind with this actor's mod.anim.act_phase and
                        // mod.anim.act_set.
                        if (script[a].op == "phase==" && script[a].ind != mod.anim.act_phase)
                        {
                            ret = false;
                            continue;
                        }
                        if (script[a].op == "set==" && script[a].ind != mod.anim.act_set)
                        {
                            ret = false;
                            continue;
                        }
                        // check_part and fill_spot fail when SetPartner or FillSpot returns false.
                        // These methods are called only when evaluation reaches the entry, so
                        // entries passed over through show, through a disabled block or after a
                        // scenario mismatch never call them.
                        if (script[a].op == "check_part" && !SetPartner(-1, script[a].val, script[a].spom))
                        {
                            ret = false;
                            continue;
                        }
                        if (script[a].op == "fill_spot" && !FillSpot(script[a].ind, script[a].val))
                        {
                            ret = false;
                            continue;
                        }


                    }
                    else if (script[a].str == "time")
                    {
                        // period== compares time.p with val, and day>= and hour>= fail when time.d
                        // or time.h is below val; all of them honor the neg flag.
                        if (script[a].op == "period==")
                        {
                            if (time.p != script[a].val) neg = true;
                            if (script[a].neg) neg = !neg;

                            if (neg)  ret = false;
                        }
                        if (script[a].op == "day>=")
                        {
                            if (time.d < script[a].val ) neg = true;
                            if (script[a].neg) neg = !neg;

                            if (neg) ret = false;
                        }
                        if (script[a].op == "weekday")
                        {
                            // weekday tests time.d modulo 7 against ind: a time.d of 10 gives 3,
                            // so an entry with ind 3 passes.
                            if (time.d % 7 != script[a].ind ) neg = true;
                            if (script[a].neg) neg = !neg;

                            if (neg) ret = false;
                        }
                        if (script[a].op == "hour>=")
                        {
                            if (time.h < script[a].val) neg = true;
                            if (script[a].neg) neg = !neg;

                            if (neg) ret = false;
                        }
                    }
                    else if (script[a].str == "improv")
                    {
                        // improv checks amc.so.imp[ind].active, and an ind past the end of imp
                        // leaves the test out.
                        if (script[a].op == "is_active" && script[a].ind < amc.so.imp.Count)
                        {
                            if (amc.so.imp[script[a].ind].active == false) neg = true; if (script[a].neg) neg = !neg;

                            if (neg) ret = false;
                        }
                    }
                    else if (script[a].str == "imperson")
                    {
                        if (script[a].op == "is")
                        {
                            // is fails unless p.impersonate equals ind, while isnt fails whenever
                            // p.impersonate is not -1 and ignores the neg flag.
                            if (p.impersonate != script[a].ind) neg = true; if (script[a].neg) neg = !neg;
                            if (neg == true) ret = false;
                            continue;
                        }
                        if (script[a].op == "isnt" && p.impersonate != -1) { ret = false; continue; }

                    }
                    else if (script[a].str == "combat")
                    {
                        // can_summon fails when p.sum.CanSummon(ind) is false, and is_off fails
                        // while p.in_combat is set.
                        if (script[a].op == "can_summon" && p.sum.CanSummon(script[a].ind) == false)
                        {
                            ret = false;
                            continue;
                        }
                        if (script[a].op == "is_off" && p.in_combat)
                        {
                            ret = false;
                            continue;
                        }


                    }
                    else if (script[a].str == "party")
                    {

                        // check and sub call p.CheckParty with ind, val, an actor index (index
                        // when val2 is -1, otherwise val2), false and spom. The other party ops
                        // live in the else branch, which runs when the op is not check or sub or
                        // when the check passed.
                        if ((script[a].op == "check" || script[a].op == "sub") && script[a].val2 == -1 && !p.CheckParty(script[a].ind, script[a].val, index, false, script[a].spom))
                        {
                            ret = false;
                        }
                        else if ((script[a].op == "check" || script[a].op == "sub") && script[a].val2 != -1 && !p.CheckParty(script[a].ind, script[a].val, script[a].val2, false, script[a].spom))
                        {
                            ret = false;
                        }
                        else
                        {
                            if (script[a].op == "ticket_locked")
                            {
                                // ticket_locked fails while p.party[ind].ticket[val].available is
                                // true.
                                if (p.party[script[a].ind].ticket[script[a].val].available) neg = true; if (script[a].neg) neg = !neg;
                                if (neg) ret = false;
                            }
                            if (script[a].op == "is_in" && script[a].val2 == -1)
                            {
                                // is_in asks p.IsInParty with this actor's index when val2 is -1,
                                // otherwise with val2.
                                if (!p.IsInParty(script[a].ind, script[a].val, index, script[a].spom)) neg = true; if (script[a].neg) neg = !neg;
                                if (neg) ret = false;
                            }
                            if (script[a].op == "is_in" && script[a].val2 != -1)
                            {
                                if (!p.IsInParty(script[a].ind, script[a].val, script[a].val2, script[a].spom)) neg = true; if (script[a].neg) neg = !neg;
                                if (neg) ret = false;
                            }
                            if (script[a].op == "is_active")
                            {
 
                                    // is_active reads sch_active of p.party[ind], and is_full asks
                                    // p.FullParty(ind, false).
                                    if (p.party[script[a].ind].sch_active == false) neg = true; if (script[a].neg) neg = !neg;
                                    if (neg) ret = false;
                             
                            }
                            if (script[a].op == "is_full")
                            {
                                if (p.FullParty(script[a].ind, false) == false) neg = true; if (script[a].neg) neg = !neg;
                                if (neg) ret = false;

                            }

                        }

                    }
                    else if (script[a].str == "map")
                    {

                        if (script[a].op == "==")
                        {
                            // == compares p.act_map with ind and honors the neg flag.
                            if (p.act_map != script[a].ind) neg = true;
                            if (script[a].neg) neg = !neg;

                            if (neg) ret = false;
                        }

                        // has_actor with an actor index fails when ac[ind].active is false.
                        if (script[a].op == "has_actor" && script[a].ind != -1 && !ac[script[a].ind].active)
                        {
                            ret = false; continue;
                        }
                        if (script[a].op == "has_actor" && script[a].ind == -1 && active)
                        {
                            ret = false; continue;
                        }

                    }
                    else if (script[a].str == "show")
                    {
                        // always_conv only records the request here; it is applied after the loop.
                        if(script[a].op == "always_conv") always_conv = true;

                    }
                    else if (script[a].str == "duel")
                    {
                        // fight_ready runs only while ret is true. It clears ret and sets it again
                        // if any slot with an eq_it other than -1 holds an item in
                        // p.item.ic[ic_ind].it whose duel_role is 1, reading this actor's slots
                        // for ind -1 and those of ac[ind] otherwise.
                        if (script[a].op == "fight_ready" && script[a].ind == -1 && ret)
                        {
                            ret = false;
                            for (int b = 0; b < slot.Count; b++)
                                if (slot[b].eq_it != -1 && p.item.ic[slot[b].ic_ind].it[slot[b].eq_it].duel_role == 1) ret = true;
                        }
                        if (script[a].op == "fight_ready" && script[a].ind != -1 && ret)
                        {
                            ret = false;
                            for (int b = 0; b < ac[script[a].ind].slot.Count; b++)
                                if (ac[script[a].ind].slot[b].eq_it != -1 && p.item.ic[ac[script[a].ind].slot[b].ic_ind].it[ac[script[a].ind].slot[b].eq_it].duel_role == 1) ret = true;
                        }
                        // fighter_ok fails when p.duel.p[ind].asel is -1, and is_dead fails unless
                        // dval.is_dead is set on this actor or on ac[ind].
                        if (script[a].op == "fighter_ok" && p.duel.p[(script[a].ind)].asel == -1)
                        {
                            ret = false;
                            continue;
                        }
                        if (script[a].op == "is_dead" && script[a].ind == -1 && dval.is_dead == false)
                        {
                            ret = false;
                            continue;
                        }
                        if (script[a].op == "is_dead" && script[a].ind != -1 && ac[script[a].ind].dval.is_dead == false)
                        {
                            ret = false;
                            continue;
                        }
                    }
                    else if (script[a].str == "topic")
                    {
                        // Topic tests read this actor's topic list for ind -1 and that of ac[ind]
                        // otherwise, at position val: is asks Is() and done asks Done().
                        if (script[a].op == "is" && script[a].ind != -1)
                        {
                            if (ac[script[a].ind].topic[script[a].val].Is() == false) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                        if (script[a].op == "is" && script[a].ind == -1)
                        {
                            if (topic[script[a].val].Is() == false) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }

                        if (script[a].op == "use" && script[a].ind != -1)
                        {
                            // use also requires the topic's use_script to pass. The recursive
                            // CheckScripts runs with always_show false, so show-flagged entries in
                            // that script are evaluated, and it is skipped when Is() is already
                            // false.
                            if (ac[script[a].ind].topic[script[a].val].Is() == false
                                || CheckScripts(ac[script[a].ind].topic[script[a].val].use_script,false,46 ) == false
                                ) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                        if (script[a].op == "use" && script[a].ind == -1)
                        {
                            if (topic[script[a].val].Is() == false
                                || CheckScripts(topic[script[a].val].use_script, false, 46) == false
                                ) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }

                        if (script[a].op == "done" && script[a].ind != -1)
                        {
                            if (ac[script[a].ind].topic[script[a].val].Done() == false) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }
                        if (script[a].op == "done" && script[a].ind == -1)
                        {
                            if (topic[script[a].val].Done() == false) neg = true; if (script[a].neg) neg = !neg;
                            if (neg) ret = false;
                        }

                    }
                    else if (script[a].str == "talent")
                    {
                        if (script[a].op == "has" && script[a].val2 == -1)
                        {
                            // has fails when talent[ind].IsOn() is false, checked on this actor
                            // for val2 -1 and on ac[val2] otherwise.
                            if (talent[script[a].ind].IsOn() == false) ret = false;
                            continue;
                        }
                        if (script[a].op == "has" && script[a].val2 != -1)
                        {
                            if (ac[script[a].val2].talent[script[a].ind].IsOn() == false) ret = false;
                            continue;
                        }

                    }
                    else if (script[a].str == "job")
                    {
                        if (script[a].op == "rank==")
                        {
                            // rank== yields -1 unless this actor's pers.uj_ind equals ind; in that
                            // case it counts the type-0 actors before index in ac with the same
                            // uj_ind. Example: index 5 with matching actors at 1 and 3 gives 2, so
                            // val 2 passes.
                            pom = -1;
                            if (pers.uj_ind == script[a].ind)
                            {
                                pom = 0;
                                for (int b = 0; b < index; b++)
                                    if (ac[b].type == 0 && ac[b].pers.uj_ind == script[a].ind) pom++;
                            }

                            if (pom != script[a].val)
                            {
                                ret = false;
                            } 
                            else
                            {}

                        }
                        else
                        {}




                    }
                    else
                    {}

                    
                }

                

            }



            // The override applies only when always_show was passed and a show always_conv entry
            // was evaluated. It turns any failure into true, including a scenario mismatch that
            // came after that entry.
            if (always_show & always_conv) ret = true;
            
               return ret;
        }

    }
}
