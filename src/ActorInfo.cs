/*
 * 
 * 

File: ActorInfo.cs

This modules handles all actor interaction, including model drawing, AI, schedules, conversations, combat, inventory, ect.

 */
 
 #region Using Statements

using System;
using DirXObjects;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Collections.Generic;


#endregion

namespace RPGView
{
	
	/// <summary>
	/// Actor Class to hold all actor information and functions.
	/// </summary>

	public partial class ActorInfo
	{
		public event SkipTimeHandler OnSkipTime;
		public event ShowGlobalHandler OnShowGlobal;
		public event InitMapHandler OnInitMap;
		public event ShowTipHandler OnShowTip;
		public event PeriodAddHandler OnPeriodAdd;
		public event PlaySoundHandler onPlaySound;
		public event ResetCustomers onResetCustomers;



		public bool active = true;
		public bool highlight = false;
		public bool in_map = false;
		public bool draw_last = false;
		public bool following_p = false;
		public bool sound_on = true;
		public bool newday_sch = false;
		public bool mod_ok = false;
		public bool force_hidden = false;
		public bool after_job = false;
		public bool cust_free;

		public List<int> bc_ind = new List<int>();		//array to hold found bc for sc
		public int bc_pdef;
		public int bc_ind_sel;
		public int clone_rank = 0;
		public int clone_of;
		public int clone_nmr;
		public int clone_org;
		

		public DirXDisplay com_disp = new DirXDisplay(); //pointer to model's component display.
		public DirXDisplay pers_disp = new DirXDisplay();  //pointer to model's person display.


		public string spot_id_txt = "";		//[ANIM_ACTOR_ID] text
		public string inv_img = "";			//name of inventory image for the selected script.

		public string fname = "";			//name of the dotscene file, for spot2 file name.


		public int xray = -1;			//model alpha channel in range of 1 to 30. -1 turns xray off.
		public int cit_ind = -1;		//if a civilian, this is the index
		public int def_stand = 0;		//ind of anim to use when standing in one area with no spots and no actions.
		public int def_walk = 1;		//ind of anim to use when actor is moving but has no spot or action.
		
		public int asch = -1;			//active schedule perminent, if null will re-select, same time would eliminate need.
		public int last_sch = -1;		//last schedule actor used
		
		public int before_ins_sch = -1;	//track what the schedule was before an insert.
		
		public int reset_cit = -1;		//set to a cit ind to reset it
		
		public int bc_variation = -1;
		public int fix_cit = -1;

		public int loaded;
		public int expiration;
		public int index;
		public int type;
		public int old_index;
		
		public int aconv = -1;
		public int pom = -1;
		
		public int anim_ac = -1;
		public int anim_ind;
		public int conv_per;
		

		public List<DaySch> dsch = new List<DaySch>();	//day schedule
		public List<DaySch> adsch = new List<DaySch>(); //active day schedule
		public List<int> ina_opt = new List<int>();		//inaction options
		
		public PlayerInfo p = new PlayerInfo();		//pointer to the player in the game
		
		public List<Variant> va = new List<Variant>();
		public int variant = 0;

		public DirXModel mod;		//what is drawn on screen
		public Random ra1;
		Device device;
		ServiceCollection sc = new ServiceCollection();

		public ActorMoveControl amc;		//movement control
		public ActorAI aai;						//actor AI
		public CombatAI cai;

		int pdist = 0;
		public int aspeed_mod = 10;			//max animation speed modifier
		public int vis_distance = 110;		//distance actor is visible.

		public Personality pers = new Personality();	//personality class

		public TimeClock time = new TimeClock();	//time clock

		public List<DatInfo> dat = new List<DatInfo>();		//holds information about visible bc's
		public List<Spot2Info> spot2 = new List<Spot2Info>();	//spot 2 information.
				
		public List<FloatingMsg> fm = new List<FloatingMsg>();

		public List<ActorInfo> ac = new List<ActorInfo>();

		public SpotControl aspot = new SpotControl();			//handles how pdef1 and pdef2 are used in this schedule spot
		public GlobalMapControl gm = new GlobalMapControl();

		public List<InventoryItem> inv = new List<InventoryItem>();	//characters inventory
		public List<SlotItem> slot = new List<SlotItem>();		//characters gear and magic slots.
		
		public List<int> plist = new List<int>();		//pointers to active options

		List<int> plist2 = new List<int>();
		List<int> plist3 = new List<int>();
		List<int> plist4 = new List<int>();
		
		public List<string> slist = new List<string>();		//string options for dialogue and inventory
		
		List<int> pprob = new List<int>();				//used to hold probabilities until list is narrowed to one option.
		
		public DuelingVals dval = new DuelingVals();

		public int sync_to = -1;		//actor index this actor is synced to, used for multistep sequences.(not following player)
		public int spot_act = -1;		//spot action index going on at current schedule
		
		public int occupied = -1;		//actor is occupied by an action. -1=no, 0?*not used, 1=player talk, 2=combat, 3=sync, 4= player sync

		bool post_conv_ok = false;		//only allow one post conv for last schedule item.
		bool ainserted;

		public List<string> role = new List<string>();		//global role names for actors.
		
		public bool to_dsch=false; //changed to going back to dsch

		List<DaySch> dasch = new List<DaySch>();		//determined active day schedule


		List<ProbListItem> pblist = new List<ProbListItem>();		//list to hold prob with local associated indexes.

		List<ScriptInfo> script_group = new List<ScriptInfo>();
		List<ScriptInfo> script_group2 = new List<ScriptInfo>();

		double int_memo = 0;		//time memory for interpolated components

		List<string> nam = new List<string>();
		
		public List<DelayScripts> dels = new List<DelayScripts>();		//delayed scripts

		public List<TalentInfo> talent = new List<TalentInfo>();	//actors talents
		
		public List<TopicInfo> topic = new List<TopicInfo>(); //available topics for actor

		public List<int> sic_ind = new List<int>();		//available styles for actor
		public List<int> scat_ind = new List<int>();	//available style categories
		
		GameInfo scn = new GameInfo();		//for reference to clone combat stats
		
		#region public members
		#endregion

		#region initialize

		/// <summary>
		/// 
		/// Constructor for main game.
		/// 
		/// </summary>
		/// <param name="device">Reference to the 3D rendering device.</param>
		/// <param name="fname">Name of the DirectX model file as a string.</param>
		/// <param name="bp_sampling">double referencing sample rate of beziervelclookat component.</param>

		public ActorInfo(Device device, string fname, GameInfo scn, double bp_sampling, int seed, int index, int type, int variant, bool load_model)
		{

			this.variant = variant;
			this.ra1 = new Random(seed);
			this.scn = scn;
			aai = new ActorAI(ra1.Next(10000000));			//random number generators


			if(type==(int)SystemPartType.NPC) mod = new DirXModel(device,ra1.Next(seed));	//model
			this.device = device;
			
			amc = new ActorMoveControl(bp_sampling,"actor: "+index+" "+pers.name,index);		//movement control
			cai = new CombatAI(device, seed, scn.auniv.dir);
			this.type = type;
			this.index = index;
			
			old_index = index;



			this.fname = fname;
			if(fname != "")
				LoadData(fname,load_model);
			
			
			aconv = -1;
			
			ResetFlags(0);
			ResetFlags(1);
			ResetFlags(2);
			ResetFlags(3);
			ResetFlags(4);
			
			if (type == 2)		//cit
			{
				//create dynamic conversation from civilian template
				
				for(int i=0;i<aai.sch.Count;i++)
				if (aai.sch[i].IsScript("generate", "con") != -1)
				{
					
					aai.sch[i].conv_ind.Clear();
					// Civilians with a generate script get 50 blank, hidden conversations to fill
					// at run time.
					for (int a = 0; a < 50; a++)
					{
						aai.con.Add(new ConversationInfo());
						aai.sch[i].conv_ind.Add(new ProbListItem(aai.con.Count-1));
						aai.con[aai.con.Count-1].noshow = true;
					}

				}
				
			}
			
			cai.aac = this;
			
			
			// -1 means no combat clothing was set, so the default clothes are used.
			if (cai.combat_ms == -1) cai.combat_ms = pers.def_clothes;

			// Actors start inactive; CheckActive switches them on later.
			active = false;
		}
		#endregion

		/// <summary>
		/// 
		/// Setup an ActorInfo class with everything needed to read game file.
		/// 
		/// </summary>
		
		public ActorInfo(GameInfo scn)
		{
			this.scn = scn;
			mod = new DirXModel();
			amc = new ActorMoveControl();
			cai = new CombatAI();
			// An index of -1 marks an actor that has been loaded but not yet created.
			index = -1;			//mark as not created to reorganize when descreate.
			aai = new ActorAI(0);
			ra1 = new Random();
		}
		/// <summary>
		/// 
		/// Setup a new actor class from stored data.
		/// 
		/// </summary>

		public ActorInfo()
		{
			mod = new DirXModel();
			amc = new ActorMoveControl();
			cai = new CombatAI();

			index = -1;			//mark as not created to reorganize when descreate.
			aai = new ActorAI(0);
			ra1 = new Random();
		}

		public ActorInfo(bool dummy, List<ActorInfo> sac)
		{
			mod = new DirXModel();		
			amc = new ActorMoveControl();
			cai = new CombatAI();


			index = -1;			//mark as not created to reorganize when descreate.
			aai = new ActorAI(0);
			ra1 = new Random();
			
			aai.sch.Add(new ScheduleInfo());
			spot2.Add(new Spot2Info());
			
			ac = sac;

		}
		/// <summary>
		/// 
		/// Ticks the game, animates objects, frame by frame.
		/// 
		/// </summary>
		
		public void Tick(int step)
		{

			//duel code

			if (p.duel.is_on && p.duel.p[0].asel == index)
			{
				DuelControl(step, 0);
			}
			else if (p.duel.is_on && p.duel.p[1].asel == index)
			{
				DuelControl(step, 1);
			}
			else
			{

				pdist = (int)(p.amc.Trans - amc.Trans).Length();

				// Combat starts once per engagement; the check against occupied 2 stops state from
				// being reset every tick.
				if ((active || cit_ind == -2) && cai.cmode != -1 && occupied != (int)ChannelLocks.COMBAT && (cai.CombatStart() || cai.is_attacked))
				{

					occupied = (int)ChannelLocks.COMBAT; cai.state = 0;
				}

				if (newday_sch && occupied == -1) DaySchedule(1);
				CheckActive();
				CheckLocked();


				if (occupied == (int)ChannelLocks.COMBAT && cai.cmode == 1 && cai.state < 3) cai.GetCloseToP();


				// The combat AI runs only within half the visible distance of the player.
				if (occupied == (int)ChannelLocks.COMBAT && pdist < vis_distance * .5) cai.Tick(step);

				if (following_p && occupied == -1)
				{
					amc.SetTarget(amc.follow_pos);
					active = true;
					amc.comp_target = -1;
					amc.comp_act = -1;
					// The follower is kept slightly slower than the player so it does not overrun.
					amc.speed = p.amc.speed - .02f;
				}
				

				if (active && type == (int)SystemPartType.NPC && occupied == -1)
				{

					// Movement and animation checks repeat once per step, so a large step does not
					// skip arrival at a target.
					for (int a = 0; a < step; a++)
					{
						amc.Move(false, p.amc.Trans, p.amc.Rot);
						if (anim_ind == -1 || (AnimMatch(index, def_walk) && !amc.moving)) 
							StartAnim(index, def_stand, pers.def_clothes, 0,0);
						if (amc.moving && !AnimMatch(index, def_walk))
							StartAnim(index, def_walk, pers.def_clothes, 0,0);
						if ((amc.comp_act != -1) && amc.comp_act == amc.comp_target && !AnimMatch(index, Act_Sch.sel_anim) && Act_Sch.rtype == 0)
						{ 
							StartAnim(index, Act_Sch.sel_anim, pers.def_clothes, Act_Sch.sel_phase,1);
						}

						if ((amc.comp_act != -1) && amc.comp_act == amc.comp_target && Act_Sch.rtype != 0)
							CheckActionStart();

					}

					// Entering the component is done once after the steps, and only if the actor
					// is not already in it.
					if (amc.NearTargetComponent() && !(amc.comp_act == amc.comp_target)) amc.EnterComponent(index);
				}

				// The model animates only for visible, unsynced actors that the player is not
				// impersonating.
				if (type == (int)SystemPartType.NPC && sync_to == -1 && active && pdist < vis_distance && !(p.impersonate == index)) mod.Tick(step * aspeed_mod);					//tick actor model

				// A following companion that takes damage joins the player's combat; it drops out
				// again when the player leaves combat.
				if (following_p && p.in_combat && cai.damage1 > 0 && cai.cmode == -1)
				{
					cai.cmode = 1; occupied = (int)ChannelLocks.COMBAT;
					cai.state = 0;
					cai.GetCloseToP();
				}

				if (following_p && !p.in_combat && cai.cmode == 1)
				{
					cai.cmode = -1; occupied=-1;cai.state=0;

				}
			}
		}

		/// <summary>
		/// 
		/// All time advances for the actor go here.
		/// 
		/// </summary>
		
		public void TimeMin()
		{
			//every in-game minute
			
			if (occupied == -1 || spot_act != -2)
			{
				if (active) CheckEvents(-1);
				SelectSchedule(true);
			}
			

			if ( active && asch!=-1)
			{
				// Time scripts compare against the slot's timer, which counts minutes since the
				// slot began and is reset on each change.
				if (Act_Sch.IsScript("time", "skip") !=-1 && Act_Sch.timer == Act_Sch.GetScript("time", "skip").val)
					if (CheckScripts(Act_Sch.start_script, false, -1)) OnSkipTime(Act_Sch.GetScript("time", "skip").ind, false);

				if (Act_Sch.IsScript("time", "period+") != -1 && Act_Sch.GetScript("time", "period+").val2 > 0 && Act_Sch.timer >= Act_Sch.GetScript("time", "period+").val2)
					if (CheckScripts(Act_Sch.start_script, false, -1)) OnPeriodAdd(Act_Sch.GetScript("time", "period+").val, true);

				if (Act_Sch.IsScript("show", "convers") != -1 && Act_Sch.timer == Act_Sch.GetScript("show", "convers").val2)
				{
					if (Act_Sch.GetScript("show", "convers").ind == -1)
						StartConversation(Act_Sch.GetScript("show", "convers").val, 5);
					else
						ac[Act_Sch.GetScript("show", "convers").ind].StartConversation(Act_Sch.GetScript("show", "convers").val, 5);
				}

				// The timer advances after the checks, so a value of 0 fires in the first minute.
				Act_Sch.timer++;
			}
			
			if (active && conv_per > 0)
			{
				OnPeriodAdd(conv_per, true);
				conv_per = 0;
			}

			for (int a = 0; a < dels.Count; a++)
			{
				// Delays count down one per in-game minute. A delay that ends still drops its
				// scripts even when their check fails. The index steps back after removal so the
				// next entry is not skipped.
				dels[a].delay--;
				if (dels[a].delay <= 0)
				{
					if(CheckScripts(dels[a].scripts,false,32))
						ApplyScripts(dels[a].scripts,-1);
						
					dels.RemoveAt(a);
					a--;

				}
			}

			
			if (spot_act != -1 && aspot.running == index) aspot.ControlSpots();


		}

		/// <summary>
		/// 
		/// When a new day starts, this function is called.
		/// 
		/// </summary>
		

		public void NewDay(bool force_daysch)
		{

			asch = -1;
			for (int a = 0; a < aai.sch.Count; a++)
				if (aai.sch[a].org_comp == -3) aai.sch[a].comp = -3;

			
			for (int a = 0; a < aai.eve.Count; a++) if (aai.eve[a].trigger == 4) CheckEvents(a);


			// A new day schedule is not applied while the actor is occupied; it is deferred
			// through newday_sch to Tick.
			if (force_daysch || occupied == -1)  DaySchedule(2); else newday_sch = true;

			if (expiration > 1) expiration--;



		}

		/// <summary>
		/// 
		/// When the minute turns to 5, call new period.
		/// 
		/// </summary>
		
		public void NewPeriod(int nmr)
		{
			// Period-triggered events run once per elapsed period, so a skip of several periods
			// fires them several times.
			for(int b=0;b<nmr;b++)
				for (int a = 0; a < aai.eve.Count; a++) if (aai.eve[a].trigger == 5) CheckEvents(a);

			for (int a = 0; a < aai.sch.Count; a++)
				if (aai.sch[a].org_comp == -3) aai.sch[a].comp = -3;


			ResetFlags(4);

			ActualiseADSCH();

		}

		/// <summary>
		/// 
		/// Check if actors event should be activated
		/// 
		/// The type of event is determined when the event is parsed from the game file.
		/// 
		/// Logic is as follows:
		/// 
		/// If event is for active schedule, check if actor is primed (event has already happened) and if actor is moving.
		/// 
		/// 
		/// Each event test has a different test, that the player must pass or fail to initiate the event.
		/// 
		/// If an event has already occurred, it will not repeat, unless actors reset is set to 3.
		/// 
		/// if the reset is set to 3, the actor will live up to set pattern, but not go off with repetition.
		/// 
		/// </summary>
		/// <param name="ind">event index</param>
		/// <returns>true if event initiated</returns>
		public bool CheckEvents(int ind)
		{


			bool test = false;

			if (ind == -1 && asch != -1)		//active schedule triggers.
			for (int a = 0; a < Act_Sch.eve_ind.Count; a++)
				if((aai.eve[Act_Sch.eve_ind[a]].primed ||  aai.eve[Act_Sch.eve_ind[a]].reset==3) && !amc.moving)
				{

					AcEventInfo eve = aai.eve[Act_Sch.eve_ind[a]];
					test = false;

					if (eve.trigger == 0 && amc.InRoom() == p.amc.InRoom()) test = true;		//room change
					if (eve.trigger == 1 && (amc.Trans - p.amc.Trans).Length() < eve.dist)		//distance
						test = true;
					if (eve.trigger == 2) test = true;		//interwrapper
					if (test && CheckScripts(eve.script, false, 0)) test = true; else
					{

						// When test mode is 1, a failed script check disarms the event even though
						// its trigger matched.
						if (test && eve.test == 1)
						{
							eve.primed = false;
						}
						test = false;
					
					}

					if (test)
					{
						ApplyScripts(eve.script, 3);
						eve.primed = false;
						if (eve.type == 0) InsertIntoSchedule(time.h, time.m, eve.index, 0);
						if (eve.type == 1) StartConversation(eve.index, 0);
						

					}
					if (!test && eve.reset == 3) eve.primed = true;

				}

			

			if (ind != -1)
			{
				AcEventInfo eve = aai.eve[ind];


				// An event looked up by index skips the position tests; only its scripts and
				// primed state decide.
				if (CheckScripts(eve.script, false, 1) && (eve.primed || eve.reset == 3))
				{
					ApplyScripts(eve.script, 3);
					eve.primed = false;
					if (eve.type == 0) InsertIntoSchedule(time.h, time.m, eve.index, 0);
					if (eve.type == 1) StartConversation(eve.index, 0);

					test = true;
					if (eve.reset == 3) eve.primed = true;
				}
			}
			

			return test;
		
		}

		/// <summary>
		/// 
		/// Public major function to handle actor schedules for inaction or action control.
		/// 
		/// First check all actor schedule entries to see which associated hour exists for the current hour.
		/// 
		/// Use the pdef's in the spot class to determine which bezier component to use for movement target.
		/// 
		/// Set animation to sel_anim in schedule class.
		/// 
		/// Never back up during day schedule.
		/// 
		/// Realized if you had to move to spot for a new daysch, it overrides the last.
		/// 
		/// </summary>

		public void SelectSchedule(bool move_to_bc)
		{

		

		
			int s_back = asch, sel = -1;

			bool none_passed = false;
			
			bool was_inserted = ainserted;
			
			if (time.per_active)
			{
				for (int a = 0; a < adsch.Count; a++)
				{
					// adsch is walked in order and the last entry whose start time has passed
					// wins, so the list must stay sorted by time for the right slot to be picked.
					if (time.GetMinutes() >= GetMinutes(adsch[a].time_h,adsch[a].time_m))
					{
						asch = adsch[a].ind;
						sel = a;
						ainserted = adsch[sel].inserted;
					}
				}
			}
			
			if (!time.per_active)
			{
				none_passed = true;
				for (int a = 0; a < dsch.Count; a++)
				{
					// Same rule as above: the last passed entry in dsch wins. If none has passed,
					// none_passed stays true and the actor drops to no schedule.
					if (time.GetMinutes() >= GetMinutes(dsch[a].time_h,dsch[a].time_m))
					{
						asch = dsch[a].ind;
						sel = a;
						none_passed = false;
					}
				}

				for (int a = 0; a < dsch.Count; a++)
				{
					// Entries past midnight are stored with hours of 24 or more; during hours 0
					// and 1 they are matched 24 hours earlier, so a 25:30 entry takes effect at
					// 1:30 that night.
					if (dsch[a].time_h >= 24 &&  time.h <= 1 && time.GetMinutes() >= GetMinutes(dsch[a].time_h-24, dsch[a].time_m))
					{
						asch = dsch[a].ind;
						sel = a;
						none_passed = false;
					}

				}
				if (none_passed)
				{
					asch = -1;

				}

				if(!none_passed)
					ainserted = dsch[sel].inserted;
			}



			// spot_act of -2 means a linked actor drives the change, so this actor keeps its
			// previous slot.
			if (spot_act == -2)		//inked to another actor, they have made a schedule change.
			{
				asch = s_back;
			}

			// While this actor is driving the player and the player is busy, the slot may not
			// change. Switching here would pull the player mid-action.
			if (asch != -1 && asch != s_back && ForcingPlayer() && p.occupied != -1)
			{
				asch = s_back;
			}
			
			if (following_p && (asch == -1 || aai.sch[asch].rtype == 0))
			{
				for (int a = 0; a < aai.sch.Count; a++) if (aai.sch[a].FollowingSch()) asch = a;
			}
			

		
			// If the slot that is ending chains into a conversation (next_type 2), the old slot is
			// held while the conversation plays. post_conv_ok allows only one such conversation
			// per slot, so the next call can move on.
			if (s_back != asch && s_back != -1 && aai.sch[s_back].next_type == 2 && !post_conv_ok)
			{
				int next_conv = SelectConvList(aai.sch[s_back].next_item);
				if (next_conv != -1)
				{
					asch = s_back;
					StartConversation(next_conv, 1);
					post_conv_ok = true;
				}
				
			}


			if (s_back != asch && occupied != 1 && asch != -1)		//change schedules if possible
			{
				Act_Sch.CheckHidden();
				
				post_conv_ok = false;
				occupied = -1;



				if(last_sch != asch)
				{
					if (last_sch >= 0)
					{

						if (aai.sch[last_sch].org_comp == -3) aai.sch[last_sch].comp = -3;

						//clone costume end scripts

						for (int a = 0; a < aai.sch[last_sch].start_script.Count; a++)
							if (aai.sch[last_sch].start_script[a].str == "change" && aai.sch[last_sch].start_script[a].op == "clo_temp")
							{
								if (aai.sch[last_sch].start_script[a].ind > -1)
									ac[aai.sch[last_sch].start_script[a].ind].mod.TemporalMSChange(-1);
								else
									p.mod.TemporalMSChange(-1);
							}


						if (aai.sch[last_sch].atype > 0) p.ApplySituation(1, aai.sch[last_sch].atype);

						if (CheckScripts(aai.sch[last_sch].end_script, false, 16))
						{
							// last_sch is cleared before the end scripts run, so a SelectSchedule
							// they trigger does not run this cleanup a second time. If the end
							// scripts show a conversation, the new slot is not started here.
							int last_schh = last_sch;
							last_sch = -1;
							ApplyScripts(aai.sch[last_schh].end_script, 4);
							if (aai.sch[last_schh].IsEndScript("show", "convers") != -1) return;
						}
					}
					cai.cmode = -1;
					// Flags of kind 2 are kept across an inserted slot, or when returning from
					// one, so the interrupted routine keeps its state.
					if(!ainserted && !was_inserted)
						ResetFlags(2);
					ResetFlags(6);

					if (asch != -1 && CheckScripts(Act_Sch.start_script, false, 0))
					{
						ApplyScripts(Act_Sch.start_script, 0);
					}
					
					last_sch = -1;

				}

				if (asch != -1)
				{

					if (sound_on) Act_Sch.GetSound(); else Act_Sch.sch_sound = -1;
					
					Act_Sch.timer = 0;
					Act_Sch.seen = true;

					if(spot_act != -1)
						aspot.FinishSpot(index, spot_act, 0, 1);
					
			
					SelAnim(true);


					

					if (asch != -1 && type == (int)SystemPartType.NPC)
					{
						aspot.timer = -1;		//reset spot2 pdef control timer				
						if (Act_Sch.comp != -2)
						{
							
							if (Act_Sch.comp == -3) SelectRandomPartner();
							if (Act_Sch.comp == -1) 
							{
								Act_Sch.comp = GetActPdef();
							}


							// Leaves the current component unless it is valid and its pdef1
							// already matches the target, so an actor already in place does not
							// walk out and back.
							if (!(amc.comp_act >= 0 && amc.comp_act < amc.so.bc.Count) || Act_Sch.comp != amc.so.bc[amc.comp_act].pdef1)
								ExitComponent(0);
								

							
							int partner = -1;
							if (Act_Sch.comp_specific == 5)
							{
								int s = 0;
								for(int a=0;a<p.party.Count;a++)
								{
									for(int b=0;b<p.party[a].ticket.Count;b++)
									if (p.party[a].ticket[b].order_comp == Act_Sch.comp)
									{
										if (p.party[a].ticket[b].type == 0 && p.party[a].ticket[b].fill[0] == index) partner = b;
										if (p.party[a].ticket[b].type == 1 && p.party[a].ticket[b].fill[time.p] == index) partner = b;
										if (p.party[a].ticket[b].type == 2 && p.party[a].ticket[b].fill[time.h] == index) partner = b;
										s++;
									}
								}
							}
							
							if (!following_p)
								amc.SelectTargetComponent(Act_Sch.comp, Act_Sch.comp_specific, index, -1, move_to_bc, in_map,partner);
							
							

						}
						else
						{
							amc.SetTarget(amc.Trans);
							StartAnim(index, Act_Sch.sel_anim, pers.def_clothes, Act_Sch.sel_phase,10);
						}
						
						CheckActive();

						if (active && (amc.comp_act != -1) && amc.comp_act == Act_Sch.comp && Act_Sch.rtype == 0)
						{ 
							StartAnim(index, Act_Sch.sel_anim, pers.def_clothes, Act_Sch.sel_phase,1);
						}


						//follow player logic

						if (ForcingPlayer() && p.occupied != -1)
							if (ac[p.sync_to].type == (int)SystemPartType.SCN_OBJ) p.FreePlayer(1);

						if (ForcingPlayer() && p.occupied == -1)
						{
							p.LockPlayer(0, index, false, true, 0);


							// Only the forcing actor may keep following_p, so two actors cannot
							// steer the player at once.
							for (int a = 0; a < ac.Count; a++)
								if (a != index) ac[a].following_p = false;


							if (Act_Sch.comp != -2)
							p.amc.SelectTargetComponent(Act_Sch.comp, 2, -2, amc.comp_target, move_to_bc, true,-1);
							else
							{
								amc.Trans = p.amc.Trans;
								amc.Rot = p.amc.Rot;
							}

							//instantly transport if time control is 1

							
							if (Act_Sch.time_control == 1 || Act_Sch.comp == -2)
							{
								if (Act_Sch.comp != -2)
								{
									amc.EnterComponent(index);
									p.amc.EnterComponent(-1);
								}
								p.StartAction(index);
								aspot.RunSpot(index, Act_Sch.sel_anim, Act_Sch.sel_phase, asch, 0);

							}

							

						}

						last_sch = asch;




					}

					if (asch != -1 && type == 1)		//civ actor control
					{

						if (p.sync_to == index) p.FreePlayer(2);

						if (ForcingPlayer() && p.occupied == -1)
						{
							if (bc_ind_sel != -1)
							{
								p.LockPlayer(0, index, false, false, 1);
								p.amc.SelectTargetComponent(Act_Sch.comp, 2, -2, bc_ind_sel, move_to_bc, true,-1);
								if (Act_Sch.time_control == 1)
								{
									p.amc.EnterComponent(-1);
									p.StartAction(index);
								}
							}

						}

						last_sch = asch;

					}
				}

			}
			
		}
		
		/// <summary>
		/// 
		/// Judge whether or not the schedule move should force the player
		/// 
		/// Determine this by checking the rtype of schedule, and/or whether or not actor is synched to player.
		/// 
		/// Used to call a schedule to force the player, and not follow player.
		/// 
		/// On top of the rtype system, this code can apply a general force to player when ac_ind is the player, meaning actor is following player.
		/// 
		/// </summary>
		
		public bool ForcingPlayer()
		{

			bool ret = false;

			if (Act_Sch.rtype == 2 || Act_Sch.rtype == 3) ret = true;

			// Civilians whose first animation is not 0 take control of the player.
			if (type == (int)SystemPartType.SCN_OBJ && active && Act_Sch.anim.Count > 0)
				if (Act_Sch.anim[0].index != 0) ret = true;

			// While the player impersonates another actor, any spot whose roles include that actor
			// makes this one force the player.
			if (p.impersonate != -1 && index != p.impersonate && type == (int)SystemPartType.NPC && spot2.Count > 0 && aai.sch.Count > 0 && Act_Sch.anim.Count > 0)
				for(int a=0;a<spot2[Act_Sch.anim[0].index].actor.Count;a++)
					if(spot2[Act_Sch.anim[0].index].actor[a].ac_ind == p.impersonate) ret=true;

			return ret;
		}

		/// <summary>
		/// 
		/// Call to select animation from prob-list counter.
		/// 
		/// </summary>

		public void SelAnim(bool apply_scripts)
		{

			if (asch != -1)
			{

				plist4.Clear();
				for (int a = 0; a < Act_Sch.anim.Count; a++) if (CheckScripts(Act_Sch.anim[a].script, false, 11)) plist4.Add(a);

				// If every animation's scripts fail, the first animation is used so the actor
				// still has one.
				if (plist4.Count == 0 && Act_Sch.anim.Count > 0) plist4.Add(0);

				if (plist4.Count > 0)
				{

					int rnd = ra1.Next(plist4.Count);

					Act_Sch.sel_anim = Act_Sch.anim[plist4[rnd]].index; 
					Act_Sch.sel_phase = Act_Sch.anim[plist4[rnd]].item;
					if (apply_scripts)
						ApplyScripts(Act_Sch.anim[plist4[rnd]].script, -1);
				}
				else
				{
					Act_Sch.sel_anim = 0;
					Act_Sch.sel_phase = 0;
				}

				int control_val = -1;
				if (Act_Sch.IsScript("astat", "phase") != -1) control_val = Act_Sch.start_script[Act_Sch.IsScript("astat", "phase")].ind;



				if (control_val != -1)
				{
					int phase_count = mod.anim.phase.Count;
					// Scales the stat's share of its maximum onto the phase count, truncated; e.g.
					// 8 phases, max_val 100, Val 60 gives phase 4. A max_val of 0 makes the double
					// division infinite or NaN, so the cast gives no usable phase.
					Act_Sch.sel_phase = (int)Math.Truncate((double)phase_count / (double)pers.si[control_val].max_val * pers.si[control_val].Val);
				}
			}
		}
	
		/// <summary>
		/// 
		/// Move all active schedules to the active day schedule class
		/// 
		/// Activate all off schedules.
		///
		/// Can convert a 24 hour day schedule to a 4 hour day schedule.
		///  
		/// </summary>
		
		public void ActualiseADSCH()
		{

			amc.comp_act = -1;

			adsch.Clear();
			for (int a = 0; a < dsch.Count; a++)
			{
				adsch.Add(new DaySch(dsch[a]));
				// Splits the day at 6:00, 12:00 and 18:00. An entry that spans one of these times
				// is copied with that hour as its start, so every period opens with the schedule
				// already running; e.g. an entry at 5:00 followed by one at 8:00 adds a copy at
				// 6:00.
				if (a < dsch.Count - 1 && dsch[a].GetMinutes() < 360 && dsch[a + 1].GetMinutes() > 360)
				{
					adsch.Add(new DaySch(dsch[a]));
					adsch[adsch.Count - 1].time_h = 6; adsch[adsch.Count - 1].time_m = 0;
				}
				// The last entry has no successor, so it is carried into every later boundary it
				// comes before.
				if (a == dsch.Count - 1 && dsch[a].GetMinutes() < 360)
				{
					adsch.Add(new DaySch(dsch[a]));
					adsch[adsch.Count - 1].time_h = 6; adsch[adsch.Count - 1].time_m = 0;
				}

				if (a < dsch.Count - 1 && dsch[a].GetMinutes() < 720 && dsch[a + 1].GetMinutes() > 720)
				{
					adsch.Add(new DaySch(dsch[a]));
					adsch[adsch.Count - 1].time_h = 12; adsch[adsch.Count - 1].time_m = 0;
				}
				if (a == dsch.Count - 1 && dsch[a].GetMinutes() < 720)
				{
					adsch.Add(new DaySch(dsch[a]));
					adsch[adsch.Count - 1].time_h = 12; adsch[adsch.Count - 1].time_m = 0;
				}

				if (a < dsch.Count - 1 && dsch[a].GetMinutes() < 1080 && dsch[a + 1].GetMinutes() > 1080)
				{
					adsch.Add(new DaySch(dsch[a]));
					adsch[adsch.Count - 1].time_h = 18; adsch[adsch.Count - 1].time_m = 0;
				}
				if (a == dsch.Count - 1 && dsch[a].GetMinutes() < 1080)
				{
					adsch.Add(new DaySch(dsch[a]));
					adsch[adsch.Count - 1].time_h = 18; adsch[adsch.Count - 1].time_m = 0;
				}
			}

			// Drops entries outside the active period window, dlim inclusive and ulim exclusive.
			// The removal steps the index back so no entry is skipped.
			for (int a = 0; a <adsch.Count; a++)
				if (adsch[a].time_h < time.dlim)
				{
					adsch.RemoveAt(a);
					a--;
				}

			for (int a = 0; a < adsch.Count; a++)
				if (adsch[a].time_h >= time.ulim)
				{
					adsch.RemoveAt(a);
					a--;
				}


			// The list was rebuilt, so any running spot is finished and the actor is left
			// unscheduled until the next SelectSchedule.
			if (spot_act != -1) aspot.FinishSpot(index, spot_act, 0, 4);

			asch = -1;
			occupied = -1;
			sync_to = -1;
			spot_act = -1;
		}
		
		/// <summary>
		/// 
		/// Called by gamedata load routine, to re-apply the schedule once clone of information is available.
		/// 
		/// </summary>

		public void ReApplySchedule()
		{
			
			if (asch != -1)
			{
				if (Act_Sch.IsScript("combat", "enemy") != -1) cai.cmode = 0;
				if (Act_Sch.org_comp == -3) SelectRandomPartner();
			}
		}

		/// <summary>
		/// 
		/// This routine grabs all actors within the clone group and picks a random actor
		/// 
		/// Currently it will redirect two isolated characters to join together.
		/// 
		/// </summary>

		public void SelectRandomPartner()		
		{
			int targ_actor = -1;
			plist.Clear();
			

			if (asch > -1 && Act_Sch.sel_anim >= 0 && Act_Sch.sel_anim < spot2.Count)
			{
				for (int a = 0; a < spot2[Act_Sch.sel_anim].actor.Count; a++)
					if (spot2[Act_Sch.sel_anim].actor[a].ac_org >= 0 && spot2[Act_Sch.sel_anim].actor[a].ac_org != index)
					{
						targ_actor = spot2[Act_Sch.sel_anim].actor[a].ac_org;
					}
			}

			if (targ_actor != -1)
			{
				if (ac[targ_actor].clone_of != -1)
				{
					for (int a = 0; a < ac.Count; a++) if (ac[a].clone_of == ac[targ_actor].clone_of)
					{
						ac[a].SelectSchedule(false);
						if (ac[a].asch != -1 && ac[a].Act_Sch.comp > -1)
						{

							int focus_job = -1;

							// With a job focus, only clones in that job qualify; without one, any
							// clone that has a component does.
							if (Act_Sch.IsScript("job", "focus") != -1)	
							{
								focus_job = Act_Sch.start_script[Act_Sch.IsScript("job", "focus")].ind;

								if(ac[a].pers.uj_ind == focus_job) plist.Add(a);
							}

							if (focus_job == -1) plist.Add(a);


						}
					}
				}

				// A topic focus overrides the clone pool: the first waiting caller is taken and
				// removed from the queue.
				if (Act_Sch.IsScript("topic", "focus") != -1)		//for events tied to conversations
				{
					plist.Clear();
					if (ac[Act_Sch.start_script[Act_Sch.IsScript("topic", "focus")].ind].topic[Act_Sch.start_script[Act_Sch.IsScript("topic", "focus")].val].caller.Count > 0)
					{
						plist.Add(ac[Act_Sch.start_script[Act_Sch.IsScript("topic", "focus")].ind].topic[Act_Sch.start_script[Act_Sch.IsScript("topic", "focus")].val].caller[0]);
						ac[Act_Sch.start_script[Act_Sch.IsScript("topic", "focus")].ind].topic[Act_Sch.start_script[Act_Sch.IsScript("topic", "focus")].val].caller.RemoveAt(0);
					}
				
				}

				if (plist.Count > 0)
				{
					targ_actor = plist[ra1.Next(plist.Count)];
					Act_Sch.comp = ac[targ_actor].Act_Sch.comp;
					RefocusSpots(targ_actor);
					
					// asch is cleared so the following SelectSchedule treats this as a change and
					// re-targets the new component.
					asch = -1;
					SelectSchedule(true);
				}
				else
					Act_Sch.comp = -1;
				
			}
			else
				Act_Sch.comp = -1;
			
			plist.Clear();

			


			
		}

		/// <summary>
		/// Repoints every spot role whose original actor shares the target's clone group to the
		/// chosen target, and marks it changed.
		/// </summary>
		public void RefocusSpots(int targ_ac)
		{
			for (int a = 0; a < spot2.Count; a++)
			{
				for (int b = 0; b < spot2[a].actor.Count; b++) 
					if (spot2[a].actor[b].ac_org>=0 && ac[spot2[a].actor[b].ac_org].clone_of == ac[targ_ac].clone_of) 
					{
						spot2[a].actor[b].ac_ind = targ_ac;
						spot2[a].actor[b].changed = true;

					}
			}
		}

		

		

		
	}
}
