/*
 * Holds one actor's behaviour data: schedules, conversations, interactions, events and start
 * scripts. LoadData fills these lists from a definition stream. SaveProgress and LoadProgress then
 * write and restore runtime state on top of those lists, so LoadData must run first. Progress
 * records are matched to the loaded lists by position, and the script blocks also by name. Any
 * record that finds no counterpart is still read into a throwaway object so the stream stays
 * aligned. When atype is above zero, the progress layout also carries changed script lists.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RPGView
{
    public class ActorAI
    {
        public List<ScheduleInfo> sch = new List<ScheduleInfo>();
        public List<ConversationInfo> con = new List<ConversationInfo>();
        public List<InteractionInfo> ite = new List<InteractionInfo>();
        public List<AcEventInfo> eve = new List<AcEventInfo>();
        public List<ScriptInfo> start_script = new List<ScriptInfo>();
        Random ra1;
        /// <summary>
        /// A Random built from the same seed yields the same sequence, so the generator is
        /// repeatable per seed.
        /// </summary>
        public ActorAI(int seed)
        {
            ra1 = new Random(seed);
        }
        /// <summary>
        /// Empties the nested lists of each schedule, conversation and interaction, then the outer
        /// lists and start_script.
        /// </summary>
        public void Dispose()
        {
            for (int a = 0; a < sch.Count; a++)
            {
                sch[a].start_script.Clear();
                sch[a].end_script.Clear();
                sch[a].insert_script.Clear();
                sch[a].but_info.Clear();
                sch[a].conv_ind.Clear();
                sch[a].next_item.Clear();
                sch[a].eve_ind.Clear();
                sch[a].anim.Clear();
            }
            sch.Clear();
            for (int a = 0; a < con.Count; a++)
            {
                con[a].inter.Clear();
                con[a].script.Clear();
                con[a].ct.Clear();
            }
            con.Clear();
            for (int a = 0; a < ite.Count; a++)
            {
                ite[a].start_itm.Clear();
                ite[a].script.Clear();
                ite[a].sound.Clear();
            }
            ite.Clear();
            start_script.Clear();
        }
        
        /// <summary>
        /// The layout is as follows. First come per-schedule state records. Then, only when atype
        /// &gt; 0, four named script blocks: schedule start scripts, schedule insert scripts,
        /// conversation scripts and interaction scripts. After that come the event primed flags,
        /// the conversation shown flags, and a tail of five zero ints and three false bools.
        /// LoadProgress must be given the same atype, or it will misread everything after the first
        /// block.
        /// </summary>
        public void SaveProgress(BinaryWriter w, int atype)
        {
            //save current data first
            w.Write(sch.Count);
            // Each schedule record is timer, comp, org_comp, seen, then three zero ints.
            // LoadProgress reads exactly this shape.
            for (int a = 0; a < sch.Count; a++)
            {
                w.Write(sch[a].timer);
                w.Write(sch[a].comp);
                w.Write(sch[a].org_comp);
                w.Write(sch[a].seen);
                w.Write(0);
                w.Write(0);
                w.Write(0);
            }
            if (atype > 0)
            {
                w.Write(sch.Count);
                for (int a = 0; a < sch.Count; a++)
                {
                    w.Write(sch[a].name);
                    // A -1 in place of a count means "unchanged; keep the loaded data". A changed
                    // but empty list writes 0, which the loader turns into an empty list.
                    if (!sch[a].script_changed) w.Write(-1);
                    else
                    {
                        w.Write(sch[a].start_script.Count);
                        for (int b = 0; b < sch[a].start_script.Count; b++) sch[a].start_script[b].SaveProgress(w);
                    }
                }
                // The insert scripts use the same script_changed flag as the start scripts, so
                // both lists are saved together or neither is.
                w.Write(sch.Count);
                for (int a = 0; a < sch.Count; a++)
                {
                    w.Write(sch[a].name);
                    if (!sch[a].script_changed) w.Write(-1);
                    else
                    {
                        w.Write(sch[a].insert_script.Count);
                        for (int b = 0; b < sch[a].insert_script.Count; b++) sch[a].insert_script[b].SaveProgress(w);
                    }
                }
                w.Write(con.Count);
                for (int a = 0; a < con.Count; a++)
                {
                    w.Write(con[a].name);
                    if (!con[a].script_changed) w.Write(-1);
                    else
                    {
                        w.Write(con[a].script.Count);
                        for (int b = 0; b < con[a].script.Count; b++) con[a].script[b].SaveProgress(w);
                    }
                }
                w.Write(ite.Count);
                for (int a = 0; a < ite.Count; a++)
                {
                    w.Write(ite[a].name);
                    if (!ite[a].script_changed) w.Write(-1);
                    else
                    {
                        w.Write(ite[a].script.Count);
                        for (int b = 0; b < ite[a].script.Count; b++) ite[a].script[b].SaveProgress(w);
                    }
                }
            }
            // Each of the next two blocks is a count followed by one bool per entry.
            w.Write(eve.Count);
            for (int a = 0; a < eve.Count; a++) w.Write(eve[a].primed);
            w.Write(con.Count);
            for (int a = 0; a < con.Count; a++) w.Write(con[a].shown);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(false);
            w.Write(false);
            w.Write(false);
        }
        /// <summary>
        /// The loader tolerates a saved count that differs from the current lists. Extra saved
        /// entries are read and dropped; current entries beyond the saved count keep their values.
        /// </summary>
        public void LoadProgress(BinaryReader r, int atype)
        {
            int cc = r.ReadInt32(), len; string nn;
            for (int a = 0; a < cc; a++)
            {
                if (a < sch.Count)
                {
                    sch[a].timer = r.ReadInt32();
                    // Saved comp and org_comp are applied only when org_comp <= 0. For example, if
                    // LoadData gave a schedule an org_comp of 3, the saved pair is read and
                    // discarded so the loaded value stays.
                    if (sch[a].org_comp <= 0)
                    {
                        sch[a].comp = r.ReadInt32();
                        sch[a].org_comp = r.ReadInt32();
                    }
                    else
                    {
                        r.ReadInt32();
                        r.ReadInt32();
                    }
                    sch[a].seen = r.ReadBoolean();
                    r.ReadInt32(); r.ReadInt32(); r.ReadInt32();
                }
                else
                {
                    // This mirrors the record shape (timer, comp, org_comp, seen, three reserved
                    // ints) so the stream stays aligned.
                    r.ReadInt32(); r.ReadInt32(); r.ReadInt32(); r.ReadBoolean();
                    r.ReadInt32(); r.ReadInt32(); r.ReadInt32();
                }
            }
            if (atype > 0)
            {
                cc = r.ReadInt32();
                for (int a = 0; a < cc; a++)
                {
                    nn = r.ReadString();
                    // A saved block is applied only if the schedule at the same index has the same
                    // name. A renamed or reordered schedule therefore keeps its loaded scripts.
                    if (a < sch.Count && nn == sch[a].name)
                    {
                        len = r.ReadInt32();
                        // A length of -1 marks an unchanged list. Any other length replaces the
                        // list and sets script_changed, so the next save writes the list again.
                        if (len > -1)
                        {
                            sch[a].script_changed = true;
                            sch[a].start_script.Clear();
                            for (int b = 0; b < len; b++)
                            {
                                sch[a].start_script.Add(new ScriptInfo());
                                sch[a].start_script[b].LoadProgress(r);
                            }
                        }
                    }
                    else
                    {
                        // With no matching schedule, the count and scripts must still be consumed
                        // so the following blocks start at the right place.
                        len = r.ReadInt32();
                        if (len > -1)
                        {
                            for (int b = 0; b < len; b++)
                            {
                                new ScriptInfo().LoadProgress(r);
                            }
                        }
                    }
                }
                cc = r.ReadInt32();
                for (int a = 0; a < cc; a++)
                {
                    nn = r.ReadString();
                    if (a < sch.Count && nn == sch[a].name)
                    {
                        len = r.ReadInt32();
                        if (len > -1)
                        {
                            sch[a].script_changed = true;
                            sch[a].insert_script.Clear();
                            for (int b = 0; b < len; b++)
                            {
                                sch[a].insert_script.Add(new ScriptInfo());
                                sch[a].insert_script[b].LoadProgress(r);
                            }
                        }
                    }
                    else
                    {
                        len = r.ReadInt32();
                        if (len > -1)
                        {
                            for (int b = 0; b < len; b++)
                            {
                                new ScriptInfo().LoadProgress(r);
                            }
                        }
                    }
                }
                // Conversation scripts follow the same name-matched, -1-flagged scheme as the
                // schedule blocks.
                cc = r.ReadInt32();
                for (int a = 0; a < cc; a++)
                {
                    nn = r.ReadString();
                    if (a < con.Count && nn == con[a].name)
                    {
                        len = r.ReadInt32();
                        if (len > -1)
                        {
                            con[a].script_changed = true;
                            con[a].script.Clear();
                            for (int b = 0; b < len; b++)
                            {
                                con[a].script.Add(new ScriptInfo());
                                con[a].script[b].LoadProgress(r);
                            }
                        }
                    }
                    else
                    {
                        len = r.ReadInt32();
                        if (len > -1)
                        {
                            for (int b = 0; b < len; b++)
                            {
                                new ScriptInfo().LoadProgress(r);
                            }
                        }
                    }
                }
                // Interaction scripts follow the same name-matched, -1-flagged scheme.
                cc = r.ReadInt32();
                for (int a = 0; a < cc; a++)
                {
                    nn = r.ReadString();
                    if (a < ite.Count && nn == ite[a].name)
                    {
                        len = r.ReadInt32();
                        if (len > -1)
                        {
                            ite[a].script_changed = true;
                            ite[a].script.Clear();
                            for (int b = 0; b < len; b++)
                            {
                                ite[a].script.Add(new ScriptInfo());
                                ite[a].script[b].LoadProgress(r);
                            }
                        }
                    }
                    else
                    {
                        len = r.ReadInt32();
                        if (len > -1)
                        {
                            for (int b = 0; b < len; b++)
                            {
                                new ScriptInfo().LoadProgress(r);
                            }
                        }
                    }
                }
            }
            // Events are matched by position only; bools beyond eve.Count are read and ignored.
            cc = r.ReadInt32();
            for (int a = 0; a < cc; a++)
            {
                if (a < eve.Count) eve[a].primed = r.ReadBoolean();
                else r.ReadBoolean();
            }
            cc = r.ReadInt32();
            for (int a = 0; a < cc; a++)
            {
                if (a < con.Count) con[a].shown = r.ReadBoolean();
                else r.ReadBoolean();
            }
            // These match the reserved tail that SaveProgress writes.
            r.ReadInt32(); r.ReadInt32(); r.ReadInt32(); r.ReadInt32(); r.ReadInt32();
            r.ReadBoolean(); r.ReadBoolean(); r.ReadBoolean();
        }
        /// <summary>
        /// Reads schedules, conversations, interactions and events in that order, each as a count
        /// followed by its entries. Existing contents are replaced.
        /// </summary>
        public void LoadData(BinaryReader r)
        {
            int cc= r.ReadInt32();
            sch.Clear();
            for (int a = 0; a < cc; a++)
            {
                sch.Add(new ScheduleInfo());
                sch[a].Load(r);
            }
            cc = r.ReadInt32();
            con.Clear();
            for (int a = 0; a < cc; a++)
            {
                con.Add(new ConversationInfo());
                con[a].Load(r);
            }
            cc = r.ReadInt32();
            ite.Clear();
            for (int a = 0; a < cc; a++)
            {
                ite.Add(new InteractionInfo());
                ite[a].Load(r);
            }
            cc = r.ReadInt32();
            eve.Clear();
            for (int a = 0; a < cc; a++)
            {
                eve.Add(new AcEventInfo());
                eve[a].Load(r);
            }
        }
    }
}
