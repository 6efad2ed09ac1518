/*
 * Runs a travel screen over a set of global maps. LoadGM reads the map files and the player marker
 * model, and Act_Gmi picks the active map (map 0 when global_ind is -1). Hovering with
 * MousePosition selects a site and fills the disp.td text entries. A click runs Travel, which
 * sizes the trip in ticks, rolls at most one random encounter and starts a 100 ms timer. Each tick
 * advances a local clock and moves the player marker from the start toward the destination, until
 * arrival or a halfway encounter sets travel_completed. A later click or escape then applies
 * scripts and sets global_ind to -1. The remaining classes read and write fixed binary layouts for
 * map files, save progress, animations and schedules, and Projectile moves and draws shots and
 * effects.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using DirXObjects;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace RPGView
{
    #region Class GlobalMapControl

    /// <summary>
    /// Keeps every loaded map plus the hover, trip and encounter state for the active one. Act_Gmi
    /// is looked up again on each access, so a change to global_ind takes effect at once for
    /// drawing, hovering and ticking.
    /// </summary>
    public class GlobalMapControl
    {
        /// <summary>
        /// The code writes text to disp.td[0] up to disp.td[5] (ShowDescrText uses indexes 1 to 5),
        /// so that list must hold at least six entries when long descriptions are shown.
        /// </summary>
        public DirXDisplay disp;
        public List<GlobalMapInfo> gmi = new List<GlobalMapInfo>();
        /// <summary>
        /// Index into gmi of the active map. Leaving the screen sets it back to -1, and Act_Gmi
        /// then falls back to gmi[0].
        /// </summary>
        public int global_ind = -1;
        public int action = 0;
        /// <summary>
        /// Site index of the current trip's target. It is -1 before a trip and after an encounter,
        /// which keeps the arrival branch in timer1_Tick and the destination scripts from running.
        /// </summary>
        public int travel_dest;
        /// <summary>
        /// Tick count of the whole trip. It is the divisor when placing the marker and sets the
        /// halfway point at which an encounter fires.
        /// </summary>
        public int time_travel_total;
        public TimeClock time = new TimeClock();
        public Timer timer1 = new Timer();
        /// <summary>
        /// Ticks left in the trip. Zero means no trip is running, and both hovering and clicking
        /// check for that.
        /// </summary>
        public int time_left = 0;
        /// <summary>
        /// Set on arrival or when an encounter fires. MouseClick and EscapeMap then finish the
        /// visit instead of starting a new trip.
        /// </summary>
        public bool travel_completed = false;
        public bool can_close = true;

        private Device device;
        private int sel_reg = -1;
        /// <summary>
        /// Index of the site under the cursor. It is -1 when no site is hit or when the hit site is
        /// the player's current location.
        /// </summary>
        private int sel_city = -1;
        /// <summary>
        /// Encounter chosen by Travel for the running trip, or -1 for none. It is cleared when a
        /// question encounter is ignored or disabled.
        /// </summary>
        private int sel_ren = -1;

        private DirXModel player = new DirXModel();
        /// <summary>
        /// Last translation given to Draw, kept so timer ticks can redraw with the same offset.
        /// </summary>
        private Vector3 ptrans = new Vector3(0, 0, 0);
        private Vector3 travel_start = new Vector3(0, 0, 0);
        /// <summary>
        /// Minutes and hours accumulated during the trip, added to time only when the trip ends or
        /// an encounter fires.
        /// </summary>
        private float loc_m;
        private float loc_h;

        public PlayerInfo p = new PlayerInfo();
        public Random ra1 = new Random();
        public List<int> ren_list = new List<int>();

        public event InitMapHandler OnInitMap;
        public event PeriodAddHandler OnPeriodAdd;

        /// <summary>
        /// Number of dots shown after "Traveling". It cycles 0 to 5 so the text animates.
        /// </summary>
        private int tcnt = 0;

        public GlobalMapControl()
        {
            // Each tick uses up one unit of time_left, so a 35-tick trip lasts about 3.5 seconds.
            // The timer stays off until Travel turns it on.
            timer1.Interval = 100;
            timer1.Tick += new EventHandler(timer1_Tick);
            timer1.Enabled = false;

            disp = new DirXDisplay();
        }

        /// <summary>
        /// Clears the per-visit trip and hover state before the screen is shown. It does not change
        /// global_ind or the marker position.
        /// </summary>
        public void ShowMap()
        {
            travel_completed = false;
            time_left = 0;
            sel_city = -1;
            travel_dest = -1;
        }

        /// <summary>
        /// Needs the device that LoadGM stores. The map, every shown site and the player marker all
        /// get the same (10.6, 0, -35.1) offset on top of trans, so they stay aligned. Site angles
        /// are in degrees, converted with 3.14159/180, and are applied in the order X, Y, Z before
        /// the translation.
        /// </summary>
        public void Draw(Vector3 trans)
        {
            ptrans = trans;
            device.Transform.World = Matrix.Translation(trans + new Vector3(10.6f, 0, -35.1f));
            Act_Gmi.mod.Draw(-1); // Draw world mod

            for (int a = 0; a < Act_Gmi.site.Count; a++)
                if (Act_Gmi.site[a].show_locked || Act_Gmi.site[a].available)
                {
                    device.Transform.World = Matrix.RotationX((Act_Gmi.site[a].rx) / 180f * 3.14159f) * 
                        Matrix.RotationY((Act_Gmi.site[a].ry) / 180f * 3.14159f) * 
                        Matrix.RotationZ((Act_Gmi.site[a].rz) / 180f * 3.14159f) * 
                        Matrix.Translation(trans + Act_Gmi.site[a].p + new Vector3(10.6f, 0, -35.1f));
                    Act_Gmi.site[a].mod.Draw(-1);
                }
            device.Transform.World = Matrix.Translation(trans + Act_Gmi.ppos + new Vector3(10.6f, 0, -35.1f));
            player.Draw(-1); // Draw the player position indicator
        }

        /// <summary>
        /// Expects sel_city to be a valid site. It sets up the trip, clears the text entries and
        /// then decides now whether an encounter will interrupt this trip.
        /// </summary>
        public void Travel()
        {
            travel_dest = sel_city;

            loc_m = 0;
            loc_h = 0;
            // Trip length is tspeed ticks per unit of map distance, truncated. With tspeed 10 and
            // a distance of 3.56, that is 35 ticks. A distance under 1/tspeed gives 0 ticks, and
            // the first timer tick then goes straight to arrival.
            time_left = (int)(Act_Gmi.tspeed * (Act_Gmi.ppos - Act_Gmi.site[sel_city].p).Length());
            time_travel_total = time_left;
            travel_start = Act_Gmi.ppos;
            timer1.Enabled = true;

            for (int i = 0; i < disp.td.Count; i++)
                disp.td[i].text = "";

            sel_ren = -1;
            ren_list.Clear();
            // Each encounter passes its roll when prob > Next(100), and Next(100) returns 0..99.
            // So prob 0 never passes, and prob 100 or more always passes.
            for (int i = 0; i < Act_Gmi.ren.Count; i++) // Look for random encounters, which can interrupt travel
                if (Act_Gmi.ren[i].available && Act_Gmi.ren[i].prob > ra1.Next(100) && p.ac_dummy.CheckScripts(Act_Gmi.ren[i].script, false, 11))
                    ren_list.Add(i);
            // Starting the maximum at 0 means a candidate with a negative priority can never equal
            // it, so such candidates are always removed below.
            int priority_val = 0;
            for (int i = 0; i < ren_list.Count; i++)
                if (Act_Gmi.ren[ren_list[i]].prior > priority_val)
                    priority_val = Act_Gmi.ren[ren_list[i]].prior;

            // keep only the encounters with the highest priority
            for (int i = 0; i < ren_list.Count; i++)
                if (Act_Gmi.ren[ren_list[i]].prior < priority_val)
                {
                    // Stepping i back re-checks the element that slid into the removed slot. For
                    // priorities [2, 5, 5], the 2 is dropped and one of the two 5s is picked at
                    // random.
                    ren_list.RemoveAt(i);
                    i--;
                }
            if (ren_list.Count > 0)
                sel_ren = ren_list[ra1.Next(ren_list.Count)]; // ...and, on random
        }

        /// <summary>
        /// Starting a trip needs no trip running, no finished trip, a selected site that is
        /// available, and the site's scripts passing CheckScripts with 121. The second block
        /// finishes a trip that arrived without an encounter. A travel_dest of -1 skips the
        /// destination scripts.
        /// </summary>
        public void MouseClick()
        {
            if (!travel_completed && time_left == 0 && sel_city != -1 && Act_Gmi.site[sel_city].available)
                if (p.ac_dummy.CheckScripts(Act_Gmi.site[sel_city].script, false, 121))
                    Travel();

            if (travel_completed && sel_ren == -1)
            {
                if (travel_dest > -1)
                    p.ac_dummy.ApplyScripts(Act_Gmi.site[travel_dest].script, -1);
                p.click_delay = 10;
                global_ind = -1;
            }
        }

        /// <summary>
        /// Runs only when no trip is active. It clears the selection and text, then hit-tests the
        /// cursor against each shown site in the map's X-Y plane. When several sites are in range,
        /// the last one in the list wins.
        /// </summary>
        public void MousePosition(Vector3 pos, Vector3 moffs)
        {
            float x, y;
            string site_name = "";
            int sel = -1;

            if (time_left == 0)
            {
                sel_city = -1;
                for (int i = 0; i < disp.td.Count; i++)
                    disp.td[i].text = "";

                // Turns the cursor offset into map units. An X offset of 124 gives 124 / 12.4 +
                // 2.3 = 12.3.
                x = (pos.X - moffs.X) / 12.4f + 2.3f;
                y = (pos.Y - moffs.Y) / 12.4f;

                DirXModel mod;

                mod = Act_Gmi.mod;

                for (int i = 0; i < Act_Gmi.site.Count; i++)
                    if (Act_Gmi.site[i].show_locked || Act_Gmi.site[i].available)
                    {
                        // Every shown site is reset to the dim ambient first, so only the site hit
                        // on this call stays highlighted at 65.
                        Act_Gmi.site[i].mod.dm[0].mat.Ambient = System.Drawing.Color.FromArgb(20, 20, 20);
                        if (Math.Sqrt(Math.Pow((Act_Gmi.site[i].p.X - x), 2) + Math.Pow((Act_Gmi.site[i].p.Y - y), 2)) < 0.32)
                        {
                            site_name = Act_Gmi.site[i].name;
                            sel_city = i;
                            sel_reg = -1;
                            Act_Gmi.site[sel_city].mod.dm[0].mat.Ambient = System.Drawing.Color.FromArgb(65, 65, 65);

                            disp.td[0].color = System.Drawing.Color.FromArgb(240, 220, 200);
                            disp.td[1].color = System.Drawing.Color.FromArgb(240, 220, 200);
                            // Red text marks a site that can be seen but not travelled to, either
                            // because its scripts fail or because it is not available. sel_city
                            // still holds it, and MouseClick checks both conditions again.
                            if (!p.ac_dummy.CheckScripts(Act_Gmi.site[sel_city].script, false, 121) || !Act_Gmi.site[i].available)
                            {
                                disp.td[0].color = System.Drawing.Color.FromArgb(250, 120, 120);
                                disp.td[1].color = System.Drawing.Color.FromArgb(250, 120, 120);
                            }

                            disp.td[0].text = Act_Gmi.site[sel_city].name;
                            // Newlines are stripped, so line breaks come only from ShowDescrText's
                            // wrapping and its '|' markers.
                            ShowDescrText(Act_Gmi.site[sel_city].descr.Replace("\n", ""));
                            // A site within 0.33 of the player counts as the current location. Its
                            // name is shown, but sel_city is cleared so a click cannot start a
                            // trip to it.
                            if (Math.Sqrt(Math.Pow(Act_Gmi.ppos.X - x, 2) + Math.Pow(Act_Gmi.ppos.Y - y, 2)) < 0.33)
                            {
                                sel_city = -1;
                                disp.td[0].text += " (Current location)";
                            }
                        }
                    }

                if (sel_reg != -1)
                {
                    for (int i = 0; i < Act_Gmi.gmr.Count; i++)
                        if (site_name == Act_Gmi.gmr[i].mesh)
                            sel = i;

                    // Clear infobar
                    for (int i = 0; i < disp.td.Count; i++)
                        disp.td[i].text = "";

                    if (sel != -1)
                    {
                        mod.dm[sel_reg].mat.Ambient = System.Drawing.Color.FromArgb(55, 55, 55);
                        disp.td[0].text = (Act_Gmi.gmr[sel]).name;
                        ShowDescrText((Act_Gmi.gmr[sel]).descr);
                    }
                }
            }
        }

        /// <summary>
        /// Advances a running trip by one tick. With time.per_active set, loc_h gains tkoef/100 per
        /// tick, and every 8 units raise OnPeriodAdd(1, false). Otherwise loc_m gains tkoef/100 per
        /// tick and carries into loc_h at 60, and p.Regenerate is called. Either way it updates the
        /// text, moves the marker and redraws.
        /// </summary>
        void timer1_Tick(object sender, EventArgs e)
        {
            if (time_left > 0)
            {
                if (time.per_active)
                {
                    // With tkoef 100, loc_h gains 1 per tick, so a period is added every 8 ticks
                    // and the remainder is kept.
                    loc_h += Act_Gmi.tkoef / 100f;
                    if (loc_h >= 8)
                    {
                        OnPeriodAdd.Invoke(1, false);
                        loc_h -= 8;
                    }
                    time_left--;
                    disp.td[0].text = "Traveling";
                    for (int i = 0; i < tcnt; i++)
                        disp.td[0].text += ".";
                    tcnt++;
                    if (tcnt > 5)
                        tcnt = 0;
                    if (time.p == 0)
                        disp.td[1].text = "Morning";
                    if (time.p == 1)
                        disp.td[1].text = "Midday";
                    if (time.p == 2)
                        disp.td[1].text = "Afternoon";
                    if (time.p == 3)
                        disp.td[1].text = "Evening";
                    disp.td[2].text = string.Format("   Day {0}", time.d);
                    // Linear placement from the destination back toward the start. With a total of
                    // 40 and 10 ticks left, the marker sits 10/40 of the way from the destination
                    // to the start, which is 75% of the trip done.
                    Act_Gmi.ppos = Act_Gmi.site[travel_dest].p + (float)time_left / time_travel_total * (travel_start - Act_Gmi.site[travel_dest].p);
                    Draw(ptrans);
                }
                else
                {
                    // With tkoef 100, each tick is one minute, so 60 ticks add one hour to loc_h.
                    loc_m += Act_Gmi.tkoef / 100f;
                    if (loc_m >= 60)
                    {
                        loc_m -= 60;
                        loc_h++;
                    }
                    p.Regenerate(1, time.per_active);
                    time_left--;
                    disp.td[0].text = "Traveling";
                    for (int i = 0; i < tcnt; i++)
                        disp.td[0].text += ".";
                    tcnt++;
                    if (tcnt > 5)
                        tcnt = 0;
                    disp.td[1].text = string.Format("Time: {0}:{1:00}", loc_h, loc_m);
                    Act_Gmi.ppos = Act_Gmi.site[travel_dest].p + (float)time_left / time_travel_total * (travel_start - Act_Gmi.site[travel_dest].p);
                    Draw(ptrans);
                }

                // Integer halving: with a total of 35 the limit is 17, so the encounter fires on
                // the tick that brings time_left to 16.
                if (sel_ren != -1 && time_left < time_travel_total / 2)
                    StartRandomEncounter();
            }
            // Runs only for a real trip, since after an encounter travel_dest is -1. It snaps the
            // marker to the site and adds the truncated loc_m and loc_h to the clock as they are,
            // without carrying minutes into hours.
            if (time_left <= 0 && travel_dest > -1)
            {
                timer1.Enabled = false;
                travel_completed = true;
                time_left = 0;
                disp.td[0].text = "Arrived at destination";
                Act_Gmi.ppos = Act_Gmi.site[travel_dest].p;
                time.m += (int)loc_m;
                time.h += (int)loc_h;
                time.s = 0;
            }
        }

        /// <summary>
        /// With no trip made, it just leaves the map. After an arrival without an encounter, it
        /// applies the destination site's scripts before leaving, the same as MouseClick.
        /// </summary>
        public void EscapeMap()
        {
            if (!travel_completed && time_left == 0)
                global_ind = -1;
            if (travel_completed && sel_ren == -1)
            {
                p.ac_dummy.ApplyScripts(Act_Gmi.site[travel_dest].script, -1);
                p.click_delay = 10;
                global_ind = -1;
            }
        }

        /// <summary>
        /// Stops the timer so no ticks run while the encounter is handled. A question encounter
        /// opens a dialog and waits until it closes. Button 2 or 3 lets the trip continue without
        /// this encounter, and button 3 also disables it for good. Otherwise the encounter fires
        /// where the marker is: the clock is advanced, the encounter's scripts and then the scripts
        /// of its linked site run, and the map is closed.
        /// </summary>
        public void StartRandomEncounter()
        {
            bool proceed = true;

            timer1.Enabled = false;
            if (Act_Gmi.ren[sel_ren].is_question)
            {
                p.qform.q_txt = Act_Gmi.ren[sel_ren].question;
                p.qform.b1_txt = "Enter";
                if (Act_Gmi.ren[sel_ren].can_ignore)
                    p.qform.b2_txt = "Ignore";
                else
                    p.qform.b2_txt = "";
                if (Act_Gmi.ren[sel_ren].manual_dis)
                    p.qform.b3_txt = "Disable";
                else
                    p.qform.b3_txt = "";
                // Unused buttons get empty labels. The loop after this call spins until
                // qform.closed is set, then return_but is read.
                p.OpenQuestion();
                while (!p.qform.closed) ;
                if (p.qform.return_but == 3)
                {
                    Act_Gmi.ren[sel_ren].available = false;
                    Act_Gmi.ren[sel_ren].perma_dis = true;
                }
                if (p.qform.return_but > 1)
                {
                    proceed = false;
                    sel_ren = -1;
                    timer1.Enabled = true;
                }
            }
            if (proceed)
            {
                travel_completed = true;
                time_left = 0;
                disp.td[0].text = "Random Encounter";
                // Setting travel_dest to -1 keeps the arrival branch and the destination scripts
                // from running. The marker stays where the encounter fired.
                travel_dest = -1;
                time.m += (int)loc_m;
                time.h += (int)loc_h;
                time.s = 0;
                p.ac_dummy.ApplyScripts(Act_Gmi.ren[sel_ren].script, -1);
                p.ac_dummy.ApplyScripts(Act_Gmi.site[Act_Gmi.ren[sel_ren].site_ind].script, -1);
                if (Act_Gmi.ren[sel_ren].disable)
                    Act_Gmi.ren[sel_ren].available = false;
                global_ind = -1;
            }
        }

        /// <summary>
        /// Writes the text into at most five lines, disp.td[1] to disp.td[5], and drops anything
        /// left over. A chunk longer than 240 characters is cut just after the last space at or
        /// before index 240. If the space is at index 235, the first line is 236 characters long.
        /// </summary>
        public void ShowDescrText(string dtext)
        {
            int ind = 0;                
            while (dtext.Length > 0 && ind < 5)
            {
                int sp;
                string descr;
                if (dtext.Length > 240)
                {
                    sp = 240;
                    while (dtext[sp] != ' ')
                        sp--;
                    sp++;
                    descr = dtext.Substring(0, sp);
                    dtext = dtext.Substring(sp);
                }
                else
                {
                    descr = dtext;
                    dtext = "";
                }
                // Move the text after the last '|' to the next line
                if (descr.Contains("|"))
                {
                    // For "North|South", att_str is "|South", the line becomes "North", and
                    // "South" starts the next line. Only the last '|' in a chunk causes a break.
                    string att_str = descr.Substring(descr.LastIndexOf('|'));
                    descr = descr.Replace(att_str, "");
                    att_str = att_str.Replace("|", "");
                    dtext = att_str + dtext;
                }

                disp.td[1 + ind].text = descr;
                ind++;
            }
        }

        /// <summary>
        /// Tries global00.dat to global20.dat in uresp_dir + "maps\\" and skips missing files, so
        /// gmi indexes follow the order of the files found, not their numbers. If only global00 and
        /// global03 exist, gmi[1] is global03. uresp_dir is joined directly, so it needs a trailing
        /// separator.
        /// </summary>
        public void LoadGM(string uresp_dir, Device device)
        {
            for (int i = 0; i <= 20; i++) // Load global map files
                if (File.Exists(string.Format(uresp_dir + "maps\\global{0:00}.dat", i)))
                {
                    using (FileStream fs = new FileStream(string.Format(uresp_dir + "maps\\global{0:00}.dat", i), FileMode.Open, FileAccess.Read))
                    {
                        using (BinaryReader br = new BinaryReader(fs))
                        {
                            gmi.Add(new GlobalMapInfo(br, device, uresp_dir));
                            gmi[gmi.Count - 1].file = string.Format(uresp_dir + "maps\\global{0:00}.dat", i);
                        }
                        fs.Close();
                    }
                }
            player.from3DFile(device, uresp_dir, @"models\other\player01.vel", 1f, -2, true);

            // The device is stored only here, so Draw can run only after LoadGM.
            this.device = device;
        }

        public void SetPlayerPos(int gmi_ind, int site_ind)
        {
            // Sets the player marker of map gmi_ind to a site's position, for example when
            // entering that map at a known site.
            gmi[gmi_ind].ppos = gmi[gmi_ind].site[site_ind].p;
        }

        /// <summary>
        /// Layout: the map count, each map's progress, five zero ints, the int 77777 and three
        /// false booleans. LoadProgress reads exactly this sequence, so both must change together.
        /// </summary>
        public void SaveProgress(BinaryWriter w)
        {
            w.Write(gmi.Count);
            for (int i = 0; i < gmi.Count; i++)
                gmi[i].SaveProgress(w);

            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);

            w.Write(77777);
            w.Write(false);
            w.Write(false);
            w.Write(false);
        }

        /// <summary>
        /// If the save holds fewer maps than are loaded, the extra maps keep their current state.
        /// The trailing ints, including the 77777 written by SaveProgress, are read but not
        /// checked.
        /// </summary>
        public void LoadProgress(BinaryReader r)
        {
            int cnt = r.ReadInt32();
            // The records of a save with more maps than are currently loaded are read into
            // throwaway maps, so the reads that follow stay aligned.
            for (int i = 0; i < cnt; i++)
                if (i < gmi.Count)
                    gmi[i].LoadProgress(r);
                else
                    new GlobalMapInfo().LoadProgress(r);
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            int dummy = r.ReadInt32();
            r.ReadBoolean();
            r.ReadBoolean();
            r.ReadBoolean();
        }

        /// <summary>
        /// Needs at least one map in gmi. Any global_ind other than -1 is used directly as a list
        /// index.
        /// </summary>
        public GlobalMapInfo Act_Gmi
        {
            get { 
                if (global_ind != -1)
                    return gmi[global_ind]; 
                else 
                    return gmi[0];
            }
        }
    }

    #endregion Class GlobalMapControl

    #region Class GlobalMapInfo

    /// <summary>
    /// One map: its model, sites, regions, random sites and encounters from the map file, plus the
    /// player position saved in progress. tspeed sets ticks per unit of distance, and tkoef/100
    /// sets clock units per tick.
    /// </summary>
    public class GlobalMapInfo
    {
        public string name = "new";
        public string model = "";
        public DirXModel mod = new DirXModel();
        public string file = "";
        public int tspeed = 10;
        public int tkoef = 100;
        public List<GMRegion> gmr = new List<GMRegion>();
        public List<GMSite> site = new List<GMSite>();
        public Vector3 ppos;
        public List<RandomSite> rs = new List<RandomSite>();
        public List<RandomEncounter> ren = new List<RandomEncounter>();

        public GlobalMapInfo()
        {
        }

        /// <summary>
        /// Reads the map data first, because the model names it loads come from that data.
        /// </summary>
        public GlobalMapInfo(BinaryReader r, Device device, string uresp_dir)
        {
            Load(r);
            mod.from3DFile(device, uresp_dir, @"models\" + model, 1f, -2, true);
            for (int i = 0; i < site.Count; i++)
                site[i].mod.from3DFile(device, uresp_dir, @"models\" + site[i].model, 1f, -2, true);
        }

        /// <summary>
        /// Field order must match the map file: name, model, tspeed, tkoef, three spare ints, then
        /// counted lists of encounters, random sites, regions and sites, then three spare ints.
        /// Each list is cleared first, so calling it again replaces the contents instead of adding
        /// to them.
        /// </summary>
        public void Load(BinaryReader r)
        {
            name = r.ReadString();
            model = r.ReadString();
            tspeed = r.ReadInt32();
            tkoef = r.ReadInt32();

            int dummy = r.ReadInt32();
            dummy = r.ReadInt32();
            dummy = r.ReadInt32();

            ren.Clear();
            int cnt = r.ReadInt32();
            for (int i = 0; i < cnt; i++)
            {
                ren.Add(new RandomEncounter(r));
            }

            rs.Clear();
            cnt = r.ReadInt32();
            for (int i = 0; i < cnt; i++)
            {
                rs.Add(new RandomSite(r));
            }

            gmr.Clear();
            cnt = r.ReadInt32();
            for (int i = 0; i < cnt; i++)
            {
                gmr.Add(new GMRegion(r));
            }
            site.Clear();
            cnt = r.ReadInt32();
            for (int i = 0; i < cnt; i++)
            {
                site.Add(new GMSite(r));
            }

            dummy = r.ReadInt32();
            dummy = r.ReadInt32();
            dummy = r.ReadInt32();
        }

        /// <summary>
        /// Only X and Y of ppos are stored. Site and encounter records are written in list order,
        /// and LoadProgress matches them back by index.
        /// </summary>
        public void SaveProgress(BinaryWriter w)
        {
            w.Write(ppos.X);
            w.Write(ppos.Y);

            w.Write(site.Count);
            for (int i = 0; i < site.Count; i++)
                site[i].SaveProgress(w);
            
            w.Write(ren.Count);
            for (int i = 0; i < ren.Count; i++)
                ren[i].SaveProgress(w);

            w.Write(0); // dummy
            w.Write(0); // dummy
        }

        /// <summary>
        /// ppos.Z is left as it was. Records beyond the current site or encounter count are read
        /// into throwaway objects so the stream stays aligned.
        /// </summary>
        public void LoadProgress(BinaryReader r)
        {
            ppos.X = r.ReadSingle();
            ppos.Y = r.ReadSingle();

            int cnt = r.ReadInt32();
            for (int i = 0; i < cnt; i++)
                if (i < site.Count)
                    site[i].LoadProgress(r);
                else
                {
                    GMSite dummy = new GMSite();
                    dummy.LoadProgress(r);
                }
            cnt = r.ReadInt32();
            for (int i = 0; i < cnt; i++)
                if (i < ren.Count)
                    ren[i].LoadProgress(r);
                else
                {
                    RandomEncounter dummy = new RandomEncounter();
                    dummy.LoadProgress(r);
                }

            int dummy1 = r.ReadInt32(); // dummy
            int dummy2 = r.ReadInt32(); // dummy
        }
    }

    #endregion

    #region Class GMRegion

    /// <summary>
    /// Map region with a display name, a mesh name and a description. MousePosition matches mesh
    /// against a hovered site's name. Load reads the three strings and then three spare ints.
    /// </summary>
    public class GMRegion
    {
        public string name = "new";
        public string mesh = "";
        public string descr = "";

        public GMRegion()
        {
        }

        public GMRegion(BinaryReader r)
        {
            Load(r);
        }

        public void Load(BinaryReader r)
        {
            name = r.ReadString();
            mesh = r.ReadString();
            descr = r.ReadString();

            int dummy = r.ReadInt32();
            dummy = r.ReadInt32();
            dummy = r.ReadInt32();
        }
    }

    #endregion

    #region Class GMSite

    /// <summary>
    /// Travel target on a map. start_avail comes from the map file, while available and the scripts
    /// can change during play and are kept by SaveProgress.
    /// </summary>
    public class GMSite
    {
        public string name = "new";
        public string model = "";
        public string descr = "";
        public Vector3 p;
        public int rx;
        public int ry;
        public int rz;
        public DirXModel mod = new DirXModel();
        public bool available = false;
        public bool script_change = false;
        public bool show_locked = false;
        public bool start_avail = false;
        public List<ScriptInfo> script = new List<ScriptInfo>();

        public GMSite()
        {
        }

        public GMSite(BinaryReader r)
        {
            Load(r);
        }

        public void SaveProgress(BinaryWriter w)
        {
            w.Write(available);
            // Scripts are saved only once a script change has happened. A count of 0 keeps the
            // scripts from the map file when loading, unless the first spare int marks the change.
            if (script_change)
            {
                w.Write(script.Count);
                for (int i = 0; i < script.Count; i++)
                    script[i].Save(w);
            }
            else
                w.Write(0);
            // The site's position is saved too, and LoadProgress lets it replace the position from
            // the map file.
            w.Write(p.X);
            w.Write(p.Y);

            w.Write(script_change ? 1 : 0);
            w.Write(0);
            w.Write(0);
        }

        public void LoadProgress(BinaryReader r)
        {
            available = r.ReadBoolean();
            int cnt = r.ReadInt32();
            // A count of 0 leaves the scripts from the map file in place, unless the first spare
            // int below says they were changed to an empty list.
            if (cnt > 0)
            {
                script.Clear();
                for (int i = 0; i < cnt; i++)
                    script.Add(new ScriptInfo(r));
                script_change = true;
            }
            p.X = r.ReadSingle();
            p.Y = r.ReadSingle();

            // Covers a saved change that left the script list empty: the count is 0 but the flag
            // is 1, so the scripts from the map file are cleared.
            if (r.ReadInt32() == 1 && cnt == 0)
            {
                script.Clear();
                script_change = true;
            }
            int dummy = r.ReadInt32();
            dummy = r.ReadInt32();
        }

        /// <summary>
        /// Field order: name, model, descr, X, Y, three rotation ints in degrees, start_avail,
        /// show_locked, the counted scripts and three spare ints. Z of p is not read.
        /// </summary>
        public void Load(BinaryReader r)
        {
            name = r.ReadString();
            model = r.ReadString();
            descr = r.ReadString();
            p.X = r.ReadSingle();
            p.Y = r.ReadSingle();
            rx = r.ReadInt32();
            ry = r.ReadInt32();
            rz = r.ReadInt32();
            start_avail = r.ReadBoolean();
            show_locked = r.ReadBoolean();

            int cnt = r.ReadInt32();
            script.Clear();
            for (int i = 0; i < cnt; i++)
            {
                script.Add(new ScriptInfo());
                script[i].Load(r);
            }

            int dummy = r.ReadInt32();
            dummy = r.ReadInt32();
            dummy = r.ReadInt32();

            // A fresh load starts from the map file's availability. LoadProgress can override it
            // afterwards.
            available = start_avail;
        }
    }
    #endregion

    #region Class RandomSite

    public class RandomSite
    {
        public string name = "new";
        public float X;
        public float Y;
        public float pX;
        public float pY;
        public List<ScriptInfo> map_script = new List<ScriptInfo>();
        public List<RSCompMod> cm = new List<RSCompMod>();
        public int site_ind = 0;

        public RandomSite()
        {
        }
        public RandomSite(BinaryReader r)
        {
            Load(r);
        }

        /// <summary>
        /// Field order: name, X, Y, pX, pY, site_ind, counted map scripts, counted RSCompMod
        /// records, then three spare ints.
        /// </summary>
        public void Load(BinaryReader r)
        {
            name = r.ReadString();
            X = r.ReadSingle();
            Y = r.ReadSingle();
            pX = r.ReadSingle();
            pY = r.ReadSingle();
            site_ind = r.ReadInt32();

            int cnt;
            cnt = r.ReadInt32();
            map_script.Clear();
            for (int i = 0; i < cnt; i++)
                map_script.Add(new ScriptInfo(r));

            cnt = r.ReadInt32();
            cm.Clear();
            for (int i = 0; i < cnt; i++)
                cm.Add(new RSCompMod(r));

            int dummy = r.ReadInt32();
            dummy = r.ReadInt32();
            dummy = r.ReadInt32();
        }
    }

    #endregion

    #region Class RSCompMod

    public class RSCompMod
    {
        public int ctype;
        public int stype;
        public string mname = "";
        public int id;
        public List<ScriptInfo> script = new List<ScriptInfo>();

        public RSCompMod()
        {
        }
        public RSCompMod(BinaryReader r)
        {
            Load(r);
        }

        /// <summary>
        /// Unlike the other records, this one has no spare ints after its script list, so the next
        /// record starts right after the last script.
        /// </summary>
        public void Load(BinaryReader r)
        {
            ctype = r.ReadInt32();
            stype = r.ReadInt32();
            mname = r.ReadString();
            id = r.ReadInt32();

            int cnt;
            cnt = r.ReadInt32();
            script.Clear();
            for (int i = 0; i < cnt; i++)
                script.Add(new ScriptInfo(r));
        }
    }

    #endregion

    #region Class RandomEncounter

    /// <summary>
    /// prob is compared against Random.Next(100), so it works as a percentage. Among the encounters
    /// that pass, only those with the highest prior are kept. site_ind chooses whose site scripts
    /// also run when the encounter fires.
    /// </summary>
    public class RandomEncounter
    {
        public string name = "new";
        public string question = "";
        public float X;
        public float Y;
        public float R;
        public int site_ind;
        public int time_from;
        public int time_to = 24;
        public int prob = 0;
        public int prior;
        public int counter = 0;
        public bool available = false;
        public bool av_start = false;
        public bool disable = false;
        public bool is_question = false;
        public bool manual_dis = false;
        public bool perma_dis = false;
        public bool can_ignore = true;
        public List<ScriptInfo> script = new List<ScriptInfo>();
        

        public RandomEncounter()
        {
        }
        public RandomEncounter(BinaryReader r)
        {
            Load(r);
        }

        /// <summary>
        /// Layout: available, counter, perma_dis, three false booleans and three zero ints.
        /// LoadProgress reads the same sequence and discards the padding.
        /// </summary>
        public void SaveProgress(BinaryWriter w)
        {
            w.Write(available);
            w.Write(counter);
            w.Write(perma_dis);
            w.Write(false);
            w.Write(false);
            w.Write(false);

            w.Write(0);
            w.Write(0);
            w.Write(0);
        }

        public void LoadProgress(BinaryReader r)
        {
            available = r.ReadBoolean();
            counter = r.ReadInt32();
            perma_dis = r.ReadBoolean();
            bool d1 = r.ReadBoolean();
            bool d2 = r.ReadBoolean();
            bool d3 = r.ReadBoolean();
            int dummy = r.ReadInt32();
            dummy = r.ReadInt32();
            dummy = r.ReadInt32();
        }

        /// <summary>
        /// Field order: two strings, X, Y, R, five ints, five booleans, counted scripts, then three
        /// spare booleans and six spare ints. perma_dis is not in the map file and comes only from
        /// progress.
        /// </summary>
        public void Load(BinaryReader r)
        {
            name = r.ReadString();
            question = r.ReadString();
            X = r.ReadSingle();
            Y = r.ReadSingle();
            R = r.ReadSingle();
            site_ind = r.ReadInt32();
            time_from = r.ReadInt32();
            time_to = r.ReadInt32();
            prob = r.ReadInt32();
            prior = r.ReadInt32();
            av_start = r.ReadBoolean();
            disable = r.ReadBoolean();
            is_question = r.ReadBoolean();
            manual_dis = r.ReadBoolean();
            can_ignore = r.ReadBoolean();

            int cnt = r.ReadInt32();
            script.Clear();
            for (int i = 0; i < cnt; i++)
                script.Add(new ScriptInfo(r));

            bool dummyb;
            dummyb = r.ReadBoolean();
            dummyb = r.ReadBoolean();
            dummyb = r.ReadBoolean();
            int dummy = r.ReadInt32();
            dummy = r.ReadInt32();
            dummy = r.ReadInt32();
            dummy = r.ReadInt32();
            dummy = r.ReadInt32();
            dummy = r.ReadInt32();

            // A fresh load starts from av_start. LoadProgress can override it afterwards.
            available = av_start;
        }
    }

    #endregion

    #region Class SurroundInfo

    /// <summary>
    /// Plain data holder with no behaviour of its own.
    /// </summary>
    public class SurroundInfo
    {
        public int obst;
        public float dist_targ;
        public Vector3 pos;

        public SurroundInfo()
        {
        }
    }
    #endregion

    #region Class AnimInfo

    public class AnimationInfo
    {
        public int type;
        public string name = "";
        public string file = "";
        public int duel_equip = -1;
        public List<AnimInfoItem> actor = new List<AnimInfoItem>();

        public AnimationInfo() { }
        /// <summary>
        /// Reads name, file, duel_equip, the counted actor items, then type and one spare int. type
        /// comes after the actors, so the order matters.
        /// </summary>
        public AnimationInfo(BinaryReader r)
        {
            name = r.ReadString();
            file = r.ReadString();
            duel_equip = r.ReadInt32();
            int cnt = r.ReadInt32();
            actor.Clear();
            for (int i = 0; i < cnt; i++)
            {
                actor.Add(new AnimInfoItem());
                actor[i].Load(r);
            }
            type = r.ReadInt32();
            int dummy = r.ReadInt32();
        }
    }

    public class AnimInfoItem
    {
        public string file = "";
        public string role = "";
        public int ac_ind = -1;
        public bool modified = false;

        public AnimInfoItem() { }
        /// <summary>
        /// role is not copied and keeps its current value.
        /// </summary>
        public void Copy(Spot2Actor src)
        {
            file = src.file;
            ac_ind = src.ac_ind;
            modified = src.modified;
        }
        /// <summary>
        /// Field order: file, ac_ind, modified, role, then three spare ints.
        /// </summary>
        public void Load(BinaryReader r)
        {
            file = r.ReadString();
            ac_ind = r.ReadInt32();
            modified = r.ReadBoolean();
            role = r.ReadString();
            int dummy = r.ReadInt32();
            dummy = r.ReadInt32();
            dummy = r.ReadInt32();
        }
    }


    #endregion

    #region Class DaySch

    /// <summary>
    /// Schedule entry with an hour and minute. ind and sync_to default to -1, and inserted is saved
    /// and loaded but not copied by Copy or the copy constructor.
    /// </summary>
    public class DaySch
    {
        public string name = "";
        public int time_h;
        public int time_m;
        public int ind = -1;
        public int sync_to = -1;
        public bool inserted = false;

        public DaySch()
        {
        }
        public DaySch(DaySch src)
        {
            name = src.name;
            time_h = src.time_h;
            time_m = src.time_m;
            sync_to = src.sync_to;
            ind = src.ind;
        }

        /// <summary>
        /// Built from a ScheduleInfo. sync_to stays -1 and inserted stays false.
        /// </summary>
        public DaySch(ScheduleInfo sch, int ind)
        {
            name = sch.name;
            time_h = sch.time_hour;
            time_m = sch.time_min;
            this.ind = ind;
        }

        public int GetMinutes()
        {
            // Minutes since midnight, for example 7:30 gives 450.
            return time_h * 60 + time_m;
        }

        /// <summary>
        /// Layout: name, time_h, time_m, ind, sync_to, inserted, then three zero ints. Load reads
        /// the same order.
        /// </summary>
        public void Save(BinaryWriter w)
        {
            w.Write(name);
            w.Write(time_h);
            w.Write(time_m);
            w.Write(ind);
            w.Write(sync_to);
            w.Write(inserted);

            w.Write(0);
            w.Write(0);
            w.Write(0);
        }

        public void Load(BinaryReader r)
        {
            name = r.ReadString();
            time_h = r.ReadInt32();
            time_m = r.ReadInt32();
            ind = r.ReadInt32();
            sync_to = r.ReadInt32();
            inserted = r.ReadBoolean();

            int dummy = r.ReadInt32();
            dummy = r.ReadInt32();
            dummy = r.ReadInt32();
        }

        public void Copy(DaySch src)
        {
            name = src.name;
            time_h = src.time_h;
            time_m = src.time_m;
            ind = src.ind;
            sync_to = src.sync_to;
        }
    }

    #endregion

    #region Class Trait

    public class Trait
    {
        public string name;
        public string desc;
        public int hide_trait;
        public int trait_req1;
        public int trait_req2;
        public int know_req;
        public int stam_req;
        public int assert_req;
        public int level_req;
        public int effect;
        public bool unlocked = false;

        public Trait()
        {
        }
    }
    #endregion

    #region Class Projectile

    /// <summary>
    /// Type 0 flies from org in a straight line toward a target point and switches off after
    /// covering that distance. Type 1 stays where it is placed and stores an actor index in
    /// ac_focus. Tick and Draw do nothing while used is false.
    /// </summary>
    public class Projectile
    {
        public DirXModel mod;
        public Vector3 speed;
        public Vector3 org;
        public float max_dist;
        public float rot_z = 0;
        public string model;
        public bool used = false;
        public int ac_focus;
        public int type = 0;

        /// <summary>
        /// Builds a type 0 shot. The animation is copied from the first actor of the animation file
        /// when that file exists, and is set to null otherwise. rot_z is the heading in the X-Y
        /// plane. Speed is 0.1 per step unit, so a target 5 units away takes 50 steps of 1.
        /// </summary>
        public Projectile(Device device, Vector3 pos, Vector3 targ, string proj_model, string proj_anim, string uresp_dir)
        {
            Spot2Info s2i = new Spot2Info();

            mod = new DirXModel(device,0);
            mod.from3DFile(device, uresp_dir, @"models\" + proj_model, 1f, -2, true);
            mod.anim = new Animation(0);
            if (proj_anim != "" && File.Exists(uresp_dir + @"anims\" + proj_anim))
            {
                s2i.Load(uresp_dir + @"anims\" + proj_anim, 0);
                mod.anim.Copy(s2i.actor[0].anim);
            }
            else
                mod.anim = null;

            rot_z = (float)Math.Atan2(targ.Y - pos.Y, targ.X - pos.X);

            mod.jo[0].trans = pos;
            org = pos;
            speed = targ - pos;
            speed.Normalize();
            speed *= 0.1f;
            max_dist = (targ - pos).Length();
            model = proj_model;
            used = true;
            type = 0;
        }

        /// <summary>
        /// Builds a type 1 effect. No speed or heading is set, and Tick does not move type 1, so it
        /// stays where it was placed until Reposition or RestartEffect moves it.
        /// </summary>
        public Projectile(Device device, Vector3 pos, string proj_model, string proj_anim, string uresp_dir, int ac_target)
        {
            Spot2Info s2i = new Spot2Info();

            mod = new DirXModel(device, 0);
            mod.from3DFile(device, uresp_dir, @"models\" + proj_model, 1f, -2, true);
            mod.anim = new Animation(0);
            if (proj_anim != "" && File.Exists(uresp_dir + @"anims\" + proj_anim))
            {
                s2i.Load(uresp_dir + @"anims\" + proj_anim, 0);
                mod.anim.Copy(s2i.actor[0].anim);
            }
            else
                mod.anim = null;

            mod.jo[0].trans = pos;
            org = pos;
            model = proj_model;
            ac_focus = ac_target;
            used = true;
            type = 1;
        }

        /// <summary>
        /// Reuses a type 0 shot toward a new target at 0.3 per step unit, three times the
        /// constructor's speed. A 6-unit flight takes 20 steps of 1.
        /// </summary>
        public void Restart(Vector3 pos, Vector3 targ)
        {
            rot_z = (float)Math.Atan2(targ.Y - pos.Y, targ.X - pos.X);

            mod.jo[0].trans = pos;
            org = pos;
            speed = targ - pos;
            speed.Normalize();
            speed *= 0.3f;
            max_dist = (targ - pos).Length();
            used = true;
        }

        public void RestartEffect(Vector3 pos, int ac_target)
        {
            mod.jo[0].trans = pos;
            org = pos;
            ac_focus = ac_target;
            used = true;
        }

        /// <summary>
        /// step scales both animation and movement. With speed 0.1 and step 3, the shot moves 0.3
        /// per call. The distance check runs after moving, so the shot can pass max_dist by up to
        /// one call's movement before Disable.
        /// </summary>
        public void Tick(int step)
        {
            if (used)
            {
                mod.Tick(step);
                if (type == 0)
                {
                    mod.jo[0].trans += speed * step;
                    mod.RotateJoint(0, new Vector3(0, 0, rot_z), true);
                    if (dist >= max_dist)
                        Disable(1);
                }
            }
        }

        public void Reposition(Vector3 pos)
        {
            mod.jo[0].trans = pos;
        }

        public void Draw(Device device)
        {
            if (used)
            {
                // Identity world transform, because the position is held in joint 0's translation.
                device.Transform.World = Matrix.Identity;
                mod.Draw(-1);
            }
        }

        /// <summary>
        /// Sets used to false and clears mod.pg. The argument is not read.
        /// </summary>
        public void Disable(int src)
        {
            used = false;
            mod.pg.Clear();
        }

        /// <summary>
        /// Straight-line distance from the start point org to joint 0's current translation.
        /// </summary>
        public float dist
        {
            get
            {
                return (mod.jo[0].trans - org).Length();
            }
        }
    }
    #endregion
}
