/*
 * Interprets a list of ScriptInfo entries for one actor, walking them in order and dispatching
 * each on its str and op fields to change stats, quests, items, flags, schedules, clothing, maps,
 * combat, parties, scenes, duels, topics and talents. A small state machine held in read decides
 * whether each entry runs now, is skipped or is collected into a buffer. The if, or, then and else
 * markers test collected conditions through CheckScripts, repeat rewinds the index, and delay,
 * duel_win, duel_lost and for_ac store entries for later instead of running them. Most entries
 * pick their target through ind or val2, where -1 commonly means this actor, -2 means p and a
 * non-negative value indexes ac. Fields such as int_memo, script_group, script_group2 and dels
 * carry state between entries and between calls, and several entries call ApplyScripts again on
 * this or other actors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.DirectX;

namespace RPGView
{
    public partial class ActorInfo
    {
        /// <summary> takes a list of scripts and applies their effects </summary>
        public int ApplyScripts(List<ScriptInfo> script, int source)
        {
            // Value handed back to the caller. It stays -1 unless an entry overwrites it: shop,
            // job, map change, show_gm with val 0, the dung entries and fm set it to 0, and duel
            // set_fighter stores a fighter index in it. Because nothing restores it, the last such
            // entry reached in the list decides what the caller receives.
            int ret = -1;
            // Block mode for the entries that follow: 0 run normally, 1 collect an if condition, 2
            // then branch, 3 else branch, 4 inside repeat, 5 skip a condition block, 6 and 7
            // collect duel win and loss scripts, 8 collect a for_ac condition, 9 collect the
            // for_ac action, 10 collect delayed entries. Block markers are tested before the mode,
            // so a marker is acted on in every mode and is never stored into a buffer.
            int read = 0;
            // Index of the repeat marker itself; the matching end jumps back to it, and the for
            // loop's own a++ then lands on the first entry of the repeated body.
            int read_start = 0;
            // Number of extra passes still owed to the open repeat block. It starts at one less
            // than the requested count because the first pass happens while the body is read the
            // first time.
            int repeats = 0;
            // Scratch integer reused by several series: the copy position in copy_rest, the found
            // entry of ac in set_rank, and the caller index in topic add.
            int pom = 0;
            // True once any or-group of the current if has passed. It chooses between the then
            // branch (mode 2 runs only when set) and the else branch (mode 3 runs only when
            // clear), and it survives end; only the next if or condition marker clears it.
            bool pass = false;
            // Result of the condition group most recently tested, kept apart so it can be ORed
            // into pass.
            bool pass_temp = false;

            // The bound is reread on every pass, so entries that move a (repeat end, copy_rest) or
            // empty the list (change delete) take effect at once; after script.Clear() the loop
            // stops at the next test.
            for (int a = 0; a < script.Count; a++)
            {
                #region BLOCK special scripts
                // for_ac opens a two-part block: entries up to then form the condition tested
                // against every entry of ac, and entries after then up to end form the action
                // applied to each one that passes.
                if (script[a].str == "block" && script[a].op == "for_ac")
                {
                    read = 8;
                    // script_group is a field, not a local, so it still holds entries from earlier
                    // blocks or earlier calls; clearing it here keeps them out of the new
                    // condition.
                    script_group.Clear();
                }
                else if (script[a].str == "block" && script[a].op == "duel_win")
                    read = 6;
                else if (script[a].str == "block" && script[a].op == "duel_lost")
                    read = 7;
                else if (script[a].str == "block" && script[a].op == "delay")
                {
                    // A delay block creates one DelayScripts from val, and in mode 10 each
                    // following entry up to end is appended to it instead of being run now.
                    read = 10;
                    // Mode 10 appends to the last element of dels, so the new DelayScripts has to
                    // be added here before any entry of the block is read.
                    dels.Add(new DelayScripts(script[a].val));
                }
                #endregion
                else if (script[a].str == "block" && script[a].op == "if")
                {
                    // Starting an if resets both pass flags and the condition buffer, so a result
                    // left from an earlier block cannot leak into this one; mode 1 then collects
                    // condition entries until or or then.
                    read = 1;
                    pass = false;
                    pass_temp = false;
                    script_group.Clear();
                }
                else if (script[a].str == "block" && script[a].op == "condition")
                {
                    // A condition block runs in mode 5, where every entry is skipped, so nothing
                    // inside it executes or is collected here; the pass flags and buffer are still
                    // reset like for an if.
                    read = 5;
                    pass = false;
                    pass_temp = false;
                    script_group.Clear();
                }
                else if (script[a].str == "block" && script[a].op == "then" && read != 8)
                {
                    // Outside a for_ac block, then closes the condition and switches to mode 2,
                    // which lets the following entries run only if pass ends up true.
                    read = 2;
                    // Tests the last collected group and folds it into pass; earlier alternatives
                    // were already folded in at each or. Example: for if A or B then, the A group
                    // is tested at or and the B group here, and the branch runs if either passed.
                    // The 33 is passed through to CheckScripts unchanged.
                    pass_temp = CheckScripts(script_group, false, 33);
                    if (pass | pass_temp) pass = true;
                }
                else if (script[a].str == "block" && script[a].op == "then" && read == 8)
                {
                    // Inside a for_ac block, then keeps the condition gathered in script_group and
                    // starts collecting the action list into script_group2, which is cleared first
                    // for the same reason as script_group.
                    read = 9;
                    script_group2.Clear();
                }
                else if (script[a].str == "block" && script[a].op == "else")
                    read = 3;
                else if (script[a].str == "block" && script[a].op == "or" && read == 1)
                {
                    // or only acts while an if condition is being collected: the group read so far
                    // is tested and ORed into pass, and the buffer is cleared so the next
                    // alternative starts empty.
                    pass_temp = CheckScripts(script_group, false, 33);
                    if (pass | pass_temp) pass = true;
                    script_group.Clear();
                }
                else if (script[a].str == "block" && script[a].op == "repeat")
                {
                    // Example: repeat with val 3 sets repeats to 2; the body runs once as it is
                    // read and each of two ends rewinds it, giving three runs. With val 1 or lower
                    // repeats is 0 or below, end never rewinds and the body runs once.
                    read = 4;
                    repeats = script[a].val - 1;
                    read_start = a;
                }
                else if (script[a].str == "block" && script[a].op == "end")
                {
                    // end either rewinds an unfinished repeat or closes whatever block is open and
                    // returns to mode 0; the repeat test comes first so a rewind keeps mode 4 in
                    // place.
                    if (read == 4 && repeats > 0)
                    {
                        // Setting a to the marker index rather than the first body entry works
                        // because the for loop increments a before the next pass, so the body
                        // restarts at its first entry.
                        a = read_start;
                        repeats--;
                    }
                    else 
                    {
                        if (read == 9)
                        {
                            // Closing a for_ac block: each entry of ac runs CheckScripts on the
                            // condition against its own data, and each one that passes gets the
                            // action list applied to itself through its own ApplyScripts with
                            // source -1.
                            for (int aa = 0; aa < ac.Count; aa++)
                                if (ac[aa].CheckScripts(script_group, false, -1))
                                {
                                    ac[aa].ApplyScripts(script_group2, -1);
                                    if (IsScript(script_group2, "block", "continue")) continue;
                                }
                        }
                        // Only the mode goes back to 0 here; pass keeps its value until the next
                        // if or condition marker.
                        read = 0;
                    }
                }
                else if (read == 1)
                {
                    // In mode 1 entries are stored in the condition buffer as new ScriptInfo
                    // objects instead of being run.
                    script_group.Add(new ScriptInfo(script[a]));
                }
                else if (read == 2 && !pass) continue;
                else if (read == 3 && pass) continue;
                else if (read == 5) continue;
                else if (read == 6)
                {
                    // In mode 6 entries go into p.duel.win_script instead of running now; mode 7
                    // below does the same for p.duel.lost_script, until end returns to mode 0.
                    p.duel.win_script.Add(new ScriptInfo(script[a]));
                }
                else if (read == 7)
                {
                    p.duel.lost_script.Add(new ScriptInfo(script[a]));
                }
                else if (read == 8)
                {
                    // In mode 8 entries are gathered as the for_ac condition that end later tests
                    // on each entry of ac.
                    script_group.Add(new ScriptInfo(script[a]));
                }
                else if (read == 9)
                {
                    // In mode 9 entries are gathered as the for_ac action that end later applies
                    // to each entry of ac that passed.
                    script_group2.Add(new ScriptInfo(script[a]));
                }
                else if (read == 10)
                {
                    // Appends to the DelayScripts created by the delay marker. Any entry not
                    // caught by the mode tests in this chain, that is in mode 0, mode 4, mode 2
                    // with pass set or mode 3 with pass clear, falls through to the command series
                    // below.
                    dels[dels.Count - 1].scripts.Add(new ScriptInfo(script[a]));
                }

                #region SCRIPT SERIES: PLAYER STAT
                else if (script[a].str == "block" && script[a].op == "scripts")
                    p.LoadScriptList(script[a].spom);

                else if (script[a].str == "pstat" || script[a].str == "stat")
                {
                    // pstat and stat are the same command on p.si[ind] with val as operand, and
                    // unlike the astat series no SolveDepend follows. The astat forms add a
                    // percentage of this actor's stat: with pers.si[val].Val at 40 and val2 at 25,
                    // +astat adds 40 * 25 / 100.0 = 10. store, store+ and restore keep a value in
                    // int_memo.
                    if (script[a].op == "+")
                        p.si[script[a].ind].Val += script[a].val;
                    else if (script[a].op == "-")
                        p.si[script[a].ind].Val -= script[a].val;
                    else if (script[a].op == "*")
                        p.si[script[a].ind].Val *= script[a].val;
                    else if (script[a].op == "/")
                        p.si[script[a].ind].Val /= script[a].val;
                    else if (script[a].op == "=")
                        p.si[script[a].ind].Val = script[a].val;
                    else if (script[a].op == "max+")
                        p.si[script[a].ind].max_val += script[a].val;
                    else if (script[a].op == "max-")
                        p.si[script[a].ind].max_val -= script[a].val;
                    else if (script[a].op == "+astat")
                        p.si[script[a].ind].Val += pers.si[script[a].val].Val * script[a].val2 / 100.0;
                    else if (script[a].op == "-astat")
                        p.si[script[a].ind].Val -= pers.si[script[a].val].Val * script[a].val2 / 100.0;
                    else if (script[a].op == "+pstat")
                        p.si[script[a].ind].Val += p.si[script[a].val].Val;

                    else if (script[a].op == "store")
                        int_memo = p.si[script[a].ind].Val;
                    else if (script[a].op == "store+")
                        int_memo += p.si[script[a].ind].Val;
                    else if (script[a].op == "restore")
                        p.si[script[a].ind].Val = int_memo;
                }
                #endregion
                #region SCRIPT SERIES: ACTOR STAT
                else if (script[a].str == "astat")
                {
                    // person is this actor's own slot, index, unless val2 names another entry of
                    // ac. store, store+ and restore use the field int_memo, which the pstat and
                    // icstat series share and which survives between calls, so a value stored by
                    // one series can be restored by another or later.
                    int person = index;
                    if (script[a].val2 != -1) person = script[a].val2;

                    // With spom empty the operand is val; with spom set it is whatever ParseString
                    // returns for that text. Every value change is followed by SolveDepend on the
                    // changed stat index of the same target, each operation passing its own code.
                    if (script[a].op == "+" && script[a].spom == "")
                    {
                        ac[person].pers.si[script[a].ind].Val += script[a].val;
                        ac[person].SolveDepend(script[a].ind, 1);
                    }
                    else if (script[a].op == "-" && script[a].spom == "")
                    {
                        ac[person].pers.si[script[a].ind].Val -= script[a].val;
                        ac[person].SolveDepend(script[a].ind, 2);
                    }
                    else if (script[a].op == "*" && script[a].spom == "")
                    {
                        ac[person].pers.si[script[a].ind].Val *= script[a].val;
                        ac[person].SolveDepend(script[a].ind, 3);
                    }
                    else if (script[a].op == "/" && script[a].spom == "")
                    {
                        ac[person].pers.si[script[a].ind].Val /= script[a].val;
                        ac[person].SolveDepend(script[a].ind, 4);
                    }
                    else if (script[a].op == "=" && script[a].spom == "")
                    {
                        ac[person].pers.si[script[a].ind].Val = script[a].val;
                        ac[person].SolveDepend(script[a].ind, 5);
                    }
                    else if (script[a].op == "+" && script[a].spom != "")
                    {
                        // The spom forms are only reached when spom is not empty, because the
                        // plain forms above claim the same ops when it is.
                        ac[person].pers.si[script[a].ind].Val += ParseString(script[a].spom);
                        ac[person].SolveDepend(script[a].ind, 6);
                    }
                    else if (script[a].op == "-" && script[a].spom != "")
                    {
                        ac[person].pers.si[script[a].ind].Val -= ParseString(script[a].spom);
                        ac[person].SolveDepend(script[a].ind, 7);
                    }
                    else if (script[a].op == "*" && script[a].spom != "")
                    {
                        ac[person].pers.si[script[a].ind].Val *= ParseString(script[a].spom);
                        ac[person].SolveDepend(script[a].ind, 8);
                    }
                    else if (script[a].op == "/" && script[a].spom != "")
                    {
                        ac[person].pers.si[script[a].ind].Val /= ParseString(script[a].spom);
                        ac[person].SolveDepend(script[a].ind, 9);
                    }
                    else if (script[a].op == "=" && script[a].spom != "")
                    {
                        ac[person].pers.si[script[a].ind].Val = ParseString(script[a].spom);
                        ac[person].SolveDepend(script[a].ind, 10);
                    }
                    else if (script[a].op == "max+")
                    {
                        // max+ and max- change max_val instead of the current value, and still
                        // call SolveDepend on the same index.
                        ac[person].pers.si[script[a].ind].max_val += script[a].val;
                        ac[person].SolveDepend(script[a].ind, 11);
                    }
                    else if (script[a].op == "max-")
                    {
                        ac[person].pers.si[script[a].ind].max_val -= script[a].val;
                        ac[person].SolveDepend(script[a].ind, 12);
                    }
                    else if (script[a].op == "set_cat")
                        ac[person].pers.si[script[a].ind].cat = script[a].val;
                    else if (script[a].op == "+astat")
                    {
                        // Here +astat adds another stat of the same target, index val, into stat
                        // ind.
                        ac[person].pers.si[script[a].ind].Val += ac[person].pers.si[script[a].val].Val;
                        ac[person].SolveDepend(script[a].ind, 13);
                    }
                    else if (script[a].op == "copy")
                    {
                        // copy runs from ind to val, the reverse direction of most entries, so
                        // SolveDepend is called on val, the stat that actually changed.
                        ac[person].pers.si[script[a].val].Val = ac[person].pers.si[script[a].ind].Val;
                        ac[person].SolveDepend(script[a].val, 14);
                    }
                    else if (script[a].op == "+in_room")
                    {
                        // +in_room adds val to stat ind of every active NPC in ac whose
                        // amc.InRoom() equals p.amc.InRoom(). The Count test skips NPCs whose stat
                        // list has no index ind, leaving them unchanged instead of indexing past
                        // the end.
                        for (int ab = 0; ab < ac.Count; ab++)
                            if (ac[ab].type == (int)SystemPartType.NPC && ac[ab].active && ac[ab].amc.InRoom() == p.amc.InRoom() && script[a].ind < ac[ab].pers.si.Count)
                            {
                                ac[ab].pers.si[script[a].ind].Val += script[a].val;
                                ac[ab].SolveDepend(script[a].ind, 18);
                            }
                    }
                    else if (script[a].op == "store")
                        int_memo = ac[person].pers.si[script[a].ind].Val;
                    else if (script[a].op == "store+")
                        int_memo += ac[person].pers.si[script[a].ind].Val;
                    else if (script[a].op == "restore")
                        ac[person].pers.si[script[a].ind].Val = int_memo;
                }
                #endregion
                #region SCRIPT SERIES: ACTOR STAT(INCLUDING member-computer)
                else if (script[a].str == "icstat")
                {
                    // icstat picks its target by definition rather than by position: with val2
                    // set, the scan takes SCN_OBJ entries of ac whose bc_pdef equals val2, and
                    // since it does not stop, the last match wins. With no match person stays at
                    // this actor's index.
                    int person = index;
                    if (script[a].val2 != -1)
                    {
                        for (int ab = 0; ab < ac.Count; ab++)
                            if (ac[ab].type == (int)SystemPartType.SCN_OBJ && ac[ab].bc_pdef == script[a].val2)
                                person = ab;                        
                    }

                    // Only +, -, = and the int_memo forms exist for icstat; each value change is
                    // followed by SolveDepend with its own code.
                    if (script[a].op == "+")
                    {
                        ac[person].pers.si[script[a].ind].Val += script[a].val;
                        ac[person].SolveDepend(script[a].ind, 15);
                    }
                    else if (script[a].op == "-")
                    {
                        ac[person].pers.si[script[a].ind].Val -= script[a].val;
                        ac[person].SolveDepend(script[a].ind, 16);
                    }
                    else if (script[a].op == "=")
                    {
                        ac[person].pers.si[script[a].ind].Val = script[a].val;
                        ac[person].SolveDepend(script[a].ind, 17);
                    }
                    else if (script[a].op == "store")
                        int_memo = ac[person].pers.si[script[a].ind].Val;
                    else if (script[a].op == "store+")
                        int_memo += ac[person].pers.si[script[a].ind].Val;
                    else if (script[a].op == "restore")
                        ac[person].pers.si[script[a].ind].Val = int_memo;
                }
                #endregion
                #region SCRIPT SERIES: QUEST CHANGE
                else if (script[a].str == "quest" && script[a].op == "start")
                    p.quest[script[a].ind].phase_change = 2;
                else if (script[a].str == "quest" && script[a].op == "set_start")
                    p.quest[script[a].ind].phase = 2;
                else if (script[a].str == "quest" && script[a].op == "finish")
                    p.quest[script[a].ind].phase_change = 3;
                #endregion
                #region SCRIPT SERIES: ITEM MANAGEMENT
                else if (script[a].str == "item")
                {
                    // In the quest entries just above, start and finish set phase_change to 2 or
                    // 3, while set_start writes phase directly. For items, add gives item ind in
                    // amount val to p.inv with val2 passed through as the last number.
                    if (script[a].op == "add")
                    {
                        p.item.AddToInventory(script[a].ind, script[a].val, p.inv, 0, script[a].val2, true);
                    }
                    else if (script[a].op == "add_astat")
                    {
                        // add_astat passes this actor's stat val2 instead of val2 itself, cast to
                        // int, so the fractional part is dropped.
                        p.item.AddToInventory(script[a].ind, script[a].val, p.inv, 0, (int)pers.si[script[a].val2].Val, true);
                    }
                    else if (script[a].op == "use")
                    {
                        p.item.ItemUse(script[a].ind, script[a].val, script[a].val2);
                    }
                    else if (script[a].op == "ac_inv")
                    {
                        // ac_inv acts only by adding an InternalMessager with code 6 to p.im,
                        // naming this actor when ind is -1 and ac[ind] otherwise.
                        if (script[a].ind == -1) p.im.Add(new InternalMessager(6, index));
                        else p.im.Add(new InternalMessager(6, script[a].ind));
                    }
                    else if (script[a].op == "equip" && script[a].ind == -2)
                    {
                        // For equip and unequip, ind picks the target: -2 runs InitInventory, -1
                        // runs InitTransfer on this actor and a non-negative value runs
                        // InitTransfer on ac[ind]. Each branch sets up p.item before calling
                        // EquipItem or UnequipItem with val and val2.
                        p.item.InitInventory();
                        p.item.EquipItem(script[a].val, script[a].val2);
                    }
                    else if (script[a].op == "equip" && script[a].ind == -1)
                    {
                        // In the transfer forms p.item.mode is set to 2 after InitTransfer and
                        // before the equip call, in that order in every branch.
                        p.item.InitTransfer(this);
                        p.item.mode = 2;
                        p.item.EquipItem(script[a].val, script[a].val2);
                    }
                    else if (script[a].op == "equip" && script[a].ind >= 0)
                    {
                        p.item.InitTransfer(ac[script[a].ind]);
                        p.item.mode = 2;
                        p.item.EquipItem(script[a].val, script[a].val2);
                    }
                    else if (script[a].op == "unequip" && script[a].ind == -2)
                    {
                        p.item.InitInventory();
                        p.item.UnequipItem(script[a].val, script[a].val2);
                    }
                    else if (script[a].op == "unequip" && script[a].ind == -1)
                    {
                        p.item.InitTransfer(this);
                        p.item.mode = 2;
                        p.item.UnequipItem(script[a].val, script[a].val2);
                    }
                    else if (script[a].op == "unequip" && script[a].ind >= 0)
                    {
                        p.item.InitTransfer(ac[script[a].ind]);
                        p.item.mode = 2;
                        p.item.UnequipItem(script[a].val, script[a].val2);
                    }
                    else if (script[a].op == "clean_inv" && script[a].ind >= 0)
                    {
                        // clean_inv empties the target's inventory and also sets each slot's eq_it
                        // to -1, so no slot keeps pointing at an item that has been removed.
                        ac[script[a].ind].inv.Clear();
                        for (int b = 0; b < ac[script[a].ind].slot.Count; b++) ac[script[a].ind].slot[b].eq_it = -1;
                    }
                    else if (script[a].op == "clean_inv" && script[a].ind == -1)
                    {
                        // With ind -1 the same clearing is done on this actor's own inv and slot
                        // lists.
                        inv.Clear();
                        for (int b = 0; b < slot.Count; b++) slot[b].eq_it = -1;
                    }
                    else if (script[a].op == "lock_slot")
                    {
                        // lock_slot and unlock_slot touch every entry of p.slot whose ic_ind
                        // equals val and slot_ind equals val2; with no match nothing changes.
                        for (int b = 0; b < p.slot.Count; b++)
                            if (p.slot[b].ic_ind == script[a].val && p.slot[b].slot_ind == script[a].val2)
                                p.slot[b].locked = true;
                    }
                    else if (script[a].op == "unlock_slot")
                    {
                        for (int b = 0; b < p.slot.Count; b++)
                            if (p.slot[b].ic_ind == script[a].val && p.slot[b].slot_ind == script[a].val2)
                                p.slot[b].locked = false;
                    }
                }
                #endregion
                #region SCRIPT SERIES: ACTOR FLAGS
                else if (script[a].str == "act_flag")
                {
                    if (script[a].op == "set1")
                    {
                        // Actor flags live in pers.af[val]; ind -1 means this actor and any other
                        // value indexes ac.
                        if (script[a].ind == -1) pers.af[script[a].val].val = true;
                        else ac[script[a].ind].pers.af[script[a].val].val = true;
                    }
                    else if (script[a].op == "set0")
                    {
                        if (script[a].ind == -1) pers.af[script[a].val].val = false;
                        else ac[script[a].ind].pers.af[script[a].val].val = false;
                    }
                    else if (script[a].op == "negate")
                    {
                        // negate flips the current value of the flag instead of setting it.
                        if (script[a].ind == -1) pers.af[script[a].val].val = !pers.af[script[a].val].val;
                        else ac[script[a].ind].pers.af[script[a].val].val = !ac[script[a].ind].pers.af[script[a].val].val;
                    }
                }
                #endregion
                #region SCRIPT SERIES: ICOMP FLAGS
                else if (script[a].str == "icomp_flag")
                {
                    // ind is matched against bc_pdef, so the flag change reaches every SCN_OBJ
                    // entry of ac built from that definition, not just one. The three tests are
                    // separate ifs, but each compares op with a different string, so at most one
                    // of them runs.
                    if (script[a].op == "set1")
                    {
                        for (int b = 0; b < ac.Count; b++)
                            if (ac[b].type == (int)SystemPartType.SCN_OBJ && script[a].ind == ac[b].bc_pdef)
                            {
                                ac[b].pers.af[script[a].val].val = true;
                            }
                    }
                    if (script[a].op == "set0")
                    {
                        for (int b = 0; b < ac.Count; b++)
                            if (ac[b].type == (int)SystemPartType.SCN_OBJ && script[a].ind == ac[b].bc_pdef)
                            {
                                ac[b].pers.af[script[a].val].val = false;
                            }
                    }
                    if (script[a].op == "negate")
                    {
                        for (int b = 0; b < ac.Count; b++)
                            if (ac[b].type == (int)SystemPartType.SCN_OBJ && script[a].ind == ac[b].bc_pdef)
                            {
                                ac[b].pers.af[script[a].val].val = !ac[b].pers.af[script[a].val].val;
                            }
                    }
                }
                #endregion
                #region SCRIPT SERIES: FORCE SCHEDULE
                else if (script[a].str == "schedule")
                {
                    if (script[a].op == "force_act")
                    {
                        // force_act hands the work to ForceActorSchedule with ind and val.
                        ForceActorSchedule(script[a].ind, script[a].val);
                    }
                    else if (script[a].op == "force_icomp")
                    {
                        // force_icomp inserts schedule val, stamped with the current time.h and
                        // time.m, into every SCN_OBJ entry of ac whose bc_pdef equals ind, passing
                        // 4 as the last argument.
                        for (int ab = 0; ab < ac.Count; ab++)
                            if (ac[ab].type == (int)SystemPartType.SCN_OBJ && script[a].ind == ac[ab].bc_pdef)
                                ac[ab].InsertIntoSchedule(time.h, time.m, script[a].val, 4);
                    }
                    else if (script[a].op == "reset_day" && script[a].ind >= 0)
                    {
                        // reset_day runs ResetDay on ac[ind] for a non-negative ind and on this
                        // actor for -1; other values do nothing.
                        ac[script[a].ind].ResetDay();
                    }
                    else if (script[a].op == "reset_day" && script[a].ind == -1)
                    {
                        ResetDay();
                    }
                }
                #endregion
                #region SCRIPT SERIES: FOLLOWING
                else if (script[a].str == "follow" && script[a].op == "on")
                {
                    // on starts following through StartFollow, while off only clears following_p;
                    // clear sets following_p to false on every entry of ac.
                    if (script[a].ind == -1) StartFollow();
                    else ac[script[a].ind].StartFollow();
                }
                else if (script[a].str == "follow" && script[a].op == "off")
                {
                    if (script[a].ind == -1) following_p = false;
                    else ac[script[a].ind].following_p = false;
                }
                else if (script[a].str == "follow" && script[a].op == "clear")
                {
                    for (int ab = 0; ab < ac.Count; ab++) ac[ab].following_p = false;
                }
                #endregion
                #region SCRIPT SERIES: SHOW
                else if (script[a].str == "show")
                {
                    if (script[a].op == "portrait")
                    {
                        // portrait stores ind in p.show_port.
                        p.show_port = script[a].ind;
                    }
                    else if (script[a].op == "shop")
                    {
                        // shop and job act only by adding InternalMessager codes 0 and 1 to p.im,
                        // and both set ret to 0.
                        p.im.Add(new InternalMessager(0, script[a].ind)); ret = 0;
                    }
                    else if (script[a].op == "job")
                    {
                        p.im.Add(new InternalMessager(1, script[a].ind)); ret = 0;
                    }
                    else if (source != 0 && script[a].op == "convers")
                    {
                        // convers is ignored when source is 0; for other sources it forces
                        // conversation val on this actor (ind -1) or on ac[ind].
                        if (script[a].ind == -1) ForceConversation(script[a].val);
                        else ac[script[a].ind].ForceConversation(script[a].val);
                    }
                    else if (script[a].op == "tip" && script[a].val == 0)
                    {
                        // tip with val 0 goes through OnShowTip; with val 1 it only sets
                        // p.tip[ind].state to 2; other val values do nothing.
                        OnShowTip(script[a].ind, true);
                    }
                    else if (script[a].op == "tip" && script[a].val == 1)
                    {
                        p.tip[script[a].ind].state = 2;
                    }
                    else if (script[a].op == "game_end")
                    {
                        // game_end adds code 2 with -2 and the spom text; death in the combat
                        // series uses code 2 with -1, and map end uses code 2 with 0 and the whole
                        // script list.
                        p.im.Add(new InternalMessager(2, -2, script[a].spom));
                    }
                    else if (script[a].op == "message")
                    {
                        p.im.Add(new InternalMessager(7, 0, script[a].spom));
                    }
                    else if (script[a].op == "pconsole")
                    {
                        // pconsole adds code 8 naming ac entry ind, or this actor's index when ind
                        // is -1.
                        if (script[a].ind != -1) p.im.Add(new InternalMessager(8, script[a].ind, ""));
                        else p.im.Add(new InternalMessager(8, index, ""));
                    }
                    else if (script[a].op == "idea" && script[a].spom == "")
                    {
                        // idea with an empty spom clears p.idea; with text it appends
                        // FormatText(spom, -2) instead.
                        p.idea.Clear();
                    }
                    else if (script[a].op == "idea" && script[a].spom != "")
                    {
                        p.idea.Add(FormatText(script[a].spom, -2));
                    }
                }
                #endregion
                #region SCRIPT SERIES: CHANGE
                else if (script[a].str == "change")
                {
                    // def tells PermanentMSChange whether val is the target's default clothing,
                    // and it is recomputed in each branch against that branch's own target.
                    bool def;

                    // The clothing entries share one target rule: ind above -1 is ac[ind], -1 is
                    // this actor and -2 is p; values below -2 match none of the branches.
                    if (script[a].op == "clo_perm" && script[a].ind > -1)
                    {
                        def = false; if (script[a].val == ac[script[a].ind].pers.def_clothes) def = true;
                        ac[script[a].ind].mod.PermanentMSChange(script[a].val, script[a].val2, def);
                    }
                    else if (script[a].op == "clo_perm" && script[a].ind == -1)
                    {
                        def = false; if (script[a].val == pers.def_clothes) def = true;
                        mod.PermanentMSChange(script[a].val, script[a].val2, def);
                    }
                    else if (script[a].op == "clo_perm" && script[a].ind == -2)
                    {
                        def = false; if (script[a].val == p.def_clothes) def = true;
                        p.mod.PermanentMSChange(script[a].val, script[a].val2, def);
                    }
                    else if (script[a].op == "clo_temp" && script[a].ind > -1)
                    {
                        // clo_temp only calls TemporalMSChange with val on the chosen target.
                        ac[script[a].ind].mod.TemporalMSChange(script[a].val);
                    }
                    else if (script[a].op == "clo_temp" && script[a].ind == -1)
                    {
                        mod.TemporalMSChange(script[a].val);
                    }
                    else if (script[a].op == "clo_temp" && script[a].ind == -2)
                    {
                        p.mod.TemporalMSChange(script[a].val);
                    }
                    else if (script[a].op == "clo_def" && script[a].ind > -1)
                    {
                        // clo_def stores val as the default clothing that later clo_perm entries
                        // compare against.
                        ac[script[a].ind].pers.def_clothes = script[a].val;
                    }
                    else if (script[a].op == "clo_def" && script[a].ind == -1)
                    {
                        pers.def_clothes = script[a].val;
                    }
                    else if (script[a].op == "clo_def" && script[a].ind == -2)
                    {
                        // For p, clo_def also writes p.cai.civil_clothes, keeping the two equal.
                        p.def_clothes = script[a].val;
                        p.cai.civil_clothes = script[a].val;
                    }
                    else if (script[a].op == "bc_X" && amc.comp_act != -1)
                    {
                        // bc_X moves the component at amc.comp_act by val along X only, and is
                        // skipped while comp_act is -1.
                        amc.so.bc[amc.comp_act].Move(new Vector3(script[a].val, 0, 0));
                    }
                    else if (script[a].op == "scene")
                    {
                        // scene acts only by adding InternalMessager code 5 with ind to p.im.
                        p.im.Add(new InternalMessager(5, script[a].ind));
                    }
                    else if (script[a].op == "shop_pm")
                    {
                        p.item.shop[script[a].ind].pm = script[a].val;
                    }
                    else if (script[a].op == "site_pos")
                    {
                        // site_pos stores hundredths with val2 as X and val as Y: val2 250 and val
                        // -75 give (2.5, -0.75, 0).
                        gm.gmi[0].site[script[a].ind].p = new Vector3((float)script[a].val2 / 100f, (float)script[a].val / 100f, 0);
                    }
                    else if (script[a].op == "delete")
                    {
                        // delete empties the very list passed in, so the caller's list is emptied
                        // too; the loop ends at its next test, and entries already run keep their
                        // effects.
                        script.Clear();
                    }
                    else if (script[a].op == "def_stand")
                    {
                        // def_stand and def_walk use separate ifs on -2 (p), -1 (this actor) and
                        // non-negative (ac[ind]); any ind below -2 changes nothing.
                        if (script[a].ind == -2) p.def_stand = script[a].val;
                        if (script[a].ind == -1) def_stand = script[a].val;
                        if (script[a].ind >= 0) ac[script[a].ind].def_stand = script[a].val;
                    }
                    else if (script[a].op == "def_walk")
                    {
                        if (script[a].ind == -2) p.def_walk = script[a].val;
                        if (script[a].ind == -1) def_walk = script[a].val;
                        if (script[a].ind >= 0) ac[script[a].ind].def_walk = script[a].val;
                    }
                    else if (script[a].op == "variation" && (script[a].ind == -1 || script[a].ind == 0))
                    {
                        // With ind -1 or 0 variation sets this actor's bc_variation and copies it
                        // to the selected component when bc_ind_sel is not -1; ind above 0 is
                        // handed to amc.so.ChangeVariation instead.
                        bc_variation = script[a].val;
                        if(bc_ind_sel != -1) amc.so.bc[bc_ind_sel].variation = bc_variation;
                    }
                    else if (script[a].op == "variation" && script[a].ind > 0)
                    {
                        amc.so.ChangeVariation(script[a].ind, script[a].val);
                    }
                    else if (script[a].op == "clo_override" && script[a].ind >= 0)
                    {
                        // clo_override sets override_ms and then calls InitMeshSet with the
                        // current act_ms, so the override is applied without waiting for a mesh
                        // change.
                        ac[script[a].ind].mod.override_ms = script[a].val;
                        ac[script[a].ind].mod.InitMeshSet(ac[script[a].ind].mod.act_ms, 0);
                    }
                    else if (script[a].op == "clo_override" && script[a].ind == -1)
                    {
                        mod.override_ms = script[a].val;
                        mod.InitMeshSet(mod.act_ms, 0);
                    }
                    else if (script[a].op == "switch_vis")
                    {
                        // switch_vis makes p.swit[ind] visible only when val is 1; any other val
                        // hides it.
                        p.swit[script[a].ind].is_vis = script[a].val == 1;
                    }
                }
                #endregion
                #region SCRIPT SERIES: ACTOR
                else if (script[a].str == "actor")
                {
                    if (script[a].op == "relation")
                    {
                        // relation and com_title copy spom to this actor for ind -1 or to ac[ind]
                        // for a non-negative ind; other values do nothing.
                        if (script[a].ind == -1) pers.relation = script[a].spom;
                        if (script[a].ind >= 0) ac[script[a].ind].pers.relation = script[a].spom;
                    }
                    else if (script[a].op == "com_title")
                    {
                        if (script[a].ind == -1) pers.com_title = script[a].spom;
                        if (script[a].ind >= 0) ac[script[a].ind].pers.com_title = script[a].spom;
                    }
                    else if (script[a].op == "depend")
                    {
                        // depend stores spom as the depend text of stat val and then runs
                        // SolveDepend on that stat, code 19 here and 20 for ac[ind].
                        if (script[a].ind == -1)
                        {
                            pers.si[script[a].val].depend = script[a].spom;
                            SolveDepend(script[a].val, 19);
                        }
                        if (script[a].ind >= 0)
                        {
                            ac[script[a].ind].pers.si[script[a].val].depend = script[a].spom;
                            ac[script[a].ind].SolveDepend(script[a].val, 20);
                        }
                    }
                    else if (script[a].op == "conv_reset" && script[a].ind == -1)
                    {
                        // conv_reset clears shown on every conversation of the target whose name
                        // contains spom, not only exact matches.
                        for (int b = 0; b < aai.con.Count; b++)
                            if (aai.con[b].name.Contains(script[a].spom)) aai.con[b].shown = false;
                    }
                    else if (script[a].op == "conv_reset" && script[a].ind > -1)
                    {
                        for (int b = 0; b < ac[script[a].ind].aai.con.Count; b++)
                            if (ac[script[a].ind].aai.con[b].name.Contains(script[a].spom)) ac[script[a].ind].aai.con[b].shown = false;
                    }
                    else if (script[a].op == "hidden" && source == 0)
                    {
                        // hidden is tested against source first: with source 0 it sets
                        // Act_Sch.is_hidden, and only for other sources does an SCN_OBJ actor hide
                        // its selected component.
                        Act_Sch.is_hidden = true;
                    }
                    else if (script[a].op == "hidden" && type == (int)SystemPartType.SCN_OBJ)
                    {
                        amc.so.bc[bc_ind_sel].visible = false;
                    }
                    else if (script[a].op == "unclone")
                    {
                        // clone and unclone run on this actor for ind -1 and on ac[ind] otherwise.
                        if (script[a].ind == -1) Unclone(); else ac[script[a].ind].Unclone();
                    }
                    else if (script[a].op == "clone")
                    {
                        if (script[a].ind == -1) Clone(); else ac[script[a].ind].Clone();
                    }
                    else if (script[a].op == "unperson")
                    {
                        // For unperson the target is chosen by val2 (-1 for this actor) and ind is
                        // the argument passed on.
                        if (script[a].val2 == -1) Unperson(script[a].ind); else ac[script[a].val2].Unperson(script[a].ind);
                    }
                }
                #endregion
                #region SCRIPT SERIES: MAP
                else if (script[a].str == "map")
                {
                    if (script[a].op == "change")
                    {
                        // map change calls OnInitMap with ind, val, no script list and this
                        // actor's index, and sets ret to 0.
                        OnInitMap(script[a].ind, script[a].val, null, false, true, index); ret = 0;
                    }
                    else if (script[a].op == "show_gm")
                    {
                        // show_gm, unlock_site and lock_site all call OnShowGlobal with modes 0, 1
                        // and 2; only show_gm with val 0 sets ret to 0.
                        OnShowGlobal(script[a].ind, 0, script[a].val);
                        if (script[a].val == 0) ret = 0;
                    }
                    else if (script[a].op == "unlock_site")
                    {
                        OnShowGlobal(script[a].ind, 1, script[a].val);
                    }
                    else if (script[a].op == "lock_site")
                    {
                        OnShowGlobal(script[a].ind, 2, script[a].val);
                    }
                    else if (script[a].op == "rs_init")
                    {
                        // rs_init hands ind and val to InitRandomSite.
                        InitRandomSite(script[a].ind, script[a].val);
                    }
                    else if (script[a].op == "ren_init")
                    {
                        // ren_init marks entry val of map ind available only when val2 is 1.
                        gm.gmi[script[a].ind].ren[script[a].val].available = script[a].val2 == 1;
                    }
                    else if (script[a].op == "glob_pos")
                    {
                        // glob_pos stores tenths, unlike site_pos which uses hundredths: val2 35
                        // and val 12 give (3.5, 1.2, 0).
                        gm.gmi[script[a].ind].ppos = new Vector3((float)script[a].val2 / 10f, (float)script[a].val / 10f, 0);
                    }
                    else if (script[a].op == "jump_tobc")
                    {
                        p.amc.JumpToBC(script[a].val, -1);
                    }
                    else if (script[a].op == "room_lock")
                    {
                        // room_lock locks room ind with val when val2 is 0 and unlocks it for any
                        // other val2.
                        if (script[a].val2 == 0) amc.so.rm.LockRoom(script[a].ind, script[a].val);
                        else amc.so.rm.UnlockRoom(script[a].ind, script[a].val);
                    }
                    else if (script[a].op == "end")
                        p.im.Add(new InternalMessager(2, 0, script));
                }
                #endregion
                #region SCRIPT SERIES: SKILL
                else if (script[a].str == "skill")
                {
                    if (script[a].op == "effect")
                    {
                        // effect passes ind and val to p.skill.AddEffect.
                        p.skill.AddEffect(script[a].ind, script[a].val);
                    }
                    else if (script[a].op == "bonus" && p.skill.sk[script[a].ind].unlocked)
                    {
                        // bonus runs script val of skill ind through a nested call with source -5,
                        // and only once the skill is unlocked; a locked skill matches none of the
                        // later tests, so the entry does nothing.
                        ApplyScripts(p.skill.sk[script[a].ind].script[script[a].val], -5);
                    }
                    else if (script[a].op == "exp+")
                    {
                        p.skill.sp[script[a].ind].EXP += script[a].val;
                    }
                    else if (script[a].op == "lvl+")
                    {
                        // lvl+ sets EXP to exp_next, which reaches the next level threshold, and
                        // then calls p.Regenerate.
                        p.skill.sp[script[a].ind].EXP = p.skill.sp[script[a].ind].exp_next;
                        p.Regenerate(0, false);
                    }
                    else if (script[a].op == "mult=")
                    {
                        // mult= stores val as exp_mult of skill track ind.
                        p.skill.sp[script[a].ind].exp_mult = script[a].val;
                    }
                    else if (script[a].op == "unlock")
                    {
                        p.skill.UnlockSkill(script[a].ind);
                    }
                }
                #endregion
                #region SCRIPT SERIES: BGEN
                else if (script[a].str == "bgen")
                {
                    if (script[a].op == "random")
                    {
                        // random randomizes the modifiers and then picks a random name for this
                        // actor.
                        mod.RandomizeModifiers();
                        RandomName();
                    }
                    else if (script[a].op == "name")
                    {
                        // name uses a random name when spom is empty, otherwise spom becomes
                        // com_title.
                        if (script[a].spom == "") RandomName(); else pers.com_title = script[a].spom;
                    }
                    else if (script[a].val2 == -2)
                    {
                        // val2 -2 sends colour and modifier changes to p; color= passes 0 and the
                        // mod forms pass 1 as the first argument, and mod- is mod+ with val
                        // negated.
                        if (script[a].op == "color=") p.SetBGenChange(0, script[a].ind, script[a].val);
                        else if (script[a].op == "mod=") p.SetBGenChange(1, script[a].ind, script[a].val);
                        else if (script[a].op == "mod+") p.AddBGenChange(1, script[a].ind, script[a].val);
                        else if (script[a].op == "mod-") p.AddBGenChange(1, script[a].ind, -script[a].val);
                    }
                    else
                    {
                        // Any other val2 names an entry of ac, with -1 meaning this actor's own
                        // index.
                        int person = script[a].val2;
                        if (person == -1) person = index;
                        if (script[a].op == "color=") ac[person].SetBGenChange(0, script[a].ind, script[a].val);
                        else if (script[a].op == "mod=") ac[person].SetBGenChange(1, script[a].ind, script[a].val);
                        else if (script[a].op == "mod+") ac[person].AddBGenChange(1, script[a].ind, script[a].val);
                        else if (script[a].op == "mod-") ac[person].AddBGenChange(1, script[a].ind, -script[a].val);
                    }
                }
                #endregion
                #region SCRIPT SERIES: RANDOM
                else if (script[a].str == "random")
                {
                    // Each form draws ra1.Next(val2) and sets, adds or subtracts it on stat val of
                    // this actor (ind -1) or of ac[ind]. The tests are separate ifs, but each
                    // pairs a different op with a different ind range, so at most one runs, and no
                    // SolveDepend follows.
                    if (script[a].op == "astat=" && script[a].ind == -1)
                        pers.si[script[a].val].Val = ra1.Next(script[a].val2);
                    if (script[a].op == "astat=" && script[a].ind > -1)
                        ac[script[a].ind].pers.si[script[a].val].Val = ra1.Next(script[a].val2);
                    if (script[a].op == "astat+" && script[a].ind == -1)
                        pers.si[script[a].val].Val += ra1.Next(script[a].val2);
                    if (script[a].op == "astat+" && script[a].ind > -1)
                        ac[script[a].ind].pers.si[script[a].val].Val += ra1.Next(script[a].val2);
                    if (script[a].op == "astat-" && script[a].ind == -1)
                        pers.si[script[a].val].Val -= ra1.Next(script[a].val2);
                    if (script[a].op == "astat-" && script[a].ind > -1)
                        ac[script[a].ind].pers.si[script[a].val].Val -= ra1.Next(script[a].val2);
                }
                #endregion
                #region SCRIPT SERIES: TEFFECT
                else if (script[a].str == "teffect")
                {
                    if (script[a].op == "mod_val")
                    {
                        // mod_val overwrites val of script entry val in effect ind with val2.
                        p.teffect.te[script[a].ind].script[script[a].val].val = script[a].val2;
                    }
                    else if (script[a].op == "job_id")
                    {
                        p.teffect.te[script[a].ind].job_id = script[a].val;
                    }
                    else if (script[a].op == "activate")
                    {
                        // activate passes ind, val and val2, while deactivate passes only ind and
                        // val2.
                        p.teffect.Activate(script[a].ind, script[a].val, script[a].val2);
                    }
                    else if (script[a].op == "deactivate")
                    {
                        p.teffect.Deactivate(script[a].ind, script[a].val2);
                    }
                    else if (script[a].op == "cnt+")
                    {
                        // cnt+ checks the counter list length first, so an ind past the end is
                        // ignored.
                        if (p.teffect.counter.Count > script[a].ind)
                            p.teffect.counter[script[a].ind] += script[a].val;
                    }
                }
                #endregion
                #region SCRIPT SERIES: STATUS
                else if (script[a].str == "status")
                {
                    if (script[a].op == "event")
                    {
                        // event runs CheckEvents on ind, and light hands the whole script list and
                        // this actor's index to p.AddLightSource.
                        CheckEvents(script[a].ind);
                    }
                    else if (script[a].op == "light")
                    {
                        p.AddLightSource(script, index);
                    }
                }
                #endregion
                #region SCRIPT SERIES: JOB
                else if (script[a].str == "job")
                {
                    if (script[a].op == "switch" && script[a].val == 0)
                    {
                        // switch with val 0 adds the job's pdef to p.job.disabled once only; val 1
                        // removes it if present; other val values do nothing.
                        if(!p.job.disabled.Contains(p.job.uj[script[a].ind].pdef)) p.job.disabled.Add(p.job.uj[script[a].ind].pdef);
                    }
                    else if (script[a].op == "switch" && script[a].val == 1)
                    {
                        if (p.job.disabled.Contains(p.job.uj[script[a].ind].pdef)) p.job.disabled.Remove(p.job.uj[script[a].ind].pdef);
                    }
                }
                #endregion
                #region SCRIPT SERIES: IMPERSONATE
                else if (script[a].str == "imperson")
                {
                    // start is refused while p.in_combat is set; otherwise it stores ind as the
                    // impersonated entry and restarts p's animation with its default stand and
                    // clothes. cancel resets impersonate to -1.
                    if (script[a].op == "start" && !p.in_combat)
                    {
                        p.impersonate = script[a].ind;
                        p.StartAnim(-2, p.def_stand, p.def_clothes, 0, 0);
                    }
                    else if (script[a].op == "cancel")
                    {
                        p.impersonate = -1;
                    }
                }
                #endregion
                #region SCRIPT SERIES: COMBAT
                else if (script[a].str == "combat")
                {
                    // cmode values: enemy 0, allyf 1, allys 2, neut 3, cancel -1. All except enemy
                    // also reset cai.state; the ally and neutral forms set occupied to the COMBAT
                    // lock, cancel releases it to -1, and only allyf calls GetCloseToP.
                    if (script[a].op == "enemy")
                    {
                        if (script[a].ind == -1) cai.cmode = 0; else ac[script[a].ind].cai.cmode = 0;
                    }
                    else if (script[a].op == "allyf")
                    {
                        if (script[a].ind == -1)
                        {
                            cai.cmode = 1; occupied = (int)ChannelLocks.COMBAT; cai.state = 0; cai.GetCloseToP();
                        }
                        else
                        {
                            ac[script[a].ind].cai.cmode = 1; ac[script[a].ind].occupied = (int)ChannelLocks.COMBAT; ac[script[a].ind].cai.state = 0; ac[script[a].ind].cai.GetCloseToP();
                        }
                    }
                    else if (script[a].op == "allys")
                    {
                        if (script[a].ind == -1)
                        {
                            cai.cmode = 2; occupied = (int)ChannelLocks.COMBAT; cai.state = 0;
                        }
                        else
                        {
                            ac[script[a].ind].cai.cmode = 2; ac[script[a].ind].occupied = (int)ChannelLocks.COMBAT; ac[script[a].ind].cai.state = 0;
                        }
                    }
                    else if (script[a].op == "neut")
                    {
                        if (script[a].ind == -1)
                        {
                            cai.cmode = 3; occupied = (int)ChannelLocks.COMBAT; cai.state = 0;
                        }
                        else
                        {
                            ac[script[a].ind].cai.cmode = 3; ac[script[a].ind].occupied = (int)ChannelLocks.COMBAT; ac[script[a].ind].cai.state = 0;
                        }
                    }
                    else if (script[a].op == "cancel")
                    {
                        if (script[a].ind == -1)
                        {
                            cai.cmode = -1; occupied = -1; cai.state = 0;
                        }
                        else
                        {
                            ac[script[a].ind].cai.cmode = -1; ac[script[a].ind].occupied = -1; ac[script[a].ind].cai.state = 0;
                        }
                    }
                    else if (script[a].op == "mp+" && script[a].ind == -2)
                    {
                        // For p (ind -2) mp+ and hp+ add to MP and HP without a cap in this code;
                        // for this actor or ac[ind] the value is raised and then capped at its
                        // maximum, for example hp 90, hp_max 100 and val 25 give 115, capped to
                        // 100.
                        p.cai.MP += script[a].val;
                    }
                    else if (script[a].op == "hp+" && script[a].ind == -2)
                    {
                        p.cai.HP += script[a].val;
                    }
                    else if (script[a].op == "mp+" && script[a].ind == -1)
                    {
                        cai.mp += script[a].val;
                        if (cai.mp > cai.mp_max)
                            cai.mp = cai.mp_max;
                    }
                    else if (script[a].op == "hp+" && script[a].ind == -1)
                    {
                        cai.hp += script[a].val;
                        if (cai.hp > cai.hp_max)
                            cai.hp = cai.hp_max;
                    }
                    else if (script[a].op == "mp+" && script[a].ind > -1)
                    {
                        ac[script[a].ind].cai.mp += script[a].val;
                        if (ac[script[a].ind].cai.mp > ac[script[a].ind].cai.mp_max)
                            ac[script[a].ind].cai.mp = ac[script[a].ind].cai.mp_max;
                    }
                    else if (script[a].op == "hp+" && script[a].ind > -1)
                    {
                        ac[script[a].ind].cai.hp += script[a].val;
                        if (ac[script[a].ind].cai.hp > ac[script[a].ind].cai.hp_max)
                            ac[script[a].ind].cai.hp = ac[script[a].ind].cai.hp_max;
                    }
                    else if (script[a].op == "unlock_summon")
                    {
                        // unlock_summon unlocks val in p.sum, and comp_max+ raises p.cai.com_base
                        // by val.
                        p.sum.Unlock(script[a].val);
                    }
                    else if (script[a].op == "comp_max+")
                    {
                        p.cai.com_base += script[a].val; 
                    }
                    else if (script[a].op == "stun")
                    {
                        // stun always addresses ac[ind]; it has no -1 form for this actor.
                        ac[script[a].ind].cai.Stun(script[a].val);
                    }
                    else if (script[a].op == "end")
                    {
                        // end takes p out of combat mode through p.CombatMode(false).
                        p.CombatMode(false);
                    }
                    else if (script[a].op.Contains("area"))
                    {
                        // Any op containing area that no earlier test matched is passed whole to
                        // AreaEffect, so a new combat op whose name contains area must be tested
                        // before this branch.
                        cai.AreaEffect(script[a]);
                    }
                    else if (script[a].op == "death")
                    {
                        p.im.Add(new InternalMessager(2, -1));
                    }
                    else if (script[a].op == "add_exp")
                    {
                        // add_exp gives val experience to every entry of ac whose clone_of equals
                        // that of ac[ind], ac[ind] included.
                        for (int ab = 0; ab < ac.Count; ab++)
                            if (ac[ab].clone_of == ac[script[a].ind].clone_of)
                                ac[ab].cai.AddExp(script[a].val);
                    }
                }
                #endregion
                #region SCRIPT SERIES: DUNGEON
                else if (script[a].str == "dung")
                {
                    if (script[a].op == "generate")
                    {
                        // A new gen_seed from ra1 is stored before OnInitMap so the generated map
                        // gets a fresh seed; the whole script list and this actor's index go to
                        // OnInitMap, and ret becomes 0.
                        amc.so.gen_seed = ra1.Next(100000000);
                        OnInitMap(-1, index, script, false, true, index);
                        ret = 0;
                    }
                    else if (script[a].op == "rename")
                    {
                        // rename sets site val of map ind to the spom text; rename and
                        // rs_cmactivate also set ret to 0.
                        gm.gmi[script[a].ind].site[script[a].val].name = script[a].spom;
                        ret = 0;
                    }
                    else if (script[a].op == "rs_cmactivate")
                    {
                        ActivateRSComponents(script[a].ind, script[a].val);
                        ret = 0;
                    }
                }
                #endregion
                #region SCRIPT SERIES: FLOATING MESSAGE
                else if (script[a].str == "fm")
                {
                    // Each fm entry adds one FloatingMsg built from op, this actor's index and
                    // ind, and sets ret to 0.
                    fm.Add(new FloatingMsg(script[a].op, index, script[a].ind));
                    ret = 0;
                }
                #endregion
                #region SCRIPT SERIES: COPY
                else if (script[a].str == "copy_rest")
                {
                    // copy_rest marks the start of an embedded script. gm_site clears the script
                    // of site val on map ind, raises script_change and copies the entries that
                    // follow, up to the next copy_rest entry or the end of the list.
                    if (script[a].op == "gm_site")
                    {
                        gm.gmi[script[a].ind].site[script[a].val].script.Clear();
                        gm.gmi[script[a].ind].site[script[a].val].script_change = true;
                        // Example: for [copy_rest gm_site, A, B, copy_rest, C], pom starts at 1
                        // and A and B are copied; the copy stops at index 3.
                        pom = a + 1;
                        while (pom < script.Count && script[pom].str != "copy_rest")
                        {
                            gm.gmi[script[a].ind].site[script[a].val].script.Add(new ScriptInfo(script[pom]));
                            pom++;
                        }
                    }
                    if (script[a].op == "dg_comp_sch")
                    {
                        // dg_comp_sch does the same copy into start_script of schedule val for
                        // every PLCMT_OBJ entry of ac whose bc_pdef equals ind, each receiving its
                        // own copies and script_changed set.
                        for (int ab = 0; ab < ac.Count; ab++)
                            if (ac[ab].type == (int)SystemPartType.PLCMT_OBJ && ac[ab].bc_pdef == script[a].ind)
                            {
                                ac[ab].aai.sch[script[a].val].start_script.Clear();
                                ac[ab].aai.sch[script[a].val].script_changed = true;
                                pom = a + 1;
                                while (pom < script.Count && script[pom].str != "copy_rest")
                                {
                                    ac[ab].aai.sch[script[a].val].start_script.Add(new ScriptInfo(script[pom]));
                                    pom++;
                                }
                            }
                    }

                    // Skips the copied entries so they are not run now: a stops on the entry
                    // before the next copy_rest, the loop's increment lands on that copy_rest
                    // entry, and it is read as a copy_rest command itself. In the example a moves
                    // from 0 to 2, so the next pass reads index 3.
                    while (a < script.Count - 1 && script[a + 1].str != "copy_rest")
                        a++;
                }
                #endregion
                #region SCRIPT SERIES: TIME
                else if (script[a].str == "time")
                {
                    // skip runs only when source is not 0, while conv_skip always runs; both pass
                    // ind to OnSkipTime and differ in its second argument.
                    if (script[a].op == "skip" && source != 0)
                    {
                        OnSkipTime(script[a].ind, false);
                    }
                    else if (script[a].op == "conv_skip")
                    {
                        OnSkipTime(script[a].ind, true);
                    }
                    else if (script[a].op == "day=")
                    {
                        // day= writes time.d directly without any other time change.
                        time.d = script[a].val;
                    }
                    else if (script[a].op == "period=")
                    {
                        // period= also moves the hour to six times the period: period 2 gives hour
                        // 12.
                        time.p = script[a].val; time.h = time.p * 6;
                    }
                    else if (script[a].op == "period+" && source != 0 && source != 1)
                    {
                        // With source 1 the amount is only stored in conv_per; sources other than
                        // 0 and 1 apply it at once through OnPeriodAdd; source 0 does neither.
                        OnPeriodAdd(script[a].val, true);
                    }
                    else if (script[a].op == "period+" && source == 1)
                    {
                        conv_per = script[a].val;
                    }
                }

                #endregion
                #region SCRIPT SERIES: IMPROVEMENT
                else if (script[a].str == "improv")
                {
                    if (script[a].op == "activate")
                    {
                        // Switching an improvement on or off is followed by the same steps in the
                        // same order: ApplyMapMods, PlayerInitBuilding on every SCN_OBJ entry of
                        // ac, then onResetCustomers.
                        amc.so.imp[script[a].ind].active = true;
                        amc.so.ApplyMapMods();
                        for (int ab = 0; ab < ac.Count; ab++)
                            if (ac[ab].type == (int)SystemPartType.SCN_OBJ)
                                ac[ab].PlayerInitBuilding();
                        onResetCustomers();
                    }
                    else if (script[a].op == "deactivate")
                    {
                        amc.so.imp[script[a].ind].active = false;
                        amc.so.ApplyMapMods();
                        for (int ab = 0; ab < ac.Count; ab++)
                            if (ac[ab].type == (int)SystemPartType.SCN_OBJ)
                                ac[ab].PlayerInitBuilding();
                        onResetCustomers();
                    }
                }
                #endregion
                #region SCRIPT SERIES: PARTY
                else if (script[a].str == "party")
                {
                    // With val2 -1 the party calls pass this actor's index as the actor argument;
                    // any other val2 is passed in its place. unsub_id passes -1 first and moves
                    // ind into the last argument.
                    if (script[a].op == "sub" && script[a].val2 == -1)
                    {
                        p.CheckParty(script[a].ind, script[a].val, index, true, script[a].spom);
                    }
                    else if (script[a].op == "unsub" && script[a].val2 == -1)
                    {
                        p.UnsubParty(script[a].ind, script[a].val, index, -1);
                    }
                    else if (script[a].op == "unsub_id" && script[a].val2 == -1)
                    {
                        p.UnsubParty(-1, script[a].val, index, script[a].ind);
                    }
                    else if (script[a].op == "sub" && script[a].val2 != -1)
                    {
                        p.CheckParty(script[a].ind, script[a].val, script[a].val2, true, script[a].spom);
                    }
                    else if (script[a].op == "unsub" && script[a].val2 != -1)
                    {
                        p.UnsubParty(script[a].ind, script[a].val, script[a].val2, -1);
                    }
                    else if (script[a].op == "unsub_id" && script[a].val2 != -1)
                    {
                        p.UnsubParty(-1, script[a].val, script[a].val2, script[a].ind);
                    }
                    else if (script[a].op == "fill_close")
                    {
                        // fill_close passes ind, val and spom to p.FillClose.
                        p.FillClose(script[a].ind, script[a].val, script[a].spom);
                    }
                    else if (script[a].op == "activate")
                    {
                        // activate and deactivate set sch_active on party ind and then call
                        // FullParty on it.
                        p.party[script[a].ind].sch_active = true;
                        p.FullParty(script[a].ind, true);
                    }
                    else if (script[a].op == "deactivate")
                    {
                        p.party[script[a].ind].sch_active = false;
                        p.FullParty(script[a].ind, true);
                    }
                    else if (script[a].op == "unlock_ticket" && script[a].val != -1)
                    {
                        // Ticket val of party ind is unlocked; val -1 unlocks every ticket of that
                        // party, and lock_ticket mirrors both forms.
                        p.party[script[a].ind].ticket[script[a].val].available = true;
                    }
                    else if (script[a].op == "unlock_ticket" && script[a].val == -1)
                        for (int b = 0; b < p.party[script[a].ind].ticket.Count; b++)
                            p.party[script[a].ind].ticket[b].available = true;
                    else if (script[a].op == "lock_ticket" && script[a].val != -1)
                    {
                        p.party[script[a].ind].ticket[script[a].val].available = false;
                    }
                    else if (script[a].op == "lock_ticket" && script[a].val == -1)
                        for (int b = 0; b < p.party[script[a].ind].ticket.Count; b++)
                            p.party[script[a].ind].ticket[b].available = false;
                    else if (script[a].op == "cancel")
                    {
                        // cancel passes ind as the party argument, cancel_id passes it as the
                        // second argument with -1 first; the last argument is true only when val
                        // is 0.
                        p.CancelParty(script[a].ind, -1, true, script[a].val == 0);
                    }
                    else if (script[a].op == "cancel_id")
                    {
                        p.CancelParty(-1, script[a].ind, true, script[a].val == 0);
                    }
                    else if (script[a].op == "countdown")
                    {
                        // countdown writes val into the countdown of party ind.
                        p.party[script[a].ind].countdown = script[a].val;
                    }
                }
                #endregion
                #region SCRIPT SERIES: SCENE
                else if (script[a].str == "scene")
                {
                    if (script[a].op == "is_scored")
                    {
                        // is_scored stores val as aspot.res_multip.
                        aspot.res_multip = script[a].val;
                    }
                    else if (script[a].op == "score+")
                    {
                        aspot.score += script[a].val;
                    }
                    else if (script[a].op == "score-")
                    {
                        // score- clamps at zero: score 3 and val 5 give -2, which becomes 0.
                        aspot.score -= script[a].val; if (aspot.score < 0) aspot.score = 0;
                    }
                    else if (script[a].op == "param_def")
                    {
                        // param_def appends one parameter and one name, then fills them from stat
                        // val of this actor (ind -1), of p (ind -2) or of ac[ind]; any other ind
                        // leaves the values added here. A non-empty spom replaces the stat's
                        // display name.
                        aspot.param.Add(0);
                        aspot.par_name.Add("");

                        if (script[a].ind == -1)
                        {
                            // The stat value is cast to int when stored, so the fractional part is
                            // dropped.
                            aspot.param[aspot.param.Count - 1] = (int)pers.si[script[a].val].Val;
                            aspot.par_name[aspot.par_name.Count - 1] = pers.si[script[a].val].disp_name;
                        }
                        if (script[a].ind == -2)
                        {
                            aspot.param[aspot.param.Count - 1] = (int)p.si[script[a].val].Val;
                            aspot.par_name[aspot.par_name.Count - 1] = p.si[script[a].val].disp_name;
                        }
                        if (script[a].ind >= 0)
                        {
                            aspot.param[aspot.param.Count - 1] = (int)ac[script[a].ind].pers.si[script[a].val].Val;
                            aspot.par_name[aspot.par_name.Count - 1] = ac[script[a].ind].pers.si[script[a].val].disp_name;
                        }

                        if (script[a].spom != "") aspot.par_name[aspot.par_name.Count - 1] = script[a].spom;
                    }
                    else if (script[a].op == "param+" && script[a].ind < aspot.param.Count)
                    {
                        // param+ and param- only check that ind is below the parameter count;
                        // param- clamps the result at 0.
                        aspot.param[script[a].ind] += script[a].val;
                    }
                    else if (script[a].op == "param-" && script[a].ind < aspot.param.Count)
                    {
                        aspot.param[script[a].ind] -= script[a].val; if (aspot.param[script[a].ind] < 0) aspot.param[script[a].ind] = 0;
                    }
                    else if (script[a].op == "set_part")
                    {
                        // set_part passes ind, val and spom to SetPartner.
                        SetPartner(script[a].ind, script[a].val, script[a].spom);
                    }
                    else if (script[a].op == "set_rank")
                    {
                        // set_rank looks for the entry of ac that shares clone_org with the one at
                        // ac_org of actor val in spot ind and has clone_rank val2; the scan does
                        // not stop, so the last match wins.
                        pom = -1;
                        for (int ab = 0; ab < ac.Count; ab++)
                            if (ac[ab].clone_org == ac[spot2[script[a].ind].actor[script[a].val].ac_org].clone_org &&
                                ac[ab].clone_rank == script[a].val2)
                                pom = ab;

                        // With no match pom stays -1 and the spot keeps its current actor.
                        if (pom != -1)
                        {
                            spot2[script[a].ind].actor[script[a].val].ac_ind = pom;
                            spot2[script[a].ind].actor[script[a].val].changed = true;
                        }
                    }
                    else if (script[a].op == "fill_spot")
                    {
                        // fill_spot passes ind and val to FillSpot.
                        FillSpot(script[a].ind, script[a].val);
                    }
                }
                #endregion
                #region SCRIPT SERIES: SOUND
                else if (script[a].str == "sound")
                {
                    // play hands spom to onPlaySound with -11, and stop calls the same routine
                    // with an empty name.
                    if (script[a].op == "play")
                        onPlaySound(script[a].spom, -11, true);
                    if (script[a].op == "stop")
                        onPlaySound("", -11, true);
                }
                #endregion
                #region SCRIPT SERIES: DUEL
                else if (script[a].str == "duel")
                {
                    if (script[a].op == "set_fighter")
                    {
                        // set_fighter uses ret to hold the fighter index (ind, or this actor's
                        // index when -1), so the method returns that index unless a later entry
                        // overwrites ret.
                        ret = script[a].ind;
                        if (ret == -1) ret = index;
                        p.duel.p[script[a].val].asel = ret;
                    }
                    else if (script[a].op == "gen_fighter")
                    {
                        // gen_fighter runs GenDuelFighter with val on this actor or on ac[ind].
                        if (script[a].ind == -1) GenDuelFighter(script[a].val);
                        else ac[script[a].ind].GenDuelFighter(script[a].val);
                    }
                    else if (script[a].op == "start")
                    {
                        // start passes ind to p.InitDuel.
                        p.InitDuel(script[a].ind);
                    }
                    else if (script[a].op == "armor+")
                    {
                        // armor+ adds val to armor slot ind of this actor's own dval.
                        dval.armor[script[a].ind] += script[a].val;
                    }
                    else if (script[a].op == "mspeed")
                    {
                        // mspeed takes val in thousandths: val 250 adds 0.25 to move_speed.
                        dval.move_speed += (float)script[a].val / 1000f;
                    }
                    else if (script[a].op == "reset_fighter")
                    {
                        // reset_fighter puts -1 back into the asel of duel fighter ind.
                        p.duel.p[script[a].ind].asel = -1;
                    }
                    else if (script[a].op == "reset_dead")
                    {
                        // reset_dead clears is_dead on this actor for ind -1 and on ac[ind]
                        // otherwise.
                        if (script[a].ind == -1) dval.is_dead = false;
                        else ac[script[a].ind].dval.is_dead = false;
                    }
                }
                #endregion
                #region SCRIPT SERIES: TOPIC
                else if (script[a].str == "topic")
                {
                    if (script[a].op == "add" && script[a].ind != -1)
                    {
                        // The caller recorded is val2, or this actor's index when val2 is -1.
                        pom = script[a].val2; if (pom == -1) pom = index;
                        // The topic's add_script is used twice: first as the condition passed to
                        // CheckScripts, then, if that passes and the caller has been added, as the
                        // script applied with source -1.
                        if (CheckScripts(ac[script[a].ind].topic[script[a].val].add_script, false, 44))
                        {
                            ac[script[a].ind].topic[script[a].val].Add(pom);
                            ApplyScripts(ac[script[a].ind].topic[script[a].val].add_script, -1);
                        }
                    }
                    else if (script[a].op == "add" && script[a].ind == -1)
                    {
                        pom = script[a].val2; if (pom == -1) pom = index;
                        if (CheckScripts(topic[script[a].val].add_script, false, 44))
                        {
                            topic[script[a].val].Add(pom);
                            ApplyScripts(topic[script[a].val].add_script, -1);
                        }
                    }
                    else if (script[a].op == "use" && script[a].ind != -1)
                    {
                        // use follows the same pattern with use_script: the condition is tested,
                        // Use is called, and the same list is then applied with source -1.
                        if (CheckScripts(ac[script[a].ind].topic[script[a].val].use_script, false, 45))
                        {
                            ac[script[a].ind].topic[script[a].val].Use();
                            ApplyScripts(ac[script[a].ind].topic[script[a].val].use_script, -1);
                        }
                    }
                    else if (script[a].op == "use" && script[a].ind == -1)
                    {
                        if (CheckScripts(topic[script[a].val].use_script, false, 45))
                        {
                            topic[script[a].val].Use();
                            ApplyScripts(topic[script[a].val].use_script, -1);
                        }
                    }
                    else if (script[a].op == "clear" && script[a].ind != -1)
                    {
                        // clear empties the caller list of every topic of the target.
                        for (int ab = 0; ab < ac[script[a].ind].topic.Count; ab++)
                            ac[script[a].ind].topic[ab].caller.Clear();
                    }
                    else if (script[a].op == "clear" && script[a].ind == -1)
                    {
                        for (int ab = 0; ab < topic.Count; ab++)
                            topic[ab].caller.Clear();
                    }
                    else if (script[a].op == "cit_fix" && script[a].ind != -1)
                    {
                        // fix_cit takes cit_ind of the first recorded caller of topic val; with no
                        // callers fix_cit keeps its previous value.
                        if (ac[script[a].ind].topic[script[a].val].caller.Count > 0)
                        fix_cit = ac[ac[script[a].ind].topic[script[a].val].caller[0]].cit_ind;
                    }
                    else if (script[a].op == "cit_fix" && script[a].ind == -1)
                    {
                        if (topic[script[a].val].caller.Count > 0)
                            fix_cit = ac[topic[script[a].val].caller[0]].cit_ind;
                    }
                }
                #endregion
                else if (script[a].str == "textfilter")
                {
                    // Each textfilter entry adds its op and spom as a pair to p.tfilter.
                    p.tfilter.Add(script[a].op, script[a].spom);
                }
                #region SCRIPT SERIES: TALENT
                else if (script[a].str == "talent")
                {
                    // show clears the hidden flag of talent ind on this actor (val2 -1) or on
                    // ac[val2].
                    if (script[a].op == "show" && script[a].val2 == -1)
                    {
                        talent[script[a].ind].hidden = false;
                    }
                    else if (script[a].op == "show" && script[a].val2 != -1)
                    {
                        ac[script[a].val2].talent[script[a].ind].hidden = false;
                    }
                    else if (script[a].op == "apply" && script[a].val2 == -1)
                    {
                        // apply runs script val of talent ind with source -1, and only while IsOn
                        // returns true for that talent.
                        if (talent[script[a].ind].IsOn())
                            ApplyScripts(talent[script[a].ind].script[script[a].val], -1);
                    }
                    else if (script[a].op == "apply" && script[a].val2 != -1)
                    {
                        if (ac[script[a].val2].talent[script[a].ind].IsOn())
                            ApplyScripts(ac[script[a].val2].talent[script[a].ind].script[script[a].val], -1);
                    }                    
                }
                #endregion
            }

            // ret keeps the value of the last entry that set it, or -1 if none did.
            return ret;
        }
    }
}
