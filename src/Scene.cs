/*
 * Builds a game world from scenario files and runs it frame by frame. InitData reads the spell and
 * map tables and fills the actor list ac from numbered actor, component and placement files. It
 * gives every actor the same shared objects and the scene's callbacks, loads quests, runs start
 * scripts and enters the start map through InitMap, which also handles every later map change.
 * Each Tick advances the clock through SetTime, ticks the map objects, the player and each actor,
 * then handles sound, quests and particles; Draw renders in a fixed order. Actors refer to each
 * other by position in ac, so SaveScene writes identities first and LoadScene maps old positions
 * to new ones; so and p are set only in InitData, which must therefore run before Tick, Draw,
 * SaveScene or LoadScene.
 */
using System;
using System.Collections.Generic;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using System.Windows.Forms;
using System.IO;

using DirXObjects;

namespace RPGView
{
    public class Scene
    {
        /// <summary>
        /// Assigned once in InitData; InitMap reloads its contents in place on each map change
        /// instead of replacing the object, so references handed out earlier stay valid.
        /// </summary>
        public StaticObjects so;
        public PlayerInfo p;
        /// <summary>
        /// Actors store positions in this list (clone_of, anim_ac, spot actor ac_ind, job customer
        /// ac_ind, cai.focus), and this class only ever appends to it. Removing an entry would
        /// shift every later position; LoadScene rewrites these positions after a load.
        /// </summary>
        public List<ActorInfo> ac = new List<ActorInfo>();
        private ServiceCollection sc = new ServiceCollection();
        /// <summary>
        /// One-based: a value above zero selects mapi[act_map - 1]. InitMap stores whatever number
        /// it was given, so a generated dungeon leaves -1 here and CheckSound then starts no map
        /// music.
        /// </summary>
        public int act_map;
        public Device device = null;
        private Mesh sphere;
        /// <summary>
        /// Progress from 0 to 100 during InitData: 10 after the tables, 10 to 80 across actor
        /// files, 80 to 90 across component files, 100 once quests are loaded.
        /// </summary>
        public double loading;
        public float click_x, click_y;
        public DirXDisplay com_disp;
        public DirXDisplay tip_disp;
        public DirXDisplay pers_disp;
        public int panel_width;
        public float ground_Z = 0;
        public TimeClock time = new TimeClock();
        /// <summary>
        /// SkipTime sets 50, or -50 inside a conversation; Draw skips the player and the actors
        /// while this is above zero.
        /// </summary>
        public int fade_timer = 0;
        /// <summary>
        /// -1 means no quest text is pending. CheckQuests sets a quest index here only while it is
        /// -1, so at most one start or end text is queued at a time.
        /// </summary>
        public int show_quest = -1;
        private Random ra1 = new Random();
        /// <summary>
        /// Tick lowers it by one each call and FindIteSel sets it to 5 after a selection, so a
        /// second option click is ignored for five ticks.
        /// </summary>
        public int ite_delay = 0;
        public int camera_mode = -1;
        public bool time_stop = false;
        /// <summary>
        /// While true, Tick calls StickParticles each frame.
        /// </summary>
        public bool stick_cum = true;
        public bool loaded = false;
        /// <summary>
        /// Scratch value in StickParticles: the index of the first destination vertex within 0.15
        /// of a particle, or -1 when none was found.
        /// </summary>
        public int pom;
        public SpotControl aspot;
        public List<string> lptext = new List<string>();
        public LangTrans ltrans;
        /// <summary>
        /// The same list object is handed to every actor and the player; ManageFMIdeas removes the
        /// type 0 entries on each Tick.
        /// </summary>
        public List<FloatingMsg> fm = new List<FloatingMsg>();
        public GlobalMapControl gm = new GlobalMapControl();
        public SoundControl snd;
        public GameInfo scn;
        public bool pause_game = false;
        /// <summary>
        /// The constructor adds three empty waypoints, so TravelTo can use indices 0 to 2 before
        /// any load; LoadScene replaces the list with the saved count.
        /// </summary>
        public List<TravelWaypoint> tw = new List<TravelWaypoint>();
        public TravelWaypoint atw = new TravelWaypoint();
        public List<SpellInfo> spell = new List<SpellInfo>();
        public List<MapInfo> mapi = new List<MapInfo>();
        /// <summary>
        /// Set by NewDay from its asave argument. Tick writes save slot 6 once the player is
        /// unoccupied and the global map is closed, then clears the flag, so the save can wait
        /// several frames.
        /// </summary>
        private bool autosave = false;
        /// <summary>
        /// Source and destination models of the current sticking pass; StickParticles picks which
        /// of the player and the nearby NPC plays each role.
        /// </summary>
        private DirXModel stick_src;
        private DirXModel stick_dst;
        /// <summary>
        /// LoadScene's table from saved actor positions to current ones, one entry per saved actor,
        /// in save order.
        /// </summary>
        private List<ACLoadStructure> acls = new List<ACLoadStructure>();

        /// <summary>
        /// Leaves scn, device and the displays unset; InitData reads scn and device, so it only
        /// works on an instance made with the four-argument constructor.
        /// </summary>
        public Scene()
        {
        }

        public Scene(Device device, GameInfo scn, int width, int height)
        {
            // The device and the panel size are kept for later texture, display and mesh setup in
            // InitData and InitMap.
            this.device = device;
            this.scn = scn;
            loading = 0;
            panel_width = width;
            ac = new List<ActorInfo>();

            // The conversation, tip and personal displays start hidden while the global map
            // display gets Hide(false); each is created with the universe directory.
            com_disp = new DirXDisplay(scn.auniv.dir);
            com_disp.InitDisplayType01(device, width, height);
            com_disp.Hide(true);

            gm.disp.InitDisplayType02(device, width, height);
            gm.disp.Hide(false);

            tip_disp = new DirXDisplay(scn.auniv.dir);
            tip_disp.InitDisplayType03(device, width, height);
            tip_disp.Hide(true);

            pers_disp = new DirXDisplay(scn.auniv.dir);
            pers_disp.InitDisplayType04(device, width, height);
            pers_disp.Hide(true);

            // Three empty waypoint slots for TravelTo and the save file.
            for (int a = 0; a < 3; a++) tw.Add(new TravelWaypoint());
            // Period mode is on only for time_type 1. With it on, PeriodAdd resets the clock to
            // dlim:00:00 and the minute handler in SetTime no longer starts NewDay; with it off,
            // PeriodAdd does nothing.
            time.per_active = scn.ascen.time_type == 1;
        }

        /// <summary>
        /// Builds the whole world once, in an order each step depends on: tables, map objects,
        /// player, actors, wiring, clones, job city, global map, item slots, quests, sound, start
        /// scripts, first day, then the start map. It runs once, before any Tick.
        /// </summary>
        public void InitData()
        {
            int a;
            int icnt = 0;
            int ic = 0;
            int mcnt = 0;

            // spells.dat is optional and read from the scenario directory, while maps.dat below
            // comes from the universe directory. Each SpellInfo gets its list position b and then
            // reads its own record.
            if (File.Exists(scn.ascen.dir + @"files\spells.dat"))
            {
                using (FileStream fs = new FileStream(scn.ascen.dir + @"files\spells.dat", FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader br = new BinaryReader(fs))
                    {
                        // The file starts with its record count; each record must consume exactly
                        // its own bytes or every later record is misread.
                        a = br.ReadInt32();
                        for (int b = 0; b < a; b++)
                        {
                            spell.Add(new SpellInfo (b));
                            spell[b].Load(br);
                        }
                    }
                    fs.Close();
                }
            }

            // Cleared first so mapi positions follow the file order; InitMap depends on that,
            // since map number n is mapi[n - 1].
            mapi.Clear();
            if (File.Exists(scn.auniv.dir + @"files\maps.dat"))
            {
                using (FileStream fs = new FileStream(scn.auniv.dir + @"files\maps.dat", FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader br = new BinaryReader(fs))
                    {
                        a = br.ReadInt32();
                        for (int b = 0; b < a; b++)
                        {
                            mapi.Add(new MapInfo(br));
                        }
                    }
                    fs.Close();
                }
            }

            // The player is built after so because its constructor takes so.bp_sampling.
            loading = 10;
            so = new StaticObjects(device, scn.auniv.dir, scn.ascen.dir);
            a = 0;
            p = new PlayerInfo(device, so.bp_sampling, 10000, scn);
            p.job.Load(scn.auniv.dir, scn.ascen.dir);
            // The job system creates actors through CloneActor, so its clones go through the same
            // setup as the scene's own.
            p.job.onCloneActor +=new CloneActorHandler (CloneActor);

            // Files are counted first so progress can be a fraction. Numbers may have gaps: act000
            // to act200 are tried. With mcnt = 4, after the second actor loading = 10 + (int)(2 /
            // 4.0 * 70) = 45. With mcnt = 0 the loading loop never runs, so there is no division
            // by zero.
            for (int a3 = 0; a3 <= 200; a3++) if (File.Exists(string.Format(scn.ascen.dir + @"actors\act{0:000}.dat", a3))) mcnt++;
            for (int a3 = 0; a3 <= 400; a3++) if (File.Exists(string.Format(scn.ascen.dir + @"components\icomp{0:0000}.dat", a3))) icnt++;

            // a always equals ac.Count here and is passed as the new actor's index, so each
            // actor's index matches its position. Every actor gets its own random seed from ra1.
            for (int a3 = 0; a3 <= 200; a3++) if (File.Exists(string.Format(scn.ascen.dir + @"actors\act{0:000}.dat", a3)))
                {
                    ac.Add(new ActorInfo(device, string.Format(scn.ascen.dir + @"actors\act{0:000}.dat", a3), scn, so.bp_sampling, ra1.Next(10000), a, (int)SystemPartType.NPC, 0, true));
                    a++;
                    loading = 10 + (int)(((double)(a) / mcnt) * 70);
                }

            // nnn is taken before the loop so the variant actors appended below are not scanned
            // for variants themselves.
            int nnn = ac.Count;
            for (int a4 = 0; a4 < nnn; a4++)
            {
                // Each va entry beyond the first becomes a separate actor built from the same file
                // with that variant number and clone_of and clone_org pointing at the base. With
                // va.Count = 3, actors with variants 1 and 2 are appended.
                if (ac[a4].va.Count > 1)
                {
                    for (int a5 = 1; a5 < ac[a4].va.Count; a5++)
                    {
                        ac.Add(new ActorInfo(device, ac[a4].fname, scn, so.bp_sampling, ra1.Next(10000), a, (int)SystemPartType.NPC, a5 , true));
                        ac[ac.Count -1].clone_of = a4;
                        ac[ac.Count - 1].clone_org = a4;
                        a++;
                    }
                }
            }

            // Component files icomp0000 to icomp0400 become scenery actors. A component with
            // clone_nmr n adds n - 1 extra copies from the same file; these keep variant 0 and are
            // not marked as clones, so LoadScene matches them by bc_pdef or clone_of.
            for (int a3 = 0; a3 <= 400; a3++) if (File.Exists(string.Format(scn.ascen.dir + @"components\icomp{0:0000}.dat", a3)))
                {
                    ac.Add(new ActorInfo(device, string.Format(scn.ascen.dir + @"components\icomp{0:0000}.dat", a3), scn, so.bp_sampling, ra1.Next(10000), a, (int)SystemPartType.SCN_OBJ, 0, true));
                    a++;
                    int nn2 = ac[ac.Count - 1].clone_nmr;
                    if (nn2 > 1)
                    {
                        for (int a2 = 1; a2 < nn2; a2++)
                        {
                            ac.Add(new ActorInfo(device, string.Format(scn.ascen.dir + @"components\icomp{0:0000}.dat", a3), scn, so.bp_sampling, ra1.Next(10000), a, (int)SystemPartType.SCN_OBJ, 0, true));
                            a++;
                        }
                    }
                    // Progress from 80 to 90: with icnt = 5, the third component gives 80 +
                    // (int)(3 / 5.0 * 10) = 86.
                    loading = 80 + (int)(((double)(++ic) / icnt) * 10);
                }
            // AddAutoComp returns how many actors it appended, keeping a equal to ac.Count for the
            // placement objects that follow.
            a += AddAutoComp();

            // Placement objects come from dgcomp000 to dgcomp100; PopulateDungeon binds them to
            // generated map components by bc_pdef.
            for (int a3 = 0; a3 <= 100; a3++) if (File.Exists(string.Format(scn.ascen.dir + @"components\dgcomp{0:000}.dat", a3)))
                {
                    ac.Add(new ActorInfo(device, string.Format(scn.ascen.dir + @"components\dgcomp{0:000}.dat", a3), scn, so.bp_sampling, ra1.Next(10000), a, (int)SystemPartType.PLCMT_OBJ, 0, true));
                    a++;
                }

            // Every actor receives the same clock, displays, lists and player, and the scene's
            // handlers for time skips, the global map, map changes, tips, periods, sounds and
            // customer resets. CloneActor repeats this wiring for actors made later.
            for (int a3 = 0; a3 < ac.Count; a3++)
            {
                ac[a3].p = p;
                ac[a3].cai.p = p;
                ac[a3].cai.ac = ac;
                ac[a3].fm = fm;
                ac[a3].gm = gm;
                ac[a3].OnSkipTime += new SkipTimeHandler(SkipTime);
                ac[a3].OnShowGlobal += new ShowGlobalHandler(ShowGlobal);
                ac[a3].OnInitMap += new InitMapHandler(InitMap);
                ac[a3].OnShowTip += new ShowTipHandler(ShowTip);
                ac[a3].OnPeriodAdd += new PeriodAddHandler(PeriodAdd);
                ac[a3].onPlaySound += new PlaySoundHandler(PlaySound);
                ac[a3].onResetCustomers += new ResetCustomers(ResetCustomers);
                ac[a3].time = time;
                ac[a3].com_disp = com_disp;
                ac[a3].pers_disp = pers_disp;
                ac[a3].cai.spell = spell;
                ac[a3].ac = ac;
            }

            // A dummy actor outside ac that runs scenario scripts: the start script and active
            // options below and quest end scripts in CheckQuests. It gets the same handlers so
            // those scripts can change maps, show tips or skip time.
            p.ac_dummy = new ActorInfo(scn);
            p.ac_dummy.pers.name = "dummy";
            p.ac_dummy.p = p;
            p.ac_dummy.gm = gm;
            p.ac_dummy.time = time;
            p.ac_dummy.cai.ac = ac;
            p.ac_dummy.cai.spell = spell;
            p.ac_dummy.OnSkipTime += new SkipTimeHandler(SkipTime);
            p.ac_dummy.OnShowGlobal += new ShowGlobalHandler(ShowGlobal);
            p.ac_dummy.OnInitMap += new InitMapHandler(InitMap);
            p.ac_dummy.OnShowTip += new ShowTipHandler(ShowTip);
            p.ac_dummy.OnPeriodAdd += new PeriodAddHandler(PeriodAdd);
            p.ac_dummy.onPlaySound += new PlaySoundHandler(PlaySound);
            p.ac_dummy.onResetCustomers += new ResetCustomers(ResetCustomers);

            p.duel.ac = ac;
            so.time = time;

            // Made only after all actors exist because it is given ac; each actor then shares the
            // same SpotControl.
            aspot = new SpotControl(p, ac);
            for (int a3 = 0; a3 < ac.Count; a3++) ac[a3].aspot = aspot;
            aspot.InitDisplay(device, panel_width);
            aspot.time = time;

            // Second clone pass. An NPC whose clone_of equals its own index, or any variant actor,
            // gets clone_nmr - 1 more copies: base actors are cloned from themselves, variants
            // from their base with the variant kept. nnn is fixed first, so new clones are not
            // cloned again. With clone_nmr = 3, two copies are added. src is 0, so CloneActor runs
            // no start scripts here; they run for all actors further down.
            nnn = ac.Count;
            for (int a3 = 0; a3 < nnn; a3++)
                if (ac[a3].type == (int)SystemPartType.NPC && (ac[a3].clone_of == ac[a3].index || ac[a3].variant > 0))
                {
                    for (int a4 = 0; a4 < ac[a3].clone_nmr - 1; a4++)
                    {
                        if (ac[a3].variant == 0) CloneActor(a3, 0, ac[a3].variant);
                        if (ac[a3].variant > 0) 
                        {
                            CloneActor(ac[a3].clone_of, 0, ac[a3].variant);
                            ac[ac.Count - 1].clone_of = ac[a3].clone_of;
                            ac[ac.Count - 1].clone_org = ac[a3].clone_of;
                        }
                    }
                }

            // The job system needs the final actor list and the clock before GenerateCity runs.
            p.job.ac = ac;
            p.job.time = time;
            p.job.GenerateCity();

            gm.LoadGM(scn.auniv.dir, device);
            gm.time = time;
            gm.p = p;
            gm.OnInitMap += new InitMapHandler(InitMap);
            gm.OnPeriodAdd += new PeriodAddHandler(PeriodAdd);
            // The player starts at the scenario's start site on the first global map, when one
            // exists.
            if (gm.gmi.Count > 0) gm.SetPlayerPos(0, scn.astart.gsite);

            // sic_ind and scat_ind are parallel lists. For each pair, every sd entry of item
            // collection sic_ind[k] whose cat equals scat_ind[k] becomes a slot. With sic_ind =
            // [2], scat_ind = [5] and ic[2].sd categories [5, 1, 5], the slots are (2, 0) and (2,
            // 2).
            for (int a3 = 0; a3 < ac.Count; a3++)
            {
                ac[a3].slot.Clear();
                for (int a4 = 0; a4 < ac[a3].sic_ind.Count; a4++)
                {
                    for (int a5 = 0; a5 < p.item.ic[ac[a3].sic_ind[a4]].sd.Count; a5++)
                        if (p.item.ic[ac[a3].sic_ind[a4]].sd[a5].cat == ac[a3].scat_ind[a4])
                            ac[a3].slot.Add(new SlotItem(ac[a3].sic_ind[a4], a5));
                }
                ac[a3].SolveRType();
                ac[a3].amc.so = so;
            }
            p.ac_dummy.ac = ac;
            p.ac_dummy.amc.so = so;
            // Binds the player to so and ac before the quests are loaded and the start scripts
            // run.
            InitPlayer();
            p.time = time;
            p.cai.spell = spell;
            p.OnSkipTime += new SkipTimeHandler(SkipTime);
            p.OnExitConversation += new ExitConversationHandler(ExitConversation);
            p.OnShowTip += new ShowTipHandler(ShowTip);
            p.com_disp = com_disp;
            // quests.dat has no existence check, so a missing file makes FileStream throw out of
            // InitData; tips.dat inside LoadQuests is optional.
            LoadQuests();
            CheckQuests();
            loading = 100;
            sphere = Mesh.Sphere(device, 1, 5, 5);
            // made before the start scripts and the start map's clones, which may play sounds
            snd = new SoundControl();

            // Start scripts run in this order: scenario start script, each active option's script,
            // then every actor's own start_script. NewDay then forces day schedules with no
            // autosave and no customer setup.
            p.ac_dummy.ApplyScripts(scn.astart.script, -1);
            for (int a3 = 0; a3 < scn.ascen.opt.Count; a3++) if (scn.ascen.opt[a3].active) p.ac_dummy.ApplyScripts(scn.ascen.opt[a3].script, -1);
            for (int a3 = 0; a3 < ac.Count; a3++) ac[a3].ApplyScripts(ac[a3].aai.start_script, -1);
            NewDay(true, false, false);
            InitActors();
            p.item.inv = p.inv;
            p.item.slot = p.slot;
            p.item.FillCausal();
            // Sets every cmd and bmd entry of the player's bgen to change value 0.
            for (int a3 = 0; a3 < p.mod.bgen.cmd.Count; a3++) p.SetBGenChange(0, a3, 0);
            for (int a3 = 0; a3 < p.mod.bgen.bmd.Count; a3++) p.SetBGenChange(1, a3, 0);

            // -2 rather than -1 skips both the def_entry and the gate fallback in InitMap; the
            // player is only placed where a component's pdef1 equals -2. new_sch is false because
            // NewDay already chose schedules, and init_cust is true.
            InitMap(scn.astart.map, -2, null, false, true, -1);
            // Shows the last tip whose run_when is 1 and that has not been shown yet.
            ShowTip(1, false);
        }

        /// <summary>
        /// Turns each entry of so.auc into a scenery actor built in code instead of from a file. It
        /// gets one schedule named auto_def with 100 in every day_prob slot, pointing at
        /// conversation 0, which is hidden (noshow) and holds copies of the entry's scripts.
        /// bc_pdef comes from the entry's pdef1, linking the actor to matching map components.
        /// </summary>
        public int AddAutoComp()
        {
            int ncnt = 0;

            for (int a3 = 0; a3 < so.auc.Count; a3++)
            {
                ac.Add(new ActorInfo(scn));
                ActorInfo ac2 =ac[ac.Count-1];
                ac2.aai.sch.Add(new ScheduleInfo());
                ac2.aai.sch[0].conv_ind.Add(new ProbListItem(0));
                ac2.aai.sch[0].name = "auto_def";
                for (int b = 0; b < ac2.aai.sch[0].day_prob.Length; b++) ac2.aai.sch[0].day_prob[b] = 100;
                ac2.aai.con.Add(new ConversationInfo());
                ac2.aai.con[0].script.Clear();
                for (int b = 0; b < so.auc[a3].script.Count; b++) ac2.aai.con[0].script.Add(new ScriptInfo(so.auc[a3].script[b]));
                ac2.aai.con[0].name = "auto_def";
                ac2.aai.con[0].noshow = true;
                ac2.type = (int)SystemPartType.SCN_OBJ;
                ac2.bc_pdef = so.auc[a3].pdef1;
                ac2.pers.name = "AutoComp " + a3;
                ncnt++;
            }
            // The count lets InitData advance its index counter past these actors.
            return ncnt;
        }
        

        /// <summary>
        /// Loads or generates a map, rebinds actors and the player to it and places the player.
        /// Returns true only when a .map file was loaded or a dungeon was generated. nmr &gt; 0
        /// selects mapi[nmr - 1]; -1 generates a dungeon; any other value keeps the current map
        /// contents and only redoes the binding and placement. bc_pdef picks the entry component,
        /// ac_call is remembered as the player's last gate.
        /// </summary>
        public bool InitMap(int nmr, int bc_pdef, List<ScriptInfo> script, bool new_sch, bool init_cust, int ac_call)
        {
            bool groundup = false;
            bool multi_entry = false;
            bool repath = false;
            int a,b;
            if (nmr > 0 && nmr - 1 < mapi.Count)
            {
                // The extension is tested with Contains, so a name holding both ".map" and ".ma2"
                // runs both loaders. Only the .map path reloads buildings and resets last_bc_ind
                // to 0.
                if (mapi[nmr - 1].fname.Contains(".map"))
                {
                    so.LoadMap(device, scn.auniv.dir + @"maps\" + mapi[nmr - 1].fname, nmr);

                    groundup = true;
                    so.last_bc_ind = 0;

                    for (int a2 = 0; a2 < so.build.Count; a2++) so.LoadBuild(device, a2);
                }
                if (mapi[nmr - 1].fname.Contains(".ma2"))
                {
                    so.LoadMap2(device, scn.auniv.dir + @"maps\" + mapi[nmr - 1].fname, nmr);
                }
                // Components from last_bc_ind on are dropped before map mods apply. With
                // last_bc_ind 12 and 15 components, positions 12, 13 and 14 are removed.
                while (so.bc.Count > so.last_bc_ind)
                {
                    so.bc.RemoveAt(so.last_bc_ind);
                }
                so.ApplyMapMods();
                repath = false;
            };
            // A script passed in replaces the stored generation script; a null script reuses a
            // copy of the stored one, which is how re-entering an existing dungeon regenerates it.
            // When both are empty the map is still generated with size 20 and an empty spom.
            if (nmr == -1)               //Dungeon generation
            {
                if (script != null)
                {
                    so.gen_script.Clear();
                    for (int a3 = 0; a3 < script.Count; a3++) so.gen_script.Add(new ScriptInfo(script[a3]));
                }
                if (script == null && so.gen_script != null)
                {
                    script = new List<ScriptInfo>();
                    for (int a3 = 0; a3 < so.gen_script.Count; a3++) script.Add(new ScriptInfo(so.gen_script[a3]));
                }
                if (script != null)
                {
                    int size = 20;
                    string spom="";
                    // The last "dung"/"generate" entry wins: its val is the map size and its spom
                    // goes to GenerateMap.
                    for (int a3 = 0; a3 < script.Count; a3++)
                    {
                        if (script[a3].str == "dung" && script[a3].op == "generate")
                        {
                            size = script[a3].val;
                            spom = script[a3].spom;
                        }
                    }
                    so.GenerateMap(device, spom, size);

                    // combat = 1 makes the check at the end of InitMap switch the player into
                    // combat mode.
                    so.combat = 1;
                    groundup = true;
                    so.last_bc_ind = 0;

                    for (int a3 = 0; a3 < so.build.Count; a3++) so.LoadBuild(device, a3);
                    while (so.bc.Count > so.last_bc_ind) so.bc.RemoveAt(so.last_bc_ind);
                    so.CompleteDG();
                    PopulateDungeon(script);
                    so.ApplyMapMods();
                    // The player is put eight units west of the dungeon offset, and repath stays
                    // true so the entry search below is skipped.
                    p.amc.ExitComponent(false, -16);
                    p.amc.comp_target = -1;
                    p.amc.SetPosition(new Vector3(so.dg.off_x - 8, so.dg.off_y, 0), 2);

                    repath = true;
                    p.sum.Unlock(10);
                }
            }

            // Stored even for 0 or -1, so CheckSound and the customer code see the number that was
            // asked for.
            act_map = nmr;
            for (int a3 = 0; a3 < ac.Count; a3++)
            {
                // A component gets its ac_pers from each actor that has a pbc entry for this map;
                // bc_ind is range checked because the map may have fewer components than when the
                // entry was made.
                for (int a2 = 0; a2 < ac[a3].amc.pbc.Count; a2++) if(ac[a3].amc.pbc[a2].map_ind == act_map && ac[a3].amc.pbc[a2].bc_ind < so.bc.Count) so.bc[ac[a3].amc.pbc[a2].bc_ind].ac_pers = a3;
            }
            if (new_sch)
            {
                // new_sch makes every actor pick a fresh day schedule, as TravelTo asks.
                for (int a3 = 0; a3 < ac.Count; a3++) ac[a3].DaySchedule(4);
            }
            p.job.so = so;
            if (init_cust) p.job.InitCustomers(nmr);

            // Actors are reset before the player, then any conversation is closed so no actor
            // stays occupied across the map change.
            InitActors();
            InitPlayer();
            ExitConversation(1);
            // snd is null until InitData creates it. CheckSound starts a track only while music_on
            // is -1, so a new map gets new music on the next sound pass.
            if (snd != null) snd.StopMusic();

            // Finds the entry: the last component whose pdef1 equals bc_pdef. Several matches set
            // multi_entry, and then the component last selected on the gate actor the player came
            // through is used instead, if that actor is scenery with the same bc_pdef. Example:
            // bc_pdef 7 matches components 3 and 9, so b = 9; if the last gate's bc_ind_sel is 3,
            // b becomes 3.
            if (!repath)
            {
                multi_entry = false;
                b = -1;
                for (a = 0; a < so.bc.Count; a++)
                    if (bc_pdef != -1 && so.bc[a].pdef1 == bc_pdef)
                    {
                        if (b != -1) multi_entry = true;
                        b = a;
                    }
                if (multi_entry && p.last_gate > -1 && ac[p.last_gate].type == (int)SystemPartType.SCN_OBJ && ac[p.last_gate].bc_pdef == bc_pdef)
                {
                    b = ac[p.last_gate].bc_ind_sel;
                }
                // With no bc_pdef the map's def_entry is used; if the map has none, the last
                // component whose type name contains "gate" is used. If nothing matches, the
                // player is not moved.
                if (bc_pdef == -1 && so.def_entry != -1) b = so.def_entry;
                if (bc_pdef == -1 && so.def_entry == -1)
                {
                    for (a = 0; a < so.bc.Count; a++) if (so.ci[so.bc[a].ci_ind].name.Contains("gate")) b = a;
                }
                if(b !=-1)
                {
                    // The player enters component b and then exits it straight away, which leaves
                    // the player at that component.
                    p.amc.EnterComponent(b, 0);
                    p.amc.ExitComponent(false, 56);
                }
            }

            camera_mode = 1;
            bool cmb2 = false;
            // Clones left in cmode 1 are taken out of it and restart their day. Followers are
            // moved to the player. Any in-map actor whose cmode is not -1 puts the player into
            // combat mode, as does the map's combat flag.
            for (int a3 = 0; a3 < ac.Count; a3++)
            {
                if (ac[a3].cai.cmode == 1 && ac[a3].clone_of != -1)
                {
                    ac[a3].cai.cmode = -1;
                    ac[a3].ResetDay();
                }
                if (ac[a3].following_p) ac[a3].amc.SetFollowPos(p.amc.Trans, p.amc.Rot, true);
                if (ac[a3].in_map && ac[a3].cai.cmode != -1) cmb2 = true;
            }
            if ((this.so.combat == 1) | cmb2) p.CombatMode(true);
            else p.CombatMode(false);
            // Stored after the entry search, so the next InitMap call can use this actor's
            // selected component when a map has several entries.
            p.last_gate = ac_call;
            p.InitLights();
            return groundup;
        }

        /// <summary>
        /// Fills a generated dungeon under a difficulty budget. "dung enemy" entries give a job
        /// number (ind) and a weight (val); "dung generate" gives the budget in val2, 80 by
        /// default. Components with pdef2 == 1 are spawn spots and are cleared first. Each round
        /// takes a weighted job, a random free spot and a random actor holding that job; if the
        /// actor's cai.diff fits the remaining budget, the spot's pdef3 is set to the job's pdef
        /// and the spot is used up.
        /// </summary>
        public void PopulateDungeon(List<ScriptInfo> script)
        {
            List<int> pnmr = new List<int>();
            List<int> ppr = new List<int>();
            int pind, cind;
            List<int> cbc = new List<int>();
            List<int> cac = new List<int>();
            int diff = 80;

            for (int a = 0; a < script.Count; a++)
            {
                if (script[a].str == "dung" && script[a].op == "enemy")
                {
                    pnmr.Add(script[a].ind);
                    ppr.Add(script[a].val);
                }
                if (script[a].str == "dung" && script[a].op == "generate")
                {
                    diff = script[a].val2;
                }
            }
            cbc.Clear();
            for (int a = 0; a < so.bc.Count; a++) if (so.bc[a].pdef2 == 1)
                {
                    cbc.Add(a);
                    so.bc[a].pdef3 = 0;
                    so.bc[a].pdef1 = 0;
                }

            // The loop stops at the first round that fails: no spots left, no actor with the job,
            // or a candidate too hard for the remaining budget. With budget 80 and candidates of
            // diff 30, 30, 25: two placements leave 20, and a third draw of the 25 actor ends the
            // loop even if cheaper actors exist.
            bool go = true;
            while (go)
            {
                pind = -1; cind = -1;
                go = false;
                // pind indexes pnmr and ppr together and is chosen by SelectFromProbList over the
                // weights in ppr.
                if (ppr.Count >0) pind = sc.SelectFromProbList(ppr);
                if (cbc.Count > 0) cind = ra1.Next(cbc.Count);

                if (pind != -1 && cind != -1)
                {
                    cac.Clear();
                    int cac_ind = -1;
                    for (int a = 0; a < p.job.ut.Count; a++)
                    {
                        for (int b = 0; b < p.job.ut[a].js.Count; b++)
                            if (p.job.ut[a].js[b].job == pnmr[pind])
                                cac.Add(p.job.ut[a].ac_ind);
                    }
                    if (cac.Count > 0) cac_ind = ra1.Next(cac.Count);
                    if ((cac_ind != -1) && (ac[cac[cac_ind]].cai .diff <= diff))
                    {
                        diff -= ac[cac[cac_ind]].cai.diff;
                        so.bc[cbc[cind]].pdef3 = p.job.uj[pnmr[pind]].pdef;
                        go = true;
                        cbc.RemoveAt(cind);
                    }
                }
            }

            //remove unused gates
            pnmr.Clear();
            ppr.Clear();
            cbc.Clear();
            cac.Clear();
            // Each placement object is unbound, then bound to every component whose pdef2 equals
            // its bc_pdef; it is active and in the map only if at least one such component exists.
            for (int nn = 0; nn < ac.Count; nn++) if (ac[nn].type == (int)SystemPartType.PLCMT_OBJ)
            {
                ac[nn].bc_ind.Clear();
                ac[nn].bc_ind_sel = -1;
                ac[nn].active = false;
                ac[nn].in_map = false;
                for (int nn2 = 0; nn2 < so.bc.Count; nn2++) if (so.bc[nn2].pdef2 == ac[nn].bc_pdef)
                {
                    ac[nn].bc_ind.Add(nn2);
                    ac[nn].active = true;
                    ac[nn].in_map = true;
                }
                // For schedules with a "generate"/"con" script, every conversation of that
                // schedule gets a new three-step script with one amount N = 2 + ra1.Next(8), so 2
                // to 9: a floating "+N gold" message, a pstat change of N, then "change delete".
                for (int nn2 = 0; nn2 < ac[nn].aai.sch.Count; nn2++) if (ac[nn].aai.sch[nn2].IsScript("generate", "con") != -1)
                {
                    for (int nn3 = 0; nn3 < ac[nn].aai.sch[nn2].conv_ind.Count; nn3++)
                    {
                        int a5 = 2 + ra1.Next(8);
                        ac[nn].aai.con[ac[nn].aai.sch[nn2].conv_ind[nn3].ind].script.Clear();
                        ac[nn].aai.con[ac[nn].aai.sch[nn2].conv_ind[nn3].ind].script.Add(new ScriptInfo("fm", "+" + a5 + " gold", 1, 0, 0));
                        ac[nn].aai.con[ac[nn].aai.sch[nn2].conv_ind[nn3].ind].script.Add(new ScriptInfo("pstat", "+", 0, a5, 0));
                        ac[nn].aai.con[ac[nn].aai.sch[nn2].conv_ind[nn3].ind].script.Add(new ScriptInfo("change", "delete", 0, 0, 0));
                    }
                }
            }
        }

        /// <summary>
        /// Rebinds the player to the current map objects and actor list and stops any movement,
        /// target and path; InitMap calls it after every map change.
        /// </summary>
        void InitPlayer()
        {
            p.amc.so = so;
            p.ac = ac;
            p.amc.ac_targ = -1;
            p.StopMove(5);
            p.amc.path.Clear();
            p.fm = fm;
            if (p.mod != null) p.mod.pg.Reset();
        }

        /// <summary>
        /// Puts every actor into a fresh state for the current map: path, occupation and animation
        /// links cleared, stats with effect 7 set to their minimum, trigger 6 events checked,
        /// schedule chosen again from scratch (asch is set to -1 first), then buildings and
        /// dependencies solved.
        /// </summary>
        void InitActors()
        {
            for (int a = 0; a < ac.Count; a++)
            {
                ac[a].amc.path.Clear();
                ac[a].occupied = -1;
                ac[a].anim_ac = -1;
                ac[a].anim_ind = -1;
                for (int a2 = 0; a2 < ac[a].pers.si.Count; a2++)
                    if (ac[a].pers.si[a2].si_effect.Contains(7)) ac[a].pers.si[a2].Val = ac[a].pers.si[a2].min_val;
                for (int a2 = 0; a2 < ac[a].aai.eve.Count; a2++) if (ac[a].aai.eve[a2].trigger == 6) ac[a].CheckEvents(a2);
                ac[a].asch = -1;
                ac[a].SelectSchedule(false);
                ac[a].ReApplySchedule();
                ac[a].PlayerInitBuilding();
                ac[a].SolveDepend(-1, 23);
                // A component is claimed only while the actor's saved pdef1 still matches the
                // component's pdef1, so a map whose layout changed is not mis-assigned. When
                // several actors claim one component, the last one in ac wins.
                for (int a2 = 0; a2 < ac[a].amc.pbc.Count; a2++)
                    if (ac[a].amc.pbc[a2].bc_ind < so.bc.Count && ac[a].amc.pbc[a2].pdef1 == so.bc[ac[a].amc.pbc[a2].bc_ind].pdef1)
                    {
                        so.bc[ac[a].amc.pbc[a2].bc_ind].ac_res = a;
                        so.bc[ac[a].amc.pbc[a2].bc_ind].ac_pers = a;
                    }
            }
        }

        /// <summary>
        /// One frame. SetTime runs first so minute, hour and day handlers fire before anything
        /// moves. The player's surround grid is refreshed before the actors tick. Tick(0), as
        /// FindIteSel uses it, runs all the handlers without moving the clock.
        /// </summary>
        public void Tick(int step)
        {
            int d = time.d;
            SetTime(step);

            so.Tick(step);
            p.Tick(step);
            p.act_map = act_map;
            ActuliseSurround(p.amc);
            for (int a = 0; a < ac.Count; a++)
                ac[a].Tick(step);
            p.SynchronizeToActors(step);

            if (autosave && p.occupied == -1 && gm.global_ind == -1)
            {
                SaveScene(6);
                autosave = false;
            }
            // An actor synced to a partner copies the partner's animation when spot_act is -2, or
            // when both actors' animations match their scheduled ones. The step is scaled by the
            // actor's aspeed_mod: step 16 with aspeed_mod 0.5 advances 8.
            for (int a = 0; a < ac.Count; a++)
            {
                if (ac[a].sync_to != -1 && (ac[a].spot_act == -2 || (ac[ac[a].sync_to].AnimMatch(ac[a].sync_to, ac[ac[a].sync_to].Act_Sch.sel_anim) && ac[a].AnimMatch(a, ac[a].Act_Sch.sel_anim) )))
                {
                    ac[a].Act_Anim.SyncAnim(ac[ac[a].sync_to].Act_Anim, step * ac[a].aspeed_mod);
                    ac[a].mod.Tick(step * ac[a].aspeed_mod);
                }
            }
            if (snd != null && snd.sound_on) CheckSound();
            if (ite_delay > 0) ite_delay--;

            // Quests are checked here only while the player's im list has entries; SetTime also
            // checks them once per game minute.
            if (p.im.Count > 0)
                CheckQuests();
            ManageFMIdeas();

            if (stick_cum)
                StickParticles();
            for (int i = 0; i < so.gd2.Count; i++) so.gd2[i].Tick(step);     
        }

        int stick_timer = 0;

        /// <summary>
        /// Moves particles flagged with stick_type onto a model's mesh. It runs only when
        /// stick_timer has reached zero; otherwise it just counts down. Each NPC within 10 units of
        /// the player is paired with the player.
        /// </summary>
        public void StickParticles()
        {
            if (stick_timer <= 0)
            {
                float dist, minv, mdist;
                Vector3 p1, p2, p3;
                int s_ind;

                for (int a = 0; a < ac.Count; a++) if (ac[a].type == (int)SystemPartType.NPC &&  (ac[a].amc.Trans - p.amc.Trans).Length() < 10f)
                {
                    s_ind = -1;
                    // If the player's particle group has any frames, the player is the source even
                    // when none of them can stick; only otherwise can the NPC be the source. The
                    // last frame with stick_type > 0 is used.
                    if (p.mod.pg.pf.Count > 0)
                    {
                        for (int a2 = 0; a2 < p.mod.pg.pf.Count; a2++) if (p.mod.pg.pf[a2].stick_type > 0)
                        {
                            s_ind = a2;
                            stick_src = p.mod;
                            stick_dst = ac[a].mod;
                        }
                    }
                    else if (ac[a].mod.pg.pf.Count > 0)
                    {
                        for (int a2 = 0; a2 < ac[a].mod.pg.pf.Count; a2++) if (ac[a].mod.pg.pf[a2].stick_type > 0)
                        {
                            s_ind = a2;
                            stick_src = ac[a].mod;
                            stick_dst = p.mod;
                        }
                    }
                    if (s_ind != -1)
                    {
                        mdist = 1000;
                        minv = 1000;
                        // The stick_timer test stops scanning further mesh parts once a particle
                        // has stuck in this call.
                        for (int a3 = 0; a3 < stick_dst.dm.Count; a3++) if (stick_dst.dm[a3].Visible && stick_timer <= 0)
                        {
                            for (int v = 0; v < stick_src.pg.pf[s_ind].p.Count; v++)
                            {
                                // Only particles with rsize above 0.02 and no delay left are
                                // tried. Both points go to world space: the mesh part's center
                                // through its translation and the model's world matrix, the
                                // particle through its frame's world matrix.
                                if (stick_src.pg.pf[s_ind].p[v].rsize > 0.02f && stick_src.pg.pf[s_ind].p[v].delay <= 0)
                                {
                                    p1 = stick_dst.dm[a3].center;
                                    p1.TransformCoordinate(stick_dst.DMTranslation(a3) * stick_dst.Act_World);
                                    p2 = stick_src.pg.pf[s_ind].p[v].pos;
                                    p2.TransformCoordinate(stick_src.pg.pf[s_ind].Act_World);
                                    dist = (p1 - p2).Length();
                                    // Within the part's reach, the part's vertices are searched
                                    // for one closer than 0.15 to the particle; minv keeps the
                                    // nearest distance seen, and the search stops at the first
                                    // vertex under 0.15.
                                    if (dist < stick_dst.dm[a3].reach)
                                    {
                                        pom = -1;
                                        minv = 1000;
                                        for (int b = 0; b < stick_dst.dm[a3].verts.Count; b++)
                                        {
                                            p3 = stick_dst.dm[a3].verts[b].v.Position;
                                            p3.TransformCoordinate(stick_dst.DMTranslation(a3) * stick_dst.Act_World);
                                            dist = (p2 - p3).Length();
                                            if (dist < minv) { minv = dist; }
                                            if (dist < 0.15f) { pom = b; break; }
                                        }
                                        // The particle becomes a stuck particle at that vertex and
                                        // its normal and is removed from its frame; v-- keeps the
                                        // index right after RemoveAt. stick_timer 7 skips the next
                                        // seven calls.
                                        if (pom != -1)
                                        {
                                            stick_dst.pg.stick.Stick(stick_dst.dm[a3].verts[pom].v.Position, stick_dst.dm[a3].verts[pom].v.Normal, a3, stick_src.pg.pf[s_ind].p[v].size, stick_src.pg.pf[s_ind].stick_type);
                                            stick_src.pg.pf[s_ind].p.RemoveAt(v); v--;
                                            stick_timer = 7;
                                            break;
                                        }
                                        if (minv < mdist) mdist = minv;
                                    }
                                }
                            }
                        }
                        // When particles came within reach but the nearest vertex was over 0.6
                        // away, sticking waits five calls. Example: nearest vertex 0.8 away gives
                        // no stick and stick_timer 5.
                        if (mdist > 0.6f && mdist != 1000) stick_timer = 5;
                    }
                }
            }
            else stick_timer--;
        }

        /// <summary>
        /// The clock runs only while it is not stopped, the player's occupied is not 1, the global
        /// map is closed and no spot of ctype 1 is running. Each call adds step * 2 seconds: step
        /// 16 adds 32 seconds.
        /// </summary>
        public void SetTime(int step)
        {
            if ((!time_stop) && (p.occupied != 1) && (gm.global_ind == -1) && ((aspot.running == -1) || (aspot.ctype != 1))) time.s += step * 2;
            // new_minute is raised by the clock and cleared here, so the minute work runs once per
            // game minute. A day change from the clock starts NewDay only in non-period mode, with
            // autosave and customer setup.
            if (time.new_minute)
            {
                p.ApplySituation(0, 3);
                p.job.NewMinute(1);
                if ((!time.per_active) && (time.new_day)) NewDay(false, true, true);
                CheckQuests();
                for (int a = 0; a < ac.Count; a++) ac[a].TimeMin();
                p.TimeMin(time.per_active);
                time.new_minute = false;
            }
            if (time.new_hour)
            {
                p.ApplySituation(0, 2);
                // Every game hour each actor's flags group 5 is reset.
                for (int a = 0; a < ac.Count; a++) ac[a].ResetFlags(5);
                time.new_hour = false;
            }
        }

        /// <summary>
        /// Fills the mover's sur_size by sur_size grid, centered on its position, from the map's
        /// obstacle grid at bp_sampling cells per unit; cells outside the map count as obstacle 1.
        /// The parameter p hides the player field: here it is the mover passed in, which Tick gives
        /// as p.amc. Example: bp_sampling 4, X = 10.3, sur_size 9: row a = 0 reads cell (int)(41.2
        /// - 4 + 0) = 37.
        /// </summary>
        public void ActuliseSurround(ActorMoveControl p)
        {
            int ind_x, ind_y;

            for (int a = 0; a < p.sur_size; a++)
            {
                for (int b = 0; b < p.sur_size; b++)
                {
                    ind_x = (int)((p.Trans.X * so.bp_sampling) - (p.sur_size / 2) + a);
                    ind_y = (int)((p.Trans.Y * so.bp_sampling) - (p.sur_size / 2) + b);
                    if ((ind_x > -1) && (ind_y > -1) && ind_x < (so.size_x * so.bp_sampling) && ind_y < (so.size_y * so.bp_sampling))
                        p.sur[a][b].obst = so.be[ind_x][ind_y].obst;
                    else
                        p.sur[a][b].obst = 1;
                    p.sur[a][b].pos = new Vector3(p.Trans.X + (float)((a - (p.sur_size / 2)) / so.bp_sampling), p.Trans.Y + (float)((b - (p.sur_size / 2)) / so.bp_sampling), p.Trans.Z);
                }
            }
        }

        /// <summary>
        /// Starts a new day for the player, the actors and the citizens. force_daysch makes actors
        /// choose day schedules; asave asks Tick for an autosave; from_time also resets customers
        /// for the current map.
        /// </summary>
        public void NewDay(bool force_daysch, bool asave, bool from_time)
        {
            p.ApplySituation(0, 0);
            ExitConversation(1);
            for (int b = 0; b < ac.Count; b++) ac[b].ResetFlags(1);
            p.NewDay();
            for (int a = 0; a < ac.Count; a++) ac[a].NewDay(force_daysch);
            // Actors whose schedule has org_comp -3 pick a random partner only after every actor
            // has its new day, so the partner's schedule is already set.
            for (int a = 0; a < ac.Count; a++) if (ac[a].asch != -1 && ac[a].Act_Sch.org_comp == -3) ac[a].SelectRandomPartner();
            // Cleared before PeriodAdd, so PeriodAdd's own new_day check cannot call NewDay again.
            // PeriodAdd(0, false) resets the clock to dlim:00:00 in period mode and changes
            // nothing otherwise.
            time.new_day = false;
            PeriodAdd(0, false);
            autosave = asave;
            for (int a = 0; a < p.job.cit.Count; a++) p.job.cit[a].ResetFlags(1);
            if (from_time) p.job.InitCustomers(act_map);
        }

        /// <summary>
        /// In period mode only: moves the clock on by nmr periods and sets it to dlim:00:00, frees
        /// every component's reservation and applies situation 1 nmr times. If a day change is
        /// pending, NewDay runs with autosave, and customers are reset for the current map.
        /// </summary>
        public void PeriodAdd(int nmr, bool fade)
        {
            if (time.per_active)
            {
                ExitConversation(0);
                time.p += nmr;
                time.h = time.dlim;
                time.m = 0;
                time.s = 0;
                for (int b = 0; b < so.bc.Count; b++) so.bc[b].ac_res = -1;
                for (int a = 0; a < nmr; a++) p.ApplySituation(0, 1);
                if (time.new_day) NewDay(true, true, true);
                p.NewPeriod(nmr);
                for (int a = 0; a < ac.Count; a++) ac[a].NewPeriod(nmr);
                p.job.so = so;
                p.job.InitCustomers(act_map);
                // With fade, SkipTime(5) adds five minutes after the reset, so the clock shows
                // dlim:05 and the fade starts; nmr = 0 never fades.
                if (nmr > 0 & fade) SkipTime(5, false);
            }
        }

        public void ResetCustomers()
        {
            p.job.so = so;
            p.job.InitCustomers(act_map);
        }

        void EndGame(int type)
        {
        }

        //CLICK
        int old_cnt = -1;

        /// <summary>
        /// Handles the pointer over the conversation option list of the player's partner
        /// (p.sync_to). old_cnt keeps the last hovered line, so hovering only acts when the line
        /// changes, while a click always acts. ShowINADesc runs for every newly hovered line, and
        /// its result also gates selection.
        /// </summary>
        public void FindIteSel(int x, int y, bool click)
        {
            int sel_line;
            int sel_ite = -1;
            int ind;
            bool sell = true;
            int rs = -1;

            sel_line = com_disp.FindIteLine(x, y);
            if (sel_line == -1) old_cnt = -1;
            ind = p.sync_to;
            if (ind != -1 && sel_line >= 0 && sel_line < ac[p.sync_to].ina_opt.Count && ((old_cnt != sel_line) || click))
            {
                sel_ite = ac[ind].ina_opt[sel_line];
                old_cnt = sel_line;

                if (ac[ind].ShowINADesc(sel_ite) && click && sell && (ind != -1)
                    && (((ac[ind].ina_opt.Count > sel_line) && (ite_delay <= 0)) || ((ac[ind].ina_opt.Count > 0) && (ite_delay <= 0))))
                {
                    // IteSelected's result picks the follow-up: 0 and 2 end the conversation with
                    // different source codes, 1 restarts the running spot, 3 hides the option
                    // list. Tick(0) then applies the effects without moving the clock, and old_cnt
                    // is reset so the next hover redraws.
                    rs = ac[ind].IteSelected(sel_ite);
                    ite_delay = 5;
                    if (rs == 0) ExitConversation(3);
                    if (rs == 1) aspot.restart = true;
                    if (rs == 2) ExitConversation(4);
                    if (rs == 3) { com_disp.Hide(true);}
                    Tick(0);
                    old_cnt = -1;
                }            
            }
        }

        /// <summary>
        /// Chooses the actor under the pointer ray from pick_source toward pick_direction, treated
        /// as two points on the line. A point's distance to the line is |(d - s) x (s - t)| / |d -
        /// s|. NPCs are tested joint by joint and need a distance under 1.5; scenery and placement
        /// objects are tested per visible component with their own size limit.
        /// </summary>
        public void FindSelection(Vector3 pick_source, Vector3 pick_direction)
        {
            Vector3 test_p;
            double dist;
            double min = 2000;
            int n_ind = -1;
            int a, b;

            if (p != null && p.occupied == -1)
            {
                for (a = 0; a < ac.Count; a++) if (ac[a].active)
                {
                    // min restarts at 2000 for each actor, so the selection goes to the last actor
                    // in ac order with any joint in range, not to the nearest one overall.
                    min = 2000d;
                    // An NPC can be picked only when it is not synced to someone and either the
                    // player is in combat or its current schedule has conversations.
                    if (ac[a].type == (int)SystemPartType.NPC && ac[a].sync_to == -1 && ((p.in_combat == true) || (ac[a].asch!= -1 && ac[a].Act_Sch.conv_ind.Count > 0)))
                    {
                        for (b = 0; b < ac[a].mod.jo.Count; b++)
                        {
                            test_p = new Vector3(0, 0, 0);
                            test_p.TransformCoordinate(ac[a].mod.JointPos(b) * Matrix.Translation(ac[a].Act_Anim.off_pos) * Matrix.RotationZ(ac[a].amc.Rot.Z) * Matrix.Translation(ac[a].amc.Trans));
                            dist = sc.CrossProduct(pick_direction - pick_source, pick_source - test_p).Length() / (pick_direction - pick_source).Length();

                            // Weights favor or exclude actors: cmode 0 scales the distance by 0.3,
                            // so a joint 1.0 away counts as 0.3; states 3, 7 and 9 scale by 10, so
                            // even a joint 0.2 away counts as 2.0 and fails the 1.5 limit.
                            if (ac[a].cai.cmode == 0) dist *= 0.3;
                            if ((ac[a].cai.cmode != -1) && ((ac[a].cai.state == 3) || (ac[a].cai.state == 7) || (ac[a].cai.state == 9))) dist *= 10;

                            if (dist < min && dist < 1.5)
                            {
                                min = dist;
                                n_ind = a;
                            }
                        }
                    }
                    // Objects are tested only while no actor has been picked yet in this pass. The
                    // size comes from the dat entry with id 0, 5 by default, and the test point
                    // lies siz / 2 below the component's position.
                    if ((ac[a].type == (int)SystemPartType.SCN_OBJ || ac[a].type == (int)SystemPartType.PLCMT_OBJ) && n_ind == -1)
                    {
                        for (int gd = 0; gd < ac[a].bc_ind.Count; gd++)
                        {
                            if (ac[a].bc_ind [gd] > -1 && ac[a].bc_ind [gd] < so.bc.Count && so.bc[ac[a].bc_ind[gd]].visible == true)
                            {
                                int siz = 5;
                                for (int a2 = 0; a2 < ac[a].dat.Count; a2++) if (ac[a].dat[a2].id == 0) siz = ac[a].dat[a2].val;

                                test_p = new Vector3(0, 0, 0);
                                test_p.TransformCoordinate(Matrix.Translation(so.bc[ac[a].bc_ind[gd]].trans + new Vector3(0, 0, -(siz / 2f))));
                                dist = sc.CrossProduct(pick_direction - pick_source, pick_source - test_p).Length() / (pick_direction - pick_source).Length();

                                if (dist < min && dist < siz)
                                {
                                    min = dist;
                                    // Scenery is picked only when it has a conversation and is not
                                    // cloned (clone_nmr 0) or this is its selected component;
                                    // placement objects are always picked and moved to the
                                    // component.
                                    if (ac[a].type == (int)SystemPartType.SCN_OBJ && (ac[a].clone_nmr == 0 || ac[a].bc_ind_sel == ac[a].bc_ind[gd]) && ac[a].asch != -1 && ac[a].Act_Sch.conv_ind.Count > 0) { n_ind = a; ac[a].bc_ind_sel = ac[a].bc_ind[gd]; }
                                    if (ac[a].type == (int)SystemPartType.PLCMT_OBJ)
                                    {
                                        n_ind = a;
                                        ac[a].bc_ind_sel = ac[a].bc_ind[gd];
                                        ac[a].amc.Trans = so.bc[ac[a].bc_ind[gd]].trans;
                                        // For a schedule with exactly 50 conversations, only the
                                        // one at the chosen component's position gd gets priority
                                        // 1, so each placement component runs its own
                                        // conversation.
                                        for (int a2 = 0; a2 < ac[a].aai.sch.Count; a2++)
                                            if (ac[a].aai.sch[a2].conv_ind.Count == 50)
                                            {
                                                for (int b2 = 0; b2 < ac[a].aai.sch[a2].conv_ind.Count; b2++)
                                                    ac[a].aai.con[ac[a].aai.sch[a2].conv_ind[b2].ind].priority = 0;
                                                ac[a].aai.con[ac[a].aai.sch[a2].conv_ind[gd].ind].priority = 1;
                                            }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Only one actor stays highlighted. Components are highlighted and the personal
            // display filled only while the player is not in an action.
            if (p != null && so != null)
            {
                p.ac_sel = -1;
                for (int a2 = 0; a2 < ac.Count; a2++) ac[a2].highlight = false;
                if (n_ind != -1)
                {
                    p.ac_sel = n_ind;
                    if ((ac[n_ind].type == (int)SystemPartType.SCN_OBJ || ac[n_ind].type == (int)SystemPartType.PLCMT_OBJ) && p.in_act == false) so.bc_highlight = ac[n_ind].bc_ind_sel;
                    if (p.in_act == false)
                    {
                        ac[n_ind].highlight = true;
                        ac[n_ind].FillPersDisp();
                    }
                }
                else
                {
                    if (p.occupied != 1) pers_disp.Hide(false);
                    so.bc_highlight = -1;
                }
            }
        }

        /// <summary>
        /// src &gt;= 0 starts lip sync on that actor and records it so CheckSound can stop it when
        /// the clip ends. An empty file name stops all sounds instead of playing one. snd must
        /// already exist; InitData creates it.
        /// </summary>
        public void PlaySound(string file, int src, bool interrupt)
        {
            if (src >= 0)
            {
                snd.lipsync = src;
                ac[src].mod.anim.StartLipsync();
            }
            if (file != "")
            {
                snd.rnd_on = false;
                snd.PlaySound(file, interrupt);
            }
            else
            {
                snd.StopAllSound(-100);
            }
            
        }

        /// <summary>
        /// Runs each Tick while sound is on. For actors with a running animation it follows the
        /// animation set's background, random and action sounds; it also plays schedule sounds near
        /// the player. Sound kinds no actor asked for are stopped, a finished lip sync is ended,
        /// and music is chosen when none plays.
        /// </summary>
        void CheckSound()
        {
            int vol, maxDist;
            bool bbg = false;
            bool brn = false;

            for (int a = 0; a < ac.Count; a++)
            {
                if (ac[a].anim_ind != -1 && ac[a].mod.anim != null)
                {
                    Animation xanim = ac[a].mod.anim;
                    // nc marks that this actor changed a sound this pass, and only then is the
                    // action volume set again.
                    bool nc = false;

                    if (xanim.Act_Aset.snd.bcg_sound_file != "")
                    {
                        if (snd.bck_on == -1 || xanim.reload_sound == true)
                        {
                            if (xanim.reload_sound == false || xanim.Act_Aset.snd.bcg_sound_file != snd.bck_string)
                            {
                                snd.StartBckSound(xanim.Act_Aset.snd.bcg_sound_file);
                                bbg = true;
                                nc = true;
                            }
                        }
                    }

                    // brn and bbg record whether any actor wants random or background sound this
                    // pass; they decide the stops after the loop.
                    if (xanim.Act_Aset.snd.rnd_sound_file.Count > 0) brn = true;

                    if (xanim.Act_Aset.snd.rnd_sound_file.Count > 0 && (snd.rnd_on == false || xanim.reload_sound == true))
                    {
                        snd.StopRndSound(0);
                        for (int b = 0; b < xanim.Act_Aset.snd.rnd_sound_file.Count; b++) snd.AddRndSound(xanim.Act_Aset.snd.rnd_sound_file[b]);
                        snd.rnd_prob = xanim.Act_Aset.snd.rnd_prob ;
                        snd.rnd_dist  = xanim.Act_Aset.snd.rnd_dist ;
                        xanim.reload_sound = false;
                        nc = true;
                    }

                    if (xanim.Act_Aset.snd.stype > 0)
                    {
                        brn = true;
                        if (xanim.Act_Aset.snd.stype == 1) bbg = true;
                        nc = true;
                    }

                    if (xanim.Act_Aset.snd.stype > 0 && (snd.rnd_on == false || xanim.reload_sound == true))
                    {
                        snd.InitActionSound(xanim.Act_Aset.snd.stype, xanim.Act_Aset.snd.sdir, xanim.Act_Aset.speed);
                        xanim.reload_sound = false;
                        nc = true;
                    }

                    // Volume falls with distance over 40 units with a base of 50: at 30 units vol
                    // = (40 - 30) / 40 * 100 + 50 = 75, at 10 units 125 is capped to 100. An rtype
                    // 2 schedule uses the master volume.
                    if (nc && (ac[a].Act_Sch.rtype != 2))
                    {
                        maxDist = 40;
                        vol = (int)(((double)(maxDist - ((ac[a].amc.Trans - p.amc.Trans).Length())) / ((double)(maxDist)) * 100)) + 50;
                        if (vol > 100) vol = 100;
                        snd.ActionVolume(vol);
                    }
                    else if (nc)
                    {
                        snd.ActionVolume(snd.master_volume);
                    }
                }

                // A schedule sound plays only for an active, unoccupied, unsynced actor within the
                // sound's dist of the player. It replaces the background sound when a different
                // file is playing, and its volume uses the same formula with dist in place of 40.
                if ((ac[a].active == true) && (ac[a].asch != -1) && (ac[a].Act_Sch.sch_sound != -1)
                    && ((ac[a].amc.Trans - p.amc.Trans).Length() < ac[a].Act_Sch.Act_Sound.dist) && (ac[a].occupied != 1) && (ac[a].sync_to == -1))
                {
                    if ((snd.bck_on == -1) || (ac[a].Act_Sch.Act_Sound.file != snd.bck_string))
                    {
                        snd.StopBackgroundSound(1);
                        snd.StartBckSound(ac[a].Act_Sch.Act_Sound.file);
                    }
                    vol = (int)(((double)(ac[a].Act_Sch.Act_Sound.dist - ((ac[a].amc.Trans - p.amc.Trans).Length())) / ((double)(ac[a].Act_Sch.Act_Sound.dist)) * 100)) + 50;
                    if (vol > 100) vol = 100;
                    snd.BckVolume(vol);
                    bbg = true;
                }
            }
            if ((brn == false) && (snd.rnd_on == true)) snd.StopRndSound(1);
            if ((bbg == false) && (snd.bck_on != -1)) snd.StopBackgroundSound(2);

            // Lip sync ends when the tracked clip reaches its duration or was switched off, and
            // the actor's mouth animation stops with it.
            if (((snd.lipsync >= 0) && (snd.ad[snd.ls_aud_ind].CurrentPosition >= snd.ad[snd.ls_aud_ind].Duration)) || (snd.lipsync_off == true))
            {
                ac[snd.lipsync].mod.anim.StopLipsync();
                snd.lipsync = -1;
                snd.ls_aud_ind = 0;
                snd.lipsync_off = false;
            }

            // Music sources are tried in order: the map table's list, the loaded map's own list,
            // then combat music; each later one only while music_on is still -1. None of them runs
            // on a generated dungeon, where act_map is -1.
            if (snd.music_on == -1 && act_map > 0 && mapi[act_map-1].music.Count > 0)
            {
                vol = ra1.Next(mapi[act_map - 1].music.Count);
                snd.StartMusic(mapi[act_map - 1].music[vol].fname);
            }

            if (snd.music_on == -1 && act_map > 0 && so.music.Count > 0)
            {
                vol = ra1.Next(so.music.Count);
                snd.StartMusic(so.music[vol].fname);
            }

            if (snd.music_on == -1 && act_map > 0 && p.in_combat) snd.StartCombatMusic();


            snd.Process(p.occupied);
        }

        /// <summary>
        /// Ends the current conversation and frees the player. A running spot of ctype 2 is
        /// finished through the partner instead of freeing the player directly. Every actor with
        /// occupied 1 is released. The player then leaves its component, cannot move for 10 ticks
        /// and goes back to its default standing animation.
        /// </summary>
        public void ExitConversation(int source)
        {
            int ind = p.sync_to;
            int prev_acon = -1;
            if (snd != null) snd.StopEffectsSound(0);

            if (ind != -1) prev_acon = ac[ind].aconv;

            p.ac_sel = -1;
            p.amc.ac_targ = -1;
            com_disp.Hide(true);
            pers_disp.Hide(true);

            if (aspot.running != -1 && aspot.ctype == 2)
                aspot.FinishSpot(p.sync_to, ac[p.sync_to].spot_act, 1, 2);
            else
                p.FreePlayer(5);

            for (int a = 0; a < ac.Count; a++)
                if (ac[a].occupied == 1)
                {
                    ac[a].occupied = -1;
                    ac[a].aconv = -1;
                }
            
            p.amc.ExitComponent(false, -3);
            p.move_disable_timer = 10;
            p.StartAnim(-2, p.def_stand, p.def_clothes, 0, 17);
        }

        /// <summary>
        /// Adds min minutes, carrying whole hours: 10:50 plus 25 gives 11:15. Hours are not carried
        /// into days here. Without periods the player regenerates, and job time moves on only
        /// outside a conversation. fade_timer becomes 50, which hides actors in Draw, or -50 in a
        /// conversation.
        /// </summary>
        public void SkipTime(int min, bool in_conv)
        {
            if (com_disp.visible == true && in_conv == false) com_disp.Hide(true);
            time.h += (time.m + min) / 60;
            time.m = (time.m + min) % 60;
            if (time.per_active == false)
            {
                p.Regenerate(min, time.per_active);
                if (in_conv == false) p.job.NewMinute(min);
            }
            if (in_conv) fade_timer = -50;
            else fade_timer = 50;
        }

        /// <summary>
        /// Within the same day, gives each actor its minute update and sends unoccupied actors with
        /// a target component straight into it with their scheduled animation.
        /// </summary>
        public void JumpToTime()
        {
            if (!time.new_day)
            {
                for (int a = 0; a < ac.Count; a++)
                {
                    ac[a].TimeMin();
                    if (ac[a].amc.comp_target > -1 && ac[a].occupied == -1)
                    {
                        ac[a].amc.EnterComponent(ac[a].amc.comp_target, 2);
                        ac[a].StartAnim(a, ac[a].Act_Sch.sel_anim, ac[a].pers.def_clothes, ac[a].Act_Sch.sel_phase, 7);
                    }
                }
            }
        }

        /// <summary>
        /// action 0 closes any conversation and opens global map ind, and val 1 keeps it from being
        /// closed; actions 1 and 2 make site val of map ind available or unavailable.
        /// </summary>
        public void ShowGlobal(int ind, int action, int val)
        {
            if (action == 0)
            {
                ExitConversation(10);
                gm.global_ind = ind;
                gm.action = action;
                if (val == 1) gm.can_close = false;
                else gm.can_close = true;
                gm.ShowMap();
            }
            if (action == 1)
            {
                gm.gmi[ind].site[val].available = true;
            }
            if (action == 2)
            {
                gm.gmi[ind].site[val].available = false;
            }
        }

        /// <summary>
        /// Moves quests through phases by comparing absolute minutes, m + 60h + 1440d: day 2 at
        /// 10:30 is 30 + 600 + 2880 = 3510. The first loop sets phases and requests changes; the
        /// second applies at most one start or end transition per call, because each one is blocked
        /// while show_quest is set. Nothing happens while the player is occupied.
        /// </summary>
        public void CheckQuests()
        {
            int a, b, c = 0;

            if (p.occupied == -1)
            {
                for (a = 0; a < p.quest.Count; a++)
                {
                    QuestInfo q = p.quest[a];

                    b = time.m + time.h * 60 + time.d * 1440;
                    c = q.start_min + q.start_hour * 60 + q.start_day * 1440;
                    // Phase 0 becomes 1 once the start time has passed; phase 1 drops back to 0
                    // once the end time has passed. start_with 1 and end_with 1 request the change
                    // to phase 2 or 3 at once, without waiting for a script.
                    if ((b > c) && (q.phase == 0))
                    {
                        q.phase = 1;
                        if (q.phase_change == 0) q.phase_change = 1;
                    }

                    c = q.end_min + q.end_hour * 60 + q.end_day * 1440;
                    if ((b > c) && (q.phase == 1))
                    {
                        q.phase = 0; q.phase_change = 0;
                    }

                    if ((q.phase == 1) && (q.start_with == 1)) q.phase_change = 2;
                    if ((q.phase == 2) && (q.end_with == 1)) q.phase_change = 3;

                    // Type 1 quests go back to phase 1 after finishing, and type 2 quests are set
                    // to phase 1 on every check.
                    if (q.type == 1 && q.phase == 3) q.phase = 1;
                    if (q.type == 2) q.phase = 1;
                }
            }

            if (p.occupied == -1)
                for (int a2 = 0; a2 < p.quest.Count; a2++)
                {
                    // Start: phase 2, and the start text is queued if there is one. End: phase 3,
                    // the text is queued, and the end script runs through the dummy actor when its
                    // conditions hold.
                    if (p.quest[a2].phase == 1 && p.quest[a2].phase_change == 2 && show_quest == -1)
                    {
                        p.quest[a2].phase = 2; if (p.quest[a2].start_text != "") show_quest = a2;
                        p.quest[a2].phase_change = -1;
                    }

                    if (p.quest[a2].phase > 0 && p.quest[a2].phase_change == 3 && show_quest == -1)
                    {
                        p.quest[a2].phase = 3; if (p.quest[a2].end_text != "") show_quest = a2;
                        if (p.ac_dummy.CheckScripts(p.quest[a2].escript, false, 36)) p.ac_dummy.ApplyScripts(p.quest[a2].escript, -1);
                        p.quest[a2].phase_change = -1;
                    }
                    // A requested change the quest has already reached is dropped, so it is not
                    // applied twice.
                    if (p.quest[a2].phase >= p.quest[a2].phase_change && p.quest[a2].phase_change != -1)
                        p.quest[a2].phase_change = -1;
                }
        }

        public void MouseUp()
        {
        }

        /// <summary>
        /// Order matters: shadows, then the player and the NPCs not marked draw_last (both hidden
        /// while fade_timer is above zero), then buildings, then draw_last actors of any type,
        /// alpha ground and projectiles, and the 2D displays last, with the global map on top when
        /// open.
        /// </summary>
        public void Draw()
        {
            so.DrawShadows(device, p.amc.Trans);
            if (fade_timer <= 0) p.Draw();
            for (int a = 0; a<ac.Count; a++) if (ac[a].draw_last == false && ac[a].type == (int)SystemPartType.NPC && fade_timer <= 0) ac[a].Draw(-1);

            so.DrawBuild(device, p.amc.Trans);
            for (int a = 0; a < ac.Count; a++) if (ac[a].draw_last == true && fade_timer <= 0) ac[a].Draw(-1);
            so.DrawAlphaGround(device);
            p.DrawProjectiles();
            com_disp.Draw(device);
            tip_disp.Draw(device);
            pers_disp.Draw(device);
            aspot.DrawCom(device);
            if (gm.global_ind != -1) gm.Draw(p.amc.Trans);
        }

        /// <summary>
        /// Writes slot fnmr to saves\saveNN.dat, replacing any file there; slot 6 is the autosave.
        /// LoadScene reads the same fields in the same order, so any field added here must be added
        /// there at the same point.
        /// </summary>
        public void SaveScene(int fnmr)
        {
            string proom = "";

            using (FileStream fs = new FileStream(string.Format(scn.ascen.dir + @"saves\save{0:00}.dat", fnmr), FileMode.Create))
            {
                using (BinaryWriter bw = new BinaryWriter(fs))
                {
                    bw.Write(act_map);
                    // The map and room names are written for display; LoadScene reads and skips
                    // them.
                    bw.Write(so.map_name);
                    if (p.amc.InRoom() != -1) proom = so.room[p.amc.InRoom()].name;
                    bw.Write(proom);

                    time.Save(bw);
                    so.SaveGenData(bw);
                    so.SaveProgress(bw);
                    bw.Write(fade_timer);
                    bw.Write(show_quest);
                    bw.Write(time_stop);
                    bw.Write(camera_mode);
                    bw.Write(fm.Count);
                    for (int a=0; a<fm.Count; a++) fm[a].Save(bw);

                    p.SaveProgress(bw);
                    // Actors go in three passes over ac in the same order: identities, then
                    // progress, then animation progress. The loader can then match every saved
                    // actor before reading any progress record.
                    bw.Write(ac.Count);
                    for (int a = 0; a < ac.Count; a++) ac[a].SaveID(bw);
                    for (int a = 0; a < ac.Count; a++) ac[a].SaveProgress(bw);
                    for (int a = 0; a < ac.Count; a++) ac[a].SaveAnimsProgress(bw);
                    p.job.SaveProgress(bw);
                    bw.Write (tw.Count);
                    for (int a=0; a<tw.Count; a++) tw[a].SaveProgress(bw);
                    aspot.SaveProgress(bw);
                    // After the global map's progress comes a fixed block of six ints, six bools
                    // and three strings that LoadScene reads and discards; both sides must keep it
                    // the same.
                    gm.SaveProgress(bw);

                    //REVERSE COMP
                    bw.Write(0);
                    bw.Write(0);
                    bw.Write(0);
                    bw.Write(0);
                    bw.Write(0);
                    bw.Write(0);
                    bw.Write(false);
                    bw.Write(false);
                    bw.Write(false);
                    bw.Write(false);
                    bw.Write(false);
                    bw.Write(false);
                    bw.Write("");
                    bw.Write("");
                    bw.Write("");
                }
                fs.Close();
            }
        }

        /// <summary>
        /// Restores save slot fnmr on top of a world built by InitData. The map is rebuilt from the
        /// saved number and generation data before map progress is read. Saved actors are matched
        /// to current ones by identity, clones missing from the current list are recreated, and
        /// every stored actor position is then translated from old to new.
        /// </summary>
        public void LoadScene(int fnmr)
        {
            int cnt; int acnt;
            bool unmatched;
            // Absorbs progress records of saved actors with no current match, so the reader stays
            // aligned with the file.
            ActorInfo dumby = new ActorInfo(true, ac);

            FileStream fs = new FileStream(string.Format(scn.ascen.dir + @"saves\save{0:00}.dat", fnmr), FileMode.Open, FileAccess.Read);
            try
            {
                BinaryReader br = new BinaryReader(fs);
                try
                {
                    act_map = br.ReadInt32();
                    br.ReadString();
                    br.ReadString();

                    time.Load(br);
                    so.LoadGenData(br);

                    // -1 for bc_pdef uses the default entry; the saved player position loaded next
                    // replaces it.
                    InitMap(act_map, -1, null, false, true, -1);
                    so.LoadProgress(br);
                    fade_timer = br.ReadInt32();
                    show_quest = br.ReadInt32();
                    time_stop = br.ReadBoolean();
                    camera_mode = br.ReadInt32();
                    fm.Clear();
                    cnt = br.ReadInt32();
                    for (int a=0; a<cnt; a++)
                    {
                        fm.Add(new FloatingMsg("", -1, 0));
                        fm[a].Load(br);
                    }

                    p.LoadProgress(br);
                    acls.Clear();
                    // loaded = -1 marks actors not yet matched. NPC clone_of goes back to
                    // clone_org so matching works from original bases.
                    for (int a = 0; a < ac.Count; a++)
                    {
                        ac[a].loaded = -1;
                        if (ac[a].type == (int)SystemPartType.NPC) ac[a].clone_of = ac[a].clone_org;
                    }
                    acnt = br.ReadInt32();
                    // Matching by kind: a plain NPC by index, scenery with clone_of -1 and
                    // placement objects by bc_pdef (last match wins), NPC clones by clone_of and
                    // variant, NPCs with only clone_org by clone_org and variant, scenery clones
                    // by clone_of. Each clone rule takes the first actor not yet matched. Two
                    // saved ints per record are read and ignored.
                    for (int a = 0; a < acnt; a++)
                    {
                        acls.Add(new ACLoadStructure());
                        acls[a].old_index = br.ReadInt32();
                        acls[a].type = br.ReadInt32();
                        acls[a].clone_of = br.ReadInt32();
                        acls[a].bc_pdef = br.ReadInt32();
                        acls[a].clone_org = br.ReadInt32();
                        acls[a].variant = br.ReadInt32();
                        br.ReadInt32();
                        br.ReadInt32();
                        acls[a].new_index = -1;
                        if (acls[a].type == (int)SystemPartType.NPC && acls[a].clone_of == -1 && acls[a].clone_org == -1)
                        {
                            for (int a2 = 0; a2 < ac.Count; a2++)
                                if (ac[a2].type == (int)SystemPartType.NPC && ac[a2].index == acls[a].old_index && ac[a2].clone_org == -1)
                                {
                                    acls[a].new_index = a2;
                                    ac[a2].loaded = a;
                                }
                        }
                        if (acls[a].type == (int)SystemPartType.SCN_OBJ && acls[a].clone_of == -1)
                        {
                            for (int a2 = 0; a2 < ac.Count; a2++)
                                if (ac[a2].type == (int)SystemPartType.SCN_OBJ && ac[a2].bc_pdef == acls[a].bc_pdef)
                                {
                                    acls[a].new_index = a2;
                                    ac[a2].loaded = a;
                                }
                        }
                        if (acls[a].type == (int)SystemPartType.PLCMT_OBJ)
                        {
                            for (int a2 = 0; a2 < ac.Count; a2++)
                                if (ac[a2].type == (int)SystemPartType.PLCMT_OBJ && ac[a2].bc_pdef == acls[a].bc_pdef)
                                {
                                    acls[a].new_index = a2;
                                    ac[a2].loaded = a;
                                }
                        }
                        if (acls[a].type == (int)SystemPartType.NPC && acls[a].clone_of > -1)
                        {
                            for (int a2 = 0; a2 < ac.Count; a2++)
                                if (ac[a2].type == (int)SystemPartType.NPC && ac[a2].clone_of == acls[a].clone_of && ac[a2].variant == acls[a].variant && ac[a2].loaded == -1)
                                {
                                    acls[a].new_index = a2;
                                    ac[a2].loaded = a; break;
                                }
                        }
                        if (acls[a].type == (int)SystemPartType.NPC && acls[a].clone_of == -1 && acls[a].clone_org != -1)
                        {
                            for (int a2 = 0; a2 < ac.Count; a2++)
                                if (ac[a2].type == (int)SystemPartType.NPC && ac[a2].clone_org == acls[a].clone_org && ac[a2].variant == acls[a].variant && ac[a2].loaded == -1)
                                {
                                    acls[a].new_index = a2;
                                    ac[a2].loaded = a; break;
                                }
                        }

                        if (acls[a].type == (int)SystemPartType.SCN_OBJ && acls[a].clone_of > -1)
                        {
                            for (int a2 = 0; a2 < ac.Count; a2++)
                                if (ac[a2].type == (int)SystemPartType.SCN_OBJ && ac[a2].clone_of == acls[a].clone_of && ac[a2].loaded == -1)
                                {
                                    acls[a].new_index = a2;
                                    ac[a2].loaded = a; break;
                                }
                        }
                    }

                    // Progress records come in save order. An unmatched NPC clone is recreated
                    // with CloneActor from its base, and the record loads into the new actor.
                    // Example: a save with two clones of actor 5 against a world with one: the
                    // second record creates a new clone.
                    for (int a = 0; a < acnt; a++)
                    {
                        if (acls[a].new_index != -1)
                        {
                            ac[acls[a].new_index].LoadProgress(br);
                            ac[acls[a].new_index].clone_of = acls[a].clone_of;
                        }
                        else
                        {
                            if ( acls[a].clone_of != -1 && acls[a].type == (int)SystemPartType.NPC) 
                            {
                                CloneActor(acls[a].clone_of, (int)ActorInfo.ActorType.TYPE_GLOBAL_BOT, acls[a].variant);
                                ac[ac.Count - 1].LoadProgress(br);
                                acls[a].new_index = ac.Count - 1;
                                ac[ac.Count - 1].loaded = a;
                                ac[ac.Count - 1].clone_of = acls[a].clone_of;
                            }
                            if (acls[a].clone_of == -1 && acls[a].clone_org != -1 && acls[a].type == (int)SystemPartType.NPC)
                            {
                                CloneActor(acls[a].clone_org, (int)ActorInfo.ActorType.TYPE_GLOBAL_BOT, acls[a].variant);
                                ac[ac.Count - 1].LoadProgress(br);
                                acls[a].new_index = ac.Count - 1;
                                ac[ac.Count - 1].loaded = a;
                                ac[ac.Count - 1].clone_of = acls[a].clone_of;
                            }


                            if (acls[a].new_index == -1) dumby.LoadProgress(br);
                        }
                    }

                    // Positions saved inside NPCs (animation partner, spot actors and their
                    // origins) are mapped from old positions to new ones.
                    for (int a = 0; a < ac.Count; a++) if (ac[a].type == (int)SystemPartType.NPC)
                        {
                            for (int a2 = 0; a2 < acls.Count; a2++)
                                if (ac[a].anim_ac == acls[a2].old_index) ac[a].anim_ac = acls[a2].new_index;
                            for (int b = 0; b < ac[a].spot2.Count; b++)
                                for(int a3 = 0; a3 < ac[a].spot2[b].actor.Count;a3++)
                                    if (ac[a].spot2[b].actor[a3].ac_ind >= 0)
                                    {
                                        for (int b2 = 0; b2 < acls.Count; b2++)
                                        {
                                            if (ac[a].spot2[b].actor[a3].ac_ind == acls[b2].old_index) ac[a].spot2[b].actor[a3].ac_ind = acls[b2].new_index;
                                            if (ac[a].spot2[b].actor[a3].ac_org == acls[b2].old_index) ac[a].spot2[b].actor[a3].ac_org = acls[b2].new_index;
                                        }
                                    }
                        }
                    // When an NPC's first spot names another actor as doer, every reference to
                    // that doer in its spots is pointed back at the NPC itself.
                    for (int a = 0; a < ac.Count; a++)
                        if (ac[a].type == (int)SystemPartType.NPC && ac[a].spot2.Count > 0 && ac[a].spot2[0].actor[(int)ActorType.DOER].ac_ind != a)
                        {
                            cnt = ac[a].spot2[0].actor[(int)ActorType.DOER].ac_ind;
                            for (int b = 0; b < ac[a].spot2.Count; b++)
                            {
                                for (int a3 = 0; a3 < ac[a].spot2[b].actor.Count; a3++) if(ac[a].spot2[b].actor[a3].ac_ind == cnt) ac[a].spot2[b].actor[a3].ac_ind = a;
                            }
                        }

                    // Animation progress is read in the same order and absorbed by the dummy for
                    // unmatched records.
                    for (int a = 0; a < acnt; a++)
                    {
                        if (acls[a].new_index != -1) ac[acls[a].new_index].LoadAnimProgress(br);
                        else dumby.LoadAnimProgress(br);
                    }

                    // Actors with no saved record start fresh: reset, attributes at their start
                    // values, every event primed.
                    for (int a = 0; a < ac.Count; a++) if (ac[a].loaded == -1)
                    {
                        ac[a].Reset();
                        for (int b = 0; b < ac[a].pers.af.Count; b++) ac[a].pers.af[b].val = ac[a].pers.af[b].start_val;
                        for (int b = 0; b < ac[a].aai.eve.Count; b++) ac[a].aai.eve[b].primed = true;
                    }
                    p.job.LoadProgress(br, act_map);
                    cnt = br.ReadInt32();
                    tw.Clear();
                    for (int a = 0; a < cnt; a++) tw.Add(new TravelWaypoint(br));
                    aspot.LoadProgress(br);
                    aspot.DrawCom(device);
                    gm.LoadProgress(br);
                    // Customer actor positions are remapped, and one with no match becomes -1. A
                    // master position with no match keeps its old value.
                    for (int a = 0; a < p.job.cit.Count; a++)
                    {
                        if (p.job.cit[a].ac_ind > -1)
                        {
                            unmatched = true;
                            for (int b = 0; b < acls.Count; b++)
                                if (acls[b].old_index == p.job.cit[a].ac_ind)
                                {
                                    p.job.cit[a].ac_ind = acls[b].new_index;
                                    unmatched = false;
                                }
                            if (unmatched) p.job.cit[a].ac_ind = -1;
                        }
                        if (p.job.cit[a].mast_ac > -1)
                        {
                            for (int b = 0; b < acls.Count; b++)
                                if (acls[b].old_index == p.job.cit[a].mast_ac) p.job.cit[a].mast_ac = acls[b].new_index;
                        }
                    }

                    // Duel participants and combat focus, for actors and the player, are remapped
                    // by the same table.
                    if (p.duel.p[0].asel > -1)
                    {
                        for (int b = 0; b < acls.Count; b++) if (acls[b].old_index == p.duel.p[0].asel) p.duel.p[0].asel = acls[b].new_index;
                    }
                    if (p.duel.p[1].asel > -1)
                    {
                        for (int b = 0; b < acls.Count; b++) if (acls[b].old_index == p.duel.p[1].asel) p.duel.p[1].asel = acls[b].new_index;
                    }
                    for (int b = 0; b < ac.Count; b++) if (ac[b].cai.focus > -1)
                    {
                        for (int b2 = 0; b2 < acls.Count; b2++) if (acls[b2].old_index == ac[b].cai.focus) ac[b].cai.focus = acls[b2].new_index;
                    }
                    if (p.cai.focus > -1)
                    {
                        for (int b = 0; b < acls.Count; b++) if (acls[b].old_index == p.cai.focus) p.cai.focus = acls[b].new_index;
                    }
                    for (int a = 0; a < ac.Count; a++) ac[a].SolveDepend(-1, 24);

                    // Reads the fixed trailing block that SaveScene writes, to finish the record.
                    br.ReadInt32();  br.ReadInt32();  br.ReadInt32();  br.ReadInt32(); br.ReadInt32(); br.ReadInt32();  br.ReadBoolean();  br.ReadBoolean();  br.ReadBoolean();
                    br.ReadBoolean();  br.ReadBoolean();  br.ReadBoolean();  br.ReadString();  br.ReadString();  br.ReadString();
                }
                finally
                {
                    if (br != null) br.Dispose();
                }

                // After reading: citizens share their job entry's pers object, scenery gets its
                // buildings set up again, and components of this map get their ac_pers back.
                for (int a = 0; a < ac.Count; a++)

                {
                    if (ac[a].cit_ind >= 0) ac[a].pers = p.job.cit[ac[a].cit_ind].pers;
                    if (ac[a].type == (int)SystemPartType.SCN_OBJ) ac[a].PlayerInitBuilding();
                    for (int a2 = 0; a2 < ac[a].amc.pbc.Count; a2++)
                        if (ac[a].amc.pbc[a2].map_ind == act_map && ac[a].amc.pbc[a2].bc_ind < so.bc.Count) so.bc[ac[a].amc.pbc[a2].bc_ind].ac_pers = a;
                }
                fs.Close();
                loaded = true;
                camera_mode = 1;
            }
            finally
            {
                if (fs != null) fs.Dispose();
            }
        }

        /// <summary>
        /// Replaces the player's quest list from quests.dat, which is required, and its tip list
        /// from tips.dat, which is optional; each file starts with its record count.
        /// </summary>
        private void LoadQuests()
        {
            int cnt;
            using (FileStream fs = new FileStream(scn.ascen.dir + @"quests\quests.dat", FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader br = new BinaryReader(fs))
                {
                    cnt = br.ReadInt32();
                    p.quest.Clear();
                    for (int a = 0; a < cnt; a++)
                    {
                        p.quest.Add(new QuestInfo(""));
                        p.quest[a].Load(br);
                    }
                }
                fs.Close();
            }
            if (File.Exists(scn.ascen.dir + @"quests\tips.dat"))
            {
                using (FileStream fs = new FileStream(scn.ascen.dir + @"quests\tips.dat", FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader br = new BinaryReader(fs))
                    {
                        cnt = br.ReadInt32();
                        p.tip.Clear();
                        for (int a = 0; a < cnt; a++)
                        {
                            p.tip.Add(new TipInfo());
                            p.tip[a].Load(br);
                        }
                    }
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// is_index true: ind is a tip position, and -2 means move on from the tip showing to its
        /// next one, or close it when it has none. is_index false: ind is an event code, and the
        /// last tip with that run_when and state 0 is chosen. Example: tip 3 showing with next 4,
        /// and ShowTip(-2, true) ends tip 3 and shows tip 4.
        /// </summary>
        public void ShowTip(int ind, bool is_index)
        {
            int ind2 = ind;
            if (is_index)
            {
                if (ind == -2 && p.tip_showing != -1 && p.tip[p.tip_showing].next == -1) ind = -1;
                if (ind == -2 && p.tip_showing != -1 && p.tip[p.tip_showing].next != -1) ind = p.tip[p.tip_showing].next;
            }
            if (!is_index)
            {
                ind = -1;
                for (int a = 0; a < p.tip.Count; a++)
                    if (p.tip[a].run_when == ind2 && p.tip[a].state == 0)
                        ind = a;
            }

            // A tip that is showing is marked done (state 2) and hidden before anything else is
            // shown, so there is never more than one.
            if (p.tip_showing != -1 || ind == -1)
            {
                if (p.tip_showing != -1) p.tip[p.tip_showing].state = 2;
                tip_disp.Hide(true);
                p.tip_showing = -1;
            }
            
            if (ind != -1)
            {
                // A tip is shown only once, while its state is 0. Lines fill text slots up to
                // td.Count - 1, slot 14 becomes the Close or Next button label, and the tip moves
                // to state 1.
                if (p.tip[ind].state == 0)
                {
                    for (int a = 0; a < p.tip[ind].line.Count; a++)
                        if (a < tip_disp.td.Count - 1)
                            tip_disp.td[a].text = p.tip[ind].line[a];
                    tip_disp.dr[1].SetTexture(device, scn.ascen.dir + @"quests\img\" + p.tip[ind].image);
                    if (p.tip[ind].next == -1) tip_disp.td[14].text = "Close";            else tip_disp.td[14].text = "Next";
                    tip_disp.Show(0);
                    p.tip_showing = ind;
                    p.tip[ind].state = 1;
                }
                else ind = -1;
            }

            // pause_game is only ever set here.
            if (ind >= 0 && p.tip[ind].pause_game) pause_game = true;
        }

        public void ManageFMIdeas()
        {
            // Type 0 floating messages become player ideas, prefixed with the speaker's title when
            // ac_ind is set; a-- keeps the loop on the item that slid into place after RemoveAt.
            for (int a = 0; a < fm.Count; a++) if (fm[a].type == 0)
                {
                    string t = fm[a].text;
                    if (fm[a].ac_ind != -1) t = ac[fm[a].ac_ind].pers.com_title + ": " + t;
                    p.idea.Force(t);
                    fm.RemoveAt(a);
                    a--;
                }
        }

        /// <summary>
        /// Appends a new instance of actor i's character file, wired like InitData's actors. clone_rank
        /// counts earlier actors with the same source. A src other than 0 marks a clone created at
        /// runtime: it runs start scripts and gets expiration 11.
        /// </summary>
        public void CloneActor(int i, int src, int variant)
        {
            // nind is taken before the Add, so it is the new actor's position and the index given
            // to its constructor.
            int nind = ac.Count;
            ac.Add(new ActorInfo(device, ac[i].fname, scn, so.bp_sampling, ra1.Next(10000), nind, (int)SystemPartType.NPC, variant, true)); 
            ac[nind].p = p;
            ac[nind].cai.p = p;
            ac[nind].cai.ac = ac;
            ac[nind].fm = fm;
            ac[nind].OnSkipTime += new SkipTimeHandler(SkipTime);
            ac[nind].OnShowGlobal += new ShowGlobalHandler(ShowGlobal);
            ac[nind].OnInitMap += new InitMapHandler(InitMap);
            ac[nind].OnShowTip += new ShowTipHandler(ShowTip);
            ac[nind].OnPeriodAdd += new PeriodAddHandler(PeriodAdd);
            ac[nind].onPlaySound += new PlaySoundHandler(PlaySound);
            ac[nind].onResetCustomers += new ResetCustomers(ResetCustomers);
            ac[nind].time = time;
            ac[nind].pers_disp = pers_disp;
            ac[nind].clone_of = i;
            ac[nind].clone_org = i;
            ac[nind].clone_rank = 0;
            // clone_rank counts earlier actors with the same clone_of: with two earlier clones of
            // actor 12, the new one gets rank 2.
            for (int b = 0; b < nind; b++) if (ac[b].clone_of == ac[nind].clone_of) ac[nind].clone_rank++;
            ac[nind].ac = ac;
            ac[nind].SolveRType();
            ac[nind].amc.so = so;
            ac[nind].com_disp = com_disp;
            ac[nind].aspot = aspot;
            ac[nind].cai.spell = spell;
            // Spot actor references are copied from the source, and the source's references to
            // itself are pointed at the clone. With i = 12, a reference to 12 becomes nind and a
            // reference to 30 stays 30.
            for (int b = 0; b < ac[nind].spot2.Count; b++)
            {
                for (int c = 0; c < ac[nind].spot2[b].actor.Count; c++)
                {
                    ac[nind].spot2[b].actor[c].ac_ind = ac[i].spot2[b].actor[c].ac_ind;
                    if (ac[i].spot2[b].actor[c].ac_ind == i) ac[nind].spot2[b].actor[c].ac_ind = nind;
                }
            }
            if (src != 0)
            {
                ac[nind].ApplyScripts(ac[nind].aai.start_script, -1);
                ac[nind].expiration = 11;
            }
            if (ltrans != null && ltrans.loaded) ltrans.TransNewClone(ac[nind]);
        }

        /// <summary>
        /// Records the player's current place into atw: map name plus room name when inside a room,
        /// map number, position on the map and on the first global map, and the map's opening hours
        /// and restriction.
        /// </summary>
        public void FillWaypoint()
        {
            atw.name = so.map_name;
            if (p.amc.InRoom() != -1) atw.name = atw.name + ", " + so.room[p.amc.InRoom()].name;
            atw.map = act_map;
            atw.assigned = true;
            atw.mp = p.amc.Trans;

            if (gm.gmi.Count > 0) atw.gp = gm.gmi[0].ppos;
            atw.open_from = so.open_from;
            atw.open_to = so.open_to;
            atw.restriction = so.restriction;
        }

        /// <summary>
        /// Moves the player to waypoint ind. Any conversation is closed and the player leaves its
        /// component, then the map is loaded with new day schedules and customers. The waypoint's
        /// positions override the entry InitMap chose. Travel time is 15 minutes plus 5 per unit of
        /// global distance: a distance of 3.2 gives 15 + 16 = 31 minutes.
        /// </summary>
        public void TravelTo(int ind)
        {
            float dist = (gm.gmi[0].ppos - tw[ind].gp).Length();
            int tm = 0;
            ExitConversation(-1);
            p.amc.ExitComponent(false, 3);

            InitMap(tw[ind].map, -1, null, true, true, -1);
            p.amc.Trans = tw[ind].mp;
            gm.gmi[0].ppos = tw[ind].gp;
            p.def_clothes = 0;

            if (snd != null) snd.StopAllSound(5);
            p.StartAnim(-2, p.def_stand, p.def_clothes, 0, 18);

            tm = 15;
            tm += (int)(5 * dist);
            SkipTime(tm, false);
        }

        /// <summary>
        /// Loads <scen>\language\<lang>.dat and puts its texts over the loaded ones. It needs the
        /// actors and the player's lists, so it runs after InitData; clones made later are
        /// translated by CloneActor.
        /// </summary>
        public void InitLanguage(string lang)
        {
            ltrans = new LangTrans(this, scn.auniv.dir, scn.ascen.dir);
            // The language must be activated before InitiateTranslation reads from it.
            ltrans.Activate(lang);
            ltrans.InitiateTranslation();
        }

        /// <summary>
        /// Finds the map holding the schedule's target component and puts the actor and the player
        /// into it. Maps 1, 2, 3 and on are loaded in turn until a component's pdef1 equals
        /// sch.comp or, when sch.comp is -1 and pdef3 &gt; 0, its pdef3 equals pdef3. Loading also
        /// stops when InitMap returns false, which leaves tc at 0. Example: a target on map 3 loads
        /// maps 1 and 2 without a match and stops on map 3.
        /// </summary>
        public void StartAction (int ac_ind, int sch_ind, int pdef3)
        {
            ScheduleInfo sch = ac[ac_ind].aai.sch[sch_ind];
            int szmap;
            int tc = 0;
            bool cd = true;

            szmap = 1;
            while (cd)
            {
                cd = InitMap(szmap, -1, null, false, false, -1);
                szmap++;
                for (int a = 0; a < so.bc.Count; a++)
                {
                    if (so.bc[a].pdef1 != -1 && so.bc[a].pdef1 == sch.comp)
                    {
                        tc = a;
                        cd = false;
                    }
                    if (so.bc[a].pdef1 != -1 && so.bc[a].pdef1 == sch.comp)
                    {
                        tc = a;
                        cd = false;
                    }
                    if (sch.comp == -1 && pdef3 > 0 && so.bc[a].pdef3 == pdef3)
                    {
                        tc = a;
                        cd = false;
                        // For a pdef3 match, the clone of the same base that stands at that
                        // component replaces ac_ind, and sch.comp takes the component's pdef1.
                        for (int b = 0; b < ac.Count; b++) if (ac[b].amc.comp_act == a && ac[b].clone_of == ac[ac_ind].clone_of) { ac_ind = b; sch.comp = so.bc[a].pdef1; }
                    }
                }
            }

            // The actor and the player enter component tc with different codes, and only then is
            // the schedule inserted for the actor.
            ac[ac_ind].amc.EnterComponent(tc, 3);
            p.amc.EnterComponent(tc, 4);
            ac[ac_ind].InsertIntoSchedule(sch_ind);
        }
    }
}
