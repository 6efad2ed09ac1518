/*
 * Runs a scripted "spot" activity: one performer actor, optional other actors and the player act
 * out a sequence of spot items, while an on-screen panel shows option buttons, a score and up to
 * two named parameters. RunSpot prepares actors and the player, picks the control type and builds
 * the first options; after that, ControlSpots advances timed items, FindOptSel turns mouse input
 * into StartItem calls or an exit, and FinishSpot releases everyone and advances the game clock.
 * The panel's text slots, the option list il and the fields running, asch, sitem and ctype are
 * shared by all of these methods, so InitDisplay must run before any method that touches
 * spot_disp.td. SaveProgress and LoadProgress keep this state across saves in a fixed field order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.DirectX.Direct3D;
using DirXObjects;
using System.Drawing;

namespace RPGView
{
    /// <summary>
    /// Holds the state of at most one running spot; running is the performer's position in ac, or
    /// -1 when no spot is under control.
    /// </summary>
    public class SpotControl
    {
        public int sind; // active spot index
        public int sitem; // active spot item index
        public int asch; // active spot schedule index
        public int score; // points gathered during spot
        public int opt_cnt; // amount of options triggered
        public PlayerInfo p = new PlayerInfo();
        public List<ActorInfo> ac = new List<ActorInfo>();
        /// <summary>
        /// Set only when the player takes part in the spot; GetOptions, StartItem and FindOptSel
        /// index ac with it, so they need it to be 0 or more.
        /// </summary>
        public int running = -1; // running spot activity
        public int timer = -1; // time count of spot activity (-1 is not running)
        public bool restart = false; // whether to restart spot playback from the beginning
        public bool disp_visible = false; // should display be visible
        /// <summary>
        /// 0 means timed playback driven by ControlSpots, 1 means the option menu, 2 means the
        /// conversation screen and -1 means forced controls without a message box.
        /// </summary>
        public int ctype = 0; // spot control display type
        /// <summary>
        /// Options shown in the first eight text slots; an option's position in this list is also
        /// its on-screen row.
        /// </summary>
        List<SpotIteOption> il = new List<SpotIteOption>(); // list of spot items
        /// <summary>
        /// Every ite_ind of an option the player clicked, in click order; cleared when a menu spot
        /// starts.
        /// </summary>
        List<int> ite_selected = new List<int>();
        int isel = -1; // selected spot option
        public DirXObjects.DirXDisplay spot_disp = new DirXObjects.DirXDisplay();
        /// <summary>
        /// Click cooldown: DrawCom counts it down by one per call, and FindOptSel accepts a click
        /// only at 0 and then resets it to 10.
        /// </summary>
        public int delay = 0;
        /// <summary>
        /// param and par_name are parallel lists, so entry i of one belongs to entry i of the
        /// other; both are saved and cleared together.
        /// </summary>
        public List<int> param = new List<int>(); // paramater
        public List<string> par_name = new List<string>(); // paramater name
        Random ra1 = new Random();
        public TimeClock time = new TimeClock();
        /// <summary>
        /// -1 hides the score block in UpdateDisp; FinishSpot posts a result message only when it
        /// is above 0.
        /// </summary>
        public int res_multip = 0; // score result multiplier

        /// <summary>
        /// Scratch list reused by RunSpot for candidate clones and by AddFM for actor indices; its
        /// contents mean nothing between calls.
        /// </summary>
        List<int> lpom = new List<int>();

        public SpotControl()
        {
        }

        public SpotControl(PlayerInfo np, List<ActorInfo> nac)
        {
            // Keeps the caller's player and actor list rather than the defaults built by the field
            // initialisers, so indices passed to later methods refer to these objects.
            p = np;
            ac = nac;
        }

        /// <summary>
        /// Creates the panel at the right edge of a screen w pixels wide (x from w-250 to w-5). The
        /// order of td adds fixes the indices used elsewhere: 0-7 option rows, 8 score value, 9 and
        /// 10 parameter values, 11 score label, 12 and 13 parameter names, 14 and 15 the two hint
        /// lines at the bottom.
        /// </summary>
        public void InitDisplay(Device device, int w)
        {
            spot_disp.dr.Add(new DisplayRectangle(device, w - 250, 5, w - 5, 365, 0.4f, ""));
            spot_disp.dr[0].SetColor(device, 200, 85, 80, 80);
            // Row k sits at y = 100 + 25k, the same spacing FindOptSel uses to turn a mouse y into
            // a row.
            for (int k = 0; k < 8; k++) spot_disp.td.Add(new TextData(device, "Option " + k + "___________________", w - 210, 100 + k * 25, new Font("Calibri", 14, FontStyle.Italic), Color.FromArgb(190, 180, 170)));
            spot_disp.td.Add(new TextData(device, "000", w - 100, 20, new Font("Calibri", 20, FontStyle.Regular), Color.FromArgb(240, 220, 200)));
            spot_disp.td.Add(new TextData(device, "000", w - 175, 60, new Font("Calibri", 12, FontStyle.Regular), Color.FromArgb(240, 220, 200)));
            spot_disp.td.Add(new TextData(device, "000", w - 70, 60, new Font("Calibri", 12, FontStyle.Regular), Color.FromArgb(240, 220, 200)));
            spot_disp.td.Add(new TextData(device, "SCORE    ", w - 190, 20, new Font("Calibri", 20, FontStyle.Regular), Color.FromArgb(240, 220, 200)));
                spot_disp.td.Add(new TextData(device, "param0   ", w - 230, 60, new Font("Calibri", 12, FontStyle.Regular), Color.FromArgb(240, 220, 200)));
                spot_disp.td.Add(new TextData(device, "param1   ", w - 110, 60, new Font("Calibri", 12, FontStyle.Regular), Color.FromArgb(240, 220, 200)));
            spot_disp.td.Add(new TextData(device, "                            ", w - 230, 310, new Font("Calibri", 10, FontStyle.Regular), Color.FromArgb(240, 220, 200)));
            spot_disp.td.Add(new TextData(device, "                            ", w - 230, 332, new Font("Calibri", 10, FontStyle.Regular), Color.FromArgb(240, 220, 200)));
        }

        /// <summary>
        /// Writes the state in the exact order LoadProgress reads it back; adding or moving a field
        /// in one method without the other corrupts every later value in the stream.
        /// </summary>
        public void SaveProgress(System.IO.BinaryWriter w)
        {
            // While a spot runs, the performer's own index field is written here instead of its
            // list position; -1 is written as is.
            if (running >= 0)
                w.Write(ac[running].index);
            else w.Write(running);
            w.Write(timer);
            w.Write(restart);
            w.Write(disp_visible);
            w.Write(ctype);
            w.Write(res_multip);

            w.Write(sind);
            w.Write(sitem);
            w.Write(asch);
            w.Write(delay);
            w.Write(score);
            w.Write(opt_cnt);
            w.Write(param.Count);
            for (int a = 0; a < param.Count; a++)
            {
                w.Write(param[a]);
                w.Write(par_name[a]);
            }
            w.Write(ite_selected.Count);
            for (int a = 0; a < ite_selected.Count; a++)
                w.Write(ite_selected[a]);
            // Each option writes its own fixed-size record, see SpotIteOption.Save.
            w.Write(il.Count);
            for (int a = 0; a < il.Count; a++)
                il[a].Save(w);
            // Fixed filler values: LoadProgress reads these six ints and three bools and discards
            // them, so their count and types must stay in step.
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(66666);
            w.Write(false);
            w.Write(false);
            w.Write(false);
        }

        public void LoadProgress(System.IO.BinaryReader r)
        {
            // Reads whatever SaveProgress wrote in the first slot straight into running.
            running = r.ReadInt32();
            timer = r.ReadInt32();
            restart = r.ReadBoolean();
            disp_visible = r.ReadBoolean();
            ctype = r.ReadInt32();
            res_multip = r.ReadInt32();

            sind = r.ReadInt32();
            sitem = r.ReadInt32();
            asch = r.ReadInt32();
            delay = r.ReadInt32();
            score = r.ReadInt32();
            opt_cnt = r.ReadInt32();
            int len = r.ReadInt32();
            // Lists are cleared first so a load never appends to options or parameters left from
            // an earlier spot.
            param.Clear();
            par_name.Clear();
            for (int a = 0; a < len; a++)
            {
                param.Add(r.ReadInt32());
                par_name.Add(r.ReadString());
            }
            len = r.ReadInt32();
            ite_selected.Clear();
            for (int a = 0; a < len; a++)
                ite_selected.Add(r.ReadInt32());
            len = r.ReadInt32();
            il.Clear();
            for (int a = 0; a < len; a++)
                il.Add(new SpotIteOption(r));
            // Skips the filler block written at the end of SaveProgress.
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadBoolean();
            r.ReadBoolean();
            r.ReadBoolean();
            // Refreshes the panel text from the loaded options, score and parameters; visibility
            // comes from the loaded disp_visible.
            UpdateDisp();
        }

        /// <summary>
        /// Called once per frame by the render loop; besides drawing it is the only place in this
        /// class where delay is counted down.
        /// </summary>
        public void DrawCom(Device device)
        {
            if (disp_visible)
                spot_disp.Draw(device);
            if (delay > 0) delay--;
        }

        // pre-start spot, give it important statistics
        public void RunSpot(int ac_id, int sind, int sitem, int asch, int src)
        {
            int ppp, ii;
            // The spot is taken from the performer's own list, and every change below to its type,
            // act_sd and actor slots is made on that shared object.
            Spot2Info s = ac[ac_id].spot2[sind];
            this.sind = sind;
            this.sitem = sitem;
            this.asch = asch;
            bool player = false;
            bool pom;
            bool pom_org = true;

            // Spot type is derived from asch: -1 gives 1 (conversation), -2 gives 2, any other
            // value gives 0.
            s.type = 0;
            if (asch == -1) s.type = 1;
            if (asch == -2) s.type = 2;

            s.act_sd = sitem;
            // Starting animation phase of the chosen item; an item index past the end of sd falls
            // back to phase 0.
            if (sitem < s.sd.Count) ppp = s.sd[sitem].phase; else ppp = 0;
            // A slot holding -2 stands for the player, which later decides whether running is set.
            for (int a = 0; a < s.actor.Count; a++) if (s.actor[a].ac_ind == -2) player = true;
            // When slot 0 holds a different actor from the same clone_org as the performer, and
            // the performer is in no slot, the performer takes slot 0 so it acts its own part.
            if (s.actor[0].ac_ind >= 0 && s.actor[0].ac_ind != ac_id && ac[s.actor[0].ac_ind].clone_org == ac[ac_id].clone_org) // check if player actor is actually copy of performer
            {
                pom = true;
                for (int b = 0; b < s.actor.Count; b++) if (s.actor[b].ac_ind == ac_id) pom = false;
                if (pom) s.actor[0].ac_ind = ac_id;
            }

            // turn off activity scripts of all actors
            for (int a = 0; a < ac.Count; a++) if (ac[a].sync_to == ac_id) // actor is part of this performance
                {
                    timer = -1; ac[a].spot_act = -1; ac[a].occupied = -1; ac[a].sync_to = -1; ac[a].asch = -1;
                    ac[a].SelectSchedule(true);
                }

            // Only for spots without the player: actors in slots 1 and up that are clones
            // (clone_of not -1) get new random modifiers, so each run looks different.
            for (int a = 1; a < s.actor.Count; a++) if (!player && s.actor[a].ac_ind >= 0 && s.actor[a].ac_ind != ac_id &&
                    ac[s.actor[a].ac_ind].clone_of != -1) // randomize other actors if not player running performance
                    {
                        ac[s.actor[a].ac_ind].mod.RandomizeModifiers();

                    }

            // A slot that repeats an actor already used in an earlier slot is replaced by a random
            // free NPC with the same clone_of. Example: slots [7, 12, 12] with free clones 15 and
            // 18 of actor 12 give slot 2 either 15 or 18; with no free clone left the duplicate
            // stays.
            for (int a = 1; a < s.actor.Count; a++) if (s.actor[a].ac_ind >= 0) // choosing alternative actor if already occupied
                {
                    pom = false;
                    for (int b = 0; b < a; b++) if (s.actor[a].ac_ind == s.actor[b].ac_ind) pom = true;
                    if (pom)
                    {
                        lpom.Clear();
                        for (int b = 0; b < ac.Count; b++) if (ac[b].type == (int)SystemPartType.NPC && ac[b].clone_of == ac[s.actor[a].ac_ind].clone_of &&
                            b != s.actor[a].ac_ind && ac[b].occupied == -1) // basically looking for clone objects of this actor
                                lpom.Add(b);
                        // Drops candidates that already fill an earlier slot, so one actor is
                        // never picked twice.
                        for (int b = 0; b < a; b++)
                        {
                            for (int c = 0; c < lpom.Count; c++) if (s.actor[b].ac_ind == lpom[c])
                                {
                                    lpom.RemoveAt(c); c--;
                                }
                        }
                        if (lpom.Count > 0) s.actor[a].ac_ind = lpom[ra1.Next(lpom.Count)];
                    }
                }

            for (int a = 0; a < s.actor.Count; a++) // running animations and giving default stats
            {
                ii = s.actor[a].ac_ind;
                if (ii > -1)
                {
                    // Every actor in the spot is marked occupied and active, placed at the
                    // performer's component and started on the spot animation with the item's
                    // phase.
                    ac[ii].highlight = false; ac[ii].occupied = 0; ac[ii].active = true;
                    ac[ii].amc.comp_target = ac[ac_id].amc.comp_target;
                    ac[ii].amc.EnterComponent(-1);
                    ac[ii].StartAnim(ac_id, sind, -1, ppp, 6);

                    if (ii != ac_id) // this is not performer, sync with performer
                    {
                        ac[ii].sync_to = ac_id; ac[ii].spot_act = -2;
                        // At most one non-performer actor takes over the performer's fixed
                        // citizen, and only when the schedule's org_comp is not -3 and the
                        // citizen's actor is of the same clone_of; pom_org stops any further
                        // handover.
                        if (asch > -1 && ac[ac_id].aai.sch[asch].org_comp != -3) // citizen is performer, not prisoner
                            if (ac[ac_id].fix_cit > -1 && pom_org && ac[p.job.cit[ac[ac_id].fix_cit].ac_ind].clone_of == ac[ii].clone_of)
                            {
                                p.job.CitizenToActor(ac[ac_id].fix_cit, ii, false);
                                pom_org = false;
                            }
                        // An actor now following this performer can no longer lead others, so
                        // anyone synced to it is released.
                        for (int c = 0; c < ac.Count; c++) if (ac[c].sync_to == ii)
                            {
                                ac[c].sync_to = -1; ac[c].occupied = -1; ac[c].spot_act = -1;
                            }
                    }

                    // When the player impersonates this actor, the player is moved to the same
                    // component and locked for the spot's type.
                    if (ii == p.impersonate) // player actor
                    {
                        player = true;
                        p.amc.comp_target = ac[ac_id].amc.comp_target;
                        p.amc.EnterComponent(-1);
                        p.LockPlayer(s.type, ac_id, false, true, 4);
                    }
                }

                // Slot -2: the player itself performs, with its own animation start and a short
                // movement lock.
                if (ii == -2) // player performs this spot
                {
                    // doing stuff for setting position of player after locking
                    p.amc.comp_target = ac[ac_id].amc.comp_target;
                    p.amc.EnterComponent(-1);
                    p.StartAnim(ac_id, sind, -1, ppp, 19);
                    
                    p.LockPlayer(s.type, ac_id, false, true, 4);
                    player = true;
                    p.move_disable_timer = 10;
                }
            }

            // X-ray setting comes from the chosen item, or -1 when the item index is past the end
            // of sd.
            if (sitem < s.sd.Count) ac[ac_id].xray = s.sd[sitem].x_ray; else ac[ac_id].xray = -1;
            ac[ac_id].spot_act = sind;

            // Only spots with the player get a running performer and a timer, so ControlSpots and
            // the option menu do nothing for spots without the player.
            if (player)
            {
                running = ac_id; timer = 0; AddFM(sitem);
            }
            ctype = 0;
            // The control type checks below run in order and later ones win: the option menu (1)
            // replaces forced controls (-1), and a conversation spot (type 1) always ends as 2.
            if (asch > -1 && ac[ac_id].ForcingPlayer() && ac[ac_id].aai.sch[asch].anim_control == 0) ctype = -1; // forcing controls without message box

            // Menu spot: score, parameters and the multiplier are reset, then the scripts of
            // buttons whose next_sitem is -1 run once up front, before any option is shown.
            if (asch > -1 && ac[ac_id].ForcingPlayer() && ac[ac_id].aai.sch[asch].but_info.Count > 0)
            {
                res_multip = -1; score = 0; param.Clear(); par_name.Clear();
                for (int a = 0; a < ac[ac_id].aai.sch[asch].but_info.Count; a++) if (ac[ac_id].aai.sch[asch].but_info[a].next_sitem == -1)
                        ac[ac_id].ApplyScripts(ac[ac_id].aai.sch[asch].but_info[a].script, -1);

                // With res_multip at -1 the score block stays hidden unless those scripts set it
                // again.
                UpdateDisp();
                ctype = 1; ite_selected.Clear();
                GetOptions(-1);
            }

            if (s.type == 1) ctype = 2; // conversation screen

            // Runs one timing step right away; because timer is still 0 here, no timed item starts
            // in this call.
            ControlSpots(); // check if there is something to run when starting

            opt_cnt = 1; // at least one option was seen
        }

        /// <summary>
        /// Rebuilds il for the menu from the schedule's buttons; does nothing unless ctype is 1.
        /// conv above -4 picks buttons that list the current sitem in req_sitem; conv of -4 or
        /// below picks buttons that list that conv value, so such values work as branch ids.
        /// </summary>
        public void GetOptions(int conv)
        {
            if (ctype == 1)
            {
                bool dis;
                if (ac[running].aai.sch[asch].but_info.Count > 0)
                {
                    // il is only rebuilt when the schedule has buttons; otherwise the old list is
                    // kept and only filtered again.
                    il.Clear();
                    // A button that fails the mode-14 script check is left out completely; mode 13
                    // below only greys out.
                    for (int a = 0; a < ac[running].aai.sch[asch].but_info.Count; a++) if (ac[running].CheckScripts(ac[running].aai.sch[asch].but_info[a].script, true, 14))
                        {
                            if (conv > -4 && ac[running].aai.sch[asch].but_info[a].req_sitem.Contains(sitem)) // no conversation, next spot item
                            {
                                il.Add(new SpotIteOption(ac[running].aai.sch[asch].but_info[a], a));
                            }
                            if (conv <= -4 && ac[running].aai.sch[asch].but_info[a].req_sitem.Contains(conv)) // conversation bounch, branch inside
                            {
                                il.Add(new SpotIteOption(ac[running].aai.sch[asch].but_info[a], a));
                            }
                        }
                    
                }

                // Second pass over the built list: failing the mode-13 check disables an option; a
                // "scene opt 1" line disables it when its target item is the current one; a "scene
                // opt 2" line removes the option once it is disabled.
                for (int f = 0; f < il.Count; f++)
                {
                    List<ScriptInfo> scr = ac[running].aai.sch[asch].but_info[il[f].butt_ind].script;
                    dis = false;                    
                    if (il[f].butt_ind >= 0 && !ac[running].CheckScripts(scr, false, 13)) il[f].enabled = false;
                    for (int a = 0; a < scr.Count; a++)
                    {
                        if (scr[a].str == "scene" && scr[a].op == "opt" && scr[a].val == 1) // option disabled after used once
                            if (il[f].start == sitem) il[f].enabled = false;
                        if (scr[a].str == "scene" && scr[a].op == "opt" && scr[a].val == 2) // option enabled only when disabled by something else
                            if (!il[f].enabled) dis = true;
                    }

                    if (dis)
                    {
                        // Stepping f back keeps the next option from being skipped after the
                        // removal.
                        il.RemoveAt(f); f--;
                    }
                }
                // Shows the panel every time the menu is rebuilt, even when il ends up empty.
                UpdateDisp(); disp_visible = true;
            }
            
        }

        /// <summary>
        /// Copies il and the score state into the text slots; rows past the end of il are blanked,
        /// and disabled options are drawn in the reddish colour.
        /// </summary>
        public void UpdateDisp()
        {
            for (int a = 0; a < 8; a++)
            {
                if (a < il.Count)
                {
                    spot_disp.td[a].text = il[a].text;
                    spot_disp.td[a].color = Color.FromArgb(190, 180, 170);
                    if (a < il.Count && !il[a].enabled)
                        spot_disp.td[a].color = Color.FromArgb(210, 160, 150);
                }
                else spot_disp.td[a].text = "";
            }
            // Shows slots 8-13 with the score and up to two parameters (value in 9 or 10, name in
            // 12 or 13); parameters past the second are not shown here.
            if (res_multip > -1)
            {
                for (int a = 8; a <= 13; a++) spot_disp.td[a].visible = true;
                spot_disp.td[8].text = score.ToString();
                spot_disp.td[11].text = "SCORE"; spot_disp.td[9].text = ""; spot_disp.td[10].text = ""; spot_disp.td[12].text = ""; spot_disp.td[13].text = "";
                if (param.Count > 0)
                {
                    spot_disp.td[9].text = param[0].ToString();
                    spot_disp.td[12].text = par_name[0];
                }
                if (param.Count > 1)
                {
                    spot_disp.td[10].text = param[1].ToString();
                    spot_disp.td[13].text = par_name[1];
                }
            }
            else
            {
                // With the score block hidden only slot 11 stays visible, as a "CONTROL" label.
                for (int a = 8; a <= 13; a++) spot_disp.td[a].visible = false;
                spot_disp.td[11].text = "  CONTROL";
                spot_disp.td[11].visible = true;
            }
        }

        /// <summary>
        /// Handles hover and click on the option rows; x is not used, so in_box must already say
        /// the pointer is inside the panel.
        /// </summary>
        public void FindOptSel(int x, int y, bool lmouse, bool in_box)
        {
            int pom;
            double ppp;
            string kk = "";
            // Row from the mouse y: y = 160 gives (160-100)/25 = 2. Integer division rounds toward
            // zero, so y from 76 to 99 would also give 0, which the y < 100 check rules out.
            isel = (y - 100) / 25;
            if (y < 100 || isel < 0 || isel > il.Count - 1) isel = -1;
            if (!in_box) isel = -1;
            // All rows are reset to normal or disabled colour first, so only the row under the
            // mouse is highlighted.
            for (int a = 0; a < 8; a++)
            {
                spot_disp.td[a].color = Color.FromArgb(190, 180, 170);
                if (a < il.Count && !il[a].enabled)
                    spot_disp.td[a].color = Color.FromArgb(210, 160, 150);
            }
            // Enabled row: slot 14 previews its score and parameter effect and slot 15 is cleared.
            if (isel != -1 && il[isel].enabled)
            {
                spot_disp.td[isel].color = Color.FromArgb(240, 220, 200);
                spot_disp.td[14].text = ""; spot_disp.td[14].color = Color.FromArgb(240, 220, 200); spot_disp.td[15].text = "";
                if (il[isel].butt_ind >= 0)
                    spot_disp.td[14].text = IlText(ac[running].aai.sch[asch].but_info[il[isel].butt_ind].script);
                if (lmouse && delay == 0)
                {
                    // The value of start chooses the action: 0 or more plays that spot item, -2
                    // ends the spot, -3 returns to the base options, -4 and below open that
                    // conversation branch.
                    ite_selected.Add(il[isel].ite_ind);
                    if (il[isel].start > -1) StartItem(il[isel].start, isel);
                    else if (il[isel].start == -2) // exit, spot ended, resolve all things to finish spot
                    {
                        // Sets the clock to the start time of the schedule entry that follows the
                        // one whose ind equals asch, reading the list the timer mode selects.
                        // Example: entries with ind [3, 5, 8] and asch 5 give entry 2; with no
                        // match entry 0 is used.
                        if (time.per_active)
                        {
                            pom = 0;
                            for (int a = 1; a < ac[running].adsch.Count; a++)
                                if (ac[running].adsch[a - 1].ind == asch) pom = a;
                            time.h = ac[running].adsch[pom].time_h;
                            time.m = ac[running].adsch[pom].time_m;
                        }
                        else
                        {
                            pom = 0;
                            for (int a = 1; a < ac[running].dsch.Count; a++)
                                if (ac[running].dsch[a - 1].ind == asch) pom = a;
                            time.h = ac[running].dsch[pom].time_h;
                            time.m = ac[running].dsch[pom].time_m;
                        }

                        // player got some skill exp for doing activity
                        for (int a = 0; a < p.skill.sp.Count; a++)
                        {
                            for (int b = 0; b < p.skill.sp[a].src_exp.Count; b++) if (p.skill.sp[a].src_exp[b] == 1)
                                {
                                    // Base gain is 5 plus the actor's stat scaled by a percentage:
                                    // stat Val 40 with src_val2 50 gives 5 + 40 * 0.5 = 25; an
                                    // index below 0 uses 5 + 20.
                                    if (p.skill.sp[a].src_val1[b] >= 0 && p.skill.sp[a].src_val1[b] < ac[running].pers.si.Count)
                                        ppp = 5 + (ac[running].pers.si[p.skill.sp[a].src_val1[b]].Val * (p.skill.sp[a].src_val2[b] / 100.0));
                                    else ppp = 5 + 20; // stat skill times modifier computation + static value
                                    // Activity type 0 gives nothing; type t scales by 0.75 + 0.25
                                    // * (t - 1), so type 3 turns 25 into 25 * 1.25 = 31.25.
                                    if (ac[running].aai.sch[asch].atype == 0) ppp = 0; else
                                        ppp = ppp * (0.75 + 0.25 * (ac[running].aai.sch[asch].atype - 1));
                                    // Gain is added only when src_val1 is below the number of the
                                    // actor's stats.
                                    if (p.skill.sp[a].src_val1[b] < ac[running].pers.si.Count)
                                        p.skill.sp[a].EXP += ppp;
                                }
                        }
                        // Ends the spot with type 0, so the performer keeps its current schedule
                        // and only the other actors pick new ones.
                        FinishSpot(running, sind, 0, 0);
                    }
                    else if (il[isel].start == -3) // back
                        GetOptions(-1); // simple back to options again
                    else if (il[isel].start <= -4) // options are rebuilt depending on conv value
                        GetOptions(il[isel].start);
                    // Any accepted click on an enabled row starts the 10-call cooldown that
                    // DrawCom counts down.
                    delay = 10;
                }
            }
            else if (isel != -1 && !il[isel].enabled)
            {
                spot_disp.td[14].text = "";
                if (il[isel].butt_ind >= 0)
                {
                    List<ScriptInfo> si = ac[running].aai.sch[asch].but_info[il[isel].butt_ind].script;
                    spot_disp.td[14].text = IlText(si);
                    spot_disp.td[14].color = Color.FromArgb(210, 160, 150);
                    spot_disp.td[15].color = Color.FromArgb(210, 160, 150);
                    kk = "";
                    for (int a = 0; a < si.Count; a++)
                    {
                        // Requirements listed, comma-separated: items not held when val2 is above
                        // 0, skills not unlocked, actor stat checks aimed at any actor (-1) or the
                        // performer, and player stat changes by + or -. Example: "Item: Rope ,
                        // Skill: Climbing ".
                        if (si[a].str == "item" && si[a].op == "have" && si[a].val2 > 0 && !p.item.ItemCheck(si[a].ind, si[a].val, 1, true, true))
                        {
                            if (kk != "") kk = kk + ", ";
                            kk = kk + "Item: " + p.item.ic[si[a].ind].it[si[a].val].name + " ";
                        }
                        if (si[a].str == "skill" && si[a].op == "unlocked" && !p.skill.sk[si[a].ind].unlocked)
                        {
                            if (kk != "") kk = kk + ", ";
                            kk = kk + "Skill: " + p.skill.sk[si[a].ind].disp_name + " ";
                        }
                        if (si[a].str == "astat" && (si[a].val2 == -1 || si[a].val2 == running))
                        {
                            if (kk != "") kk = kk + ", ";
                            kk = kk + ac[running].pers.si[si[a].ind].disp_name + " " + si[a].op + " " + si[a].val;
                        }
                        if (si[a].str == "pstat" && (si[a].op == "+" || si[a].op == "-"))
                        {
                            if (kk != "") kk = kk + ", ";
                            kk = kk + p.si[si[a].ind].disp_name + " " + si[a].op + " " + si[a].val;
                        }
                    }
                    spot_disp.td[15].text = kk;
                }
            }
        }

        // builds description of score and parameter changes done by option script
        public string IlText(List<ScriptInfo> script)
        {
            // Totals the "scene" score and parameter changes of a script, including those in bonus
            // scripts of unlocked skills, into one line of text.
            string txt = "";
            int sc = 0;
            // One change counter per parameter, indexed by the script's ind, so ind has to stay
            // below param.Count.
            List<int> pc = new List<int>();
            for (int a = 0; a < param.Count; a++) pc.Add(0);
            for (int a = 0; a < script.Count; a++)
            {
                if (script[a].str == "scene" && script[a].op == "score+") sc += script[a].val;
                if (script[a].str == "scene" && script[a].op == "score-") sc -= script[a].val;
                if (script[a].str == "scene" && script[a].op == "param+") pc[script[a].ind] += script[a].val;
                if (script[a].str == "scene" && script[a].op == "param-") pc[script[a].ind] -= script[a].val;
                if (script[a].str == "skill" && script[a].op == "bonus" && p.skill.sk[script[a].ind].unlocked) // bonus from unlocked skill
                {
                    var bs = p.skill.sk[script[a].ind].script[script[a].val];
                    for (int b = 0; b < bs.Count; b++)
                    {
                        if (bs[b].str == "scene" && bs[b].op == "score+") sc += bs[b].val;
                        if (bs[b].str == "scene" && bs[b].op == "score-") sc -= bs[b].val;
                        if (bs[b].str == "scene" && bs[b].op == "param+") pc[bs[b].ind] += bs[b].val;
                        if (bs[b].str == "scene" && bs[b].op == "param-") pc[bs[b].ind] -= bs[b].val;
                    }
                }
            }
            // Only a net score gain is shown: score+ 5 and score- 2 give "Score +3 ", while a net
            // loss or zero adds nothing.
            if (sc > 0) txt = txt + "Score +" + sc + " ";
            for (int a = 0; a < pc.Count; a++) if (pc[a] != 0)
                {
                    if (txt != "") txt = txt + ", ";
                    // Each parameter with a non-zero net change is shown by name with its sign as
                    // produced by int formatting, for example "Energy -4 ".
                    txt = txt + par_name[a] + " " + pc[a] + " ";
                }
            return txt;
        }

        /// <summary>
        /// One timing step of playback: every item whose ntime equals the current timer starts,
        /// then timer grows by one. Since timer &gt; 0 is required, an item with ntime 0 never
        /// starts here.
        /// </summary>
        public void ControlSpots()
        {
            if (running != -1 && timer > -1 && ctype == 0) // ctype = 1 is MENU option selection
            {
                for (int a = 0; a < ac[running].spot2[ac[running].spot_act].sd.Count; a++) if (ac[running].spot2[ac[running].spot_act].sd[a].ntime == timer && timer > 0)
                    {
                        StartItem(a, -1);
                    }
                timer++;
            }
        }

        /// <summary>
        /// Makes item the active spot item: updates the shared spot object, changes the animation
        /// phase unless the item's phase is -1, posts the item's text and marks the playback for a
        /// restart.
        /// </summary>
        public void StartItem(int item, int isel)
        {
            int ppp, pp2;
            Spot2Info s = ac[running].spot2[ac[running].spot_act];
            ac[running].spot2[ac[running].spot_act].act_sd = item;
            if (s.sd[item].phase != -1)
                ac[running].Act_Anim.ChangePhase(s.sd[item].phase, 0);
            AddFM(item);
            restart = true;
            ac[running].xray = s.sd[item].x_ray;
            sitem = item;

            // isel is the clicked row in il, or -1 when the item was started by time; only a click
            // applies the button's script and its follow-up message.
            if (isel != -1)
            {
                ButtonInfo bi = ac[running].aai.sch[asch].but_info[il[isel].butt_ind];
                ac[running].ApplyScripts(bi.script, -1);
                if (bi.fmsg != -1)
                {
                    ac[running].plist.Clear();
                    // The follow-up message is chosen at random among the conversation texts whose
                    // scripts pass, and that text's own script runs too.
                    for (int a = 0; a < ac[running].aai.con[bi.fmsg].ct.Count; a++) if (ac[running].CheckScripts(ac[running].aai.con[bi.fmsg].ct[a].script, false, 4))
                        {
                            ac[running].plist.Add(a);
                        }
                    if (ac[running].plist.Count > 0)
                    {
                        ppp = ra1.Next(ac[running].plist.Count);
                        ac[running].ApplyScripts(ac[running].aai.con[bi.fmsg].ct[ac[running].plist[ppp]].script, -1);
                        pp2 = ac[running].aai.con[bi.fmsg].speaker;
                        // Speaker -1 means the performer and -2 becomes -1; any other value is
                        // passed on as is.
                        if (pp2 == -1) pp2 = running;
                        if (pp2 == -2) pp2 = -1;
                        ac[running].fm.Add(new FloatingMsg(ac[running].FormatText(ac[running].aai.con[bi.fmsg].ct[ac[running].plist[ppp]].text, 5), pp2, 1));
                    }
                }
                    
            }
            // Counts shown steps; FinishSpot turns the total into minutes on the clock.
            opt_cnt++;
            // Rebuilds the base options for the new sitem; this has no effect unless ctype is 1.
            GetOptions(-1);
        }

        /// <summary>
        /// Posts a random floating text of spot item spi over the speaker chosen by that text's
        /// speak value; does nothing when spi or running is below 0.
        /// </summary>
        public void AddFM(int spi)
        {
            if (spi > -1 && running > -1)
            {
                lpom.Clear();
                int ii, txt; Spot2Info s;
                s = ac[running].spot2[ac[running].spot_act];
                // Collects the indices of real actors (0 or more) in slot order, which is the
                // numbering speak values 2 to 4 use.
                for (int a = 0; a < s.actor.Count; a++) if (s.actor[a].ac_ind >= 0) lpom.Add(s.actor[a].ac_ind);
                txt = -1;
                if (spi < s.sd.Count)
                    if (s.sd[spi].txt.Count > 0) txt = ra1.Next(s.sd[spi].txt.Count);
                if (txt != -1)
                {
                    ii = ac[running].index;
                    // Speak value a from 2 to 4 chooses the a-th collected actor. Example: actors
                    // [5, 9, 12] and speak 3 give lpom[2] = 12; if fewer than a actors exist the
                    // speaker stays the performer.
                    for (int a = 2; a <= 4; a++) if (s.sd[spi].speak[txt] == a && lpom.Count >= a) ii = lpom[a - 1];
                    // Speak 0 passes -1 as the speaker; other values not matched above keep the
                    // performer.
                    if (s.sd[spi].speak[txt] == 0) ii = -1;
                    ac[running].fm.Add(new FloatingMsg(s.sd[spi].txt[txt], ii, 0));
                }
            }
        }

        // this finishes spot and does some checks if all actors end and command control back to main spot script
        public void FinishSpot(int ac_id, int ind, int type, int src)
        {
            int ii = 0;
            // ind -2 comes from a synced actor, so the call is redirected to the actor it follows
            // and that actor's active spot.
            if (ind == -2) // this command was started by actor
            {
                ac_id = ac[ac_id].sync_to;
                ind = ac[ac_id].spot_act;
            }
            // An out-of-range index skips all release work; only the player's idea list is still
            // cleared.
            if (ind >= 0 && ind < ac[ac_id].spot2.Count)
            {
                int ppp;
                Spot2Info s = ac[ac_id].spot2[ind];
                // ppp keeps the performer whose schedule is picked again at the end, because
                // running is reset just below.
                if (running > -1)
                {
                    ac[running].xray = -1; ppp = running;
                }
                else ppp = ac_id;
                running = -1; s.act_sd = type;
                for (int c = 0; c < s.actor.Count; c++) if (s.actor[c].ac_ind == -2) p.FreePlayer(0);
                for (int a = 0; a < s.actor.Count; a++) // we need to stop all synced actors
                {
                    ii = s.actor[a].ac_ind;
                    if (ii > -1)
                    {
                        timer = -1; ac[ii].spot_act = -1; ac[ii].occupied = -1; ac[ii].sync_to = -1;
                        if (type == 1)
                        {
                            ac[ii].asch = -1; ac[ii].SelectSchedule(true);
                        }
                        // Non-performers always lose their schedule slot; the performer does so
                        // only when type is 1.
                        if (ii != ac_id) // this is not performer
                        {
                            ac[ii].asch = -1; ac[ii].SelectSchedule(true);
                        }

                        if (ii == p.impersonate) // player actor
                        {
                            p.FreePlayer(0);
                        }
                    }
                }
                // If the player is still occupied, act_ended is cleared so the player does not
                // free itself later.
                if (p.occupied != -1) p.act_ended = false; // player did not exit peacefully, so it will not free itself
                p.move_disable_timer = 10;

                if (ctype == 1 && res_multip > 0)
                {
                    p.im.Add(new InternalMessager(4, ac_id));
                }

                disp_visible = false;
                if (ctype == 1)
                {
                    // Each step shown costs five minutes of game time: opt_cnt 3 adds 15 minutes,
                    // and new_minute is set so the clock update runs.
                    time.m = time.m + opt_cnt * 5; time.new_minute = true;
                    ac[ppp].SelectSchedule(false); // player is actor
                }
            }
            p.idea.Clear();

        }
    }

    /// <summary>
    /// One row of the option menu: display text, the action code in start, and the button it came
    /// from. Option rows are saved with a fixed-size record.
    /// </summary>
    public class SpotIteOption
    {
        public string text; // text for item
        public string txt_id = "";
        /// <summary>
        /// 0 or more plays that spot item, -2 exits, -3 goes back to the base options, -4 and below
        /// pick a conversation branch; FindOptSel reads this code.
        /// </summary>
        public int start = -1; // index of next sitem for start
        /// <summary>
        /// Position of the source button in the schedule's but_info; -1 for options built from
        /// plain text.
        /// </summary>
        public int butt_ind = -1; // index of option button
        public int ite_ind = -1;
        public int opt = 0;
        public bool enabled = true; // disabled option when false

        /// <summary>
        /// Copies the button's name, target item and id; butt_ind lets later code reach the
        /// button's script.
        /// </summary>
        public SpotIteOption(ButtonInfo bi, int butt_ind)
        {
            text = bi.name;
            start = bi.next_sitem;
            txt_id = bi.id;
            this.butt_ind = butt_ind;
            
        }

        /// <summary>
        /// Text-only option with no button, so butt_ind stays -1 and FindOptSel shows no effect
        /// preview for it.
        /// </summary>
        public SpotIteOption(string text, int next)
        {
            this.text = text; start = next;
        }

        public SpotIteOption(System.IO.BinaryReader r)
        {
            Load(r);
        }

        /// <summary>
        /// Writes a record in the exact order Load reads it, followed by six filler ints; txt_id is
        /// not part of the record, so a loaded option keeps its empty default.
        /// </summary>
        public void Save(System.IO.BinaryWriter w)
        {
            w.Write(text);
            w.Write(start);
            w.Write(butt_ind);
            w.Write(ite_ind);
            w.Write(opt);
            w.Write(enabled);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
        }

        /// <summary>
        /// Mirrors Save field by field and discards the six filler ints.
        /// </summary>
        public void Load(System.IO.BinaryReader r)
        {
            text = r.ReadString();
            start = r.ReadInt32();
            butt_ind = r.ReadInt32();
            ite_ind = r.ReadInt32();
            opt = r.ReadInt32();
            enabled = r.ReadBoolean();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
        }
    }
}
