/*
 * Restores an actor's saved progress from a binary stream and provides its runtime helpers:
 * drawing, resetting, accessors for the active schedule, conversation, animation and spot, text
 * tag substitution, stat formula evaluation and the info panel. LoadProgress reads values in a
 * fixed order, and where a saved list is longer than the live one it reads and drops the extras so
 * later fields stay aligned. LoadAnimProgress then restarts the animation from the indices
 * LoadProgress restored. SolveDepend drives ParseDependency, which evaluates formulas through the
 * recursive ParseString and writes the result into a stat, then feeds background stats into the
 * model's body generator. Several methods share the pom field as scratch.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using DirXObjects;

namespace RPGView {
	public partial class ActorInfo {

		/// <summary>
		/// Reads must mirror the writer's order exactly; each read advances the stream, so one
		/// skipped or added read shifts every later field.
		/// </summary>
		public void LoadProgress(BinaryReader r) {
			pers.LoadProgress(r);
			amc.LoadProgress(r);
			old_index = r.ReadInt32();
			active = r.ReadBoolean();
			highlight = r.ReadBoolean();
			in_map = r.ReadBoolean();
			cit_ind = r.ReadInt32();

			aspot.timer = r.ReadInt32();
				
			following_p = r.ReadBoolean();
			newday_sch = r.ReadBoolean();
			asch = r.ReadInt32();
			if (asch!=-1)
				Act_Sch.CheckHidden();
			aconv = r.ReadInt32();
			// The stream holds this index plus one, so a stored 0 comes back as -1; reset_cit,
			// bc_variation and override_ms use the same offset.
			fix_cit = r.ReadInt32()-1;
			spot_act = r.ReadInt32();
			sync_to = r.ReadInt32();
			occupied = r.ReadInt32();
			cust_free = r.ReadBoolean();
			after_job = r.ReadBoolean();
			reset_cit = r.ReadInt32()-1;
			force_hidden = r.ReadBoolean();
			
			def_stand = r.ReadInt32();
			def_walk = r.ReadInt32();
			bc_ind_sel = r.ReadInt32();
			// pom is a field, used here as scratch for each list count read from the stream.
			pom = r.ReadInt32();
			bc_ind.Clear();
			for (int i=0;i<pom;i++)
				bc_ind.Add(r.ReadInt32());
			
			pom = r.ReadInt32();
			inv.Clear();
			for (int i=0;i<pom;i++) {
				inv.Add(new InventoryItem());
				inv[i].LoadProgress(r);
			}
			bc_variation = r.ReadInt32()-1;
			// The variation is applied only when it is above zero and bc_ind_sel lies inside
			// amc.so.bc; a stored 1 gives 0 and leaves the current variation.
			if (bc_variation>0 && bc_ind_sel>=0 && bc_ind_sel<amc.so.bc.Count)
				amc.so.bc[bc_ind_sel].variation = bc_variation;

			variant = r.ReadInt32();
			before_ins_sch = r.ReadInt32();
			clone_rank = r.ReadInt32();
			expiration = r.ReadInt32();
			
			// These six booleans are read only to advance the stream.
			r.ReadBoolean();
			r.ReadBoolean();
			r.ReadBoolean();
			r.ReadBoolean();
			r.ReadBoolean();
			r.ReadBoolean();
			

			dsch.Clear();
			pom = r.ReadInt32();
			for (int i = 0; i < pom; i++) {
				dsch.Add(new DaySch());
				dsch[i].Load(r);
			}
			adsch.Clear();
			pom = r.ReadInt32();
			for (int i = 0; i < pom; i++) {
				adsch.Add(new DaySch());
				adsch[i].Load(r);
			}
			// Each spot record is an int, a file name and a counted list of actor indices, and
			// records beyond spot2 are read and dropped. An index is applied only when the saved
			// name matches the spot's fname, the actor slot exists and the value is not negative,
			// and the slot is then marked changed.
			pom = r.ReadInt32();
			int adet, apom;
			string fnames;
			for (int i = 0; i < pom; i++)
				if (i < spot2.Count) {
					spot2[i].act_sd = r.ReadInt32();
					fnames = r.ReadString();
					adet = r.ReadInt32();
					for (int x = 0; x < adet; x++) {
						apom = r.ReadInt32();
						if (x < spot2[i].actor.Count && fnames == spot2[i].fname && apom > -1) {
							spot2[i].actor[x].ac_ind = apom;
							spot2[i].actor[x].changed = true;
						}
					}
				}
				else {
					r.ReadInt32();
					r.ReadString();
					adet = r.ReadInt32();
					for (int x = 0; x < adet; x++)
						r.ReadInt32();
				}

			fm.Clear();
			pom = r.ReadInt32();
			for (int i = 0; i < pom; i++) {
				fm.Add(new FloatingMsg("", 0, 0));
				fm[i].Load(r);
			}

			// Each saved MeshSet is read into a temporary, which is disposed before the next one
			// is read. It is copied into the model only when its change_type count matches, so a
			// mesh set of another shape is read but ignored.
			if (mod!=null) {
				MeshSet temp_ms = new MeshSet(0, "");
				pom = r.ReadInt32();
				for (int i = 0; i < pom; i++) {
					temp_ms.Dispose();
					temp_ms = new MeshSet(r);
					if (i < mod.ms.Count && temp_ms.change_type.Count == mod.ms[i].change_type.Count)
						mod.ms[i].Copy(temp_ms);
				}
				temp_ms.Dispose();
				temp_ms = new MeshSet(r);
				if (temp_ms.change_type.Count == mod.temp_ms.change_type.Count)
					mod.temp_ms.Copy(temp_ms);
				temp_ms.Dispose();
				mod.bgen.LoadProgress(r);
				// With an active body generator, the model is rebuilt from the generator's
				// restored values.
				if (mod.bgen.active)
					mod.ModFromBgen(0);
			}
			else {
				// Without a model, this fixed sequence of reads consumes the values that stand
				// where the mesh sets and body generator are read above.
				r.ReadInt32(); //ms
				r.ReadString(); //temp_ms
				r.ReadInt32();
				r.ReadInt32();
				r.ReadInt32();
				r.ReadInt32();
				r.ReadBoolean();
				r.ReadInt32();
				r.ReadInt32();
				r.ReadInt32();
				r.ReadInt32();
				r.ReadInt32();
				r.ReadInt32();
			}

			if (asch!=-1) {
				pom = r.ReadInt32(); //critical time
				// Only values of 1000 or more replace the schedule's comp, and smaller ones leave
				// it unchanged; with no active schedule the value is read and dropped.
				if (pom>=1000)
					Act_Sch.comp = pom;
			}
			else
				r.ReadInt32();
			aai.LoadProgress(r, type);
			cai.LoadProgress(r);
			dval.LoadProgress(r);

			pom = r.ReadInt32();
			int e1,e2;
			// Each equipment record holds six ints, of which only the first three are used; every
			// slot whose ic_ind and slot_ind both match gets the saved item.
			for(int i = 0;i<pom;i++) {
				apom = r.ReadInt32();
				e1 = r.ReadInt32();
				e2 = r.ReadInt32();
				r.ReadInt32();
				r.ReadInt32();
				r.ReadInt32();
				for (int x = 0; x < slot.Count; x++)
					if (slot[x].ic_ind == apom && slot[x].slot_ind == e1)
						slot[x].eq_it = e2;
			}
			
			anim_ac = r.ReadInt32();
			anim_ind = r.ReadInt32();
			last_sch = r.ReadInt32();
			if (mod!=null) 
				mod.override_ms = r.ReadInt32()-1;
			else
				r.ReadInt32();
			
			// Talents and topics are applied up to their current count; the rest are read into
			// nothing or into a throwaway TopicInfo so the stream stays aligned.
			pom = r.ReadInt32();
			for(int i = 0;i<pom;i++)
				if (i<talent.Count) {
					talent[i].hidden = r.ReadBoolean();
					talent[i].disabled = r.ReadBoolean();
				}
				else {
					r.ReadBoolean();
					r.ReadBoolean();
				}

			pom = r.ReadInt32();
			for(int i = 0;i<pom;i++)
				if (i<topic.Count) {
					topic[i].LoadProgress(r);
				}
				else {
					TopicInfo t = new TopicInfo();
					t.LoadProgress(r);
				}

			r.ReadInt32();
			r.ReadInt32();
			// An empty saved id keeps the current spot_id_txt.
			string s1 = r.ReadString();
			if (s1!="")
				spot_id_txt = s1;
			r.ReadString();
			r.ReadString();
			r.ReadBoolean();
			r.ReadBoolean();
			r.ReadBoolean();

			// The animation is selected only after every field above has been restored.
			SelAnim(false);
		}

		/// <summary>
		/// Uses anim_ac and anim_ind as restored by LoadProgress, so it runs after it; only NPCs
		/// read animation state from the stream, and other types consume nothing here.
		/// </summary>
		public void LoadAnimProgress(BinaryReader r) {
			if (mod!=null)
				StartAnim(anim_ac, anim_ind, pers.def_clothes, -1, 5);
			if (type==(int)SystemPartType.NPC)
				Act_Anim.Load(r);
		}

		public bool AnimMatch(int ac_ind, int an_ind) {
			bool same = false;
			if (ac_ind==anim_ac && an_ind==anim_ind)
				same = true;
			return same;
		}

		/// <summary>
		/// Returns the actor to an idle state: no conversation, schedule, combat, following or
		/// channel lock, and inactive. Position, highlight and in_map keep their values.
		/// </summary>
		public void Reset() {
			aconv = -1;
			asch = -1;
			cai.EndCombat();
			last_sch = -1;
			following_p = false;
			occupied = -1;
			active = false;
		}

		/// <summary>
		/// Draws only when active, the model is ready and the actor is within vis_distance; in
		/// combat the range shrinks to 80%, so a vis_distance of 100 hides the actor beyond 80. A
		/// highlighted actor is drawn with modifier 0 whatever was passed.
		/// </summary>
		public void Draw(int modifier) {
			bool vissc = pdist < vis_distance;
			if (occupied == (int)ChannelLocks.COMBAT)
				vissc = pdist < (vis_distance * 0.8);
			if (active && mod_ok && vissc) {
				// With Direct3D's row-vector matrices this applies the Z, then Y, then X rotation,
				// and then moves the mesh to amc.Trans.
				device.Transform.World = Matrix.RotationZ(amc.Rot.Z) * Matrix.RotationY(amc.Rot.Y) * Matrix.RotationX(amc.Rot.X) * Matrix.Translation(amc.Trans);
				if (highlight)
					modifier = 0;
				mod.Draw(modifier);
			}
		}

		/// <summary>
		/// Releases the model and AI, empties the personality's stats and flags, and disposes every
		/// spot before clearing the list.
		/// </summary>
		public void Dispose() {
			if (mod != null) mod.Dispose();
			aai.Dispose();
			pers.af.Clear();
			pers.si.Clear();

			for (int i = 0; i < spot2.Count; i++)
				spot2[i].Dispose();
			spot2.Clear();
		}

		/// <summary>
		/// Falls back to the first schedule when none is active, and yields null only when there
		/// are no schedules.
		/// </summary>
		public ScheduleInfo Act_Sch {
			get { 
				if (asch!=-1)
					return aai.sch[asch]; 
				else if (aai.sch.Count>0)
					return aai.sch[0];
				return null;
			}
		}
		
		/// <summary>
		/// aconv must index an existing conversation; after Reset it is -1, so this must not be
		/// read until aconv is set again.
		/// </summary>
		public ConversationInfo Act_Con {
			get { 
				return aai.con[aconv];
			}
		}

		public DirXObjects.Animation Act_Anim {
			get {
				return mod.anim;
			}
		}

		/// <summary>
		/// spot_act must index an existing entry of spot2.
		/// </summary>
		public Spot2Info Act_Spot {
			get {
				return spot2[spot_act];
			}
		}

		/// <summary>
		/// Scans the whole list, and an empty op on either the call or the script acts as a
		/// wildcard; IsScript(s, "x", "") is true for any script whose str is "x".
		/// </summary>
		public bool IsScript(List<ScriptInfo> script, string stat, string op) {
			bool found = false;
			for (int i=0; i<script.Count; i++)
				if (script[i].str == stat && (script[i].op == op || op=="" || script[i].op == ""))
					found = true;
			return found;
		}

		/// <summary>
		/// Applies the text filter, then replaces tags in angle brackets with actor or player
		/// values, and returns the resulting text.
		/// </summary>
		public string FormatText(string txt, int source) {
			int aind, aind2, len, cnt;
			string sexp, stemp;
			//First check entire text using trans_from and trans_to
			for (int i=0; i<p.tfilter.tfrom.Count; i++) {
				// Filter entries holding '<' are replaced anywhere; other entries are replaced
				// only as whole words, with a space before and a space, comma, full stop, question
				// mark or exclamation mark after.
				if (p.tfilter.tfrom[i].Contains('<'))
					txt = txt.Replace(p.tfilter.tfrom[i], p.tfilter.tto[i]);
				else {
					txt = txt.Replace(" " + p.tfilter.tfrom[i] + " ", " " + p.tfilter.tto[i] + " ");
					// The second identical pass catches adjacent matches: String.Replace does not
					// overlap, so in " go go " the first pass uses up the shared space and leaves
					// the second "go" for this pass.
					txt = txt.Replace(" " + p.tfilter.tfrom[i] + " ", " " + p.tfilter.tto[i] + " ");
					txt = txt.Replace(" " + p.tfilter.tfrom[i] + ",", " " + p.tfilter.tto[i] + ",");
					txt = txt.Replace(" " + p.tfilter.tfrom[i] + ".", " " + p.tfilter.tto[i] + ".");
					txt = txt.Replace(" " + p.tfilter.tfrom[i] + "?", " " + p.tfilter.tto[i] + "?");
					txt = txt.Replace(" " + p.tfilter.tfrom[i] + "!", " " + p.tfilter.tto[i] + "!");
				}
			}
			//Then search for constants in format of <..>
			for (int i = 0; i < txt.Length; i++)
				if (txt[i] == '<') {
					sexp = "<";
					i++;
					while (i < txt.Length && txt[i]!='>' && txt[i]!='<') {
						sexp += txt[i];
						i++;
					}
					if(i < txt.Length && txt[i]=='>')
						sexp += txt[i];
					// Each occurrence of the tag changes the length alike; i is moved by one
					// occurrence's change so the scan goes on right after the replacement.
					len = txt.Length;
					// For example, two copies of the 7-character "<pname>" shorten the text by 14
					// when removed, giving a count of 2.
					cnt = (len - txt.Replace(sexp, "").Length) / sexp.Length;
					if (sexp.Contains("<stat")) {
						// <statN> takes N from between the 5-character prefix and the closing '>',
						// so "<stat12>" gives 12, and writes this actor's stat truncated to an
						// int.
						aind = int.Parse(sexp.Substring(5, sexp.Length-6));
						txt = txt.Replace(sexp, ((int)pers.si[aind].Val).ToString());
					}
					if (sexp.Contains("<astat")) {
						// <astatA,B> reads stat B of actor A in ac; without a comma it reads this
						// actor's own stat.
						stemp = sexp.Substring(6, sexp.Length-7);
						if (stemp.Contains(',')) {
							aind = int.Parse(stemp.Substring(0,stemp.IndexOf(',')));
							aind2 = int.Parse(stemp.Substring(stemp.IndexOf(',')+1));
							txt = txt.Replace(sexp, ((int)ac[aind].pers.si[aind2].Val).ToString());
						}
						else {
							aind = int.Parse(stemp);
							txt = txt.Replace(sexp, ((int)pers.si[aind].Val).ToString());
						}
					}
					if (sexp.Contains("<oastat")) {
						stemp = sexp.Substring(7, sexp.Length-8);
					}
					if (sexp.Contains("<pstat")) {
						// <pstatN> gives the player's stat value and <psnameN> gives that stat's
						// display name.
						aind = int.Parse(sexp.Substring(6, sexp.Length-7));
						txt = txt.Replace(sexp, ((int)p.si[aind].Val).ToString());
					}
					if (sexp.Contains("<psname")) {
						aind = int.Parse(sexp.Substring(7, sexp.Length-8));
						txt = txt.Replace(sexp, p.si[aind].disp_name.ToString());
					}
					if (sexp.Contains("<pname>")) {
						txt = txt.Replace("<pname>",p.name);
					}
					if (sexp.Contains("<acrel>")) {
						txt = txt.Replace("<acrel>",pers.relation);
					}
					if (sexp.Contains("<acdes>")) {
						txt = txt.Replace("<acdes>",pers.descr);
					}
					// A bare <acname>, which is 8 characters long, gives this actor's com_title;
					// <acnameN> gives actor N's.
					if (sexp.Contains("<acname")) {
						aind = -1;
						if (sexp.Length>8)
							aind = int.Parse(sexp.Substring(7, sexp.Length-8));
						if (aind==-1)
							txt = txt.Replace(sexp, pers.com_title);
						else
							txt = txt.Replace(sexp, ac[aind].pers.com_title);
					}
					// For example, in "Hi <pname>!" with the name "Ann", i ends on '>' at 9. The
					// text shrinks by 4, so i becomes 5 on the last 'n', and the loop moves on to
					// '!'.
					i += (txt.Length - len) / cnt;
				}

			return txt;
		}

		/// <summary>
		/// Recomputes every stat that has a dependency formula, then updates body generator
		/// modifiers: only for stat ind when ind is not negative, otherwise for every stat with
		/// effect 5.
		/// </summary>
		public void SolveDepend(int ind, int src) { //0=actor?,1=npc?,2=random
			for (int i = 0; i < pers.si.Count; i++)
				if (pers.si[i].depend!="")
					ParseDependency(pers.si[i].depend, i);

			// The last scenario option with a type 0 entry named after the stat decides the
			// outcome. With no such option or an active one, the stat's value becomes the
			// modifier; with an inactive one, the modifier is set to 0. The model is rebuilt after
			// each change.
			if (ind>-1 && pers.si[ind].si_effect.Contains(5)) { //backgourd
				pom = -1;
				for (int i=0; i<p.scn.ascen.opt.Count; i++) {
					for (int q=0; q<p.scn.ascen.opt[i].oe_type.Count; q++)
						if (p.scn.ascen.opt[i].oe_type[q]==0 && p.scn.ascen.opt[i].oe_str[q] == pers.si[ind].name)
							pom = i;
				}
				if (pom == -1 || p.scn.ascen.opt[pom].active) {
					mod.bgen.ChangeModifier(pers.si[ind].name, (int)pers.si[ind].Val);
					mod.ModFromBgen(-2);
				}
				if (pom != -1 && !p.scn.ascen.opt[pom].active) {
					mod.bgen.ChangeModifier(pers.si[ind].name, 0);
					mod.ModFromBgen(-2);
				}
			}
			if (ind <= -1) {
				for (int i = 0; i < pers.si.Count; i++)
					if (pers.si[i].si_effect.Contains(5)) { //backgourd
						pom = -1;
						for (int q = 0; q < p.scn.ascen.opt.Count; q++) {
							for (int r = 0; r < p.scn.ascen.opt[q].oe_type.Count; r++)
								if (p.scn.ascen.opt[q].oe_type[r] == 0 && p.scn.ascen.opt[q].oe_str[r] == pers.si[i].name)
									pom = q;
						}
						if (pom == -1 || p.scn.ascen.opt[pom].active) {
							mod.bgen.ChangeModifier(pers.si[i].name, (int)pers.si[i].Val);
							mod.ModFromBgen(-2);
						}
						if (pom != -1 && !p.scn.ascen.opt[pom].active) {
							mod.bgen.ChangeModifier(pers.si[i].name, 0);
							mod.ModFromBgen(-2);
						}
					}
			}

			// A stat with effect 6 that reaches its maximum raises the player stat indexed by
			// pval1 by one, and pval2 becomes 1 so later calls don't award it again.
			for (int i = 0; i < pers.si.Count; i++)
				if (pers.si[i].si_effect.Contains(6) && pers.si[i].pval2 == 0 && pers.si[i].Val==pers.si[i].max_val) {
					p.si[pers.si[i].pval1].Val++;
					pers.si[i].pval2 = 1;
				}
		}

		/// <summary>
		/// NPCs get their title, wealth and relation, plus stat rows or, in combat, health and
		/// combat values. Scenery objects with a title get bar stats and their description. Any
		/// other case leaves the panel hidden.
		/// </summary>
		public void FillPersDisp() {
			int a = 0;
			int b, c;
			string snum = "";
			string snum2 = "";
			pers_disp.Hide(true);
			
			if (type == (int)SystemPartType.NPC) {
				pers_disp.Show(-1);
				for (int i=0; i<pers_disp.bd.Count; i++)
					pers_disp.bd[i].visible = false;
				pers_disp.td[0].text = pers.com_title;
				pom=-1;
				// Wealth maps to a prefix in steps of 20, so 55 gives "Middle class "; a missing
				// stat returns -1 and leaves only the relation.
				pom = (int)pers.StatVal("wealth");
				snum = "";
				if (pom > -1)
					snum = "Broke ";
				if (pom > 20)
					snum = "Poor ";
				if (pom > 40)
					snum = "Middle class ";
				if (pom > 60)
					snum = "Wealthy ";
				if (pom > 80)
					snum = "Rich ";
				snum += pers.relation;
				pers_disp.td[1].text = snum;
				for (int i=1; i<pers_disp.dr.Count; i++)
					pers_disp.dr[i].visible = false;
				
				// Out of combat, stats fill up to two bar rows, counted by pom, and up to three
				// text rows, counted by c, in stat order by category.
				if (cai.cmode == -1) {
					pom = 0;
					c = 0;
					for (int i=0; i<pers.si.Count; i++) {
						if (pers.si[i].cat==1 && pom<2) {
							pers_disp.td[2 + pom].text = pers.si[i].disp_name;
							pers_disp.bd[pom].Update((int)pers.si[i].Val, pers.si[i].max_val);
							pers_disp.bd[pom].visible = true;
							pers_disp.td[6 + pom].text = ((int)pers.si[i].Val).ToString() + " ";
							pom++;
						}
						// Category 2 names the player stat indexed by this stat's value. It shows
						// this actor's stat pval1 in bar pom and the player stat in bar pom+2, and
						// prints both as "own(player)".
						if (pers.si[i].cat==2 && pom<2) { //donates, donator by act type
							a = (int)pers.si[i].Val;
							pers_disp.td[2 + pom].text = "Likes " + p.si[a].disp_name.ToLower();
							pers_disp.bd[pom].Update((int)pers.si[pers.si[i].pval1].Val, pers.si[pers.si[i].pval1].max_val);
							pers_disp.bd[pom].visible = true;
							pers_disp.bd[pom+2].Update((int)p.si[a].Val, p.si[a].max_val);
							pers_disp.bd[pom+2].visible = true;
							pers_disp.td[6 + pom].text = string.Format("{0}({1})",(int)pers.si[pers.si[i].pval1].Val,(int)p.si[a].Val);
							pom++;
						}
						// Category 6 draws a row of at most 10 icons spread over 250 pixels on row
						// y 54 + pom*18; a maximum of 5 gives 50-pixel steps. The description
						// names a filled texture and, after a newline, an optional empty one.
						// Icons below the value use the first texture, and the rest use the second
						// or are hidden.
						if (pers.si[i].cat==6 && pom<2) {
							b = pers.si[i].max_val;
							if (b>10)
								b=10;
							for (int x = 1; x < b+1; x++) {
								pers_disp.td[2 + pom].text = pers.si[i].disp_name;
								pers_disp.dr[x].visible = true;
								snum2 = "";
								snum = pers.si[i].descr;
								if (snum.Contains('\n')) {
									snum2 = snum.Substring(snum.IndexOf('\n')+1);
									snum = snum.Substring(0,snum.IndexOf('\n'));
								}
								if (x-1<pers.si[i].Val) {
									// The old rectangle is disposed before it is replaced, since
									// every call rebuilds it.
									pers_disp.dr[x].Dispose();
									pers_disp.dr[x] = new DisplayRectangle(device, pers_disp.w - 250 + ((x-1) * 250 / b), 54 + pom * 18, pers_disp.w - 265 + ((x-1) * 250 / b), 67 + pom * 18, 0.3f, scn.auniv.dir +"textures\\other\\"+ snum);
								}
								else if(snum2!="") {
									pers_disp.dr[x].Dispose();
									pers_disp.dr[x] = new DisplayRectangle(device, pers_disp.w - 250 + ((x-1) * 250 / b), 54 + pom * 18, pers_disp.w - 265 + ((x-1) * 250 / b), 67 + pom * 18, 0.3f, scn.auniv.dir +"textures\\other\\"+ snum2);
								}
								else
									pers_disp.dr[x].visible = false;
							}
							pom++;
						}
						if (pers.si[i].cat==3 && c<3) {
							pers_disp.td[4 + c].text = pers.si[i].disp_name + ": " + ((int)pers.si[i].Val).ToString();
							c++;
						}
						// Category 4 turns a value into a level word: up to 2 is None, 3-4 Low,
						// 5-7 Medium, 8-10 High and above 10 Very high.
						if (pers.si[i].cat==4 && c<3) {
							b = (int)pers.si[i].Val;
							if (b<=2)
								snum = "None";
							else if (b<=4)
								snum = "Low";
							else if (b<=7)
								snum = "Medium";
							else if (b<=10)
								snum = "High";
							else
								snum = "Very high";
							pers_disp.td[4 + c].text = pers.si[i].disp_name + ": " + snum;
							c++;
						}
						// Category 5 names a tier for values 1 to 4, and any other value, 0
						// included, shows Emerald.
						if (pers.si[i].cat==5 && c<3) {
							b = (int)pers.si[i].Val;
							if (b==1)
								snum = "Bronze";
							else if (b==2)
								snum = "Silver";
							else if (b==3)
								snum = "Gold";
							else if (b==4)
								snum = "Platinum";
							else
								snum = "Emerald";
							pers_disp.td[4 + c].text = pers.si[i].disp_name + ": " + snum;
							c++;
						}

					}
				}
				else {
					//show health and characteristics
					pers_disp.td[2].text = "Health";
					pers_disp.bd[0].Update(cai.hp, cai.hp_max);
					pers_disp.bd[0].visible = true;
					pers_disp.td[6].text = cai.hp + "/" + cai.hp_max;
					// For example, dmg_phys_perc 30 gives "30% phys. 70% magic"; 0 prints only the
					// magic part and 100 only the physical part.
					snum = "Damage: " + cai.damage1 + "-" + cai.damage2 + "   ";
					if (cai.dmg_phys_perc>0)
						snum += cai.dmg_phys_perc + "% phys. ";
					if (cai.dmg_phys_perc<100)
						snum += (100 - cai.dmg_phys_perc) + "% magic ";
					pers_disp.td[3].text = snum;
					snum = "Armor: " + cai.armor + ",   Resistance: " + cai.resist;
					pers_disp.td[4].text = snum;
				}
			}
			if (type == (int)SystemPartType.SCN_OBJ && pers.com_title != "") { //info with limited parameters (creature)
				pers_disp.Show(-1);
				for (int i=0; i<pers_disp.bd.Count; i++)
					pers_disp.bd[i].visible = false;
				pers_disp.td[0].text = pers.com_title;
				pom=0;
				for (int i=0; i<pers.si.Count; i++) {
					if (pers.si[i].cat==1 && pom<2) {
						pers_disp.td[2 + pom].text = pers.si[i].disp_name;
						pers_disp.bd[pom].Update((int)pers.si[i].Val, pers.si[i].max_val);
						pers_disp.bd[pom].visible = true;
						pers_disp.td[6 + pom].text = ((int)pers.si[i].Val).ToString() + " ";
						pom++;
					}
				}
				// The description goes on the first text row below the bars, with each '|' turned
				// into a line break.
				pers_disp.td[2 + pom].text = pers.descr.Replace('|','\n');
			}
		}

		/// <summary>
		/// Plays one entry picked at random; a null or empty list plays nothing.
		/// </summary>
		public void PlayCombatSound(List<string> csnd, bool interrupt) {
			if (csnd!=null && csnd.Count>0) {
				onPlaySound.Invoke(csnd[ra1.Next(csnd.Count)], -1, interrupt);
			}
		}
		
		/// <summary>
		/// Restores the flags of the given reset group to their start values and primes the events
		/// of the same group.
		/// </summary>
		public void ResetFlags(int reset) {
			for (int i=0; i<pers.af.Count; i++)
				if (pers.af[i].reset == reset)
					pers.af[i].val = pers.af[i].start_val;
			for (int i=0; i<aai.eve.Count; i++)
				if (aai.eve[i].reset == reset)
					aai.eve[i].primed = true;

		}

		/// <summary>
		/// A formula starting with "max=" sets the stat's maximum, truncated to an int, and any
		/// other formula sets its value. For example, "max=a2*2" with stat 2 at 7 gives a maximum
		/// of 14.
		/// </summary>
		public void ParseDependency(string str, int si_ind) {
			str = str.Replace(" ","");
			double end_val = 0;
			bool max_flag = false;
			//Check maximum value first then others. If maximum, then after equation min value is set to val
			if (str.Contains("max=")) {
				max_flag = true;
				str = str.Replace("max=","");
			}
			str = str.Replace(" ","");
			end_val = ParseString(str, 1);
			if (max_flag)
				pers.si[si_ind].max_val = (int)end_val;
			else {
				pers.si[si_ind].Val = end_val;
			}
		}

		/// <summary>
		/// Evaluates a formula strictly left to right with no operator precedence, so "2+3*4" gives
		/// 20. Each term has an optional leading + - * /, with + as the default. A term is a
		/// number, aN or a[expr] for this actor's stat, pN or p[expr] for the player's, rN or
		/// r[expr] for a chance roll, or a parenthesised subexpression. Empty text gives 0.
		/// </summary>
		public double ParseString(string str, int src = 0) {
			double retval = 0;
			str = str.Replace(" ","");
			int srcb1;
			while (str.Length>0) {
				double pred_num, dpom;
				int ipom;
				string sxp = "";
				bool nasol, isola;
				char sign;
				//get sign
				if (str[0]=='+' || str[0]=='-' || str[0]=='*' || str[0]=='/') {
					sign = str[0];
					str = str.Remove(0,1);
				}
				else
					sign = '+';
				//get number or alg.expression (e.g. p[4])
				srcb1 = 0;
				// Collects one term: outside parentheses it stops before an operator or at the
				// end. At depth one it stops before the ')' that closes the outer level, which is
				// appended below, while deeper levels are kept whole.
				while (!(srcb1<2 && (str.Length==0 || srcb1!=0 || str[0]=='+' || str[0]=='-' || str[0]=='*' || str[0]=='/') && (srcb1!=1 || str[0]==')'))) {
					sxp += str[0];
					if (str[0]=='(')
						srcb1++;
					if (str[0]==')')
						srcb1--;
					str = str.Remove(0,1);
					if (str.Length==0)
						break;
				}
				if (srcb1>0) {
					sxp += str[0];
					str = str.Remove(0,1);
				}
				//Check if number of direct
				nasol = double.TryParse(sxp, out pred_num);
				if (nasol) {
					if (sign=='+')
						retval += pred_num;
					if (sign=='-')
						retval -= pred_num;
					if (sign=='*')
						retval *= pred_num;
					if (sign=='/')
						retval /= pred_num;
				}
				//Check if actor stat
				if (!nasol && sxp[0]=='a') {
					sxp = sxp.Remove(0,1);
					nasol = true;
					isola = int.TryParse(sxp, out ipom);
					if (!isola && sxp[0]=='[' && sxp[sxp.Length-1]==']') {
						sxp = sxp.Remove(0,1);
						sxp = sxp.Remove(sxp.Length-1);
						ipom = (int)ParseString(sxp,2);
						isola = true;
					}
					if (isola) {
						if (sign=='+')
							retval += pers.si[ipom].Val;
						if (sign=='-')
							retval -= pers.si[ipom].Val;
						if (sign=='*')
							retval *= pers.si[ipom].Val;
						if (sign=='/')
							retval /= pers.si[ipom].Val;
					}
				}
				//Check if random
				if (!nasol && sxp[0]=='r') {
					sxp = sxp.Remove(0,1);
					nasol = true;
					isola = int.TryParse(sxp, out ipom);
					if (!isola && sxp[0]=='[' && sxp[sxp.Length-1]==']') {
						sxp = sxp.Remove(0,1);
						sxp = sxp.Remove(sxp.Length-1);
						ipom = (int)ParseString(sxp,3);
						isola = true;
					}
					// The roll is 0-99 and succeeds when it is at most N, so r50 counts as 1 with
					// 51 chances in 100 and as 0 otherwise.
					if (isola) {
						dpom = ra1.Next(100);
						if (dpom<=ipom) {
							if (sign=='+')
								retval += 1;
							if (sign=='-')
								retval -= 1;
							if (sign=='*')
								retval *= 1;
							if (sign=='/')
								retval /= 1;
						}
						if (dpom>ipom) {
							if (sign=='+')
								retval += 0;
							if (sign=='-')
								retval -= 0;
							if (sign=='*')
								retval *= 0;
						}
					}
				}

				//Check if player
				if (!nasol && sxp[0]=='p') {
					sxp = sxp.Remove(0,1);
					nasol = true;
					isola = int.TryParse(sxp, out ipom);
					if (!isola && sxp[0]=='[' && sxp[sxp.Length-1]==']') {
						sxp = sxp.Remove(0,1);
						sxp = sxp.Remove(sxp.Length-1);
						ipom = (int)ParseString(sxp,4);
						isola = true;
					}
					if (isola) {
						if (sign=='+')
							retval += p.si[ipom].Val;
						if (sign=='-')
							retval -= p.si[ipom].Val;
						if (sign=='*')
							retval *= p.si[ipom].Val;
						if (sign=='/')
							retval /= p.si[ipom].Val;
					}
				}
				//Check if alg.expression
				if (!nasol && sxp[0]=='(') {
					sxp = sxp.Remove(0,1);
					sxp = sxp.Remove(sxp.Length-1);
					nasol = true;
					dpom = ParseString(sxp, 5);
					if (sign=='+')
						retval += dpom;
					if (sign=='-')
						retval -= dpom;
					if (sign=='*')
						retval *= dpom;
					if (sign=='/')
						retval /= dpom;


				}
			}
			return retval;
		}

		/// <summary>
		/// Returns pdef1 of the current component action, or -1 when comp_act lies outside
		/// amc.so.bc.
		/// </summary>
		public int GetActPdef() {
			int retval = -1;
			if (amc.comp_act > -1 && amc.comp_act < amc.so.bc.Count)
				retval = amc.so.bc[amc.comp_act].pdef1;
			return retval;
		}

		/// <summary>
		/// For example, 7 and 30 give 450.
		/// </summary>
		public int GetMinutes(int h, int m) {
			return (h * 60 + m);
		}

	}
}
