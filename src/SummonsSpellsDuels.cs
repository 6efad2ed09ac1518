/*
 * Runs the combat side features beside the player: summoning stored companions, spell and level-up
 * records, and a one-dimensional duel. Summoning keeps up to ten HUD slots that map to actor
 * indexes. It spends the player's mana and command points to put a matching clone at a clicked
 * point, and it recolours the HUD buttons. DuelingAI ticks two Participat fighters along a line,
 * lets AI-controlled ones pick weighted DuelAction presses, and resolves hits through Damage and
 * ApplyDamage until a finishing phase and EndDuel. Every SaveProgress writes fields in exactly the
 * order its LoadProgress reads them back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace RPGView
{
	/// <summary>
	/// Slot table for summonable companions, linked back to the owning PlayerInfo so it can read
	/// actors, mana and the HUD model.
	/// </summary>
	public class Summoning
	{
		public PlayerInfo p;
		/// <summary>
		/// Index is the HUD slot (the actor's cai.hud_pos) and value is the actor index, with -1
		/// for an empty slot. Summon and SummonMode hard-code 10 slots and HUD parts 7 + i, so the
		/// length must stay 10.
		/// </summary>
		public int [] avail = new int [10];
		public int sel = -1;
		/// <summary>
		/// True between SummonMode(true) and SummonMode(false); while it is set, the player's click
		/// handler sends the next ground click to Summon.
		/// </summary>
		public bool summoning = false;

		public Summoning (PlayerInfo sp)
		{
			for (int i = 0; i < avail.Length; i++) avail [i] = -1;
			p = sp;
		}

		public void Unlock (int ac_ind)
		{
			// hud_pos must be 0..9 or this throws. Unlocking into an occupied slot replaces the
			// earlier actor, and the first unlock of all selects slot 0 whatever hud_pos was.
			avail [p.ac [ac_ind].cai.hud_pos] = ac_ind;

			if (sel == -1) sel = 0;
		}

		public bool CanSummon (int ac_ind)
		{
			bool found = false;

			for (int i = 0; i < avail.Length; i ++)
				if (avail [i] == ac_ind) found = true;

			return found;
		}

		/// <summary>
		/// Uses the actor in the selected slot as a template and checks its mana and command point
		/// costs against the player. It then reuses a clone with the same clone_of instead of
		/// creating an actor.
		/// </summary>
		public void Summon (Vector3 pos)
		{
			int found = -1;
			int ac_ind = -1;
			int ne_ind = -1;

			if (sel > -1 && sel < 10) ac_ind = avail [sel];

			// The else below binds to this inner resource check, so its messages appear only when
			// a valid slot was chosen but the player lacked mana or command points.
			if (ac_ind > -1 && ac_ind < p.ac.Count)
				if (p.cai.MP >= p.ac[ac_ind].cai.mp_cost &&
				    p.cai.com_p >= p.ac[ac_ind].cai.com_p)
			{
				// First choice: a clone with cit_ind -1. Once summoned, a clone gets cit_ind -2,
				// so this pass skips it from then on.
				for (int i = 0; i < p.ac.Count; i ++)
					if (found == -1 && p.ac [i].clone_of == p.ac[ac_ind].clone_of && 
					    p.ac [i].cit_ind == -1) found = i;

				// Second choice: an already placed clone whose combat state is 3 or higher. If
				// that clone was focused on an actor in state 7, both sides drop focus and that
				// actor is moved to state 9.
				for (int i = 0; i < p.ac.Count; i ++)
					if (found == -1 && p.ac [i].clone_of == p.ac[ac_ind].clone_of && 
					    p.ac [i].cit_ind != -1 && p.ac[i].cai.state >= 3)
				{
					found = i;

					if (p.ac [i].cai.focus > -1 && p.ac [i].cai.focus < p.ac.Count)
						if (p.ac [p.ac [i].cai.focus].cai.state == 7)
					{
						p.ac [p.ac [i].cai.focus].cai.SetState (9);
						p.ac [p.ac [i].cai.focus].cai.focus = -1;
						p.ac [i].cai.focus = -1;
					}
				}

				if (found != -1)
				{
					// Prefers a schedule named "summon" and otherwise takes a schedule whose comp
					// is -2. Both loops keep the last match. With neither, nothing is spent.
					for (int i = 0; i < p.ac[found].aai.sch.Count; i ++)
						if (p.ac[found].aai.sch[i].name == "summon") ne_ind = i;

					if (ne_ind == -1)
						for (int i = 0; i < p.ac[found].aai.sch.Count; i ++)
							if (p.ac[found].aai.sch[i].comp == -2) ne_ind = i;

					if (ne_ind > -1)
					{
						p.ac [found].cit_ind = -2;
						p.ac [found].aai.sch [ne_ind].comp = -2;
						p.ac [found].amc.comp_act = -1;
						p.ac [found].amc.comp_target = -1;
						
						p.ac[found].InsertIntoSchedule (ne_ind);

						// The position is set after InsertIntoSchedule, so the clone appears at
						// the clicked point.
						p.ac [found].amc.Trans = pos;
						p.ac [found].occupied = -1;
						p.ac [found].cai.cmode = -1;

						// The costs come from the slot's template actor, not from the reused
						// clone. With MP 50 and mp_cost 20, MP drops to 30.
						p.cai.MP -= p.ac[ac_ind].cai.mp_cost;
						p.cai.com_p -= p.ac[ac_ind].cai.com_p;

						p.ac [found].cai.mp = p.ac [found].cai.mp_max;
						p.ac [found].cai.hp = p.ac [found].cai.hp_max;
					}
				}
			} else {
				if (p.cai.MP < p.ac[ac_ind].cai.mp_cost) p.fm.Add (new FloatingMsg ("Out of mana", -1, 1));
				if (p.cai.com_p < p.ac[ac_ind].cai.com_p) p.fm.Add (new FloatingMsg ("No command points", -1, 1));
			}

			// Summon mode always closes after an attempt, whether it succeeded or not.
			SummonMode(false);
		}

		/// <summary>
		/// Drives HUD mesh set 1. Entries 7 + i show a button for each filled slot, the selected
		/// one is bright and the others dim, and part 6 is the summon button. Closing dims every
		/// filled slot and leaves the change_type of empty slots as it was.
		/// </summary>
		public void SummonMode (bool start)
		{
			if (start)
			{
				for (int i = 0; i < 10; i ++)
					if (avail [i] != -1)
				{
					p.hud.ms [1].change_type [7 + i] = 1;
					if (i == sel)
					{
						p.hud.dm[7+i].mat.Ambient = System.Drawing.Color.FromArgb (255, 255, 255);
						p.hud.dm[7+i].mat.Diffuse = System.Drawing.Color.FromArgb (200, 200, 200);
					}
					else
					{
						p.hud.dm[7+i].mat.Ambient = System.Drawing.Color.FromArgb (100, 100, 100);
						p.hud.dm[7+i].mat.Diffuse = System.Drawing.Color.FromArgb (50, 50, 50);
					}

				} else p.hud.ms [1].change_type [7 + i] = 0;

				p.hud.dm[6].mat.Ambient = System.Drawing.Color.FromArgb (255, 255, 255);
				p.hud.dm[6].mat.Diffuse = System.Drawing.Color.FromArgb (200, 200, 200);

				p.hud.InitMeshSet (1, 14);
				summoning = true;
			} else {
				p.hud.InitMeshSet (1, 15);
				summoning = false;

				for (int i = 0; i < 10; i ++)
					if (avail [i] != -1)
				{
					p.hud.ms [1].change_type [7 + i] = 1;
					p.hud.dm[7+i].mat.Ambient = System.Drawing.Color.FromArgb (50, 50, 50);
					p.hud.dm[7+i].mat.Diffuse = System.Drawing.Color.FromArgb (30, 30, 30);
				}

				p.hud.dm[6].mat.Ambient = System.Drawing.Color.FromArgb (100, 100, 100);
				p.hud.dm[6].mat.Diffuse = System.Drawing.Color.FromArgb (50, 50, 50);
			}
		}

		/// <summary>
		/// Writes the slot count before the slots, followed by sel, the flag and three zero ints
		/// that LoadProgress skips.
		/// </summary>
		public void SaveProgress (BinaryWriter w)
		{
			w.Write (avail.Length);
			for (int i = 0; i < avail.Length; i ++)
				w.Write (avail [i]);
			w.Write (sel);
			w.Write (summoning);
			w.Write (0);
			w.Write (0);
			w.Write (0);
		}

		public void LoadProgress (BinaryReader r)
		{
			int av_nmr = r.ReadInt32 ();
			for (int i = 0; i < av_nmr; i ++)
				if (i < avail.Length) avail [i] = r.ReadInt32 ();
			sel = r.ReadInt32 ();
			summoning = r.ReadBoolean ();
			r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
		}
	}

	/// <summary>
	/// Spell definition. The player's CastSpell applies script only when the target's cmode equals
	/// target, then takes mana_cost and starts cooldown. sindex comes from the constructor and is
	/// not saved.
	/// </summary>
	public class SpellInfo
	{
		public string name = "new";
		public int target, condition, mana_cost, casting_time, duration, cooldown, range, cast_anim;
		public List<ScriptInfo> script = new List <ScriptInfo>();
		public int sindex, repeat_nmr = 1;
		public string model = "", anim = "";

		public SpellInfo (int ind)
		{
			sindex = ind;
		}

		/// <summary>
		/// Record layout: scalar fields, the model and anim strings, six zero ints and three false
		/// bools as padding, then the script count and the scripts. Load reads in the same order.
		/// </summary>
		public void Save (BinaryWriter w)
		{
			w.Write (name);
			w.Write (target);
			w.Write (condition);
			w.Write (mana_cost);
			w.Write (casting_time);
			w.Write (duration);
			w.Write (cooldown);
			w.Write (range);
			w.Write (cast_anim);
			w.Write (repeat_nmr);
			w.Write (model);
			w.Write (anim);
			w.Write (0);
			w.Write (0);
			w.Write (0);
			w.Write (0);
			w.Write (0);
			w.Write (0);
			w.Write (false);
			w.Write (false);
			w.Write (false);
			w.Write (script.Count);
			for (int i = 0; i < script.Count; i ++)
				script [i].Save (w);
		}

		public void Load (BinaryReader r)
		{
			name = r.ReadString ();
			target = r.ReadInt32 ();
			condition = r.ReadInt32 ();
			mana_cost = r.ReadInt32 ();
			casting_time = r.ReadInt32 ();
			duration = r.ReadInt32 ();
			cooldown = r.ReadInt32 ();
			range = r.ReadInt32 ();
			cast_anim = r.ReadInt32 ();
			repeat_nmr = r.ReadInt32 ();
			model = r.ReadString ();
			anim = r.ReadString ();
			r.ReadInt32 ();
			r.ReadInt32 ();
			r.ReadInt32 ();
			r.ReadInt32 ();
			r.ReadInt32 ();
			r.ReadInt32 ();
			r.ReadBoolean ();
			r.ReadBoolean ();
			r.ReadBoolean ();
			int org_nmr = r.ReadInt32 ();
			// Clears script before reading, so loading into a reused instance does not append to
			// old scripts.
			script.Clear ();
			for (int i = 0; i < org_nmr; i ++)
			{
				script.Add (new ScriptInfo ());
				script [i].Load (r);
			}
		}
	}

	/// <summary>
	/// Per-level stat record. Save writes spell before exp_tr and Load reads in that order,
	/// followed by two padding ints.
	/// </summary>
	public class LevelUpInfo
	{
		public int hp, dmg, armor, resist, range, exp_tr, dmg2;
		public int spell = -1;

		public LevelUpInfo () {}

		public LevelUpInfo (BinaryReader r)
		{
			Load (r);
		}

		public void Save (BinaryWriter w)
		{
			w.Write (hp);
			w.Write (dmg);
			w.Write (armor);
			w.Write (resist);
			w.Write (range);
			w.Write (spell);
			w.Write (exp_tr);
			w.Write (0);
			w.Write (0);
		}

		public void Load (BinaryReader r)
		{
			hp = r.ReadInt32 ();
			dmg = r.ReadInt32 ();
			armor = r.ReadInt32 ();
			resist = r.ReadInt32 ();
			range = r.ReadInt32 ();
			spell = r.ReadInt32 ();
			exp_tr = r.ReadInt32 ();
			r.ReadInt32 ();
			r.ReadInt32 ();
		}
	}

	//---------------- DUELING -------------------
	public class DuelingAI
	{
		/// <summary>
		/// The player's Tick calls Tick on this object only while this is true.
		/// </summary>
		public bool is_on = false;
		public int bc_focus;
		/// <summary>
		/// Starting offset from the centre: StartDuel puts p[0] at -5 and p[1] at +5.
		/// </summary>
		public int init_pos = 5;
		public int duel_mode; // 0 you vs ai, 1 ai vs ai
		public int duel_phase; // 0 start, 1 after the last attack, 2 results
		/// <summary>
		/// Finishing decision: -1 undecided, 0 spare, 1 execute.
		/// </summary>
		public int execute = -1;
		public Vector3 cpos, crot;

		//persistent
		public Participat [] p = new Participat [2];
		/// <summary>
		/// Scratch references that AIControl and Damage point at p[0] or p[1]. GetSituation,
		/// GetEnemyActuals and ApplyDamage read them, so those methods give sensible results only
		/// right after one of these callers has set them.
		/// </summary>
		Participat you = new Participat (), enemy = new Participat ();
		public List <DuelAction> da = new List <DuelAction> ();
		public Random ra1 = new Random ();
		public bool any_key = false;
		/// <summary>
		/// StartDuel and EndDuel index this list with p[i].asel, so it must hold those actors
		/// before a duel starts.
		/// </summary>
		public List <ActorInfo> ac = new List <ActorInfo> ();
		public List <ScriptInfo> win_script = new List <ScriptInfo> ();
		public List <ScriptInfo> lost_script = new List <ScriptInfo> ();

		public DuelingAI ()
		{
			p[0] = new Participat ();
			p[0].part = 0;

			p[1] = new Participat ();
			p[1].part = 1;

			// Each action is a pair of press codes (0 stop, 1 forward, 2 backward, 3 block, 4
			// crouch, 5 attack up, 6 attack down), where -1 means no second press. AIControl's
			// weight tables rely on these nine positions.
			da.Add (new DuelAction (0, -1));
			da.Add (new DuelAction (1, -1));
			da.Add (new DuelAction (2, -1));

			// Stop then block gives a standing block. Crouch then block gives a crouching one,
			// because Block checks crouch.
			da.Add (new DuelAction (0, 3)); // 3
			da.Add (new DuelAction (4, 3));
			da.Add (new DuelAction (0, 5)); // 5
			da.Add (new DuelAction (0, 6)); // 6
			da.Add (new DuelAction (4, 5));
			da.Add (new DuelAction (4, 6)); // 8
		}

		public void StartDuel (Vector3 cpos, Vector3 crot)
		{
			duel_mode = 0;

			// Each fighter takes its dval from its actor. A combat_stat of 60 gives difficulty 0.5
			// + 0.5 × 0.6 = 0.8, and -1 leaves difficulty as it was.
			p[0].dval = ac [p[0].asel].dval;
			p[1].dval = ac [p[1].asel].dval;

			if (p[0].dval.combat_stat != -1) p[0].dval.difficulty = 0.5f + 0.5f * (p[0].dval.combat_stat / 100.0f);
			if (p[1].dval.combat_stat != -1) p[1].dval.difficulty = 0.5f + 0.5f * (p[1].dval.combat_stat / 100.0f);

			p[0].pos = -init_pos;
			p[0].anim = 14;
			// duel_mode was just set to 0, so p[0] stays under keyboard control here while p[1] is
			// always AI.
			p[0].ai_control = (duel_mode != 0);
			p[0].dval.is_dead = false;

			p[1].pos = init_pos;
			p[1].anim = 14;
			p[1].ai_control = true;
			p[1].dval.is_dead = false;

			is_on = true;

			this.cpos = cpos;
			this.crot = crot;

			p[0].dval.health = p[0].dval.health_max;
			p[1].dval.health = p[1].dval.health_max;

			duel_phase = 0;
			execute = -1;
		}

		public void Tick (int step)
		{
			p[0].Tick (step);
			p[1].Tick (step);

			// Fighting phase. This keeps the fighters at least 6 apart. p[0] is pushed back unless
			// p[1] is advancing (for p[1], negative speed); otherwise p[1] is pushed. Example:
			// p[0] at -2 and a still p[1] at 3 moves p[0] to -3. The arena is then clamped to ±20.
			if (duel_phase == 0)
			{
				if (p[0].pos > p[1].pos - 6.0f && p[1].act_speed >= 0) p[0].pos = p[1].pos - 6.0f;
				if (p[1].pos < p[0].pos + 6.0f) p[1].pos = p[0].pos + 6.0f;

				if (p[0].pos < -20) p[0].pos=-20;
				if (p[1].pos > 20) p[1].pos = 20;

				// p[1] decides before p[0], and both Damage calls run on every tick of this phase.
				if (p[1].ai_control)
					AIControl (1);

				if (p[0].ai_control)
					AIControl (0);

				Damage (0);
				Damage (1);
			}

			if (duel_phase == 1)
			{
				// When 300 ticks of the finishing phase are left, execute defaults to 0 (spare).
				// If p[1] is the winner, it decides for itself, once.
				if (p [0].timer <= 300)
				{
					if (execute == -1)
					{
						execute = 0;
						if (p [1].phase == 15) MakeExecuteDecision ();
					}
				}

				// p[0].timer is the 1000-tick countdown set by ApplyDamage. At 0, a spare waits
				// 100 ticks. An execution waits 300, forces the winner into phase 17 and marks the
				// loser dead.
				if (p [0].timer <= 0)
				{
					duel_phase = 2;
					any_key = false;
					if (execute < 1) p[0].timer = 100;
					if (execute == 1) 
					{
						p [0].timer = 300;

						if (p [0].phase == 15)
						{
							p [0].ForcePhase = 17;
							p [1].dval.is_dead = true;
						} else {
							p [1].ForcePhase = 17;
							p [0].dval.is_dead = true;
						}
					}
				}
			}

			if (duel_phase == 2)
			{
				// The duel ends only when the last wait has run out and any_key has been set.
				if (p [0].timer <= 0 && any_key) EndDuel ();
			}
		}

		public void MakeExecuteDecision ()
		{
			// The chance of execution equals the winner p[1]'s remaining health in percent. At 40
			// of 100 health, Next(100) < 40 hits 40% of the time.
			float pr = ((float)p[1].dval.health / (float)p[1].dval.health_max) * 100.0f;
			if (ra1.Next (100) < (int) pr) execute = 1;
		}

		/// <summary>
		/// Picks one action for a fighter whose timer has run out. It reads the situation and the
		/// enemy's state, fills a weight table, pulls the weights towards their mean by difficulty,
		/// lowers the last action, turns the weights into per-mille odds and presses the drawn
		/// action's keys.
		/// </summary>
		public void AIControl (int type)
		{
			int situation, enemy_actions;
			int max_weight, decision, probability, random;

			if (type == 0)
			{
				you = p [0];
				enemy = p [1];
			}

			if (type == 1)
			{
				you = p [1];
				enemy = p [0];
			}

			if (you.timer > 0) return;

			situation = GetSituation ();
			enemy_actions = GetEnemyActuals ();

			// Weights are rebuilt from zero on every decision.
			for (int i = 0; i < da.Count; i ++) da [i].weight = 0;

			//ofensive
			if (situation == 0)
			{
				da [0].weight = 2;
				da [1].weight = 20;
				da [2].weight = 1;
				da [3].weight = 2;
				if (enemy_actions == 1) da [1].weight -= 10;
				if (enemy_actions == 2) da [1].weight += 5;
			}

			//close to the enemy, but not in range
			if (situation == 1)
			{
				da [0].weight = 2;
				da [1].weight = 10;
				da [2].weight = 1;
				da [3].weight = 5;
				da [4].weight = 3;
				da [5].weight = 4;
				da [6].weight = 4;
				da [7].weight = 3;
				da [8].weight = 3;
				if (enemy_actions == 0) da [1].weight += 5;
				if (enemy_actions == 1)
				{
					da [5].weight += 3;
					da [6].weight += 3;
					da [7].weight += 3;
					da [8].weight += 3;
				}
				if (enemy_actions == 2) da [1].weight += 10;
				if (enemy_actions == 3) da [1].weight += 5;
				if (enemy_actions == 4)
				{
					da [3].weight += 5;
					da [4].weight += 5;
				}
			}

			//close to the enemy, in range
			if (situation == 2)
			{
				da [0].weight = 2;
				da [1].weight = 25;
				da [2].weight = 1;
				da [3].weight = 8;
				da [4].weight = 6;
				da [5].weight = 1;
				da [6].weight = 1;
				da [7].weight = 1;
				da [8].weight = 1;
				if (enemy_actions == 4)
				{
					da [3].weight += 10; // blocking more probable over the stand
					da [4].weight += 10;
				}
			}

			//standing at max/close range
			if (situation == 3)
			{
				da [0].weight = 2;
				da [1].weight = 2;
				da [2].weight = 6;
				da [3].weight = 1;
				da [4].weight = 1;
				da [5].weight = 10;
				da [6].weight = 10;
				da [7].weight = 7;
				da [8].weight = 7;
				if (enemy_actions == 1) da [2].weight += 5;
				if (enemy_actions == 3) da [0].weight += 10;
			}

			if (situation == 4)
			{
				da [0].weight = 2;
				da [1].weight = 1;
				da [2].weight = 6;
				da [3].weight = 8;
				da [4].weight = 8;
				da [5].weight = 10; //defend higher attacks
				da [6].weight = 10;
				da [7].weight = 7;
				da [8].weight = 7;
				if (enemy_actions == 0)
				{
					da [5].weight += 3; //initialize a switch
					da [6].weight += 3; //initialize a switch
					da [7].weight += 3; //initialize a switch
					da [8].weight += 3; //initialize a switch
				}
				if (enemy_actions == 1) da [2].weight += 5;
				if (enemy_actions == 2) da [1].weight += 5;
				if (enemy_actions == 3) da[0].weight += 40;
				if (enemy_actions == 4)
				{
					da [3].weight += 40;
					da [4].weight += 40;
				}
				if (enemy_actions == 5)
				{
					da [5].weight += 5;
					da [6].weight += 5;
					da [7].weight += 5;
					da [8].weight += 5;
				}
			}

			//count all the weight
			max_weight = 0;
			int divider = 0;

			for (int i = 0; i < da.Count; i ++)
				if (da [i].weight > 0)
			{
				max_weight += da [i].weight;
				divider ++;
			}

			// Every situation sets da[0] to 2, so divider is at least 1. Example for situation 0:
			// weights 2, 20, 1, 2 give sum 25 and mw = 25 / 4 = 6.
			int mw = max_weight / divider;
			max_weight = 0;

			//modify weights for aggressive behaviour and calculate max_weight
			for (int i = 0; i < da.Count; i ++)
				if (da [i].weight > 0)
			{
				// The deviation from the mean is scaled by difficulty. At difficulty 0.5, 20
				// becomes 6 + 7 = 13 and 2 becomes 6 + (int)(-2) = 4. Difficulty 1 keeps the table
				// as written, and 0 makes all weights equal.
				da [i].weight = mw + ((int)(you.dval.difficulty * (da [i].weight - mw)));

				max_weight += da [i].weight;
			}

			//punish repeatition: the last action loses up to 5 of its weight, and max_weight with it
			if (you.last_act > -1 && you.last_act < da.Count)
			{
				int cut = Math.Min (5, da [you.last_act].weight);
				da [you.last_act].weight -= cut;
				max_weight -= cut;
			}

			//generate probabilities
			for (int i = 0; i < da.Count; i ++)
				da [i].prob = (int)((((float)da [i].weight) / ((float)max_weight)) * (1000.0f));

			decision = 0;
			random = ra1.Next (1000);
			probability = 0;

			for (int i = 0; i < da.Count; i ++)
			{
				if (random >= probability && random < probability + da [i].prob)
					decision = i;

				probability += da [i].prob;
			}

			// action is cleared first because most Participat moves act only when action is 0.
			// This also ends a held block. Press -1 matches no branch.
			you.action = 0;
			for (int i = 0; i < da [decision].press.Length; i ++)
			{
				if (da [decision].press [i] == 0) you.StopMove ();
				if (da [decision].press [i] == 1) you.Forward ();
				if (da [decision].press [i] == 2) you.Backward ();
				if (da [decision].press [i] == 3) you.Block ();
				if (da [decision].press [i] == 4) you.Crouch ();
				if (da [decision].press [i] == 5) you.AttackUp ();
				if (da [decision].press [i] == 6) you.AttackDown ();
			}
			you.last_act = decision;

			// The next decision waits att_delay plus the part of 100 ticks that difficulty leaves.
			// With att_delay 200 and difficulty 0.8, the wait is 220.
			you.timer = you.dval.att_delay;
			you.timer += 100 - (int)(you.dval.difficulty * 100.0f);
		}

		/// <summary>
		/// Starts from the enemy's phase, and later checks override it: 3 while blocking, 5 while
		/// recovering with time left, 4 while an attack is still pending.
		/// </summary>
		public int GetEnemyActuals ()
		{
			int ret = 0;

			ret = enemy.phase;
			if (enemy.action == 1) ret = 3;
			if (enemy.timer > 0 && enemy.recovery) ret = 5;
			if ((enemy.action == 2 || enemy.action == 3) && !enemy.recovery) ret = 4;
			return ret;
		}

		/// <summary>
		/// Tests run in order and later ones override. With your range 5 and the enemy's 4:
		/// distance 8 gives 0, distance 6 gives 1, distance 4.5 gives 3 (inside your range only)
		/// and distance 3 gives 4 (inside both ranges).
		/// </summary>
		public int GetSituation ()
		{
			int ret = 0;

			if (Math.Abs (you.pos - enemy.pos) > you.dval.range) ret = 0;

			if (Math.Abs (you.pos - enemy.pos) < you.dval.range + 2) ret = 1;

			if (Math.Abs (you.pos - enemy.pos) < enemy.dval.range) ret = 2;

			//risky but reward
			if (ret != 2 && Math.Abs (you.pos - enemy.pos) < you.dval.range) 
				ret = 3;

			if (ret == 2 && Math.Abs (you.pos - enemy.pos) < you.dval.range) 
				ret = 4;

			return ret;
		}

		public void Damage (int type)
		{
			bool blocked = false;

			if (type == 0)
			{
				you = p [0];
				enemy = p [1];
			}

			if (type == 1)
			{
				you = p [1];
				enemy = p [0];
			}

			// An attack lands once, after 100 ticks have passed since it started (AttackUp and
			// AttackDown set timer to att_delay). Setting recovery stops it from landing again.
			if ((you.action == 2 || you.action == 3) && you.timer < (you.dval.att_delay - 100) && !you.recovery)
			{
				you.recovery = true;

				if (Math.Abs (you.pos - enemy.pos) < you.dval.range)
				{
					blocked = false;

					if (enemy.action == 1) blocked = true;
					if (you.action == 3 && you.crouch && !enemy.crouch) blocked = false; //unblockable high

					// Hit table: the pair of crouch states chooses the enemy's hit phase and the
					// armour location. A standing action-2 attack against a crouching enemy
					// matches no branch, so it deals nothing.
					if (you.action == 2 && !you.crouch && !enemy.crouch)
					{
						if (!blocked) enemy.ForcePhase = 10;
						ApplyDamage (0, blocked); 
					}

					if (you.action == 3 && !you.crouch && !enemy.crouch)
					{
						if (!blocked) enemy.ForcePhase = 11;
						ApplyDamage (1, blocked);
					}

					if (you.action == 3 && !you.crouch && enemy.crouch)
					{
						if (!blocked) enemy.ForcePhase = 13;
						ApplyDamage (0, blocked); 
					}

					if (you.action == 2 && you.crouch && !enemy.crouch)
					{
						if (!blocked) enemy.ForcePhase = 11;
						ApplyDamage (1, blocked);
					}

					if (you.action == 3 && you.crouch && !enemy.crouch)
					{
						if (!blocked) enemy.ForcePhase = 12;
						ApplyDamage (2, blocked);
					}

					if (you.action == 2 && you.crouch && enemy.crouch)
					{
						if (!blocked) enemy.ForcePhase = 13;
						ApplyDamage (0, blocked); 
					}

					if (you.action == 3 && you.crouch && enemy.crouch)
					{
						if (!blocked) enemy.ForcePhase = 14;
						ApplyDamage (1, blocked);
					}

					// A blocked hit adds 100 ticks to the attacker's timer, which delays its next
					// move.
					if (blocked) you.timer += 100;
				}
			}
		}
	
		/// <summary>
		/// Uses the you and enemy set by Damage. Example: damage 30 against armor 10 gives 20. If
		/// blocked with blocking_eff 75, it gives (20 / 100) × 25 = 5. The result is never below 1.
		/// </summary>
		public void ApplyDamage (int location, bool blocked)
		{
			if (!blocked)
			{
				enemy.timer = enemy.dval.rec_delay;
				enemy.action = 4;
				enemy.recovery = true;
			}

			int damage = you.dval.damage;
			damage -= enemy.dval.armor [location];

			if (blocked) damage = (int)(((float)damage / 100.0f) * (100 - enemy.dval.blocking_eff));

			if (damage < 1) damage = 1;

			enemy.dval.health -= damage;

			// The first knockout freezes both fighters, puts them at -3 and 3, starts p[0]'s
			// 1000-tick finishing countdown and gives the winner phase 15 and the loser phase 16.
			if (enemy.dval.health <= 0)
			{
				enemy.dval.health = 0;
				duel_phase = 1;
				p[0].timer = 1000;
				p[0].act_speed = 0;
				p[1].act_speed = 0;
				p[0].action = 0;
				p[1].action = 0;
				p[0].pos = -3; 
				p[1].pos = 3;

				you.ForcePhase = 15;
				enemy.ForcePhase = 16;
			}
		}

		/// <summary>
		/// Scripts run on p[0]'s actor: win_script for phase 15 or 17 and lost_script for phase 16.
		/// Both actors then leave their spots and schedules and reselect a schedule.
		/// </summary>
		public void EndDuel ()
		{
			if (p[0].phase == 15 || p[0].phase == 17)
				ac [p[0].asel].ApplyScripts (win_script, -1);

			if (p[0].phase == 16)
				ac [p[0].asel].ApplyScripts (lost_script, -1);

			for (int i = 0; i <= 1; i ++)
			{
				if (ac [p[i].asel].spot_act != -1)
					ac[p[i].asel].aspot.FinishSpot (p[i].asel, ac[p[i].asel].spot_act, 0, 101);

				ac [p[i].asel].asch = -1;
				ac [p[i].asel].last_sch = -2; //-2 = no scheduling at all
				ac [p[i].asel].amc.comp_act = -1;

				//force reset because of animation forcing
				ac [p[i].asel].SelectSchedule (true);

				if (p[i].asel != -1) ac [p[i].asel].amc.EnterComponent (p[i].asel);
			}

			duel_mode = 0;
			is_on = false;

			// asel and both scripts are cleared here, so the next StartDuel needs new participants
			// and scripts.
			p [0].asel = -1;
			p [1].asel = -1;

			win_script.Clear ();
			lost_script.Clear ();
		}

		/// <summary>
		/// ac, da and the scripts are not written. The player's LoadProgress relinks each dval from
		/// the actors after this loads.
		/// </summary>
		public void SaveProgress (BinaryWriter w)
		{
			w.Write (is_on);
			w.Write (bc_focus);
			w.Write (init_pos);
			w.Write (duel_mode);
			w.Write (duel_phase);
			w.Write (execute);
			w.Write (any_key);
			w.Write (cpos.X);
			w.Write (cpos.Y);
			w.Write (cpos.Z);
			w.Write (crot.X);
			w.Write (crot.Y);
			w.Write (crot.Z);
			p [0].SaveProgress (w);
			p [1].SaveProgress (w);
			w.Write (0);
			w.Write (0);
			w.Write (0);
			w.Write (0);
			w.Write (0);
			w.Write (0);
			w.Write (false);
			w.Write (false);
			w.Write (false);
		}

		public void LoadProgress (BinaryReader r)
		{
			is_on = r.ReadBoolean ();
			bc_focus = r.ReadInt32 ();
			init_pos = r.ReadInt32 ();
			duel_mode = r.ReadInt32 ();
			duel_phase= r.ReadInt32 ();
			execute = r.ReadInt32 ();
			any_key = r.ReadBoolean ();
			cpos = new Vector3 (r.ReadSingle (), r.ReadSingle (), r.ReadSingle ());
			crot = new Vector3 (r.ReadSingle (), r.ReadSingle (), r.ReadSingle ());
			p [0].LoadProgress (r);
			p [1].LoadProgress (r);
			r.ReadInt32 ();
			r.ReadInt32 ();
			r.ReadInt32 ();
			r.ReadInt32 ();
			r.ReadInt32 ();
			r.ReadInt32 ();
			r.ReadBoolean ();
			r.ReadBoolean ();
			r.ReadBoolean ();
		}

		/// <summary>
		/// Player input reaches p[0] only while it is not AI controlled and the duel is in its
		/// fighting phase.
		/// </summary>
		public void Key_Forward ()
		{
			if (!p[0].ai_control && duel_phase == 0)
				p[0].Forward ();
		}

		public void Key_Backward ()
		{
			if (!p[0].ai_control && duel_phase == 0)
				p[0].Backward ();
		}

		public void Key_Crouch ()
		{
			if (!p[0].ai_control && duel_phase == 0)
				p[0].Crouch ();
		}

		public void Key_StopMove ()
		{
			if (!p[0].ai_control && duel_phase == 0)
				p[0].StopMove ();
		}

		public void Key_Block ()
		{
			if (!p[0].ai_control && duel_phase == 0)
				p[0].Block ();
		}

		public void Key_AttackUp ()
		{
			if (!p[0].ai_control && duel_phase == 0)
				p[0].AttackUp ();

			// In the finishing phase, when p[0] is the winner, attack up chooses spare and attack
			// down chooses execute. The choice can still change until p[0].timer reaches 0.
			if (duel_phase == 1)
				if (p[0].phase == 15) execute = 0;
		}

		public void Key_AttackDown ()
		{
			if (!p[0].ai_control && duel_phase == 0)
				p[0].AttackDown ();

			if (duel_phase == 1)
				if (p[0].phase == 15) execute = 1;
		}
	}

	/// <summary>
	/// One fighter on the duel line. pos moves by act_speed per tick, and part 1 flips directions
	/// so that forward always faces the opponent. action runs 0 idle, 1 block, 2 and 3 attacks, 4
	/// hit recovery.
	/// </summary>
	public class Participat
	{
		public int part;
		public float pos, act_speed;
		public int anim, phase, last_act;
		public bool ai_control = true;
		public int asel = -1; //selected actor

		int force_phase;
		public bool crouch = false;
		public int timer;
		/// <summary>
		/// False only while an attack is waiting for Damage to resolve it.
		/// </summary>
		public bool recovery = true;

		public int action = 0; //0 none, 1 block, 2 hit high, 3 hit low, 4 recovery
		public int fatal_spot = 66;
		public int ForcePhase
		{
			get { return force_phase; }
			set { force_phase = value; }
		}

		/// <summary>
		/// The timer counts down by step. At 0 an attack or a recovery ends, but a block does not;
		/// a block lasts until a new command changes action.
		/// </summary>
		public void Tick (int step)
		{
			if (timer > 0) timer -= step;

			if (timer <= 0)
			{
				//end of attack
				timer = 0;
				if (action == 2)
				{
					// action must be 0 before Crouch or StopMove, since both act only when idle.
					action = 0;
					if (crouch) Crouch (); else StopMove ();
				}

				if (action == 3)
				{
					action = 0;
					if (crouch) Crouch (); else StopMove ();
				}

				//end of recovery
				if (action == 4)
				{
					action = 0;
					if (crouch) Crouch (); else StopMove ();
				}
			}

			pos += act_speed * step;
		}

		public void Forward ()
		{
			if (action == 0)
			{
				act_speed = dval.move_speed;
				// With move_speed 0.1, forward is +0.1 per tick for p[0] and -0.1 for p[1].
				if (part == 1) act_speed *= -1;
				ForcePhase = 1;

				crouch = false;
			}
		}

		public void Backward ()
		{
			if (action == 0)
			{
				act_speed = -dval.move_speed;
				if (part == 1) act_speed *= -1;
				ForcePhase = 2;

				crouch = false;
			}
		}

		public void Crouch ()
		{
			if (action == 0)
			{
				act_speed = 0;
				ForcePhase = 3;
				crouch = true;
			}
		}

		public void StopMove ()
		{
			if (action == 0)
			{
				act_speed = 0;
				ForcePhase = 0;

				crouch = false;
			}
		}

		public void Block ()
		{
			if (action == 0)
			{
				action = 1;
				act_speed = 0;

				if (crouch)ForcePhase = 5; else ForcePhase = 4;
			}

			// An attack can turn into a block only after more than 120 ticks, which is past its
			// hit point at 100. With att_delay 300, this means once timer is below 180.
			if ((action == 2 || action == 3) && timer < dval.att_delay - 120)
			{
				action = 1;
				act_speed = 0;
				timer = 0;

				if (crouch) ForcePhase = 5; else ForcePhase = 4;
			}
		}

		public void AttackUp ()
		{
			// Allowed from idle or from a block. The phase is 6 standing or 8 crouched.
			if (action <= 1)
			{
				action = 2;
				timer = dval.att_delay;
				act_speed = 0;
				recovery = false;

				if (crouch) ForcePhase = 8; else ForcePhase = 6;
			}
		}

		public void AttackDown ()
		{
			if (action <= 1)
			{
				action = 3;
				timer = dval.att_delay;
				act_speed = 0;
				recovery = false;

				if (crouch) ForcePhase = 9; else ForcePhase = 7;
			}
		}

		public string name = "";
		public DuelingVals dval = new DuelingVals ();

		public void SaveProgress (BinaryWriter w)
		{
			w.Write (ai_control);
			w.Write (asel);
			w.Write (pos);
			w.Write (act_speed);
			w.Write (anim);
			w.Write (phase);
			w.Write (force_phase);
			w.Write (crouch);
			w.Write (recovery);
			// This placeholder bool matches the skipped ReadBoolean in LoadProgress. part and dval
			// are not written.
			w.Write (false);
			w.Write (action);
			w.Write (timer);
			w.Write (fatal_spot);
			w.Write (name);
			w.Write (last_act);
			w.Write (0);
			w.Write (0);
			w.Write (0);
			w.Write (0);
			w.Write (0);
			w.Write (false);
			w.Write (false);
			w.Write (false);
		}

		public void LoadProgress (BinaryReader r)
		{
			ai_control = r.ReadBoolean ();
			asel = r.ReadInt32 ();
			pos = r.ReadSingle ();
			act_speed = r.ReadSingle ();
			anim = r.ReadInt32 ();
			phase = r.ReadInt32 ();
			force_phase = r.ReadInt32 ();
			crouch = r.ReadBoolean ();
			recovery = r.ReadBoolean ();
			r.ReadBoolean ();
			action = r.ReadInt32 ();
			timer = r.ReadInt32 ();
			fatal_spot = r.ReadInt32 ();
			name = r.ReadString ();
			last_act = r.ReadInt32 ();
			r.ReadInt32 ();
			r.ReadInt32 ();
			r.ReadInt32 ();
			r.ReadInt32 ();
			r.ReadInt32 ();
			r.ReadBoolean ();
			r.ReadBoolean ();
			r.ReadBoolean ();
		}
	}

	/// <summary>
	/// A pair of press codes plus working weight and prob values, which AIControl rewrites on every
	/// decision.
	/// </summary>
	public class DuelAction
	{
		public int weight = 0, prob = 0;
		public int [] press = new int [2];

		public DuelAction (int press1, int press2) { press [0] = press1; press [1] = press2; }
	}
}
