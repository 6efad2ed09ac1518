/*
 * Builds and edits an actor's day list of timed schedule entries, runs conversations and
 * interactions with the player, and sets the actor's active state, building placement and
 * animation. DaySchedule rebuilds dsch from aai.sch. It uses SchOK to pick one schedule per time
 * slot and InsertNextSchedule to add follow-ups. InsertIntoSchedule inserts an entry that cuts out
 * the entries it overlaps. StartConversation picks a conversation through SelectConvList, writes
 * it to com_disp and locks the player, and IteSelected reacts to a chosen option by inserting a
 * schedule, starting another conversation or skipping time. Fields such as pom, plist, plist2,
 * plist3 and pblist serve as scratch storage shared by these methods, so nested calls overwrite
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DirXObjects;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;

namespace RPGView
{
    public partial class ActorInfo
    {
        /// <summary>
        /// Rebuilds dsch from scratch. For insert_order 0 through 5 in turn, each untriggered
        /// schedule goes through SchOK, and the winner is inserted after the last entry starting at
        /// or before it, which keeps dsch sorted by start minute.
        /// </summary>
        public void DaySchedule(int src)
        {
			bool pres;
			int ind;
			int old_asch=-1;

			// InsertIntoSchedule checks to_dsch and writes into dsch even while a period is
			// active, so follow-ups added during the rebuild land in this list; it is set back to
			// false at the end.
			to_dsch=true;	//Flag for day schedule creation AND NOT insert into schedule
			if (dsch.Count > 0 && cit_ind > -1)
			{
				// This is kept only when cit_ind is above -1; when kept, the whole rebuilt list is
				// replaced at the end by a single entry holding this index.
				old_asch = dsch[dsch.Count - 1].ind;			//Old schedules - used for xray flickering
			}
			dsch.Clear();

			// Clones that are not scene objects build no timed entries and leave dsch empty.
			if (clone_of == -1 || type==(int)SystemPartType.SCN_OBJ)
			{
				for (int j = 0; j <= 5; j++)			//Insert order
				{
					for (int i = 0; i < aai.sch.Count; i++)
					{
						// Only trigger 0 schedules are placed by clock time here; other triggers
						// arrive through InsertIntoSchedule.
						if (aai.sch[i].insert_order == j && aai.sch[i].trigger == 0)
						{
							// SchOK may return a different index from i, namely the winner among
							// all schedules sharing this time and insert order, or -1 when an
							// earlier one already covered the slot or none passed.
							int sok = SchOK(i);
							if (sok != -1)
							{
								ind=-1;
								// ind ends at the last entry starting at or before the new start,
								// so ind++ is the insert position; equal times go after existing
								// ones. Example: entries at 8:00 and 12:00, new at 10:00 gives ind
								// 0, insert at 1.
								for(int k=0;k<dsch.Count;k++)
								{
									if (GetMinutes(dsch[k].time_h,dsch[k].time_m) <= GetMinutes(aai.sch[sok].time_hour,aai.sch[sok].time_min)) ind = k;
								}
								ind++;
								if(ind<=dsch.Count) 
								{
									dsch.Insert(ind, new DaySch());
								}
								else 
								{
									dsch.Add(new DaySch());
									ind = dsch.Count - 1;
								}
								dsch[ind].name = aai.sch[sok].name;
								dsch[ind].ind = sok;
								dsch[ind].time_h = aai.sch[sok].time_hour;
								dsch[ind].time_m = aai.sch[sok].time_min;
								ApplyScripts(aai.sch[sok].insert_script, -1);
								// A positive last makes the schedule cover a span. Example: start
								// 9:30 with last 90 gives min1 570 and an end of 660, which is
								// 11:00.
								if (aai.sch[sok].last > 0)
								{
									int min1 = GetMinutes(aai.sch[sok].time_hour, aai.sch[sok].time_min);
									int hour = (min1 + aai.sch[sok].last) / 60;
									int min = (min1 + aai.sch[sok].last) % 60;

									// If no entry already starts at the end time, the last entry
									// starting inside the span is moved to the end time, so the
									// interrupted schedule resumes there.
									pres = true;
									for (int k = 0; k < dsch.Count; k++) if (dsch[k].time_h == hour && dsch[k].time_m == min) pres = false;
									if (pres)
									{
										pom = -1;
										// The lower bound min1+1 keeps entries starting at min1 or
										// one minute after, including the entry just inserted.
										for (int k = 0; k < dsch.Count; k++) if (GetMinutes(dsch[k].time_h, dsch[k].time_m) > min1+1 && GetMinutes(dsch[k].time_h, dsch[k].time_m) < min1 + aai.sch[sok].last) pom = k;
										if (pom != -1)
										{
											dsch[pom].time_h = hour;
											dsch[pom].time_m = min;
										}
									}

									// Entries still starting inside the span are dropped; the
									// entry moved above now starts exactly at the end and
									// survives.
									for (int k = 0; k < dsch.Count; k++) if (GetMinutes(dsch[k].time_h, dsch[k].time_m) > min1+1 && GetMinutes(dsch[k].time_h, dsch[k].time_m) < min1 + aai.sch[sok].last)
									{
										dsch.RemoveAt(k); k--;
									}

								
								}
							}
						}
					}
				}
			}
			// Follow-ups go into dsch because to_dsch is still true.
			for (int i = 0; i < dsch.Count; i++) if (aai.sch[dsch[i].ind].next_type == 1) InsertNextSchedule(-1, -1, dsch[i].ind);	//Insert following schedule

				// Any time fields of the replacement entry are left at whatever DaySch sets by
				// default.
				if (old_asch != -1)
				{
					dsch.Clear();
					dsch.Insert(0, new DaySch());
					dsch[0].ind = old_asch;
				}

			// Both flags are cleared only after all inserts, so every InsertIntoSchedule call made
			// above sees to_dsch true.
			to_dsch = false;
			newday_sch = false;
			
        }

		/// <summary>
		/// Returns the schedule to use for sind's time slot (same hour, minute and insert_order,
		/// trigger 0). Only the lowest index of such a group does the choosing; every later member
		/// returns -1, so a slot is filled once per rebuild.
		/// </summary>
		public int SchOK(int sind)
		{
			bool passes=true;  //Modulo for days
			int ins=sind;
			
			//Only one prior schedule
			for (int i = 0; i < sind; i++) if (aai.sch[i].trigger == 0 && aai.sch[i].time_hour == aai.sch[sind].time_hour && aai.sch[i].time_min == aai.sch[sind].time_min && aai.sch[i].insert_order==aai.sch[sind].insert_order) ins = -1;
			
			if (ins != -1)
            {
				plist3.Clear();
                for (int j = 0; j < aai.sch.Count; j++)
                {
					if (aai.sch[j].trigger == 0 && aai.sch[j].time_hour == aai.sch[sind].time_hour && aai.sch[j].time_min == aai.sch[sind].time_min && aai.sch[j].insert_order == aai.sch[sind].insert_order)
					{
						passes = true;
						// day_prob holds a percentage per weekday, indexed by (time.d-1)%7. A roll
						// of 1 to 100 passes when it is at most that value. Example: day_prob 30
						// lets rolls 1 to 30 pass; day 8 uses index 0.
						if (ra1.Next(100) + 1 > aai.sch[j].day_prob[(time.d-1) % 7]) passes = false;
						if (passes) passes = CheckScripts(aai.sch[j].insert_script, false, 2);
                        if (passes)
						{
							plist3.Add(j);
						}
					}
                }
				//Only choose highest priority schedule among prior schedule
				int pri=-1000,ind2;
				// pri starts at -1000 so any candidate raises it; every candidate below the
				// maximum is then removed.
				for(int i=0;i<plist3.Count;i++) if (aai.sch[plist3[i]].prior > pri) pri = aai.sch[plist3[i]].prior;
				for(int i=0;i<plist3.Count;i++) if(aai.sch[plist3[i]].prior<pri)
				{
					plist3.RemoveAt(i);i--;
				}
				if (plist3.Count > 0)
				{
					//Equal priority - select randomly
					ind2 = ra1.Next(plist3.Count);
					ins = plist3[ind2];
                }
				else ins = -1;
            }
			// Clearing the shared list leaves it empty for the next caller.
			plist3.Clear();
			return ins;
		}

		/// <summary>
		/// Rebuilds the day list, then calls ActualiseADSCH.
		/// </summary>
		public void ResetDay()
		{
			DaySchedule(3);
            ActualiseADSCH();
        }

		/// <summary>
		/// Picks one follow-up of org_sch from its next_item list and inserts it. When time_hour is
		/// -1 the start becomes the end of org_sch. Example: 22:30 with last 120 gives 1470
		/// minutes, i.e. hour 24, minute 30; nothing wraps past midnight here.
		/// </summary>
		public void InsertNextSchedule(int time_hour, int time_minute, int org_sch)
		{
			plist.Clear();
			if (time_hour == -1 && aai.sch[org_sch].last > -1)
			{
				pom = GetMinutes(aai.sch[org_sch].time_hour, aai.sch[org_sch].time_min) + aai.sch[org_sch].last;
				time_hour = pom / 60;
				time_minute = pom % 60;
			}

			// Items whose insert_script fails get probability 0 rather than being dropped, so
			// plist stays aligned with next_item and the selected position indexes next_item
			// directly.
			for (int i = 0; i < aai.sch[org_sch].next_item.Count; i++ ) if (CheckScripts(aai.sch[aai.sch[org_sch].next_item[i].ind].insert_script, false, 33)) plist.Add(aai.sch[org_sch].next_item[i].prob); else plist.Add(0);
			pom=sc.SelectFromProbList(plist);
			plist.Clear();
			// The range check covers the case where SelectFromProbList returns a position outside
			// next_item.
			if (pom > -1 && pom < aai.sch[org_sch].next_item.Count)
			{
				InsertIntoSchedule(time_hour, time_minute, aai.sch[org_sch].next_item[pom].ind, 1);
			}
		}

		/// <summary>
		/// Every schedule carrying that name is inserted at the current time; since an entry at the
		/// same minute is replaced, the last match is the one that stays.
		/// </summary>
		public void InsertIntoSchedule(string s)
		{
			for (int i = 0; i < aai.sch.Count; i++) if (aai.sch[i].name == s) InsertIntoSchedule(i);
		}


		/// <summary>
		/// Inserts at the current game clock time with source 2.
		/// </summary>
		public void InsertIntoSchedule(int ind)
		{
			InsertIntoSchedule(time.h, time.m, ind,2);
		}

		/// <summary>
		/// Places schedule ind into the chosen day list at the given time. Any entry at the same
		/// minute is replaced, and with a span the entries inside it are removed and the schedule
		/// in progress is re-added at the span's end.
		/// </summary>
		public void InsertIntoSchedule(int time_hour, int time_minute, int ind, int src)
		{
			int last = 0;
			int resume_sch = -1;
			int ins_pos = 0;
			bool period = false;
			ScheduleInfo asi = aai.sch[ind];
			//Trigger presence
			dasch = dsch;
			// Trigger 2 schedules ignore the passed time and always use their own start.
			if (asi.trigger == 2)
			{
				time_hour = asi.time_hour;
				time_minute = asi.time_min;
			}

			if (time.per_active)
			{
				dasch = adsch;
				// While a period is active, adsch (which SelectSchedule reads then) takes the entry,
				// except a trigger 2 entry whose own start lies outside the dlim..ulim hours. A full
				// day rebuild always writes to dsch.
				if (!((GetMinutes(time_hour, time_minute) >= time.dlim * 60 && GetMinutes(time_hour, time_minute) < time.ulim*60) || asi.trigger!=2) || to_dsch) dasch = dsch;
			}
			
			// Schedules with time_control 1 get a span of at least 2 minutes.
			if (asi.time_control == 1 && asi.last < 2) asi.last = 2;
			// last == -1 means no span. Otherwise last becomes the end minute. Example: 14:00 with
			// last 30 gives 870.
			if (asi.last != -1)
			{
				last = GetMinutes(time_hour, time_minute) + asi.last;
				period = true;
			}

			for (int i = 0; i < dasch.Count; i++)
			{
				// ins_pos counts the entries that start before the new time, so it becomes the
				// sorted insert position.
				if (GetMinutes(dasch[i].time_h,dasch[i].time_m) < GetMinutes(time_hour,time_minute)) ins_pos = i+1;
				// resume_sch is the last schedule starting before the end time. It is re-inserted at the
				// end, so the actor returns to it afterwards.
				if (period && GetMinutes(dasch[i].time_h,dasch[i].time_m) < last) resume_sch = dasch[i].ind;
			}
			//Delete shedules in the middle
			if(period)
			for (int i = 0; i < dasch.Count; i++) if (GetMinutes(dasch[i].time_h, dasch[i].time_m) > GetMinutes(time_hour,time_minute) && GetMinutes(dasch[i].time_h,dasch[i].time_m)<last)
			{
				// ins_pos stays valid after these removals because only entries at or after the
				// new start are removed. Example: A 8:00, B 10:00, insert C at 9:00 lasting 120:
				// ins_pos 1, resume B, B removed, C at 9:00, B re-added at 11:00.
				dasch.RemoveAt(i); i--;
			}
			// An entry already starting at exactly the new time is replaced by the new one.
			for (int i = 0; i < dasch.Count; i++) if (GetMinutes(dasch[i].time_h, dasch[i].time_m) == GetMinutes(time_hour,  time_minute)) { dasch.RemoveAt(i); i--; }

			dasch.Insert(ins_pos, new DaySch());
			dasch[ins_pos].ind = ind;
			dasch[ins_pos].name = asi.name;
			dasch[ins_pos].time_h = time_hour;
			dasch[ins_pos].time_m = time_minute;
			dasch[ins_pos].inserted = true;		//to next check, checkschedule

			if (period)
			{
				if (resume_sch != -1)
				{
					// The resume entry goes directly after the new entry, at the end minute.
					ins_pos++;
					dasch.Insert(ins_pos, new DaySch());
					int hour = last / 60;
					int min = last % 60;
					dasch[ins_pos].ind = resume_sch;
					dasch[ins_pos].name = aai.sch[resume_sch].name;
					dasch[ins_pos].time_h = hour;
					dasch[ins_pos].time_m = min;
				}

				// A period+ script moves only the start given to the follow-up; the resume entry
				// keeps the original end computed above.
				if (asi.IsScript("time", "period+") != -1) last += time.GetMinutesToPeriod()+(asi.GetScript("time", "period+").val - 1) * 480+1 - asi.last;

				int hour2 = last / 60;
				int min2 = last % 60;
				// The follow-up is inserted by a nested call, which may itself insert more entries
				// and rewrite pom and plist.
				if (asi.next_type == 1) InsertNextSchedule(hour2, min2, ind);
			}

			// When the new start is within one minute of the current clock in the same hour, the
			// clock is set to that start and asch and last_sch are cleared to -1.
			if (time.h == time_hour && Math.Abs(time.m - time_minute)<2)
			{
				time.m = time_minute; asch = -1; last_sch = -1;
			}
		}

		/// <summary>
		/// Starts conversation con_ind, or one picked from the current schedule's conv_ind list
		/// when con_ind is -1. It runs only when ApplyScripts returns -1; any other result,
		/// including noshow, frees the player instead.
		/// </summary>
		public void StartConversation(int con_ind, int source)
		{
			int pom;
			int ret;
			int ite_ind=-1;
			bool show;
			bool last;
			string sspeaker = "";
			List<int> ldlist = new List<int>();
			List<string> locdlist = new List<string>();
			//Show tip on start of conversation
			OnShowTip(-1, true);
			if (con_ind == -1) aconv = SelectConvList(Act_Sch.conv_ind); else aconv = con_ind;
            if (aconv != -1)
            {
                ret = ApplyScripts(Act_Con.script, 1);
				if (Act_Con.noshow) ret = 0;	//If conversation is for others than player, don't run it.
				if (ret == -1)
                {
					if (Act_Con.comp != -1 && Act_Con.comp!=amc.comp_act) amc.SelectTargetComponent(Act_Con.comp, 0, index,-1,true,false,-1);
					FillPersDisp();	//If anything changed in conversation list, refill again
					Act_Con.shown = true;
					p.last_ac_conv = index;        //Information for all of the views
					if (va[variant].port_show) com_disp.Show(0); else com_disp.Show(1);
					if (Act_Con.clear_cd) com_disp.ClearAllText();
					// Later rules override earlier ones: own title (only if the conversation has
					// lines or this is a scene object), then the player, then another actor, and a
					// non-empty sspeaker wins over all.
					if (Act_Con.speaker == -1 && (Act_Con.ct.Count > 0 || type == (int)SystemPartType.SCN_OBJ)) sspeaker = pers.com_title;		//Actor or building speaking
					if (Act_Con.speaker == -2) sspeaker = p.name;						//Player is speaking
					if (Act_Con.speaker >= 0) sspeaker = ac[Act_Con.speaker].pers.com_title;		//Another random individual speaking 
					if (Act_Con.sspeaker!="") sspeaker = Act_Con.sspeaker;		//String replace system	for speaker
					com_disp.AddText(sspeaker, 0);
					
                    //Set conversation text
					locdlist.Clear();
					ldlist.Clear();
					// locdlist and ldlist are filled in step. ldlist keeps each line's position in
					// Act_Con.ct, so the chosen line's script and sound are found through
					// ldlist[pom].
					for (int i = 0; i < Act_Con.ct.Count; i++) if (CheckScripts(Act_Con.ct[i].script, false, 4))
					{
						locdlist.Add(Act_Con.ct[i].text);
						ldlist.Add(i);
					}
					// pom stays -1 for show_all or when no line passes, so no line sound is played
					// in those cases.
					pom = -1;		//Selected line
					if (locdlist.Count > 0 && !Act_Con.show_all)
					{
						pom = ra1.Next(locdlist.Count);
						com_disp.AddText(FormatText(locdlist[pom],1), 1);
                        ApplyScripts(Act_Con.ct[ldlist[pom]].script, -1);
					}
					//Show all lines at once in no interruptible conversation
					if (locdlist.Count > 0 && Act_Con.show_all)
					{
						for (int i = 0; i < locdlist.Count; i++)
						{
							com_disp.AddText(FormatText(locdlist[i],2), 1);
							ApplyScripts(Act_Con.ct[ldlist[i]].script, -1);
						}
					}
					//Interactions
					ina_opt.Clear();
                    // ina_opt holds the aai.ite indices of the shown options, in display order.
                    for (int i = 0; i < Act_Con.inter.Count; i++)
                    {
						ite_ind = Act_Con.inter[i];
                        show = CheckScripts(aai.ite[ite_ind].script, true, 5);
                        if (show)
                        {
							ina_opt.Add(ite_ind);
                            com_disp.AddText(FormatText(aai.ite[ite_ind].text,3), 2);
                        }
                    }
					// last is true when the conversation is interruptable, has no options, or no
					// option passes CheckScripts with the second argument false; LockPlayer
					// receives it.
					last = Act_Con.interruptable;
					if (ina_opt.Count == 0) last = true;
					if (!last)
					{
						show = false;
						for (int i = 0; i < ina_opt.Count; i++) if (CheckScripts(aai.ite[ina_opt[i]].script, false, 5)) show = true;
						if (!show) last = true;
					}
					//Set immediately the status of waiting for conversation
					if (Act_Con.spot <= -1) { p.StopMove(4); p.LockPlayer(1, index, last, false, 3); }
                    //Actor speaks
					if (Act_Con.spot > -1 && type == (int)SystemPartType.NPC)
                    {
						// anim_ind and act_set are saved before RunSpot; if RunSpot leaves
						// anim_ind unchanged, old_set is given the saved set.
						int prev_anim_ind=anim_ind;
						int prev_set=Act_Anim.act_set;
						aspot.RunSpot(index, Act_Con.spot, Act_Con.spot_item, -1, 1);
                        p.LockPlayer(1, index, last, true, 2); 
						aspot.restart = true;
						//If same animation
						if (anim_ind == prev_anim_ind) Act_Anim.old_set = prev_set;
                    }
					//Object speaks
					if (Act_Con.spot > -1 && type == (int)SystemPartType.SCN_OBJ)
					{
						// For a scene object the player, not the object, enters component -2 and
						// plays the spot animation.
						p.StopMove(4);
						p.LockPlayer(1, index, last, false, 3);
						p.amc.EnterComponent(-2);
						p.StartAnim(-2, Act_Con.spot, p.def_clothes, Act_Con.spot_item,-3);
					}
                    if(pom !=-1 && Act_Con.ct[ldlist[pom]].sound!="" && sound_on) onPlaySound(Act_Con.ct[ldlist[pom]].sound, index, true);
					// CheckActive treats occupied of 0 or more as active, so the actor stays
					// active during the conversation.
					occupied = 1; //If ACs job is conversation
                }
				//Conversation not started - release player
				if (ret != -1)
				{
					// The player is freed and both target references cleared, so no half-started
					// conversation keeps them locked.
					p.FreePlayer(3);
					p.ac_sel = -1;
					p.amc.ac_targ = -1;
					occupied = -1;
				}
            }

            //If player has selected conversation
			if (aconv != -1) p.move_disable_timer = 10;
			ldlist.Clear();
			locdlist.Clear();
		}

		/// <summary>
		/// For a conversation with a spot, both the actor and the player first enter the same
		/// component, using the player's target if set, else the actor's; then the text is cleared
		/// and the conversation starts with source 3.
		/// </summary>
		public void ForceConversation(int ind)
		{
			//Provides, that player is targeting person, before forced conversation
			//(e.g. person following)
			if (aai.con[ind].spot != -1 && p.amc.comp_target != -1)
			{
				amc.EnterComponent(p.amc.comp_target, 3);
				p.amc.EnterComponent(p.amc.comp_target, 3);
			}
			else if (aai.con[ind].spot != -1 && amc.comp_target != -1)
			{
				amc.EnterComponent(amc.comp_target, 3);
				p.amc.EnterComponent(amc.comp_target, 3);
			}

			com_disp.ClearAllText();
			StartConversation(ind, 3);
		}

        //Selecting conversation from list by probability
		public int SelectConvList(List<ProbListItem> olist)
        {
			pblist.Clear();
            int max, ind2;
            int pr = 0;
			//Actor based conversation selection
			for (int i = 0; i < olist.Count; i++) pblist.Add(new ProbListItem(olist[i]));
			
			for(int i=0;i<pblist.Count;i++)
            {
                if (!CheckScripts(aai.con[pblist[i].ind].script, false, 6))
                {
					pblist.RemoveAt(i);i--;
                }
                else
                {
					if (p.impersonate != -1 && !aai.con[pblist[i].ind].IsFreeScript("imperson", "is") && type==(int)SystemPartType.NPC)
                    {
						pblist.RemoveAt(i);i--;
                    }
                }
            }
			
			//Getting only unique if exists
			for (int i = 0; i < pblist.Count; i++) if (aai.con[pblist[i].ind].unique && aai.con[pblist[i].ind].shown) { pblist.RemoveAt(i); i--; }
			
			max = -1000;
			for (int i = 0; i < pblist.Count; i++) if (aai.con[pblist[i].ind].priority > max) max = aai.con[pblist[i].ind].priority;
			for(int i=0;i<pblist.Count;i++) if (aai.con[pblist[i].ind].priority < max)
            {
				pblist.RemoveAt(i);i--;
            }
			ind2 = -1;
			pr = 0;
            pom = 0;
			for (int i = 0; i < pblist.Count; i++) pom += pblist[i].prob;
			// Probabilities are rescaled to roughly 1000 in total. Example: 1 and 3 become 250 and
			// 750; three entries of 1 become 333 each, total 999.
			for (int i = 0; i < pblist.Count; i++) pblist[i].prob = (int)((float)pblist[i].prob / (float)pom * 1000);
			pom = 0;
			for (int i = 0; i < pblist.Count; i++) pom += pblist[i].prob;
            pom = ra1.Next(pom);
            pr = 0;
			for (int i = 0; i < pblist.Count; i++)
            {
                // An entry matches when the roll r satisfies pr <= r <= pr+prob, and a later match
                // overwrites an earlier one. Example with 250/750: r 0 to 249 picks the first, r
                // 250 matches both and picks the second.
                if (pr - 1 < pom && pblist[i].prob + pr >= pom) ind2 = i;
				pr += pblist[i].prob;
			}
			if (ind2 > -1 && ind2 < pblist.Count) return pblist[ind2].ind; else return -1;
        }
		
		//Arguments: ind: interaction index
		//Return: -1 = nothing, 0 = schedule inserted, 1 = conversation, 2 = exit, 3 = exit, take time
		public int IteSelected(int ind)
        {
            // Interaction scripts and sound run before the start_type branches; later branches can
            // overwrite ret.
            InteractionInfo asi = aai.ite[ind];
            int ret = -1;
			int nsh = -1;  //New schedule index
			before_ins_sch = -1;
            //AC Variables
            ApplyScripts(asi.script, 2);
			
			//Play sound
			if (asi.sound.Count > 0 && sound_on) onPlaySound(asi.GetSound(), -1, true);
			//Start type 1=opt.convers 2=time pass 3=exit
			if (asi.start_type == 0 && asi.start_itm.Count > 0)
			{
				plist2.Clear();
				pprob.Clear();
				for (int i = 0; i < asi.start_itm.Count; i++) if (CheckScripts(aai.sch[asi.start_itm[i].ind].insert_script, false, 7))
				{
					plist2.Add(asi.start_itm[i].ind);
					pprob.Add(asi.start_itm[i].prob);
				}
				nsh = sc.SelectFromProbList(pprob);
				if (nsh > -1 && nsh < plist2.Count)
				{
					ScheduleInfo asin = aai.sch[plist2[nsh]];
					ret = -1;
					// A time_control 1 schedule also ends the conversation and clears the player's
					// target, returning 3; others return 0. before_ins_sch keeps asch from before
					// the insert.
					if (asin.time_control != 1) ret = 0;
					if (asin.time_control == 1) 
					{
						ret = 3;
						p.ExitConversation(5);
						p.amc.ac_targ=-1;
					}
					before_ins_sch = asch;
					InsertIntoSchedule(time.h, time.m, plist2[nsh], 3);
				}
			}
			if (asi.start_type == 1 && asi.start_itm.Count>0)
			{
				// The player's reply is shown under the player's name before the next conversation
				// is picked; if none qualifies, the player becomes interruptable and ret stays -1.
				com_disp.ClearIteLines();
                //Continued player reply (person after)
				if (asi.reply != "")
				{
					com_disp.RecolorPrev();
					com_disp.AddText(p.name, 0);
					com_disp.AddText(FormatText(asi.reply,6), 1); 
				}
				nsh = SelectConvList(asi.start_itm);
                if (nsh > -1)
                {
					ret = 1;
					StartConversation(nsh,2);
                }
                else
                {
					//If conversation does not start
					p.interruptable = true;
                }
			}
			if (asi.start_type == 2)
			{ 
                // The minutes to skip come from the interaction's time "+" script value.
                OnSkipTime(asi.GetScript("time", "+").val, false);
				ret = 2;
			}
			// This also overrides the result of a start_type 1 interaction with an empty start_itm
			// list.
			if (asi.start_type == 3 || asi.start_itm.Count==0) ret = 2;

            // A show convers script forces result 1 over every earlier result.
            if (asi.IsScript("show", "convers")) ret = 1;
			return ret;
        }

		//Showing tooltip for interaction
		public bool ShowINADesc(int ind)
        {
            bool ret = true;
            string s2="";
            
            com_disp.ClearDescrText();
            ret = CheckScripts(aai.ite[ind].script, false, 8);    //If show script for interaction is not satisfied
			slist.Clear();
			string sign;
			for (int j = 0; j < aai.ite[ind].script.Count; j++)
			{
				ScriptInfo asc = aai.ite[ind].script[j];
				if (asc.str == "pstat" && asc.show && p.si[asc.ind].disp_name != "")
				{
					sign = "";
					if (asc.op == "+") sign = "+";
					if (asc.op == "-") sign = "-";
					// A >= requirement with a matching minus script on the same stat and value is
					// shown as a cost. Example: ">=" 10 plus "-" 10 shows "Name -10".
					if (asc.op == ">=" && aai.ite[ind].IsScript("pstat", "-", asc.ind, asc.val)) sign = "-";
					if (s2 != "") s2 += ", ";
					// Ops containing "astat" compare against the actor's stat: "astat" is removed
					// from the op and the stat's value is truncated to an int. Example: ">=astat"
					// shows "Name >= 42".
					if (!asc.op.Contains("astat")) s2 = s2 + p.si[asc.ind].disp_name + " " + sign + asc.val;
					else s2 = s2 + p.si[asc.ind].disp_name + " " + asc.op.Replace("astat", "") + " " + (int)pers.si[asc.val].Val;
				}
				if (asc.str == "astat" && asc.show && asc.val2 == -1 && pers.si[asc.ind].disp_name != "")
				{
					sign = "";
					if (asc.op == "+") sign = "+";
					if (asc.op == "-") sign = "-";
					if (asc.op == ">=" && aai.ite[ind].IsScript("astat", "-", asc.ind, asc.val)) sign = "-";
					if (s2 != "") s2 += ", ";
					s2 = s2 + pers.si[asc.ind].disp_name + " " + sign + asc.val;
				}
				// A val2 of 0 or more names another actor, whose stat name is shown instead.
				if (asc.str == "astat" && asc.show && asc.val2 > -1 && ac[asc.val2].pers.si[asc.ind].disp_name != "")
				{
					sign = "";
					if (asc.op == "+") sign = "+";
					if (asc.op == "-") sign = "-";
					if (asc.op == ">=" && aai.ite[ind].IsScript("astat", "-", asc.ind, asc.val)) sign = "-";
					if (s2 != "") s2 += ", ";
					s2 = s2 + ac[asc.val2].pers.si[asc.ind].disp_name + " " + sign + asc.val;
				}
				if (asc.str == "skill" && asc.op == "unlocked")
				{
					if (s2 != "") s2 += ", ";
					s2 = s2 + "Skill: " + p.skill.sk[asc.ind].disp_name;
				}
				if (asc.str == "item" && asc.op == "equipped" && asc.show)
				{
					if (s2 != "") s2 += ", ";
					s2 = s2 + "Equipped: " + p.item.ic[asc.ind].it[asc.val].name;
				}
				if (asc.str == "status" && asc.op == "premium")
				{
					if (s2 != "") s2 += ", ";
					s2 = s2 + "Premium lvl.: " + asc.ind;
				}
				if (asc.str == "status" && asc.op == "premium>=")
				{
					if (s2 != "") s2 += ", ";
					s2 = s2 + "Premium lvl.: " + asc.ind;
				}
				if (asc.str == "astat" && asc.op == "prob_show")
				{
					// Shows a chance moving from val toward val2 in step with the stat's share of
					// its maximum, capped at 100. Example: val 20, val2 80, stat at half its
					// maximum gives 20 + 30 = 50, shown as "50%".
					pom = asc.val + (int)(pers.si[asc.ind].Val / pers.si[asc.ind].max_val * (asc.val2 - asc.val));
					if (pom > 100) pom = 100;
					if (s2 != "") s2 += ", ";
					s2 = s2 + pom + "%";
				}
				if (asc.str == "pstat" && asc.op == "prob_show")
				{
					pom = asc.val + (int)(p.si[asc.ind].Val / p.si[asc.ind].max_val * (asc.val2 - asc.val));
					if (pom > 100) pom = 100;
					if (s2 != "") s2 += ", ";
					s2 = s2 + pom + "%";
				}
			}
			//Needed items
			for (int j = 0; j < aai.ite[ind].script.Count; j++)
			{
				ScriptInfo asc = aai.ite[ind].script[j];
				if (asc.str == "item" && asc.show && (asc.op == "use" || asc.op == "have"))
				{
					// A val2 of 1 lists the bare item name, above 1 prefixes the count; 0 or less
					// lists nothing.
					if (asc.val2 == 1) slist.Add(p.item.ic[asc.ind].it[asc.val].name);
					if (asc.val2 > 1) slist.Add(asc.val2 + " " + p.item.ic[asc.ind].it[asc.val].name);
				}
			}
			// One item is shown after "Item:", several comma-joined after "Items:".
			if (slist.Count == 1) s2 = s2 + " Item: " + slist[0];
			if (slist.Count > 1)
			{
				s2 += " Items: ";
				for (int j = 0; j < slist.Count; j++)
				{
					if (j != 0) s2 += ", ";
					s2 += slist[j];
				}
			}
			if (s2 != "") s2 += "|";
			s2 += aai.ite[ind].description;
			s2 = FormatText(s2, 11);
			com_disp.AddDescrText(s2, !ret);

			if (!ret && com_disp.ina_sel_line != -1)
			{
				com_disp.ld[com_disp.ina_sel_line].SetColor(3);
				com_disp.DisplayText();
			}
			if (ret && com_disp.ina_sel_line != -1)
			{
				com_disp.ld[com_disp.ina_sel_line].SetColor(4);
				com_disp.DisplayText();
			}
            return ret;
        }

		/// <summary>
		/// Leaves the current component, restarts the default standing animation if the actor is
		/// active, and resets xray to -1.
		/// </summary>
		public void ExitComponent(int src)
		{
			amc.ExitComponent(false, src);
			if (active) StartAnim(index, def_stand, pers.def_clothes, 0, 2);
			xray = -1;
		}

        //Activate person in his area of activity
		public void CheckActive()
		{
			if (type == (int)SystemPartType.NPC)
			{
				active = true;
				if (amc.comp_target == -1)
				{
					active = false;
					in_map = false;
				}
				else in_map = true;
				if (asch != -1 && amc.comp_act == amc.comp_target && Act_Sch.is_hidden) active = false;
				if (asch == -1) active = false;
				//Syncronized
				if (spot_act == -2 && sync_to >= 0 && ac[sync_to].in_map) active = true;
				if (asch != -1 && Act_Sch.comp == -2)
				{
					if (!Act_Sch.is_hidden) active = true; else active = false;
				}
				if (force_hidden) active = false;
				//Person occupied
				if (occupied >= 0) active = true;
				if (following_p) active = true;
				if (p.impersonate == index) active = false;
			}
			if (type == (int)SystemPartType.SCN_OBJ)
			{
				if (asch!=-1 && Act_Sch.is_hidden) active = false;
			}

			if (!active)
			{
				// An inactive actor drops its occupation and its cai mode and focus.
				occupied = -1;
				cai.cmode = -1; cai.focus = -1;
			}
		}

		//Check if actor is synced to active actor
		public void CheckLocked()
		{
			// An active original NPC is switched off when some other inactive original actor of
			// type 0, running an rtype 1 schedule, has an animation spot listing this actor whose
			// script passes.
			if (type == (int)SystemPartType.NPC && active && clone_of == -1)
			{
				bool afound = false;
				for (int i = 0; i < ac.Count; i++)
				{
					if (i != index && ac[i].type == 0 && !ac[i].active && ac[i].asch != -1 && ac[i].Act_Sch.rtype==1 && ac[i].clone_of==-1)
					{
						for (int j = 0; j < ac[i].Act_Sch.anim.Count; j++)
						{
							for (int k = 0; k < ac[i].spot2[ac[i].Act_Sch.anim[j].index].actor.Count; k++)
							{
								if (ac[i].spot2[ac[i].Act_Sch.anim[j].index].actor[k].ac_ind == index && ac[i].CheckScripts(ac[i].Act_Sch.anim[j].script, false, 24)) afound = true;
							}
						}
					}
				}
				if (afound) active = false;
			}
		}

		//First try before checking animation
		public void CheckActionStart()
		{
			bool nextto = false;
			Spot2Info aspo2 = spot2[Act_Sch.sel_anim];
            // nextto is false only for rtype 2 schedules where the player has a target and is not
            // in the actor's component, or the actor is in none.
            if (!(Act_Sch.rtype == 2 && (p.amc.comp_act != amc.comp_act || amc.comp_act == -1)) || p.amc.comp_target == -1) nextto = true;	//For orientation-sensitive actions
			
			// The spot runs only when its timer is idle and the actor is not occupied.
			if (nextto && aspot.timer==-1 && occupied==-1) aspot.RunSpot(index, Act_Sch.sel_anim, Act_Sch.sel_phase, asch, 2);
			if (!nextto)
			{
				// Without the player nearby, the selected animation starts only if not already
				// playing and pom is 0; pom is shared scratch, so this depends on whichever method
				// last set it.
				if (!AnimMatch(index, Act_Sch.sel_anim) && pom == 0) StartAnim(index, Act_Sch.sel_anim, pers.def_clothes, 0, 3);
			}
		}

		//Initialisation function for fixed objects in map
		public void PlayerInitBuilding()
		{
			if (type == (int)SystemPartType.NPC)
			{
				// NPCs enter the component at their own index and, if active with an rtype 0
				// schedule, start their selected animation.
				amc.comp_act = -1; amc.EnterComponent(index); 
				if (active && Act_Sch.rtype==0) StartAnim(index, Act_Sch.sel_anim, pers.def_clothes, Act_Sch.sel_phase, 4);
			}

			//Type=building
			if (type == (int)SystemPartType.SCN_OBJ)
			{
				// Building actors collect every building instance whose pdef1 equals bc_pdef;
				// in_map is true when any exists.
				bc_ind.Clear(); bc_ind_sel = -1;
				active = false;
				in_map = false;
				int pdef_rank = 0;
				for (int i = 0; i < amc.so.bc.Count; i++) if (amc.so.bc[i].pdef1 == bc_pdef)
					{
						bc_ind.Add(i);
						in_map = true;
					}
				if (bc_ind.Count > 0)
				{
					pdef_rank = 0;
					// pdef_rank counts earlier building actors with the same bc_pdef. The nth such
					// actor takes the nth matching building instance.
					for (int i = 0; i < index; i++) if (ac[i].type == (int)SystemPartType.SCN_OBJ && ac[i].bc_pdef == bc_pdef) pdef_rank++;
					// Example: three matching instances and two earlier actors with the same
					// bc_pdef give rank 2, so this actor takes bc_ind[2]; a fourth such actor gets
					// rank 3 and stays inactive.
					if (pdef_rank < bc_ind.Count)
					{
						bc_ind_sel = bc_ind[pdef_rank];
						amc.Trans = amc.so.bc[bc_ind_sel].trans;

						// Clones are active when their own instance is visible; the original is
						// active when any matching instance is visible.
						if (clone_nmr > 0 && amc.so.bc[bc_ind_sel].visible) active = true;
						if (clone_nmr == 0) { for (int i = 0; i < bc_ind.Count; i++) if (amc.so.bc[bc_ind[i]].visible) active = true; }
						if (bc_variation > 0) amc.so.bc[bc_ind_sel].variation = bc_variation;
					}
					else
					{
						bc_ind_sel = -1;
						active = false;
					}
				}
				
			}

		}

        //Single clothes set and animation added to animation list (used mostly for AE syncronized actions)
        public void StartAnim(int anim_ac, int anim_ind, int clothes, int phase, int source)
        {
			bool single = true;
			mod.InitMeshSet(clothes, 1);
			//Valid animation?
			if (anim_ind > -1 && anim_ac < ac.Count && anim_ind < ac[anim_ac].spot2.Count)
			{
				mod.StopAllAnims(true);
				//If this has been already actor starting animation, do not chance other references
				for (int i = 0; i < ac[anim_ac].spot2[anim_ind].actor.Count; i++) if (ac[anim_ac].spot2[anim_ind].actor[i].ac_ind == index) single = false;
				//Find first actor with proper clone_of reference starting animation - if they have found
				for (int i = 0; i < ac[anim_ac].spot2[anim_ind].actor.Count; i++) if (single && ac[ac[anim_ac].spot2[anim_ind].actor[i].ac_ind].clone_of == clone_of)
				{
					ac[anim_ac].spot2[anim_ind].actor[i].ac_ind = index;
					single = false;
				}
				//If no other clone exists, use first original actor
				if (single) ac[anim_ac].spot2[anim_ind].actor[0].ac_ind = index;
				for (int i = 0; i < ac[anim_ac].spot2[anim_ind].actor.Count; i++) if (ac[anim_ac].spot2[anim_ind].actor[i].ac_ind == index) mod.SetAnim(ac[anim_ac].spot2[anim_ind].actor[i].anim, phase, true);
				this.anim_ac = anim_ac;
				this.anim_ind = anim_ind;
			}
        }

		//BGEN function - sets change according to person parameters
		public void SetBGenChange(int type, int ind, int val)
		{
			if (type == 0 && val != -1)
			{
				mod.bgen.cmd[ind].val = val;
			}
			if (type == 0 && val == -1)
			{
				mod.bgen.cmd[ind].Randomize(ra1.Next(10000));
			}
			if (type == 1 && val != -1)
			{
				mod.bgen.bmd[ind].val = val;
			}
			if (type == 1 && val == -1)
			{
				mod.bgen.bmd[ind].Randomize(ra1.Next(10000));
			}
			//Mod from change
			mod.ModFromBgen(8);
		}

		//BGEN add mods to predefined
		public void AddBGenChange(int type, int ind, int val)
		{
			if (type == 0)
			{
				mod.bgen.cmd[ind].val += val;
			}
			if (type == 1)
			{
				mod.bgen.bmd[ind].val += val;
			}
			//Mod from change
			mod.ModFromBgen(6);
		}

    } //Class
}
