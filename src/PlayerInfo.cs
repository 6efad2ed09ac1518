using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;

using DirXObjects;

namespace RPGView
{
    // Specs of player character
    public class PlayerInfo // Class defines all player specifications
    {
        public DirXModel mod, hud;       // .mod defines playable character 3D model, .hud defines 3D model of player's HUD (on top of the screen)
        public DirXDisplay hud_disp = new DirXDisplay(); // HUD (Head Up Display) - based on 3D model. Displays player HUD (if any)
        public List<AnimationInfo> anim_d = new List<AnimationInfo>();    // Additional animation defined for the .mod
        public int anim_ind = -1;  // anim_d[anim_index].anims[] - which animation in the list is playing now
        public int anim_ac = -1;   // Actor (Person/NPC)index who's animation data is used
        public int def_clothes = 0; // Which mesh-set id is used by default (mod.ms[should be idx]) - default is 0
        public int act_map = 0; // currently active map - quests will affect this here and in *.aai files
        public int move_disable_timer = 0; // This is timer for how long movement-ability of player (user control via keyboard, mouse/enter to check world) is disabled
        // for example setting map destination seems to need some time, which opens higher risk of player having control it's character via user - that's why
        public int tip_showing = -1; // Which tip is showing - -1 means nothing tip
        public int show_port = -1; // Previously used for translocater
        public List<ActorInfo> ac = new List<ActorInfo>(); // ActorInfo of NPC's
        public List<InternalMessager> im = new List<InternalMessager>(); // Internal Messager - Used by player to send messages to game engine
        public int last_ac_conv = -1; // Who was last AI start conversation with the player? (actor index)
        public bool skillp_avail = false; // Should we emphasize skill´points are available for allocation?
        public int last_gate = 0; // Which gate player used last when jumping between maps
        public bool in_combat = false; // Is player in combat?
        public int cursor = 0; // Player´s cursor for e.g. combat (using spells or summoning sections
        public int def_stand = 0; // Standing anim nmr in .mod anim list
        public int def_walk = 1; // Walking anim nmr in .mod anim list
        public int impersonate = -1; // Impersonating as another ActorInfo? (moving his animations etc.)
        public List<FloatingMsg> fm = new List<FloatingMsg>(); // Hit indicators (e.g. player got hit and how big!)
        public Random ra1 = new Random();
        public IdeaControl idea = new IdeaControl(); // Player thinks - new options to think, or / and activate etc.
        public List<InventoryItem> inv = new List<InventoryItem>();
        public List<SlotItem> slot = new List<SlotItem>(); // Items equiped to specific 3D model-subdefinitions, this fields hold all possible slot items

        public TEffectInfo teffect = new TEffectInfo();

        public char key_pressed = ' '; // When some key is pressed 
        
        // Combat Info
        public PCombatInfo cai = new PCombatInfo();
        
        public TimeClock time = new TimeClock(); // Time

        public List<Projectile> proj = new List<Projectile>();  // Projectiles

        public List<PartyInfo> party = new List<PartyInfo>();
        public List<SwitchInfo> swit = new List<SwitchInfo>(); // Switchable objects

        public int occupied = -1, sync_to = -1;  // Animation player occupied, or synced to.
        // 0 - sync to (within same map as player)
        // 1 - conversation (one actor only, actor->sync_to)
        // 2 - combat (not sure, maybe good to use for combat-animations)

        public bool in_act = false;   // Synced movement/animation in progress
        public bool act_ended = false; // Synced movement/Animation ended - should be reserved for reset - and set to false in FreePlayer(); in every Tick()
        public bool god_mode = false;
        public bool hud_on = false;  // Should we show HUD?
        public string name = "You"; // Name/Nickname of the hero
        public string mod_name = ""; // .mod name that is being loaded from universe_data(.vel) file - for e.g. purposes of running after intro
        public int click_delay = 0;

        Vector4 lightDirection = new Vector4(-25, -15, 80, 0);
        Plane groundPlane = new Plane(0, 0, 1, 0.15F); // Defines Z as floor level, * letter is added to it - data as from 3DViewerBackgroundFinal
        // letter changes the vertical shadow position
        Matrix matShadow = new Matrix();
        Device device;
        
        public DuelingAI duel = new DuelingAI();

        public List<Spot2Info> spot2 = new List<Spot2Info>();

        public Rectangle resolution;

        public ItemsInfo item;
        public SkillsData skill;
        public GameInfo scn;
        public Summoning sum;
        public QuestionForm qform;

        public TextFilter tfilter = new TextFilter();
        public List<SituationInfo> sit = new List<SituationInfo>();
        public JobsInfo job = new JobsInfo();

        public List<LightSource> lgs = new List<LightSource>();

        public event SkipTimeHandler OnSkipTime;
        public event ExitConversationHandler OnExitConversation;
        public event ShowTipHandler OnShowTip;

        public int aspeed_mod = 10; // Animation speed modifier, usually 10.
        public int ac_sel = -1; // mouse point actor index over (-1 default)

        public int premium = 0; // Level of premium service of the player

        public ActorInfo ac_dummy; // So far this ActorInfo becomes powerless for any changes (it´s */tpm/ just an information body used only
        // by some system routines to /* read and write information used in NPC Info - views, mainly for development aid...)
        // THIS actor is completely invisible, but it allows various scripts to be executed that is nice!
        ServiceCollection sc = new ServiceCollection();
        public DirXDisplay com_disp = new DirXDisplay(); // Displays common things in text
        public bool l_mouse = false; // Left mouse pressed?
        public ActorMoveControl amc;
        public bool interruptable = false;  // Whether the player can obsolete etc. conversation by left-pressing someone else NPC/person.

        public List<QuestInfo> quest = new List<QuestInfo>(); // quest.phase & quest.phase_change keeps the quest status. As well as the quests defined
        // in scenario/story/plot area which cares of quests which are available in the scenario, which are complete, which not. It includes also steps
        // and subquest definitions, when one step results another one will become available or so for the player.
        public List<TipInfo> tip = new List<TipInfo>();
        public List<int> active_mod = new List<int>();
        public List<StatInfo> si = new List<StatInfo>();

        /// <summary>
        /// Builds the player from scenario data: model, animations, items, skills, stats, parties,
        /// switches, situations and the HUD. The seed drives ra1, and every sub-object's seed is
        /// drawn from ra1, so the same seed reproduces the same setup.
        /// </summary>
        public PlayerInfo(Device device, double bp_sampling, int seed, GameInfo scn)
        {
            ra1 = new Random(seed);

            mod = new DirXModel(device, ra1.Next());
            
            resolution = Screen.PrimaryScreen.Bounds; // Get monitor resolution
            this.scn = scn;
            

            mod_name = scn.ascen.pmodel;
            int ocnt = 0;
            // Any active scenario option of type SAN_PM replaces the default player model name;
            // when several match, the last one wins.
            while (ocnt < scn.ascen.opt.Count)
            {
                int cnt2 = 0;
                while (cnt2 < scn.ascen.opt[ocnt].oe_type.Count)
                {
                    if (scn.ascen.opt[ocnt].active && scn.ascen.opt[ocnt].oe_type[cnt2] == (int)SetupType.SAN_PM)
                        mod_name = scn.ascen.opt[ocnt].oe_str[cnt2];
                    cnt2++;
                }
                ocnt++;
            }

            mod.from3DFile(device, scn.auniv.dir, mod_name, 1, -1, true);
            // Otherwise path is universe_data/datfiles/models/../
            this.device = device;

            name = scn.ascen.pname;

            // spot2 - animations (spot2 - used for body/playable character model animations)
            spot2.Clear();
            // player_anim.dat is required (opened without an existence check): an Int32 count
            // followed by that many animation file names relative to the universe anims folder.
            // spot2 index is the animation number used by def_stand, def_walk and StartAnim with
            // anim_ac -2.
            using (FileStream f3 = new FileStream(scn.ascen.dir + "files\\player_anim.dat", FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader r3 = new BinaryReader(f3))
                {
                    int l3 = r3.ReadInt32();
                    for (int cnt = 0; cnt < l3; cnt++)
                    {
                        spot2.Add(new Spot2Info());
                        spot2[cnt].Load(scn.auniv.dir + "anims\\" + r3.ReadString(), ra1.Next(1000000));
                    }
                }
                f3.Close();
            }

            // Initiate Head-up-display (includes also e.g. unpassable GUI - gamers' mouse can´t use GUI that is behind that!
            InitHUD();

            // Start position and Z rotation come from the scenario start point; Z is fixed at 0.
            amc = new ActorMoveControl(bp_sampling, "player", -1);
            amc.SetPosition(new Vector3(scn.astart.pos_x, scn.astart.pos_y, 0), 2);
            amc.Rot.Z = scn.astart.rot_z;
            amc.comp_act = -1;

            // Itemization and SkillSet
            item = new ItemsInfo(scn.ascen.dir); // Directory != null, means that ANY items are accepted.
            item.Load();
            skill = new SkillsData();
            skill.Load(scn.ascen.dir);
            // Items and skills get a back reference to this player after loading.
            item.p = this;
            skill.p = this;
            // Slot list - for which models/items the slots are available, and which some message/info text is provided for
            slot.Clear();
            // Only slot definitions with category 0 become equipment slots; a SlotItem stores the
            // item-category index and the slot index inside it.
            for (int cnt = 0; cnt < item.ic.Count; cnt++)
            {
                for (int cnt2 = 0; cnt2 < item.ic[cnt].sd.Count; cnt2++)
                    if (item.ic[cnt].sd[cnt2].cat == 0) slot.Add(new SlotItem(cnt, cnt2));
            }

            // busy/free per time effects
            teffect.Load(scn.ascen.dir);
            teffect.p = this;
            

            // Load stats
            if (File.Exists(scn.ascen.dir + "files\\playerstats.dat"))
            {
                using (FileStream f1 = new FileStream(scn.ascen.dir + "files\\playerstats.dat", FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader r1 = new BinaryReader(f1))
                    {
                        int l1 = r1.ReadInt32();
                        si.Clear();
                        for (int cnt = 0; cnt < l1; cnt++)
                            si.Add(new StatInfo(r1));
                    }
                    f1.Close();
                }
            }

            // Load party tickets
            if (File.Exists(scn.ascen.dir + "files\\party.dat"))
            {
                using (FileStream f3 = new FileStream(scn.ascen.dir + "files\\party.dat", FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader r3 = new BinaryReader(f3))
                    {
                        int l3 = r3.ReadInt32();
                        party.Clear();
                        for(int cnt = 0; cnt < l3; cnt++)
                            party.Add(new PartyInfo(r3));
                    }
                    f3.Close();
                }
            }

            // Switches
            if (File.Exists(scn.ascen.dir + "files\\switch.dat"))
            {
                using (FileStream f3 = new FileStream(scn.ascen.dir + "files\\switch.dat", FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader r3 = new BinaryReader(f3))
                    {
                        int l3 = r3.ReadInt32();
                        swit.Clear();
                        for (int cnt = 0; cnt < l3; cnt++)
                            swit.Add(new SwitchInfo(r3));
                    }
                    f3.Close();
                }
            }

            // Situations
            sit.Clear();
            if (File.Exists(scn.ascen.dir + "files\\situations.dat"))
            {
                using (FileStream f8 = new FileStream(scn.ascen.dir + "files\\situations.dat", FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader r8 = new BinaryReader(f8))
                    {
                        int l8 = r8.ReadInt32();

                        for (int cnt = 0; cnt < l8; cnt++)
                        {
                            sit.Add(new SituationInfo());
                            sit[cnt].Load(r8);
                        }
                    }
                    f8.Close();
                }
            }

            idea.Load(scn.ascen.dir);
            idea.p = this;
            
            //Summoning
            sum = new Summoning(this);

            // Questions
            qform = new QuestionForm(scn.ascen.dir);


            // Shadow effect
            matShadow.Shadow(lightDirection, groundPlane);
            return;
        }
        /// <summary>
        /// Parameterless constructor leaves mod, amc, item, skill, scn and the other references
        /// null; it is only usable for data that does not touch them.
        /// </summary>
        public PlayerInfo()
        {
            return;
        }
        /// <summary>
        /// Per-frame update. step is the number of elapsed ticks; movement, combat and timers run
        /// once per tick while animation advances by step * aspeed_mod.
        /// </summary>
        public void Tick(int step)
        // This function evaluates also conversations, if the conversation is enabled - Conversation engine is situated within 
        // PCEvaluateLink routine
        {                     
            // Distance at which a targeted NPC counts as reached; lowered to 1 below for object
            // targets.
            int min_act_dist = 18; // minimum action distance to found people

            if (duel.is_on)
            {
                duel.Tick(step);
            }

            CombatControl(step);

            // Move / Rotate RPG
            for (int cnt = 0; cnt < step; cnt++)
            {
                // Free movement only runs when the player is not locked by an action and no
                // move_disable_timer is counting.
                if (occupied == -1 && move_disable_timer == 0)
                {
                    amc.Move(true, amc.Trans, amc.Rot);

                    // && binds tighter than ||: stand is started when no animation is set, or when
                    // walking has stopped and the left mouse is not held.
                    if (anim_ind == -1 || anim_ind == def_walk && !amc.moving && !l_mouse)
                        StartAnim(-2, def_stand, def_clothes, 0, 0);

                    if (amc.moving && anim_ind != def_walk)
                        StartAnim(-2, def_walk, def_clothes, 0, 1);

                    // Target actor (NPC) exists - continue moving towards him
                    if (amc.ac_targ != -1 && ac[amc.ac_targ].type == (int)SystemPartType.NPC && !amc.NearTarget(min_act_dist))
                    {
                        if (ac[amc.ac_targ].amc.comp_act == -1)
                            amc.SetTarget(ac[amc.ac_targ].amc.Trans);
                        else
                            amc.SetTargetAccessP(ac[amc.ac_targ].amc.comp_act);
                    }

                    // Set minimum action distance to objects
                    if (amc.ac_targ != -1 && ac[amc.ac_targ].type == (int)SystemPartType.SCN_OBJ)
                        min_act_dist = 1;
                    if (amc.ac_targ != -1 && ac[amc.ac_targ].type == (int)SystemPartType.PLCMT_OBJ)
                        min_act_dist = 1;

                    // If PC is too close to actor -> Say "Hello" OR if the actor moves accidentally
                    // into the same location as the player! -> when user is moving towards the actor that's accidental thing
                    // x1 +/- 0.5 = (x1 INSIDE x2 IN [0.5]) - Now you should understand! x2 +/- 0.5...
                    if (amc.ac_targ != -1 && amc.NearTarget(min_act_dist))
                    {
                        if (amc.moving)
                            StopMove(0);

                        // Block conversation actor in if(!..)
                        if (ac[amc.ac_targ].spot_act != -2)
                            // Block object in - COMPILED ANIMATIONS - if(!..) 
                            ac[amc.ac_targ].StartConversation(-1, (int)ChannelType.CHAT_CHANNEL);
                    }
                }
            }
            // Animation is not advanced here during a synchronised action; SynchronizeToActors
            // advances it instead to stay in step with the other actor.
            if (!in_act) ModTick(step * aspeed_mod);
            if (move_disable_timer > 0)
            {
                move_disable_timer--;
                // While the timer counts the player is held at its current position by resetting
                // the move target, so a pending destination (e.g. after a gate jump) cannot drag
                // it.
                if (amc.fin_targ != amc.Trans)
                    amc.SetPosition(amc.Trans, 3); // This is because of gate perops
            }

            if (click_delay > 0) click_delay--;

            // Idea Choice shows/hides constantly depending on input -> also mouse!
            if (idea.off_y > 0) idea.off_y--;

            // Move / Animate projectiles:
            for (int cnt = 0; cnt < proj.Count; cnt++)
                proj[cnt].Tick(step);
            
            return;
        }
        public void EndOfDay()
        // Check level ups and so on...
        {
        }
        /// <summary>
        /// Called once per game minute. Regeneration is skipped while a period is active; NewPeriod
        /// runs it for the whole period instead.
        /// </summary>
        public void TimeMin(bool per_active) // yawTimeClock function
        // Another time-modify-routine - used to ALERT about TIME RELATED stuff - e.g. shops closing...
        {
            if (!per_active)
                Regenerate(1, per_active); // Inraresources
            // Poison, drugs and so on;
            cai.Regenerate();

            idea.Control();
            
            // Open/Close shops
            int ac_ind = -1;
            int action_ind = -1;
            if(occupied == -1)
            {
                // When the current map has opening hours and the time is outside them, the first
                // "map change" script of an object whose bc_pdef matches a block of this map is
                // used, unless a later match is the map's default entry.
                if (amc.so.map_ind != -1 && !time.per_active) // gr_open protects during auto-changelookIng that needs step(0)
                    if (time.GetMinutes() < amc.so.open_from * 60 || time.GetMinutes() > amc.so.open_to * 60)
                    {
                        for (int cnt = 0; cnt < amc.so.bc.Count; cnt++)
                            if (amc.so.bc[cnt].pdef1 > 0) // !!! (static) amc.so.bc.pdef1 Keps the INDEX in BLOCKS configuration file
                                for (int cnt2 = 0; cnt2 < ac.Count; cnt2++)
                                    if (ac[cnt2].type == (int)SystemPartType.SCN_OBJ && ac[cnt2].bc_pdef == amc.so.bc[cnt].pdef1)
                                        for (int cnt3 = 0; cnt3 < ac[cnt2].aai.con.Count; cnt3++)
                                            // So, the action.ind and ac[cnt2] define the ACTION we want to take place
                                            if (ac[cnt2].aai.con[cnt3].IsFreeScript("map", "change") && (ac_ind == -1 || amc.so.def_entry == cnt))
                                            {
                                                ac_ind = cnt2;
                                                action_ind = cnt3;
                                            }
                    }
            }
            if (ac_ind != -1)
            {
                fm.Add(new FloatingMsg(amc.so.map_name + " closed", -1, 0));
                // Applies the chosen map change script, which moves the player out of the closed
                // map.
                ac[ac_ind].ApplyScripts(ac[ac_ind].aai.con[action_ind].script, -1); // MAP, CHANGE byId = -1
            }
            
            
        }
        public void NewPeriod(int nmr)
        {
            Regenerate(nmr, time.per_active);
            FreePlayer((int)SystemPartType.PL);
        }
        /// <summary>
        /// Drives the player while it is locked to another actor (sync_to): walking to the shared
        /// component, starting the joint action and keeping animation in step.
        /// </summary>
        public void SynchronizeToActors(int step) // Synchronize to Actor
        {
            int asel = sync_to;
            if (asel != -1)
            {
                // If the schedule of the person we're following alters during the walking
                // datafields: amc.comp_act and ac.Act_Sch (both sync'ed during activity play

                // (type != 0) - act.sch's
                if (occupied != -1 && amc.moving && !in_act && ((ac[asel].type == (int)SystemPartType.NPC && amc.comp_act == ac[asel].Act_Sch.comp) ||
                    ((ac[asel].type == (int)SystemPartType.SCN_OBJ || ac[asel].type == (int)SystemPartType.PLCMT_OBJ) && amc.comp_act == ac[asel].bc_ind_sel)))
                    StopMove(1);

                //Set walkings...
                if (occupied == 0 && 
                    (((ac[asel].type == (int)SystemPartType.NPC && amc.comp_act != ac[asel].amc.comp_target) || 
                    ((ac[asel].type == (int)SystemPartType.SCN_OBJ || ac[asel].type == (int)SystemPartType.PLCMT_OBJ) && amc.comp_act != ac[asel].bc_ind_sel)) && !in_act))
                {

                    if (amc.comp_act != ac[asel].Act_Sch.comp && ac[asel].type == (int)SystemPartType.NPC)
                        if ((amc.Trans - ac[asel].amc.Trans).Length() > 5)
                            amc.SelectTargetComponent(ac[asel].Act_Sch.comp, 2, -2, ac[asel].amc.comp_target, true, true, -1);
                    if (amc.moving && anim_ind != def_walk)
                        StartAnim(-2, def_walk, def_clothes, 0, 2);
                    for (int cnt = 0; cnt < step; cnt++)
                        amc.Move(false, amc.Trans, amc.Rot);
                    if (amc.NearTarget(1))
                    {
                        StopMove(2);
                    }
                }

                // Stop walkings - has reached the destination where synchronization takes place - mainly for track purposes.
                // When synching for conversation or for some other similar thing... e.g. object use!
                if (occupied == 0 && !in_act && amc.NearTargetComponent())
                {
                    StartAction(asel);
                }

                // Reimplement syncronization after new-scanning - Needs to be done in Tick(), to maintain the synchronization while actor changes anims...
                // As well the Anim() parameters are handled only within the Tick method.
                if (in_act && ac[asel].type == (int)SystemPartType.NPC)
                {
                    // Player animation takes its step from the synced actor's animation so both
                    // stay at the same phase.
                    int nstep = Act_Anim.SyncAnim(ac[asel].Act_Anim, -1); // A5 keeping up with synchronization
                    ModTick(nstep);
                }
                if (in_act && (ac[asel].type == (int)SystemPartType.SCN_OBJ || ac[asel].type == (int)SystemPartType.PLCMT_OBJ))
                {
                    if ((anim_ind != ac[asel].Act_Sch.sel_anim || anim_ac != -2) && ac[asel].Act_Sch.sel_anim != -1)
                        StartAnim(-2, ac[asel].Act_Sch.sel_anim, def_clothes, 0, 3); // A1 - Keep up with synch. with anim

                    ModTick(step * aspeed_mod);
                }

            }

            // act_ended is set by FreePlayer; the first call after it leaves the component and
            // returns to standing, and the flag is always cleared.
            if (act_ended && !in_act)
            {
                act_ended = false;
                amc.ExitComponent(true, (int)ChannelType.BEH_CHANNEL);
                StartAnim(-2, def_stand, def_clothes, 0, 4);
            }
            else if (act_ended) act_ended = false;

        }
        /// <summary>
        /// Enters the component and starts the animation of the joint action. NPC actions use the
        /// actor's own spot2 animation; object actions use the player's spot2 with the object's
        /// phase.
        /// </summary>
        public void StartAction(int st)
        {
            amc.EnterComponent(-1);
            if (ac[st].type == (int)SystemPartType.NPC)
                StartAnim(st, ac[st].Act_Sch.sel_anim, def_clothes, 0, 5); // A5           
            if (ac[st].type == (int)SystemPartType.SCN_OBJ || ac[st].type == (int)SystemPartType.PLCMT_OBJ)
                StartAnim(-2, ac[st].Act_Sch.sel_anim, def_clothes, ac[st].Act_Sch.sel_phase, 6); // A5

            in_act = true;
        }
        /// <summary>
        /// Advances whichever model is visible: the player's own or the impersonated actor's.
        /// </summary>
        public void ModTick(int nstep) // yawDrawSetTick
        // This function updates the specific Mods 
        {
            if (impersonate == -1)
                mod.Tick(nstep);
            if (impersonate != -1)
                ac[impersonate].mod.Tick(nstep);

        } // Mod.anim.Tick()

        /// <summary>
        /// Handles a left click at world position pos and screen position dpos. HUD hit areas are
        /// tested as fractions of the screen size, so they follow the resolution.
        /// </summary>
        public void ClickPerformed(Vector3 pos, Vector2 dpos)
        // Left mouse clicked -> move!
        {
            bool allowed = true;
            // Fractions are taken against the primary monitor bounds, which assumes the game fills
            // that screen.
            double xperc = (double)dpos.X / resolution.Width;
            double yperc = (double)dpos.Y / resolution.Height;

            // Combat engine on/off
            if (hud_on && in_combat)
            {
                if (in_combat && sync_to == -1 && xperc > 0.585 && xperc < 0.61 && yperc > 0.955 && yperc < 0.995) // Reload keg
                {
                    sum.SummonMode(true);
                    ShowTip(5, false);
                    cursor = (int)CursorType.COMBAT;
                }
                if (in_combat && sync_to == -1 && xperc > 0.395 && xperc < 0.415 && yperc > 0.955 && yperc < 0.995) // Break mind
                {
                    key_pressed = 'a';
                }
                if (in_combat && sync_to == -1 && xperc > 0.380 && xperc < 0.620 && yperc > 0.865 && yperc < 0.9) // Choose mode
                {
                    // Maps the 0.38–0.62 band onto ten selection slots: 0.24 * 41.66 ≈ 10; e.g.
                    // xperc 0.5 gives slot 4.
                    int summon_slot = (int)((xperc - 0.38) * 41.66);
                    if (summon_slot < sum.avail.Length && sum.avail[summon_slot] != -1)
                        sum.sel = summon_slot;
                    sum.SummonMode(true);
                }

                // Any click in the bottom-centre HUD band blocks the move and attack handling
                // below; it is checked after the buttons, so they still work.
                if (in_combat && sync_to == -1 && click_delay == 0 && xperc > 0.333 && xperc < 0.666 && yperc > 0.852 && yperc < 1) // Cannot do something / ALLOWED false
                {
                    allowed = false;
                }
                if (in_combat && sync_to == -1 && xperc >= 0.44 && xperc <= 0.47 && yperc >= 0.92 && yperc <= 0.99 && in_combat && cai.spell_slot[0] >= 0)
                {
                    // Modify CASTING:
                    if (InitSpell(0))
                        cursor = 1;
                }
                if (in_combat && sync_to == -1 && xperc >= 0.48 && xperc <= 0.52 && yperc >= 0.92 && yperc <= 0.99 && in_combat && cai.spell_slot[1] >= 0)
                {
                    // Modify CASTING:
                    if (InitSpell(1))
                        cursor = 1;
                }
                if (in_combat && sync_to == -1 && xperc >= 0.53 && xperc <= 0.56 && yperc >= 0.92 && yperc <= 0.99 && in_combat && cai.spell_slot[2] >= 0)
                {
                    // Modify CASTING:
                    if (InitSpell(2))
                        cursor = 1;
                }
            }
            // Summoning? Or CREATING (Ground?)
            if (allowed && sum.summoning && click_delay == 0)
            {
                sum.Summon(pos);
                click_delay = 20;
                allowed = false;
            }


            // ClickPerformed, moves the character by pressing etc. e.g. trees -> tebig1, will cause a collision problem...
            if ((occupied == -1 || interruptable) && move_disable_timer == 0 && allowed && click_delay == 0)
            {
                // An interruptable conversation is ended by clicking elsewhere.
                if (occupied == 1) // Actor? May be also used in USER selections... As well for exiting the situation!
                {
                    OnExitConversation(2); // yawExitConversation
                }

                if (ac_sel == -1 && sync_to == -1 && cai.casting == -1)
                {
                    SetMoveType(-1, -1);
                    amc.SetTarget(pos); // Pure moving action -> 
                    cai.state = 0;
                }
                // Dispose aggressive AIs
                if (ac_sel != -1 && sync_to == -1 && cai.casting == -1)
                {
                    // Actors
                    if (ac[ac_sel].cai.cmode == 0)
                    {
                        cai.state = 2;
                        cai.focus = ac_sel;
                        ac_sel = -1;
                        amc.moving = false;
                        // Calculate correct angle to the target
                        amc.SetPosition(amc.Trans, 4);
                        amc.Rot.Z = (float)Math.Atan2(ac[cai.focus].amc.Trans.Y - amc.Trans.Y, ac[cai.focus].amc.Trans.X - amc.Trans.X);
                        if (!InRange(ac[cai.focus].amc.Trans, 0))
                        {
                            SetMoveType(-2, -1);
                            cai.state = 1;
                            amc.SetTarget(ac[cai.focus].amc.Trans);
                        }
                        // If OTHERWISE player action fails, the act state is removed...
                        // In this case its necessary to update the NPC's aggressiveness and so on..
                        if (ac[cai.focus].cai.state == 4 && cai.attacked_timer == 0)
                            ac[cai.focus].cai.CheckPlayerAction();
                    }
                    // Objects
                    else if (ac[ac_sel].cai.cmode != 1)
                    {
                        SetMoveType(ac[ac_sel].type, ac_sel);
                        if ((ac[ac_sel].type == (int)SystemPartType.SCN_OBJ || ac[ac_sel].type == (int)SystemPartType.PLCMT_OBJ) && ac[ac_sel].bc_ind_sel != -1)
                            amc.SetTargetAccessP(ac[ac_sel].bc_ind_sel);
                    }
                }
                if (cai.casting != -1 && ac_sel != -1 && sync_to == -1) // Cast spell!
                    CastSpell(ac_sel);

                if (tip_showing == 0) OnShowTip(2, false);

            }
            // Any click ends casting mode, whether or not a spell was cast, and starts the 20-tick
            // delay; not the HUD click that started it.
            if (cai.casting != -1 && allowed)
            {
                cai.casting = -1;
                click_delay = 20;
            }
            return;
        }
        /// <summary>
        /// Player combat: enters combat when any actor holds the combat lock, picks targets, deals
        /// damage on a fixed interval, handles mind break, HUD numbers and cooldowns.
        /// </summary>
        public void CombatControl(int step)
        // Combat system of the engine
        // - Player controlled
        {
            int dmg, ti;

            // Set combat begin thanks to aggressive AI - camera automatically moves towards NPC when its hostile
            for (int cnt = 0; cnt < ac.Count; cnt++)
                if (ac[cnt].occupied == (int)ChannelLocks.COMBAT && !in_combat)
                    CombatMode(true);
            if (cai.attacked_timer > 0) cai.attacked_timer--;

            // Drops the target once it reaches state 3 or above (out of the fight).
            if ((cai.state == 1 || cai.state == 2) && cai.focus >= 0 && ac[cai.focus].cai.state >= 3)
            {
                cai.focus = -1;
                cai.state = 0;
                StartAnim(-2, def_stand, def_clothes, 0, 7); // A9
            }
            // If not in attack mode, check whom to attack
            if (cai.state == 0 && !amc.moving)
            {
                for (int cnt = 0; cnt < ac.Count; cnt++)
                    if (ac[cnt].occupied == (int)ChannelLocks.COMBAT && ac[cnt].cai.cmode == 0 && ac[cnt].cai.state < 3 && InRange(ac[cnt].amc.Trans, 0) && amc.InRoom() == ac[cnt].amc.InRoom())
                    {
                        cai.state = 2;
                        cai.focus = cnt;
                        break;
                    }
            }

            // MOVE TOWARDS!
            if (cai.state == 1)
            {
                amc.moving = true;
                if (InRange(ac[cai.focus].amc.Trans, 0))
                {
                    cai.state = 2;
                    cai.combat_timer = 0;
                    amc.moving = false;
                    // Calculate correct angle to the target
                    amc.SetPosition(amc.Trans, (int)SystemPartType.PL);
                    amc.Rot.Z = (float)Math.Atan2(ac[cai.focus].amc.Trans.Y - amc.Trans.Y, ac[cai.focus].amc.Trans.X - amc.Trans.X);
                }
            }

            // One attack every 150 ticks; the projectile is launched half an interval later, at
            // tick 75 of each cycle.
            int attack_interval = 150;

            // ATTACK MODE
            if (cai.state == 2 && cai.casting == -1)
            {
                for (int cnt = 0; cnt < step; cnt++)
                {
                    if (anim_ind != cai.combat_anim || anim_ac != -2)
                        StartAnim(-2, cai.combat_anim, cai.combat_clothes, 0, 8); // A10

                    if (cai.combat_timer % attack_interval == 0)
                    {

                        amc.Rot.Z = (float)Math.Atan2(ac[cai.focus].amc.Trans.Y - amc.Trans.Y, ac[cai.focus].amc.Trans.X - amc.Trans.X);

                        // Damage is in [damage1, damage2): Next excludes its bound, and it throws
                        // if damage2 is below damage1.
                        dmg = cai.damage1 + ra1.Next(cai.damage2 - cai.damage1);
                        if (cai.focus >= 0)
                        {
                            // Damage is split into a physical share reduced by armor and the rest
                            // reduced by resist; e.g. dmg 40, 75% physical, armor 10, resist 5
                            // gives 30-10 + 10-5 = 25. The result is at least 1.
                            ti = (int)((double)dmg / 100.0 * cai.dmg_phys_perc - ac[cai.focus].cai.armor);
                            ti += (int)((double)dmg / 100.0 * ((double)(100 - cai.dmg_phys_perc)) - ac[cai.focus].cai.resist);
                            if (ti < 1) ti = 1;
                            ac[cai.focus].cai.hp -= ti;
                        }
                    }

                    // Projectile
                    if (cai.focus >= 0 && (cai.combat_timer + attack_interval / 2) % attack_interval == 0)
                    {
                        Vector3 ppos = new Vector3(0, 0, 0);
                        // Projectile starts at joint 28 of the model transformed by the player's
                        // rotation and position, and lands near the target with random offsets of
                        // -1..0.9 in X and Y and -12..-8.1 in Z.
                        ppos.TransformCoordinate(mod.JointPos(28) * Matrix.RotationZ(amc.Rot.Z) * Matrix.Translation(amc.Trans));
                        AddProjectile(device, ppos, ac[cai.focus].amc.Trans + new Vector3((float)ra1.Next(20) / 10 - 1, (float)ra1.Next(20) / 10 - 1, (float)ra1.Next(40) / 10 - 12), "other\\firearrow01.vel", "other\\firearrow01_fly.spt", scn.auniv.dir);
                    }
                    cai.combat_timer++;
                }

            }
            if (cai.state == 3)
            {
                if (amc.moving && cai.focus != 1 && anim_ind != 1) StartAnim(-2, def_walk, def_clothes, 0, 9); // A7

                for (int cnt = 0; cnt < step; cnt++)
                    amc.Move(false, amc.Trans, amc.Rot); // Disable common movement when combat-movement
                if (amc.NearTarget(1.0f))
                {
                    if (amc.moving) StopMove(3);
                    if (anim_ind != cai.anim_scn_spot || anim_ac != cai.focus)
                    {
                        StartAnim(cai.focus, cai.anim_scn_spot, -1, 0, 10); // A11
                        // Set player EXACT position
                        amc.Rot = ac[cai.focus].amc.Rot;
                        amc.Trans = ac[cai.focus].amc.Trans;
                        ApplySituation(2, 2); // SPECIAL TARGET-MOVE SITUATION
                    }

                    Act_Anim.SyncAnim(ac[cai.focus].Act_Anim, -1); // A11 sync with anim
                    ModTick(step * aspeed_mod);
                }
            }
            // DoGround
            if (key_pressed == 'a' && in_combat)
            {
                if (cai.focus == -1)
                {
                    for (int cnt = 0; cnt < ac.Count; cnt++)
                        if (ac[cnt].cai.break_ready && ac[cnt].cai.cmode == 0)
                            cai.focus = cnt;
                }
                // Mind break costs 20 MP and needs the target in state 2 with break_ready; it puts
                // the target in state 4 and frees every actor that focused on it.
                if (cai.focus >= 0 && ac[cai.focus].cai.break_ready && ac[cai.focus].cai.state == 2 && cai.MP >= 20)
                {
                    cai.slave_cnt++;
                    cai.MP -= 20;
                    ac[cai.focus].cai.SetState(4);
                    ac[cai.focus].cai.timer = 0;
                    // Cut short actors' attack sound
                    ac[cai.focus].PlayCombatSound(ac[cai.focus].cai.sound_broken, true);

                    for (int cnt = 0; cnt < ac.Count; cnt++)
                        if (ac[cnt].cai.focus == cai.focus)
                        {
                            ac[cnt].cai.RemoveFollowPosition((int)SystemPartType.COM);
                            ac[cnt].cai.SetState(0);
                        }
                }
                else if (cai.MP < 20)
                    fm.Add(new FloatingMsg("Not enough mana", -1, 1));
                // The key is always consumed, so one press triggers at most one attempt.
                key_pressed = ' ';
            }


            // HUD management
            if (hud_on && in_combat)
            {
                hud_disp.td[1].text = String.Format("{0}/{1}", (int)cai.HP, cai.hp_max);
                hud_disp.td[2].text = String.Format("{0}/{1}", (int)cai.MP, cai.mp_max);
                hud_disp.td[0].text = String.Format("{0}/{1}", cai.com_p, cai.com_max);
            }
            if (god_mode)
                cai.HP = cai.hp_max;
            // HP at or below 0 in combat queues internal message 2 every tick until combat ends.
            if (in_combat && cai.HP <= 0)
            {
                im.Add(new InternalMessager(2, -1));
            }

            // Spell cooldown
            for (int cnt = 0; cnt < cai.spell_cooldown.Length; cnt++)
                if (cai.spell_cooldown[cnt] > 0)
                {
                    cai.spell_cooldown[cnt] -= step;
                    if (cai.spell_cooldown[cnt] <= 0)
                    {
                        cai.spell_cooldown[cnt] = 0;
                        // Restores full brightness on the spell's HUD part once cooldown ends;
                        // CastSpell darkens it.
                        hud.dm[(int)HudPartType.SPELL_0 + cnt].mat.Ambient = Color.FromArgb(255, 255, 255);
                    }
                }

        }
        /// <summary>
        /// Starts casting spell slot ind when mana and cooldown allow; returns false otherwise and
        /// shows a message for each failed condition.
        /// </summary>
        public bool InitSpell(int ind)
        // ind - index in cai.spell_slot[ind];
        {
            bool ret = false;
            if (ind < cai.spell_slot.Length && cai.spell_slot[ind] >= 0)
            {
                if (cai.spell[cai.spell_slot[ind]].mana_cost <= cai.MP && cai.spell_cooldown[ind] <= 0)
                {
                    cai.casting = ind;
                    cai.aspell = cai.spell[cai.spell_slot[ind]];
                    ret = true;
                }
                if (cai.spell[cai.spell_slot[ind]].mana_cost > cai.MP)
                    fm.Add(new FloatingMsg("Not enough mana", -1, 1));
                if (cai.spell_cooldown[ind] > 0)
                    fm.Add(new FloatingMsg("Spell in cooldown", -1, 1));
            }
            return ret;
        }
        /// <summary>
        /// Spell applies only when the target's cmode equals the spell's target kind; otherwise
        /// nothing is charged. Every script entry is retargeted to aind first.
        /// </summary>
        public void CastSpell(int aind)
        // aind - index in ac[] for target NPC
        {
            if (ac[aind].cai.cmode == cai.aspell.target)
            {
                for(int cnt = 0; cnt < cai.aspell.script.Count; cnt++)
                    cai.aspell.script[cnt].ind = aind;
                ac[aind].ApplyScripts(cai.aspell.script, -1); // CAI class usage
                cai.MP -= cai.aspell.mana_cost;
                cai.spell_cooldown[cai.casting] = cai.spell[cai.spell_slot[cai.casting]].cooldown;
                if(hud_on)
                    hud.dm[(int)HudPartType.SPELL_0 + cai.casting].mat.Ambient = Color.FromArgb(30, 30, 30);
            }
        }
        /// <summary>
        /// Reuses an idle combat projectile (type 0) with the same model instead of creating a new
        /// one, so the list grows only with concurrent projectiles.
        /// </summary>
        public void AddProjectile(Device device, Vector3 pos, Vector3 targ, string proj_model, string proj_anim, string uresp_dir)
        // uresp_dir - universe responding directory
        {
            bool ok = true;
            for (int cnt = 0; cnt < proj.Count; cnt++)
                if (proj[cnt].type == 0 && ok &&!proj[cnt].used && proj[cnt].model == proj_model)
                {
                    // Restart same projectile
                    proj[cnt].Restart(pos, targ);
                    ok = false;
                }
            if (ok)
                proj.Add(new Projectile(device, pos, targ, proj_model, proj_anim, uresp_dir));
        }
        public int AddSpellEffect(Device device, Vector3 pos, string proj_model, string proj_anim, string uresp_dir, int ac_target)
        // If WE set-up projectile for SPELLS we dont want to destroy things if they aren't flying (because they act as spell)...
        // uresp_dir - universe responding directory
        // Return - index in proj, where projectile is set (for purposes of following if ac != -1)
        {
            bool ok = true;
            int ind = -1;
            // An empty model name adds no effect and returns -1.
            if (proj_model != "")
            {
                for (int cnt = 0; cnt < proj.Count; cnt++) // first check that we're not adding duplicate spell effects
                    if (proj[cnt].type == 1 && ok && !proj[cnt].used && proj[cnt].model == proj_model)
                    {
                        // Restart same projectile
                        proj[cnt].RestartEffect(pos, ac_target);
                        ind = cnt;
                        ok = false;
                    }
                if (ok)
                {
                    proj.Add(new Projectile(device, pos, proj_model, proj_anim, uresp_dir, ac_target));
                    ind = proj.Count - 1;
                }
            }
            return ind;
        }
        public bool InRange(Vector3 target, int range_type)
        // Is some target within certain distance?
        {
            bool inrange = false;
            if (range_type == 0) // Weapon range
                inrange = ((amc.Trans - target).Length() <= cai.range);
            if (range_type == 1) // Engage range
                inrange = ((amc.Trans - target).Length() <= cai.engage_dist);

            return inrange;
        }
        /// <summary>
        /// src only identifies the caller; it is not used.
        /// </summary>
        public void StopMove(int src)
        {
            amc.SetPosition(amc.Trans, 5);
            amc.moving = false;
            StartAnim(-2, def_stand, def_clothes, 0, 11); // AA
        }
        public void ExitConversation(int ind)
        {
            OnExitConversation(ind);
            return;
        }
        /// <summary>
        /// anim_ac -2 plays the player's own spot2 animation; anim_ac &gt;= 0 plays the parts of
        /// that actor's spot2 animation assigned to the player (ac_ind -2). Tick(1) applies the new
        /// pose immediately.
        /// </summary>
        public void StartAnim(int anim_ac, int anim_ind, int clothes, int phase, int source)
        {
            if (impersonate == -1)
            {
                mod.InitMeshSet(clothes, (int)PartInMesh.ALL);
                mod.StopAllAnims(true);

                if (anim_ac == -2) mod.SetAnim(spot2[anim_ind].actor[(int)ActorType.DOER].anim, phase, true);

                if (anim_ac >= 0)
                {
                    for (int cnt = 0; cnt < ac[anim_ac].spot2[anim_ind].actor.Count; cnt++)
                        if (ac[anim_ac].spot2[anim_ind].actor[cnt].ac_ind == -2)
                            mod.SetAnim(ac[anim_ac].spot2[anim_ind].actor[cnt].anim, phase, true);
                }
                mod.Tick(1);
            }
            else // YOU ARE IMPERSONATING AS SOMEONE ELSE
            {
                ac[impersonate].mod.InitMeshSet(0, (int)PartInMesh.HED);
                    
                ac[impersonate].mod.StopAllAnims(true);
                // While impersonating, "own" animations come from the impersonated actor.
                if (anim_ac == -2) anim_ac = impersonate;
                    
                ac[impersonate].StartAnim(anim_ac, anim_ind, -1, phase, 10);
                ac[impersonate].mod.Tick(1);
                
            }
            this.anim_ac = anim_ac;
            this.anim_ind = anim_ind;

            return;

        }
        /// <summary>
        /// Entering combat resets target, recomputes maxima from RUN stats (HP +2 per point, MP +1,
        /// combat power +1 per 10), refills HP, MP and combat power and switches to combat clothes;
        /// leaving restores civil clothes and releases combat-locked actors.
        /// </summary>
        public void CombatMode(bool is_on)
        {
            // Default settings
            cai.focus = -1;
            cai.state = 0; // 0 = wandering, 1 = moving towards target, 2 = attack

            if (is_on)
            {
                // Apply situation - e.g. vertical if vertical-modification active by PC.
                ApplySituation(2, 0);

                // Reset impersonation for starting combat
                impersonate = -1;

                cai.hp_max = cai.hp_base;
                cai.mp_max = cai.mp_base;
                cai.com_max = cai.com_base;                
                
                for (int cnt = 0; cnt < si.Count; cnt++)
                    if (si[cnt].cat == (int)StatType.RUN && si[cnt].si_effect.Contains((int)StatWhich.HP_MOD))
                        cai.hp_max += (int)(si[cnt].Val * 2.0);
                for (int cnt = 0; cnt < si.Count; cnt++)
                    if (si[cnt].cat == (int)StatType.RUN && si[cnt].si_effect.Contains((int)StatWhich.MP_MOD))
                        cai.mp_max += (int)(si[cnt].Val);
                for (int cnt = 0; cnt < si.Count; cnt++)
                    if (si[cnt].cat == (int)StatType.RUN && si[cnt].si_effect.Contains((int)StatWhich.COM_MOD))
                        cai.com_max += (int)(si[cnt].Val / 10.0);

                in_combat = true;
                // Civil clothes are remembered only when not already in combat clothes, so a
                // repeated call does not overwrite them.
                if (def_clothes != cai.combat_clothes)
                    cai.civil_clothes = def_clothes;
                def_clothes = cai.combat_clothes;
                cai.slave_cnt = 0;
                cai.com_p = cai.com_max;
                cai.HP = cai.hp_max;
                cai.MP = cai.mp_max;

                amc.fp.Clear();

                ShowTip((int)Tip.COMBAT, false);

                if (hud_on) UpdateHUD();

                StartAnim(-2, def_stand, def_clothes, 0, 14); // AB start Man
            }
            else
            {
                // Apply situation - e.g. vertical if vertical-modification active by PC.
                ApplySituation(2, 1);
                // Reset combat duties/job for other actors
                for (int cnt = 0; cnt < ac.Count; cnt++)
                    if (ac[cnt].occupied == (int)ChannelLocks.COMBAT)
                    {
                        ac[cnt].occupied = -1;
                        ac[cnt].cai.cmode = -1;
                    }
                in_combat = false;
                def_clothes = cai.civil_clothes;
                StartAnim(-2, def_stand, def_clothes, 0, 12);

                // Stop all projectiles
                for (int cnt = 0; cnt < proj.Count; cnt++)
                    proj[cnt].Disable(6);
            }

        }
        public void UpdateHUD()
        {
            // The HUD model needs at least 20 parts and 8 textures for the indexes used here;
            // otherwise nothing is updated.
            if (hud.dm.Count >= 20 && hud.td.Count >= 8)
            {
                // Choose from below the Displays you wanna see (i.e. spell casting-available lights)
                if (cai.spell_slot[0] != -1)
                {
                    for (int cnt = 0; cnt < hud.ms.Count; cnt++)
                        hud.ms[cnt].change_type[(int)HudPartType.SPELL_0] = 1; // Show texture picture (td)
                    hud.dm[(int)HudPartType.SPELL_0].Visible = true; // Show a thing in the hud
                    hud.td[5].tex.Dispose(); // Set a texture picture
                    hud.td[5].tex = TextureLoader.FromFile(device, scn.ascen.dir + "images\\items\\" + cai.spell_icon[0]);
                }
                else
                {
                    for (int cnt = 0; cnt < hud.ms.Count; cnt++)
                        hud.ms[cnt].change_type[(int)HudPartType.SPELL_0] = 0;
                    hud.dm[(int)HudPartType.SPELL_0].Visible = false;
                }
                if (cai.spell_slot[1] != -1)
                {
                    for (int cnt = 0; cnt < hud.ms.Count; cnt++)
                        hud.ms[cnt].change_type[(int)HudPartType.SPELL_1] = 1;
                    hud.dm[(int)HudPartType.SPELL_1].Visible = true;
                    hud.td[6].tex.Dispose();
                    hud.td[6].tex = TextureLoader.FromFile(device, scn.ascen.dir + "images\\items\\" + cai.spell_icon[1]);
                }
                else
                {
                    for (int cnt = 0; cnt < hud.ms.Count; cnt++)
                        hud.ms[cnt].change_type[(int)HudPartType.SPELL_1] = 0;
                    hud.dm[(int)HudPartType.SPELL_1].Visible = false;
                }
                if (cai.spell_slot[2] != -1)
                {
                    for (int cnt = 0; cnt < hud.ms.Count; cnt++)
                        hud.ms[cnt].change_type[(int)HudPartType.SPELL_2] = 1;
                    hud.dm[(int)HudPartType.SPELL_2].Visible = true;
                    hud.td[7].tex.Dispose();
                    hud.td[7].tex = TextureLoader.FromFile(device, scn.ascen.dir + "images\\items\\" + cai.spell_icon[2]);
                }
                else
                {
                    for (int cnt = 0; cnt < hud.ms.Count; cnt++)
                        hud.ms[cnt].change_type[(int)HudPartType.SPELL_2] = 0;
                    hud.dm[(int)HudPartType.SPELL_2].Visible = false;
                }
                for (int cnt = 0; cnt < 3; cnt++)
                    hud.dm[(int)HudPartType.SPELL_0 + cnt].mat.Ambient = Color.FromArgb(255, 255, 255);
            }
        }
        public void InitHUD()
        {
            hud = new DirXModel(device, ra1.Next());
            hud_on = false;
            if (File.Exists(scn.auniv.dir + "models\\other\\hud01.vel"))
            {

                hud.from3DFile(device, scn.auniv.dir, "models\\other\\hud01.vel", 1, -2, true);
                hud_on = true;

                hud.anim = new Animation(0);
            }

            // The same 20-part and 8-texture guard as UpdateHUD; textures 8 to 14 are also
            // replaced, so the model needs 15 textures when those files exist.
            if (hud.dm.Count >= 20 && hud.td.Count >= 8)
            {
                // Create hud-texts
                hud_disp.td.Add(new TextData(device, "  0/10 " // Combat Power percentage
                                  , resolution.Width / 2 + (int)((double)resolution.Width / 11.5)
                                  , resolution.Height - resolution.Height / 14, new System.Drawing.Font("Calibri", 12.0f, FontStyle.Italic), Color.FromArgb(240, 220, 200)));
                hud_disp.td.Add(new TextData(device, " 300/300 " // Mana points
                                  , resolution.Width / 2 - (int)((double)resolution.Width / 6.2)
                                  , resolution.Height - (int)((double)resolution.Height / 7.1), new System.Drawing.Font("Calibri", 12.0f, FontStyle.Italic), Color.FromArgb(240, 220, 200)));
                hud_disp.td.Add(new TextData(device, " 150/150 " // Health points
                                  , resolution.Width / 2 + (int)((double)resolution.Width / 7.7)
                                  , resolution.Height - (int)((double)resolution.Height / 7.1), new System.Drawing.Font("Calibri", 12.0f, FontStyle.Italic), Color.FromArgb(240, 220, 200)));

                // Load summon dialogs HUD pictures
                if (File.Exists(scn.auniv.dir + "textures\\other\\summon01.jpg")) // SUMMON BUTTON
                {
                    hud.td[0].tex.Dispose();
                    hud.td[0].tex = TextureLoader.FromFile(device, scn.auniv.dir + "textures\\other\\summon01.jpg");
                }
                // Bottom area v
                if (File.Exists(scn.auniv.dir + "textures\\other\\mindbreak01.jpg"))
                {
                    hud.td[1].tex.Dispose();
                    hud.td[1].tex = TextureLoader.FromFile(device, scn.auniv.dir + "textures\\other\\mindbreak01.jpg");
                }
                // Sum 2nd v (Opt's)
                if (File.Exists(scn.auniv.dir + "textures\\other\\sum_opt01.jpg"))
                {
                    hud.td[2].tex.Dispose();
                    hud.td[2].tex = TextureLoader.FromFile(device, scn.auniv.dir + "textures\\other\\sum_opt01.jpg");
                }
                if (File.Exists(scn.auniv.dir + "textures\\other\\sum_opt02.jpg"))
                {
                    hud.td[3].tex.Dispose();
                    hud.td[3].tex = TextureLoader.FromFile(device, scn.auniv.dir + "textures\\other\\sum_opt02.jpg");
                }
                if (File.Exists(scn.auniv.dir + "textures\\other\\sum_opt03.jpg"))
                {
                    hud.td[4].tex.Dispose();
                    hud.td[4].tex = TextureLoader.FromFile(device, scn.auniv.dir + "textures\\other\\sum_opt03.jpg");
                }
                if (File.Exists(scn.auniv.dir + "textures\\other\\sum_opt04.jpg"))
                {
                    hud.td[8].tex.Dispose();
                    hud.td[8].tex = TextureLoader.FromFile(device, scn.auniv.dir + "textures\\other\\sum_opt04.jpg");
                }
                if (File.Exists(scn.auniv.dir + "textures\\other\\sum_opt05.jpg"))
                {
                    hud.td[9].tex.Dispose();
                    hud.td[9].tex = TextureLoader.FromFile(device, scn.auniv.dir + "textures\\other\\sum_opt05.jpg");
                }
                if (File.Exists(scn.auniv.dir + "textures\\other\\sum_opt06.jpg"))
                {
                    hud.td[10].tex.Dispose();
                    hud.td[10].tex = TextureLoader.FromFile(device, scn.auniv.dir + "textures\\other\\sum_opt06.jpg");
                }
                if (File.Exists(scn.auniv.dir + "textures\\other\\sum_opt07.jpg"))
                {
                    hud.td[11].tex.Dispose();
                    hud.td[11].tex = TextureLoader.FromFile(device, scn.auniv.dir + "textures\\other\\sum_opt07.jpg");
                }
                if (File.Exists(scn.auniv.dir + "textures\\other\\sum_opt08.jpg"))
                {
                    hud.td[12].tex.Dispose();
                    hud.td[12].tex = TextureLoader.FromFile(device, scn.auniv.dir + "textures\\other\\sum_opt08.jpg");
                }
                if (File.Exists(scn.auniv.dir + "textures\\other\\sum_opt09.jpg"))
                {
                    hud.td[13].tex.Dispose();
                    hud.td[13].tex = TextureLoader.FromFile(device, scn.auniv.dir + "textures\\other\\sum_opt09.jpg");
                }
                if (File.Exists(scn.auniv.dir + "textures\\other\\sum_opt10.jpg"))
                {
                    hud.td[14].tex.Dispose();
                    hud.td[14].tex = TextureLoader.FromFile(device, scn.auniv.dir + "textures\\other\\sum_opt10.jpg");
                }
            }
        }
        /// <summary>
        /// Ignored while move_disable_timer counts. Types -2 and -1 move to a point, 0 targets an
        /// NPC, 1 and 2 an object's selected component.
        /// </summary>
        public void SetMoveType(int type, int target)
        {
            // TARGET is defined as ac[] index, depending of the TYPE
            
            if (move_disable_timer == 0) // Prevents the course from change while timer is counting
            {
                amc.ac_targ = target;
                if (type == -2) // Set move to a selected point, that is not an actor or static!
                {
                    amc.ac_targ = -1; // ac_targ is actor target, this is NOT the actual coords of the target itself! -> fin_targ
                    amc.comp_target = -1;
                    amc.comp_act = -1;
                }
                if (type == -1) // Just move towards any specified point
                {
                    amc.ac_targ = -1;
                    amc.comp_target = -1;
                    amc.comp_act = -1;
                }
                if (type == 0)
                {
                    amc.comp_target = -1;
                    amc.comp_act = -1;
                    amc.fin_targ = ac[amc.ac_targ].amc.Trans;
                }
                if (type == 1)
                {
                    // This is used when ac_sel (for actor/mouse) isn't actor but object!
                    amc.comp_target = ac[amc.ac_targ].bc_ind_sel;
                    amc.comp_act = -1;
                    amc.fin_targ = ac[amc.ac_targ].amc.Trans;
                }

                if (type == 2) // Move towards select (e.g. object)
                {
                    amc.comp_target = ac[amc.ac_targ].bc_ind_sel;
                    amc.comp_act = -1;
                    amc.fin_targ = ac[amc.ac_targ].amc.Trans;

                }
                if (com_disp.visible) com_disp.Hide(true); // Hide possible description of the object
            }
        }
        /// <summary>
        /// True when every available, non-optional ticket is filled in all its periods (1 for type
        /// 0, 4 day parts for type 1, 24 hours for type 2).
        /// </summary>
        public bool FullParty(int pind, bool reset_sch)
        // reset_sch resets schedule for all reserved companions in the party
        {
            bool ok = true;
            for (int cnt = 0; cnt < party[pind].ticket.Count; cnt++)
                if (party[pind].ticket[cnt].available)
                {
                    // Single reservation
                    if (party[pind].ticket[cnt].type == 0)
                    {
                        if (party[pind].ticket[cnt].fill[0] == -1 && !party[pind].ticket[cnt].optional) ok = false;
                        if (party[pind].ticket[cnt].fill[0] != -1 && reset_sch) ac[party[pind].ticket[cnt].fill[0]].ResetDay();
                    }
                    // day-part (4 per day)
                    if (party[pind].ticket[cnt].type == 1)
                        for (int cnt2 = 0; cnt2 < 4; cnt2++)
                        {
                            if (party[pind].ticket[cnt].fill[cnt2] == -1 && !party[pind].ticket[cnt].optional) ok = false;
                            if (party[pind].ticket[cnt].fill[cnt2] != -1 && reset_sch) ac[party[pind].ticket[cnt].fill[cnt2]].ResetDay();
                        }
                    // hour period (all 24h)
                    if (party[pind].ticket[cnt].type == 2)
                        for (int cnt2 = 0; cnt2 < 24; cnt2++)
                        {
                            if (party[pind].ticket[cnt].fill[cnt2] == -1 && !party[pind].ticket[cnt].optional) ok = false;
                            if (party[pind].ticket[cnt].fill[cnt2] != -1 && reset_sch) ac[party[pind].ticket[cnt].fill[cnt2]].ResetDay();
                        }
                }
            return ok;
        }
        /// <summary>
        /// Adds random nearby NPCs (same room or within 40 units, with a schedule) until the party
        /// is full, no free ticket for period per is left or no NPCs are left.
        /// </summary>
        public void FillClose(int ind, int per, string subs)
        // Fill the party with companions nearby
        // subs = subscribe by name
        {
            bool ok = true;

            // While we can't fill the party
            while (!FullParty(ind, false) && ok)
            {
                ac_dummy.plist.Clear();
                // Find nearby NPC's (also check reservations etc. (CheckParty())
                for (int cnt = 0; cnt < ac.Count; cnt++)
                {
                    if (ac[cnt].type == (int)SystemPartType.NPC && ac[cnt].active && !IsInParty(ind, per, cnt, "") && (ac[cnt].amc.InRoom() == amc.InRoom() || (ac[cnt].amc.Trans - amc.Trans).Length() < 40) && ac[cnt].asch != -1)
                        ac_dummy.plist.Add(cnt);
                }

                // We could fill the party with some people, while a free ticket for this period is left
                if (ac_dummy.plist.Count > 0)
                    ok = CheckParty(ind, per, ac_dummy.plist[ra1.Next(ac_dummy.plist.Count)], true, subs);
                else // no more people
                    ok = false;

            }
        }
        public bool CheckParty(int ind, int per, int asel, bool subscribe, string ticket_sub)
        /*
            CheckParty
            --
            ind			= Which party is under checking by it's entry
            per			= Period when's the person going...
            asel		= Which person is being asked
            subscribe	= Put the person to the chosen ticket
            ticket_sub	= Part of the ticket name to match
        */
        {
            // Returns true when a matching free ticket exists, even if the party's dist mode picks
            // none; only dist 0 (random) and 1 (first) choose.
            List<int> choose_tickets = new List<int>();
            int choose = -1;
            bool ret = false;

            // If it's possible to fit in right now..
            ret = true;
            for (int cnt = 0; cnt < party[ind].ticket.Count; cnt++)
                // Check that ticket is available and attend is not going with that roght now
                if (party[ind].ticket[cnt].available && party[ind].ticket[cnt].ticket_name.Contains(ticket_sub) && ((party[ind].ticket[cnt].type == 0 && party[ind].ticket[cnt].fill[0] == -1)
                    || (party[ind].ticket[cnt].type >= 1 && party[ind].ticket[cnt].fill[per] == -1)))
                    choose_tickets.Add(cnt);
            if (choose_tickets.Count == 0)
                ret = false;
            else
            {
                if (party[ind].dist == 0) // random
                    choose = choose_tickets[ra1.Next(choose_tickets.Count)];
                if (party[ind].dist == 1) // switch
                    choose = choose_tickets[0];
            }

            // Try to fit in
            if (choose != -1 && subscribe)
            {
                if (party[ind].ticket[choose].type == 0)
                    party[ind].ticket[choose].fill[0] = asel;
                if (party[ind].ticket[choose].type >= 1)
                    party[ind].ticket[choose].fill[per] = asel;
            }

            return ret;
        }
        public bool IsInParty(int ind, int per, int asel, string ticket_sub)
        {
            bool is_in_party = false;
            for (int cnt = 0; cnt < party[ind].ticket.Count; cnt++)
                // Check that ticket is available and attend is going with that right now
                if (party[ind].ticket[cnt].available && party[ind].ticket[cnt].ticket_name.Contains(ticket_sub) && ((party[ind].ticket[cnt].type == 0 && party[ind].ticket[cnt].fill[0] == asel)
                    || (party[ind].ticket[cnt].type >= 1 && party[ind].ticket[cnt].fill[per] == asel)))
                    is_in_party = true;
            return is_in_party;
        }
        public void UnsubParty(int ind, int per, int asel, int id)
        // If id > -1, it checks party.id and doesn't mind the place / ticket
        {
            for (int cnt = 0; cnt < party.Count; cnt++)
                if (ind == cnt || (id > -1 && party[cnt].id == id))
                {
                    for (int cnt2 = 0; cnt2 < party[cnt].ticket.Count; cnt2++)
                        if ((party[cnt].ticket[cnt2].type == 0 && party[cnt].ticket[cnt2].fill[0] == asel)
                            || (party[cnt].ticket[cnt2].type >= 1 && party[cnt].ticket[cnt2].fill[per] == asel))
                        {
                            if (party[cnt].ticket[cnt2].type == 0) party[cnt].ticket[cnt2].fill[0] = -1;
                            if (party[cnt].ticket[cnt2].type >= 1) party[cnt].ticket[cnt2].fill[per] = -1;
                        }
                }

        }
        public void CancelParty(int ind, int id, bool reset_day, bool deactivate)
        {
            int asel;
            for (int cnt = 0; cnt < party.Count; cnt++)
                if (ind == cnt || (id > -1 && party[cnt].id == id))
                {
                    for (int cnt2 = 0; cnt2 < party[cnt].ticket.Count; cnt2++)
                        for (int cnt3 = 0; cnt3 < party[cnt].ticket[cnt2].fill.Length; cnt3++)
                        {
                            asel = -1;
                            if (party[cnt].ticket[cnt2].fill[cnt3] != -1)
                                asel = party[cnt].ticket[cnt2].fill[cnt3];
                            party[cnt].ticket[cnt2].fill[cnt3] = -1;
                            if (asel != -1 && reset_day) ac[asel].ResetDay();
                        }

                    if (deactivate)
                        party[cnt].sch_active = false;

                    // Called with reset_sch true to reset the schedules of any members still
                    // filled; after the clearing above none are.
                    FullParty(cnt, true);
                }
        }
        /// <summary>
        /// Parties with reset 1 clear daily; reset 2 clears once its countdown reaches 0, which is
        /// decremented after the check.
        /// </summary>
        public void NewDay()
        {
            for (int cnt = 0; cnt < party.Count; cnt++)
            {
                if (party[cnt].reset == 1)
                    CancelParty(cnt, -1, false, false);
                if (party[cnt].reset == 2 && party[cnt].countdown <= 0)
                    CancelParty(cnt, -1, false, false);

                if (party[cnt].countdown > 0)
                    party[cnt].countdown--;

            }

            // Tickets lifetime left
            for (int cnt = 0; cnt < si.Count; cnt++)
            {
                if (si[cnt].si_effect.Contains((int)StatWhich.TICLIFE))
                    si[cnt].Val -= 1.0;
            }

        }
        public void Draw()
        {
            device.Transform.World = Matrix.RotationZ(amc.Rot.Z)
                    * Matrix.RotationY(amc.Rot.Y)
                    * Matrix.RotationX(amc.Rot.X)
                    * Matrix.Translation(amc.Trans);
            if (impersonate == -1)
                mod.Draw(-1);
            else
                ac[impersonate].mod.Draw(-1);
            return;
        }

        public void DrawProjectiles()
        {
            device.Transform.World = Matrix.RotationZ(amc.Rot.Z)
                    * Matrix.RotationY(amc.Rot.Y)
                    * Matrix.RotationX(amc.Rot.X)
                    * Matrix.Translation(amc.Trans);
            for (int cnt = 0; cnt < proj.Count; cnt++)
                proj[cnt].Draw(device);

            return;

        }

        public void DrawHUD()
        {
            if (in_combat && hud_on)
            {
                device.Transform.World = Matrix.RotationY((float)(Math.PI / 2.0)) * Matrix.RotationZ(-(float)(Math.PI / 2.0))
                    * Matrix.Translation(new Vector3(0, -4.17f, 10));
                // Rotates the HP and MP light parts by up to 0.1 as the value drops; division by
                // zero if a maximum is 0.
                hud.RotateJoint((int)HudPartType.HP_LIGHT, new Vector3(-0.1f * (1.0f - cai.HP / cai.hp_max), 0.0f, 0.0f), true);
                hud.RotateJoint((int)HudPartType.MP_LIGHT, new Vector3(0.1f * (1.0f - cai.MP / cai.mp_max), 0.0f, 0.0f), true);
                hud.Draw(-1);
                hud_disp.Draw(device);
            }

            return;

        }
        public void LockPlayer(int occupied, int sync_to, bool interruptable, bool synchronize, int source)
        {
            this.occupied = occupied;
            this.sync_to = sync_to;
            this.interruptable = interruptable;
            // in_act is never cleared here once set; only FreePlayer clears it.
            if ((occupied == 1 && synchronize) || in_act)
                in_act = true;
            else
                in_act = false;
            
        }
        public void ShowTip(int ind, bool is_index)
        {
            OnShowTip(ind, is_index);
        }
        public void Regenerate(int min, bool per_active)
        {
            // Regenerating infra points
            for (int i = 0; i < min; i++)
            {
                // Slaves output in natural resource
                for (int cnt = 0; cnt < si.Count; cnt++)
                    if (si[cnt].cat == (int)StatType.INRESO) si[si[cnt].pval1].Val += si[cnt].Val / 100.0;


                // Newron boost by output
                for (int cnt = 0; cnt < si.Count; cnt++)
                    if (si[cnt].cat == (int)StatType.RUN && si[cnt].si_effect.Contains((int)StatWhich.OUT_NEURON))
                        StatAdd("inf", si[cnt].Val / 100.0);
            }

            // Update time related effects
            teffect.TickMinute(min, per_active);

            // Level Up Check
            for (int cnt = 0; cnt < skill.sp.Count; cnt++)
                if (skill.sp[cnt].EXP >= skill.sp[cnt].exp_next)
                {
                    skill.sp[cnt].EXP -= skill.sp[cnt].exp_next;
                    skill.sp[cnt].level++;
                    skill.sp[cnt].skillp += skill.sp[cnt].sp_lvl;
                    skill.sp[cnt].exp_next = skill.sp[cnt].exp_base + skill.sp[cnt].level * skill.sp[cnt].exp_lvl;
                    skillp_avail = true;
                }
        }
        public void SolveDepend()
        {
            for (int cnt = 0; cnt < ac.Count; cnt++)
                ac[cnt].SolveDepend(-1, (int)SchDepType.STATORS);
        }

        /// <summary>
        /// type 0 changes a cmd entry, type 1 a bmd entry; val -1 randomizes it. The time effect is
        /// keyed by index plus the class offset.
        /// </summary>
        public void SetBGenChange(int type, int ind, int val)
        {
            if (type == 0 && val != -1) { mod.bgen.cmd[ind].val = val; teffect.Activate(ind + (int)TEffectClass.MODIFIER, val, -1); } // btype_spots
            if (type == 0 && val == -1) { mod.bgen.cmd[ind].Randomize(ra1.Next(10000)); teffect.Activate(ind + (int)TEffectClass.MODIFIER, mod.bgen.cmd[ind].val, -1); } // btype_spots
            if (type == 1 && val != -1) { mod.bgen.bmd[ind].val = val; teffect.Activate(ind + (int)TEffectClass.MOD_DISABLE, val, -1); } // btype_modsticks
            if (type == 1 && val == -1) { mod.bgen.bmd[ind].Randomize(ra1.Next(10000)); teffect.Activate(ind + (int)TEffectClass.MOD_DISABLE, mod.bgen.bmd[ind].val, -1); } // btype_modsticks
            mod.ModFromBgen(6); //mch_inl_bgen

        }
        public void AddBGenChange(int type, int ind, int val)
        {
            if (type == 0) { mod.bgen.cmd[ind].val += val; teffect.Activate(ind + (int)TEffectClass.MODIFIER, val, -1); }
            if (type == 1) { mod.bgen.bmd[ind].val += val; teffect.Activate(ind + (int)TEffectClass.MOD_DISABLE, val, -1); }
            mod.ModFromBgen(6); //mch_inl_bgen
        }

        /// <summary>
        /// Sets act_ended only when an action was running, so SynchronizeToActors returns to
        /// standing once.
        /// </summary>
        public void FreePlayer(int src)
        {
            if (in_act)
                act_ended = true;
            occupied = -1;
            sync_to = -1;
            interruptable = true;
            in_act = false;
        }

        /// <summary>
        /// Stat lookups match by name; with duplicates the last one wins, and a missing name reads
        /// 0.
        /// </summary>
        public double StatVal(string name)
        {
            double ret = 0.0;
            for (int cnt = 0; cnt < si.Count; cnt++)
                if (si[cnt].name == name)
                    ret = si[cnt].Val;
            return ret;
        }
        public void StatVal(string name, double new_val)
        {
            for (int cnt = 0; cnt < si.Count; cnt++)
                if (si[cnt].name == name)
                    si[cnt].Val = new_val;
        }
        public double StatMax(string name) // Get Maximum value of one stat definition
        {
            double ret = 0.0;
            for (int cnt = 0; cnt < si.Count; cnt++)
                if (si[cnt].name == name)
                    ret = si[cnt].max_val;
            return ret;
        }
        public void StatAdd(string name, double add_val)
        {
            for (int cnt = 0; cnt < si.Count; cnt++)
                if (si[cnt].name == name)
                    si[cnt].Val += add_val;
        }
        public void AddItem(int ic_nmr, int it_nmr, int amount)
        // If there's already one of the items, add the items.
        {
            int some_i = -1;
            for (int cnt = 0; cnt < inv.Count; cnt++)
                if (inv[cnt].ic_nmr == ic_nmr && inv[cnt].it_nmr == it_nmr)
                    some_i = cnt;

            if (some_i != -1)
                inv[some_i].amount += amount;
            else
                inv.Add(new InventoryItem(ic_nmr, it_nmr, amount));
        }
        public int HasItem(int ic_nmr, int it_nmr)
        // Has player got some item in his inventory?
        {
            int ret = 0;
            for (int cnt = 0; cnt < inv.Count; cnt++)
                if (inv[cnt].ic_nmr == ic_nmr && inv[cnt].it_nmr == it_nmr && inv[cnt].amount > 0)
                    ret = inv[cnt].amount;
            return ret;
        }
        public void OpenQuestion() {
            qform.ShowDialog();
                    
        }

        public void InitDuel(int pdef)
        {
            int got = -1;
            for (int cnt = 0; cnt < amc.so.bc.Count; cnt++)
                if (amc.so.bc[cnt].pdef1 == pdef)
                    got = cnt;

            if (got != -1)
            {
                duel.StartDuel(amc.so.bc[got].trans, amc.so.bc[got].rot);
            }

            im.Add(new InternalMessager(5, (int)StandardActionType.MP3));
        }
        public void ClickSwitch(int ind)
        {
            swit[ind].is_on = !swit[ind].is_on;
            if (swit[ind].is_on) ac_dummy.ApplyScripts(swit[ind].on_script, -1);
            if (!swit[ind].is_on) ac_dummy.ApplyScripts(swit[ind].off_script, -1);

        }

        /// <summary>
        /// Removes scene-state clones that are not their own source; cnt is stepped back after
        /// RemoveAt so the next actor is not skipped. Indexes in ac shift afterwards.
        /// </summary>
        public void Purge()
        // removes unnecessary actors from memory & arrays - after a while to
        // to avoid possible reference problems (Unused but not destroyed NPC's should be removed
        // ASAP - when left).
        {
            for (int cnt = 0; cnt < ac.Count; cnt++)
                if (ac[cnt].expiration == (int)ExpirationType.T_SCN_STT && ac[cnt].clone_of > -1 && ac[cnt].clone_of != ac[cnt].index)
                {
                    ac[cnt].Dispose();
                    ac.RemoveAt(cnt);
                    cnt--;
                }

        }
        public void LoadScriptList(string file)
        {
            BlockScriptsFile b = new BlockScriptsFile();
            string new_file = scn.auniv.dir + "files\\" + file + ".dat";
            b.Load(new_file); // Find universe directory
            for (int cnt = 0; cnt < b.bs.Count; cnt++)
            {
                // caller -1 runs the script on the invisible dummy actor; a valid actor index runs
                // it on that actor; other values are ignored.
                if (b.bs[cnt].caller == -1 && ac_dummy.CheckScripts(b.bs[cnt].script, false, (int)ScrSect.ALL))
                    ac_dummy.ApplyScripts(b.bs[cnt].script, -1);
                if (b.bs[cnt].caller >= 0 && b.bs[cnt].caller < ac.Count && ac[b.bs[cnt].caller].CheckScripts(b.bs[cnt].script, false, (int)ScrSect.ALL))
                    ac[b.bs[cnt].caller].ApplyScripts(b.bs[cnt].script, -1);
            }

        }

        /// <summary>
        /// Write order here is the save format: LoadProgress reads field by field in the same
        /// sequence, so fields may only be added or reordered on both sides together.
        /// </summary>
        public void SaveProgress(BinaryWriter w)
        // Save progress
        {
            amc.SaveProgress(w);
            w.Write(anim_ac);
            w.Write(anim_ind);
            w.Write(act_map);
            w.Write(def_clothes);

            w.Write(quest.Count); // Quests
            for (int cnt = 0; cnt < quest.Count; cnt++)
            {
                w.Write(quest[cnt].phase);
                w.Write(quest[cnt].phase_change);
                // Three reserved integers per quest keep a fixed record size; LoadProgress reads
                // and discards them.
                w.Write(0);
                w.Write(0);
                w.Write(0);
            }
            w.Write(tip.Count); // Tips
            for (int cnt = 0; cnt < tip.Count; cnt++)
            {
                w.Write(tip[cnt].state);
            }
            // Stored as impersonate + 1 so "not impersonating" (-1) is written as 0; LoadProgress
            // subtracts 1 again.
            w.Write(impersonate + 1);
            w.Write(si.Count);
            for (int cnt = 0; cnt < si.Count; cnt++) si[cnt].Save(w, 1);
            w.Write(inv.Count);
            for (int cnt = 0; cnt < inv.Count; cnt++) inv[cnt].SaveProgress(w);

            w.Write(occupied);
            w.Write(sync_to);
            w.Write(in_act);
            w.Write(act_ended);
            w.Write(interruptable);
            // Two placeholder integers that LoadProgress reads and discards; they keep the layout
            // between interruptable and ac_sel.
            w.Write(0);
            w.Write(0);
            w.Write(ac_sel);

            w.Write(skillp_avail);
            w.Write(def_stand);
            w.Write(def_walk);

            idea.SaveProgress(w);
            skill.SaveProgress(w);
            item.SaveProgress(w);

            teffect.SaveProgress(w);

            w.Write(move_disable_timer);
            w.Write(tip_showing);
            w.Write(show_port);
                        
            // DX Model mods (meshsets)
            w.Write(mod.ms.Count);
            for (int cnt = 0; cnt < mod.ms.Count; cnt++) mod.ms[cnt].SaveProgress(w);
            mod.temp_ms.SaveProgress(w);

            Act_Anim.Save(w);
            
            // Save (mod/armor/clothes)-related-BG-points

            mod.bgen.SaveProgress(w);

            cai.SaveProgress(w);
            duel.SaveProgress(w);
            sum.SaveProgress(w);
            
            // Party
            w.Write(party.Count);
            for (int cnt = 0; cnt < party.Count; cnt++) party[cnt].SaveProgress(w);

            // Swit
            w.Write(swit.Count);
            for (int cnt = 0; cnt < swit.Count; cnt++)
            {
                w.Write(swit[cnt].name);
                w.Write(swit[cnt].is_vis);
                w.Write(swit[cnt].is_on);
            }

            w.Write(slot.Count);
            for (int cnt = 0; cnt < slot.Count; cnt++)
                slot[cnt].SaveProgress(w);

            // Gate
            w.Write(last_gate);

            // Light Sources
            w.Write(lgs.Count);
            for (int cnt = 0; cnt < lgs.Count; cnt++)
                lgs[cnt].Save(w);

            // Trailing block of reserved fields (ten zeros, the 44444 marker, six false flags and
            // three empty strings); LoadProgress reads all of them back to stay aligned.
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(44444);
            w.Write(false);
            w.Write(false);
            w.Write(false);
            w.Write(false);
            w.Write(false);
            w.Write(false);
            w.Write("");
            w.Write("");
            w.Write("");
        }
        /// <summary>
        /// LoadProgress must read fields in exactly the order and types SaveProgress writes them,
        /// including the placeholder zeros, the 44444 marker and the six booleans and three strings
        /// at the end; any change on one side needs the same change on the other or every later
        /// field is read from the wrong bytes.
        /// </summary>
        public void LoadProgress(BinaryReader r)
        {
            DirXObjects.MeshSet tem_ms;

            amc.LoadProgress(r);
            anim_ac = r.ReadInt32();
            anim_ind = r.ReadInt32();
            act_map = r.ReadInt32();
            def_clothes = r.ReadInt32();
            
            int l2 = r.ReadInt32();
            int ql, qi;
            for (int cnt = 0; cnt < l2; cnt++)
            {
                ql = r.ReadInt32();
                qi = r.ReadInt32();
                r.ReadInt32();
                r.ReadInt32();
                r.ReadInt32();
                // Saved quests beyond the current quest list are still read so the stream stays
                // aligned, but their values are dropped.
                if (cnt < quest.Count)
                {
                    quest[cnt].phase = ql;
                    quest[cnt].phase_change = qi;
                }
            }

            
            l2 = r.ReadInt32();
            for (int cnt = 0; cnt < l2; cnt++)
            {
                ql = r.ReadInt32();
                // Extra saved tips are consumed and ignored, as with quests.
                if (cnt < tip.Count)
                    tip[cnt].state = ql;
            }

            impersonate = r.ReadInt32() - 1;
            int l1 = r.ReadInt32();

            for (int cnt = 0; cnt < l1; cnt++)
            {
                // Surplus saved stats are read into a dummy load on si[0] only to skip their
                // bytes; this needs si to hold at least one entry whenever the save has more stats
                // than the list.
                if (cnt < si.Count)
                    si[cnt].Load(r, (int)StatSource.ALL);
                else
                    si[0].LoadDummy(r);
            }
            l1 = r.ReadInt32();

            // Unlike quests and stats, the inventory is rebuilt entirely from the save rather than
            // matched by index.
            inv.Clear();
            for (int cnt = 0; cnt < l1; cnt++)
            {
                inv.Add(new InventoryItem());
                inv[cnt].LoadProgress(r);
            }

            occupied = r.ReadInt32();
            sync_to = r.ReadInt32();
            in_act = r.ReadBoolean();
            act_ended = r.ReadBoolean();
            interruptable = r.ReadBoolean();
            r.ReadInt32();// sync_to_source
            r.ReadInt32();// occupied_source
            ac_sel = r.ReadInt32();
            skillp_avail = r.ReadBoolean();
            def_stand = r.ReadInt32();
            def_walk = r.ReadInt32();

            idea.LoadProgress(r);
            skill.LoadProgress(r);
            item.LoadProgress(r);
            teffect.LoadProgress(r);

            move_disable_timer = r.ReadInt32();
            tip_showing = r.ReadInt32();
            show_port = r.ReadInt32();
                        
            // Set Animation
            StartAnim(anim_ac, anim_ind, def_clothes, -1, 13);

            // Load mesh-sets from file
            tem_ms = new DirXObjects.MeshSet(0, "");
            l1 = r.ReadInt32();
            for (int cnt = 0; cnt < l1; cnt++)
            {
                // Every saved mesh set is read to keep the stream aligned; it is copied only when
                // its index exists and its change_type count matches, so a model with a different
                // layout keeps its current sets.
                tem_ms.Dispose();
                tem_ms = new DirXObjects.MeshSet(r);
                
                // Mesh-set must match the one that was saved...
                if (cnt < mod.ms.Count && tem_ms.change_type.Count == mod.ms[cnt].change_type.Count)
                    mod.ms[cnt].Copy(tem_ms);
            }
            tem_ms.Dispose();
            tem_ms = new DirXObjects.MeshSet(r);
            if (tem_ms.change_type.Count == mod.temp_ms.change_type.Count)
                mod.temp_ms.Copy(tem_ms);



            // Each temporary mesh set is disposed before the next is read, the last one here.
            tem_ms.Dispose();

            Act_Anim.Load(r);
            // bgen settings must be loaded before ModFromBgen rebuilds the model from them.
            mod.bgen.LoadProgress(r); // mod.bgen.form_final is unusable without these settings, which are saved only here (and other tex files)
            mod.ModFromBgen(7); // Load (mod/armor/clothes)-related-BG-points

            cai.LoadProgress(r);
            duel.LoadProgress(r);
            // Duel participants get their dval from the live actor list, so the saved asel indexes
            // must still be valid in ac.
            if (duel.p[0].asel > -1) duel.p[0].dval = ac[duel.p[0].asel].dval;
            if (duel.p[1].asel > -1) duel.p[1].dval = ac[duel.p[1].asel].dval;
            sum.LoadProgress(r);

            // Party
            l1 = r.ReadInt32();
            for (int cnt = 0; cnt < l1; cnt++)
            {
                if (cnt < party.Count)
                    party[cnt].LoadProgress(r);
                else
                {
                    // Parties beyond the current list are loaded into a throwaway object only to
                    // skip their bytes.
                    PartyInfo pi = new PartyInfo();
                    pi.LoadProgress(r);
                }
            }
            string swit_name;
            l1 = r.ReadInt32();
            for (int cnt = 0; cnt < l1; cnt++)
            {
                swit_name = r.ReadString();
                // Switch state is applied only when the saved name matches the switch at the same
                // index; otherwise both booleans are read and dropped.
                if (cnt < swit.Count && swit_name == swit[cnt].name)
                {
                    swit[cnt].is_vis = r.ReadBoolean();
                    swit[cnt].is_on = r.ReadBoolean();
                }
                else
                {
                    r.ReadBoolean();
                    r.ReadBoolean();
                }

            }
            // Slots
            int ic_ind = -1, slot_ind = -1, eq_it = -1, lk = -1;
            l1 = r.ReadInt32();
            for (int cnt = 0; cnt < l1; cnt++)
            {
                ic_ind = r.ReadInt32();
                slot_ind = r.ReadInt32();
                eq_it = r.ReadInt32();
                lk = r.ReadInt32();
                // Each slot record has two reserved integers after the lock flag; slots are
                // matched by item-category and slot index, not by position, and unmatched records
                // are ignored.
                r.ReadInt32();
                r.ReadInt32();
                for (int cnt2 = 0; cnt2 < slot.Count; cnt2++)
                    if (slot[cnt2].ic_ind == ic_ind && slot[cnt2].slot_ind == slot_ind)
                    {
                        slot[cnt2].eq_it = eq_it;
                        // Any non-zero lock value counts as locked.
                        if (lk == 0)
                            slot[cnt2].locked = false;
                        else
                            slot[cnt2].locked = true;
                    }

            }

            // Gate
            last_gate = r.ReadInt32();
            // Light Sources
            l1 = r.ReadInt32();
            // Light sources are replaced wholesale from the save.
            lgs.Clear();
            for (int cnt = 0; cnt < l1; cnt++)
                lgs.Add(new LightSource(r));

            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            // The value read here is the 44444 marker written by SaveProgress; it is read but not
            // checked.
            l1 = r.ReadInt32();
            r.ReadBoolean();
            r.ReadBoolean();
            r.ReadBoolean();
            r.ReadBoolean();
            r.ReadBoolean();
            r.ReadBoolean();
            r.ReadString();
            r.ReadString();
            r.ReadString();

            // Re-raises the tip that was showing, treating tip_showing as an index; a subscriber
            // must be attached to OnShowTip before loading.
            OnShowTip(tip_showing, true);
            if (hud_on)
                UpdateHUD();
        }
        /// <summary>
        /// Existing lights are matched by block pdef for scene objects, otherwise by actor index,
        /// plus light index; new lights are created only for scene objects.
        /// </summary>
        public void AddLightSource(List<ScriptInfo> script, int ac_ind)
        {
            int got = -1, bc_ind = -1, bc_pdef = -1;
            if (ac[ac_ind].type == (int)SystemPartType.SCN_OBJ) bc_ind = ac[ac_ind].bc_ind_sel;
            if (bc_ind != -1)
                bc_pdef = amc.so.bc[bc_ind].pdef1;
            
            for (int cnt = 0; cnt < script.Count; cnt++)
                if (script[cnt].str == "status" && script[cnt].op == "light")
                {
                    got = -1; // each entry looks for its own light
                    for (int cnt2 = 0; cnt2 < lgs.Count; cnt2++)
                        if (bc_pdef != -1 && lgs[cnt2].bc_pdef == bc_pdef && script[cnt].ind == lgs[cnt2].lig_ind) got = cnt2;

                    for (int cnt2 = 0; cnt2 < lgs.Count; cnt2++)
                        if (bc_pdef == -1 && lgs[cnt2].ac_ind == ac_ind && script[cnt].ind == lgs[cnt2].lig_ind) got = cnt2;

                    if(got != -1)
                    {
                        lgs[got].is_on = script[cnt].val2 == 1 ? true : false;
                        lgs[got].init = true;
                    }

                    if (got == -1 && bc_ind != -1)
                    {
                        lgs.Add(new LightSource());
                        lgs[lgs.Count - 1].bc_ind = bc_ind;
                        lgs[lgs.Count-1].bc_pdef = bc_pdef;
                        // Stored type is one above the script value.
                        lgs[lgs.Count - 1].type = script[cnt].val + 1;
                        lgs[lgs.Count - 1].is_on = script[cnt].val2 == 1 ? true : false;
                        lgs[lgs.Count - 1].lig_ind = script[cnt].ind;
                        lgs[lgs.Count - 1].pos = amc.so.bc[bc_ind].trans;
                        lgs[lgs.Count - 1].init = true;
                        lgs[lgs.Count - 1].ac_ind = ac_ind;
                    }
                }
            
        }
        public void InitLights()
        {
            for(int cnt = 0; cnt < lgs.Count; cnt++)
            {
                lgs[cnt].on_map = false;
                for(int cnt2 = 0; cnt2 < amc.so.bc.Count; cnt2++)
                    if(lgs[cnt].bc_pdef == amc.so.bc[cnt2].pdef1)
                    {
                        lgs[cnt].init = true;
                        lgs[cnt].on_map = true;
                    }
            }
        }
        public void ApplySituation(int type, int spec)
        {
            for(int cnt = 0; cnt < sit.Count; cnt++)
                if(sit[cnt].type == type && sit[cnt].spec == spec)
                {
                    // act lists actor indexes; -1 means all actors, -2 or an empty list also runs
                    // the script on the dummy actor.
                    for (int cnt2 = 0; cnt2 < ac.Count; cnt2++)
                        if (sit[cnt].act.Contains(cnt2) || sit[cnt].act.Contains(-1))
                            if (ac[cnt2].CheckScripts(sit[cnt].script, false, -1))
                                ac[cnt2].ApplyScripts(sit[cnt].script, -1);
                    if (sit[cnt].act.Contains(-2) || sit[cnt].act.Count == 0)
                        if (ac_dummy.CheckScripts(sit[cnt].script, false, -1))
                            ac_dummy.ApplyScripts(sit[cnt].script, -1);
                }
        }
        /// <summary>
        /// Animation of the visible model: the impersonated actor's when impersonating.
        /// </summary>
        public Animation Act_Anim
        {
            get
            {
                if (impersonate < 0) return mod.anim;
                else return ac[impersonate].mod.anim;
            }
        }
    }

}
