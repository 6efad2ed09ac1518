/*
 * Runs one actor's combat behaviour as a per-frame state machine. Tick receives the number of time
 * units in the frame and moves `state` according to `cmode`: 0 peaceful, 1 approaching, 2
 * attacking, 3 dead, 4 and 5 broken, 6 to 8 scene spots and 9 spent. It moves the actor through
 * its amc and keeps a reserved follow slot on the target through Refocus, ReserveFollowPosition
 * and RemoveFollowPosition. While the actor attacks, Tick deals timed hits and launches
 * projectiles, and CastSpells picks spell targets and applies spell scripts; both use the same
 * `timer` field. Instances read and write each other's and the player's cai fields directly, so
 * `focus`, `follow_ind` and `state` are state shared across the list `ac`. Load captures the base
 * stats that SetLevel and AddExp rebuild from, and SaveProgress and LoadProgress must keep the
 * same field order.
 */
using System;
using System.Collections.Generic;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace RPGView
{
    /// <summary>
    /// Represents combat state and tick function of an ActorInfo.
    /// </summary>
    public class CombatAI
    {
        /// <summary>
        /// Reference to main player.
        /// </summary>
        public PlayerInfo p;
        /// <summary>
        /// Reference of ActorInfo which contains this CombatAI instance.
        /// </summary>
        public ActorInfo aac;
        /// <summary>
        /// Selects the Tick branch. -1 leaves the actor idle on its scheduled animation, and 0 and
        /// 1 run separate targeting rules. Mode 0 actors treat actors of mode 1 or 2 alike when
        /// they scan for targets. EndCombat returns the mode to -1.
        /// </summary>
        public int cmode = -1;
        /// <summary>
        /// List of ActorInfo references which form scene for this instance.
        /// </summary>
        public List<ActorInfo> ac = new List<ActorInfo>();
        // combat control
        public int state = 0;
        /// <summary>
        /// -1 means no target, -2 the player, and zero or more an index into ac. famc resolves the
        /// focus to a move control and falls back to the player for any negative value.
        /// </summary>
        public int focus = -1;
        /// <summary>
        /// Index of the slot this actor reserved in the fp list of its focus (the player's or the
        /// target actor's), or -1. RemoveFollowPosition shifts other actors' indices down when a
        /// slot is removed, so the stored indices stay in line with the list.
        /// </summary>
        public int follow_ind = -1;
        public int hp;
        public int hp_max;
        /// <summary>
        /// Remaining stun time, in the same units as Tick's step. While it is non-zero the actor
        /// neither attacks nor casts, and entering state 3 or above zeroes it.
        /// </summary>
        public int stun = 0;
        public int speed;
        public int mana_max;
        /// <summary>
        /// Set when hp falls to 20% of hp_max, or to 30% while the player has effect -3 active, and
        /// cleared only above 40%. Between those thresholds it keeps its previous value.
        /// </summary>
        public bool break_ready = false;
        /// <summary>
        /// Set on the target each tick an actor attacks it, and cleared by Tick in states 3, 4, 6,
        /// 7 and 8.
        /// </summary>
        public bool is_attacked = false;
        /// <summary>
        /// True from the moment CastSpells picks a target until the last repeat lands, the actor is
        /// stunned or it enters state 3 or above. While it is true, regular attacks are suppressed.
        /// </summary>
        public bool casting = false;
        public int level = 0;
        /// <summary>
        /// Parallel lists filled by Load: spell_ind[i] indexes spell and spell_cooldown[i] holds
        /// that entry's remaining cooldown. CastSpells reads spell_cooldown at every spell_ind
        /// index, so spell_cooldown needs at least as many entries.
        /// </summary>
        public List<int> spell_ind = new List<int>();
        public List<int> spell_lr = new List<int>();
        public List<int> spell_cooldown = new List<int>();
        /// <summary>
        /// Per-level bonuses. SetLevel adds entries 0 through the level on top of org_val, and
        /// AddExp compares exp against each entry's exp_tr.
        /// </summary>
        public List<LevelUpInfo> lvlup = new List<LevelUpInfo>();
        public int exp;
        /// <summary>
        /// Base stats captured at the end of Load. SetLevel always rebuilds from these values, so
        /// repeated level changes do not stack.
        /// </summary>
        private LevelUpInfo org_val = new LevelUpInfo();
        public int mp;
        public int mp_max;
        /// <summary>
        /// Model joint from which attack projectiles start. -1 disables projectiles.
        /// </summary>
        public int proj_joint = -1;
        /// <summary>
        /// Basic minimal damage unit.
        /// </summary>
        public int damage1;
        /// <summary>
        /// Damage unit upper limit.
        /// </summary>
        public int damage2;
        /// <summary>
        /// Damage of the last regular attack after armor and resistance are subtracted.
        /// </summary>
        private int damage;
        /// <summary>
        /// Amount of damage which is typed as physical.
        /// </summary>
        public int dmg_phys_perc;
        /// <summary>
        /// Range in which character ties to stay close to target.
        /// </summary>
        public int range;
        /// <summary>
        /// Range in which target is approached.
        /// </summary>
        public int engage_dist;
        public int diff;
        /// <summary>
        /// Raw rolled damage before reductions, from damage1 up to damage2 - 1.
        /// </summary>
        private int dmg_pom;
        public int armor;
        public int resist;
        /// <summary>
        /// Combat speed modifier. Lower is faster.
        /// </summary>
        public int combat_ms;
        /// <summary>
        /// Only the value 1 lets break_ready be set.
        /// </summary>
        public int can_break;
        /// <summary>
        /// Adjusts strength of received attacks and casted spells.
        /// </summary>
        public int rank;
        /// <summary>
        /// General timer used to space out repetitive actions.
        /// </summary>
        public int timer = -1;
        /// <summary>
        /// Delay before the actor is deactivated after death.
        /// </summary>
        private int ddelay;
        /// <summary>
        /// Scratch value used when choosing a schedule after death. It first holds the highest
        /// priority found, then a random index into plist.
        /// </summary>
        private int pom;
        /// <summary>
        /// Number of applications the current spell still has. CastSpells ends the cast when this
        /// is 1 or less at the moment of application.
        /// </summary>
        public int spell_repeat;
        /// <summary>
        /// Index in p.proj of the current spell's visual effect, or -1. The effect is disabled when
        /// the cast ends, when a stun interrupts it, or when the caster enters state 3 or above.
        /// </summary>
        public int spelleffect_ind = -1;
        /// <summary>
        /// Last known position of the spell target. It is kept current while casting and is used as
        /// the centre of AreaEffect.
        /// </summary>
        public Vector3 spell_targ;
        public string proj_model;
        public string proj_anim;
        /// <summary>
        /// Directory string handed to projectile and spell effect creation.
        /// </summary>
        public string uresp_dir;
        public double hp_reg;
        public double mp_reg;
        /// <summary>
        /// Seeded random source for damage rolls, target picks, projectile scatter and teleport
        /// offsets. The parameterless constructor leaves it null, so those paths need the seeded
        /// constructor or an assigned instance.
        /// </summary>
        public Random ra1;
        private Device device;
        // animations
        public int anim_attack;
        public int anim_dead;
        public int anim_broken;
        public int anim_spent;
        public int anim_stun;
        /// <summary>
        /// Cast animations selected by a spell's cast_anim, so that value must be 0, 1 or 2.
        /// </summary>
        public int[] anim_cast = new int[3];
        /// <summary>
        /// Scene spot index that a partner plays once it reaches the actor that started the scene.
        /// On the starting actor it is set to -1.
        /// </summary>
        public int anim_scn_spot;
        /// <summary>
        /// Combat points. Defeated mode 1 actors and the scene partners of a broken actor add
        /// theirs to the player's total.
        /// </summary>
        public int com_p = 0;
        public int mp_cost = 0;
        // hud
        public int hud_pos = 0;
        public string hud_icon = "";
        // dialogs
        public string desch = "";
        // spells
        public List<SpellInfo> spell = new List<SpellInfo>();
        /// <summary>
        /// Spell currently being considered or cast. CastSpells overwrites it while searching, and
        /// Stun uses its sindex and cooldown to start the cooldown of an interrupted cast.
        /// </summary>
        private SpellInfo aspell = new SpellInfo(0);
        // sounds
        public List<string> sound_attack = new List<string>();
        public List<string> sound_dead = new List<string>();
        public List<string> sound_broken = new List<string>();
        // duel
        public int duel_eq_cat = -1;
        public int duel_comb_stat = -1;
        // delay between attacks
        private int attack_delay = 150;
        // contains actors who can be targeted by my spells
        // reseted each time my turn
        private List<int> starg = new List<int>();

        /// <summary>
        /// A fixed seed gives ra1 the same sequence of rolls for this actor on every run.
        /// </summary>
        public CombatAI(Device device, int seed, string udir)
        {
            ra1 = new Random(seed);
            this.device = device;
            uresp_dir = udir;
        }

        /// <summary>
        /// Leaves device, ra1 and uresp_dir unset.
        /// </summary>
        public CombatAI()
        {
        }

        /// <summary>
        /// Performs all necessary state management and animation updates.
        /// </summary>
        /// <param name="step">Precise division of this frame.</param>
        public void Tick(int step)
        {
            int i;
            int j;
            // combat mode 0 - player tied characters
            if (cmode == 0)
            {
                // peaceful state, walk towards follow position of player
                if (state == 0)
                {
                    // The actor enters approach at once with the player as focus. Refocus releases
                    // any old slot and reserves one with range type 0, and the scan below may
                    // replace the player with a nearby hostile in the same tick.
                    SetState(1);
                    Refocus(-2, 0);
                    aac.amc.SetTarget(p.amc.GetFollowPos(follow_ind, 0));
                    for (i = 0; i < ac.Count; i++)
                    {
                        // A living actor of mode 1 or 2 within 70% of engage_dist becomes the
                        // focus; with engage_dist 20 that is 14 units. When several qualify, the
                        // last one in ac wins, and Refocus keeps the slot if the focus is
                        // unchanged.
                        if (ac[i].cai.state < 3 && (ac[i].cai.cmode == 1 || ac[i].cai.cmode == 2) && InRange(ac[i].amc.Trans, 1, 0.7f))
                        {
                            SetState(1);
                            Refocus(i, 0);
                            aac.amc.SetTarget(ac[i].amc.GetFollowPos(follow_ind, 0));
                        }
                    }
                }
                // approaching state, walk towards follow position of destination actor
                if (state == 1)
                {
                    // The state blocks are plain ifs in sequence, so an actor switched to 1 above
                    // runs this block in the same tick. The move target is refreshed only while
                    // the followed mover is moving, using follow position mode 2.
                    if (famc.moving)
                    {
                        aac.amc.SetTarget(famc.GetFollowPos(follow_ind, 2));
                    }
                    for (i = 0; i < ac.Count; i++)
                    {
                        if (ac[i].cai.state < 3 && (ac[i].cai.cmode == 1 || ac[i].cai.cmode == 2) && InRange(ac[i].amc.Trans, 1, 0.7f))
                        {
                            SetState(1);
                            Refocus(i, 0);
                            aac.amc.SetTarget(ac[i].amc.GetFollowPos(follow_ind, 0));
                        }
                    }
                    // Attacking starts when the reserved slot is within 1 unit or the target is
                    // within range. Setting the move target to the actor's own position stops
                    // walking, and timer 0 restarts the attack cadence, so the first hit lands
                    // after a full attack_delay.
                    if (follow_ind != -1 && (aac.amc.NearTarget(1.0f) || InRange(famc.Trans, 0, 1.0f)))
                    {
                        SetState(2);
                        aac.amc.SetTarget(aac.amc.Trans);
                        timer = 0;
                    }
                }
                // breaking state
                if (state == 5)
                {
                    // A breaking actor looks for a scene spot on each tick until one is found.
                    CheckBrokenAction();
                }
                if (state == 1 || state == 2)
                {
                    // Kept at 10 on every tick while this actor approaches or attacks.
                    p.cai.attacked_timer = 10;
                }
            }
            // combat mode 1 - non-player tied characters
            if (cmode == 1)
            {
                // peaceful state, follow player, ignore everything else
                // stops following only if player attacks someone
                if (state == 0)
                {
                    // When the actor is more than 15 units from the player, it goes back to
                    // approaching the player with range type 1. ReserveFollowPosition then asks
                    // for a slot 8 to 12 units out at a jittered angle.
                    if ((p.amc.Trans - aac.amc.Trans).Length() > 15.0f)
                    {
                        Refocus(-2, 1);
                        SetState(1);
                        aac.amc.SetTarget(p.amc.GetFollowPos(follow_ind, 3));
                    }
                    for (i = 0; i < ac.Count; i++)
                    {
                        // A mode 0 actor that is still below state 3 and focused on the player
                        // draws this actor onto it. The last match in ac wins.
                        if (ac[i].cai.cmode == 0 && ac[i].cai.state <= 2 && ac[i].cai.focus == -2)
                        {
                            Refocus(i, 0);
                            SetState(1);
                            aac.amc.SetTarget(famc.GetFollowPos(follow_ind, 5));
                        }
                    }
                    // When the player is attacking an actor, that actor becomes the focus. This
                    // check runs last in state 0, so it overrides the two checks above.
                    if (p.cai.state == 2 && p.cai.focus > -1)
                    {
                        Refocus(p.cai.focus, 0);
                        SetState(1);
                        aac.amc.SetTarget(famc.GetFollowPos(follow_ind, 5));
                    }
                }
                // peaceful state and approaching state
                // if enemy comes near approach him
                if (state == 0 || state == 1)
                {
                    for (i = 0; i < ac.Count; i++)
                    {
                        // Only actors on the combat channel count here, unlike the state 0 scan
                        // above.
                        if (ac[i].occupied == (int)ChannelLocks.COMBAT && ac[i].cai.cmode == 0 && ac[i].cai.state < 3)
                        {
                            if (InRange(ac[i].amc.Trans, 1, 0.7f))
                            {
                                Refocus(i, 0);
                                SetState(1);
                                aac.amc.SetTarget(famc.GetFollowPos(follow_ind, 5));
                            }
                        }
                    }
                }
                // approaching state, walk towards followpos of destination target
                // special case for player focus
                if (state == 1)
                {
                    for (i = 0; i < ac.Count; i++)
                    {
                        if (ac[i].occupied == (int)ChannelLocks.COMBAT && ac[i].cai.cmode == 0 && ac[i].cai.state < 3)
                        {
                            // A mode 0 target already within range switches this actor straight to
                            // attacking.
                            if (InRange(ac[i].amc.Trans, 0, 1.0f))
                            {
                                Refocus(i, 0);
                                SetState(2);
                            }
                        }
                    }
                    // player is focus
                    if (focus == -2)
                    {
                        // With the player as focus the actor only escorts. On reaching its slot it
                        // drops back to peaceful and frees the slot; RemoveFollowPosition also
                        // clears focus.
                        aac.amc.SetTarget(famc.GetFollowPos(follow_ind, 4));
                        if (aac.amc.NearTarget(1.0f))
                        {
                            SetState(0);
                            aac.amc.SetTarget(aac.amc.Trans);
                            // remove reserved position
                            RemoveFollowPosition(0);
                        }
                    }
                    // actor is focus
                    if (focus >= 0)
                    {
                        // Against an actor, attacking starts once the target is within range.
                        aac.amc.SetTarget(famc.GetFollowPos(follow_ind, 5));
                        if (InRange(famc.Trans, 0, 1.0f))
                        {
                            SetState(2);
                            aac.amc.SetTarget(aac.amc.Trans);
                            timer = 0;
                        }
                    }
                }
            }
            // Example with hp_max 100: break_ready turns on at hp 20, or at 30 while the player's
            // effect -3 is active. It stays on while hp heals up to 40 and turns off at 41. The
            // tip is shown again on every tick the condition holds.
            if (can_break == 1 && hp <= hp_max * 0.2)
            {
                break_ready = true;
                p.ShowTip(4, false);
            }
            // if player is performing complex magic, ready faster
            if (can_break == 1 && p.cai.ActiveEffect(-3) && hp <= hp_max * 0.3)
            {
                break_ready = true;
                p.ShowTip(4, false);
            }
            if (can_break != 1 || hp > hp_max * 0.4)
            {
                break_ready = false;
            }
            // A caster in state 3 or above loses its cast, its remaining repeats and its effect.
            if (casting && state >= 3)
            {
                casting = false;
                spell_repeat = 0;
                if (spelleffect_ind != -1) p.proj[spelleffect_ind].Disable(4);
            }
            // Spells run before the attack block, so a cast started this tick already suppresses
            // the regular attack below.
            if (state == 2 && stun == 0) CastSpells(step);
            // attack_delay is fixed at 150 on every tick, so hits land every 150 time units.
            attack_delay = 150;
            // action when in attacking state
            if (state == 2 && !casting && stun == 0)
            {
                // Timer advances one unit per step, so the cadence does not depend on how the
                // frame is divided. Hits land at timer 150, 300 and so on, projectiles launch
                // halfway between at 75, 225 and so on, and timer 0 never hits.
                for (i = 0; i < step; i++)
                {
                    if (timer > 0 && (timer % attack_delay) == 0)
                    {
                        // perform a single regular attack
                        dmg_pom = damage1 + ra1.Next(damage2 - damage1);
                        // Example: damage1 10 and damage2 20 roll 10 to 19. A roll of 19 with
                        // dmg_phys_perc 60 against armor 3 and resist 2 gives (int)(11.4 - 3) = 8
                        // plus (int)(7.6 - 2) = 5, for 13. Each half truncates toward zero, and
                        // the total is raised to at least 1. Random.Next needs damage2 not below
                        // damage1.
                        if (focus >= 0)
                        {
                            // how to apply damage when attack is physical or displaced
                            damage = (int)((dmg_pom / 100.0) * dmg_phys_perc - ac[focus].cai.armor);
                            // how to apply damage when attack is magical or displaced
                            damage += (int)((dmg_pom / 100.0) * (100 - dmg_phys_perc) - ac[focus].cai.resist);
                            if (damage < 1) damage = 1;
                            ac[focus].cai.hp -= damage;
                        }
                        // apply to player
                        if (focus == -2)
                        {
                            // how to apply damage when attack is physical or displaced
                            damage = (int)((dmg_pom / 100.0) * dmg_phys_perc - p.cai.armor);
                            // how to apply damage when attack is magical or displaced
                            damage += (int)((dmg_pom / 100.0) * (100 - dmg_phys_perc) - p.cai.resist);
                            if (damage < 1) damage = 1;
                            // The player's damage goes through its HP member rather than hp.
                            p.cai.HP -= damage;
                        }
                        aac.PlayCombatSound(sound_attack, false);
                    }
                    // spawn an attack projectile
                    if (((timer + attack_delay / 2) % attack_delay) == 0 && proj_joint > -1)
                    {
                        // The projectile starts at the joint position, turned by the actor's
                        // heading and moved to its position. It aims at the target offset at
                        // random by -1 to 0.9 on X and Y and by -12 to -8.1 on Z.
                        Vector3 vx = new Vector3(0.0f, 0.0f, 0.0f);
                        vx.TransformCoordinate(aac.mod.JointPos(proj_joint) * Matrix.RotationZ(aac.amc.Rot.Z) * Matrix.Translation(aac.amc.Trans));
                        p.AddProjectile(device, vx,
                            famc.Trans + new Vector3((float)ra1.Next(20) / 10 - 1.0f, (float)ra1.Next(20) / 10 - 1.0f, (float)ra1.Next(40) / 10 - 12.0f),
                            proj_model, proj_anim, uresp_dir
                            );
                    }
                    timer++;
                }
                // lost contact with target
                if ((famc.Trans - aac.amc.Trans).Length() > (range + 1))
                {
                    // Contact is lost one unit beyond range. With range 6, at 7.01 units the slot
                    // is released and the actor goes peaceful, where its mode's rules pick a
                    // target again.
                    RemoveFollowPosition(1);
                    SetState(0);
                }
                // target dead
                if (focus >= 0 && (ac[focus].cai.state >= 3 || ac[focus].active == false))
                {
                    // A target that died or was deactivated is released the same way.
                    RemoveFollowPosition(2);
                    SetState(0);
                }
                if (focus >= 0) ac[focus].cai.is_attacked = true;
            }
            if (stun > 0)
            {
                // Stun counts down by the frame's time units, and state 3 or above zeroes it at
                // once. On expiry an attacking actor returns to peaceful with no focus, so it
                // picks a target again.
                stun -= step;
                if (state >= 3) stun = 0;
                if (stun <= 0)
                {
                    stun = 0;
                    if (state == 2) SetState(0);
                    focus = -1;
                }
            }
            // what happens when in state -1
            // actor just stands and does nothing
            if (cmode == -1)
            {
                // Mode -1 requests state -1 on every tick, which SetState ignores in states 3 and
                // above, and keeps the scheduled animation playing.
                SetState(-1);
                if (aac.anim_ind != aac.Act_Sch.sel_anim) aac.StartAnim(aac.index, aac.Act_Sch.sel_anim, -1, 0, 15);
            }
            // focus on target when attacking
            if (state == 2 && focus != -1 && stun == 0)
            {
                // Faces the target on the ground plane. Atan2 of the Y and X offsets gives the
                // heading in radians.
                aac.amc.Rot.Z = (float)(Math.Atan2((double)(famc.Trans.Y - aac.amc.Trans.Y), (double)(famc.Trans.X - aac.amc.Trans.X)));
            }
            // death state
            if (hp <= 0 && state < 3)
            {
                // This block runs once, on the first tick hp is at or below zero while state is
                // below 3; entering state 3 keeps later ticks out of it. A mode 0 death reports
                // situation 2 with 3 + rank to the player, and a mode 1 death adds this actor's
                // com_p to the player's.
                if (cmode == 0)
                    p.ApplySituation(2, 3 + rank);
                // gather combat points from defeated enemies
                if (cmode == 1)
                    p.cai.com_p += aac.cai.com_p;
                // pick next target for other enemies attacking me at once
                for (i = 0; i < ac.Count; i++)
                {
                    // Attackers focused on this actor free their slots and go peaceful so they
                    // pick a new target.
                    if (ac[i].cai.focus == aac.index && ac[i].cai.state < 3)
                    {
                        ac[i].cai.RemoveFollowPosition(3);
                        ac[i].cai.SetState(0);
                    }
                }
                SetState(3);
                timer = 0;
                focus = -1;
                aac.PlayCombatSound(sound_dead, true);
            }
            // action in death state
            if (state == 3)
            {
                // Timer counts the time since death toward ddelay.
                timer += step;
                // non-cloned enemies wait while the player is still in combat
                if (cmode == 1 && aac.clone_of == -1 && p.in_combat) timer = 0;
                // deactivate actor
                if (timer >= ddelay && aac.active)
                {
                    // Deactivation happens only once because it clears active. EndCombat resets
                    // the combat fields, then the actor gets a new schedule. Candidates are
                    // schedules whose name contains desch and whose insert script passes; only
                    // those with the highest priority are kept, and one is picked at random.
                    EndCombat();
                    aac.active = false;
                    // delete remaining actor schedules
                    aac.plist.Clear();
                    for (j = 0; j < aac.aai.sch.Count; j++)
                    {
                        if (aac.aai.sch[j].name.Contains(desch) && aac.CheckScripts(aac.aai.sch[j].insert_script, false, 23))
                            aac.plist.Add(j);
                    }
                    // Example: candidate priorities 2, 5 and 5 leave the two 5s, and ra1 picks one
                    // of them.
                    pom = -10000;
                    for (j = 0; j < aac.plist.Count; j++)
                    {
                        if (aac.aai.sch[aac.plist[j]].prior > pom) pom = aac.aai.sch[aac.plist[j]].prior;
                    }
                    for (j = 0; j < aac.plist.Count; j++)
                    {
                        if (aac.aai.sch[aac.plist[j]].prior < pom)
                        {
                            // j-- keeps the loop on the element that moved into the removed
                            // position.
                            aac.plist.RemoveAt(j);
                            j--;
                        }
                    }
                    // With no candidate left, no schedule is inserted.
                    if (aac.plist.Count > 0)
                    {
                        pom = ra1.Next(aac.plist.Count);
                        aac.InsertIntoSchedule(aac.plist[pom]);
                        aac.following_p = false;
                    }
                }
                is_attacked = false;
            }
            // broken state waiting time
            if (state == 4)
            {
                timer += step;
                // Broken actors wait 300 time units before entering state 5, where mode 0 actors
                // call CheckBrokenAction.
                if (timer >= 300)
                {
                    SetState(5);
                }
                is_attacked = false;
            }
            // scene spot moving state
            if (state == 6)
            {
                // A scene partner walks straight to the actor that started the scene.
                aac.amc.SetTarget(ac[focus].amc.Trans);
                is_attacked = false;
            }
            // scene spot in place
            if (state == 6 && aac.amc.NearTarget(1.0f))
            {
                // On arrival the partner takes that actor's position and rotation and starts
                // animation anim_scn_spot. It passes the focus index where other calls pass the
                // actor's own index.
                SetState(7);
                if (focus == -2) focus = -1;
                aac.amc.SetPosition(ac[focus].amc.Trans, 1);
                aac.amc.Rot = ac[focus].amc.Rot;
                aac.StartAnim(focus, anim_scn_spot, -1, 0, 16);
            }
            // scene spot in place
            if (state == 7 && anim_scn_spot != -1 && focus >= 0)
            {
                // The partner's animation is kept in step with its focus on each tick. When the
                // focus's state is 3 or below, the partner becomes spent (state 9) and drops its
                // focus.
                aac.Act_Anim.SyncAnim(ac[focus].Act_Anim, step);
                if (ac[focus].cai.state <= 3)
                {
                    SetState(9);
                    focus = -1;
                }
                is_attacked = false;
            }
            // player scene spot time
            if (state == 8)
            {
                // Countdown of the player scene, set to 1200 by CheckPlayerAction. When it runs
                // out, EndPlayerScene releases the player and the partners.
                timer -= step;
                if (timer <= 0)
                {
                    EndPlayerScene();
                }
                is_attacked = false;
            }
            // set specific animation when in some state
            if (state == 0 && !aac.AnimMatch(aac.index, aac.def_stand) && stun == 0) aac.StartAnim(aac.index, aac.def_stand, combat_ms, 0, 17);
            if (state == 1 && !aac.AnimMatch(aac.index, aac.def_walk) && stun == 0) aac.StartAnim(aac.index, aac.def_walk, combat_ms, 0, 18);
            if (state == 2 && !aac.AnimMatch(aac.index, anim_attack) && !casting && stun == 0) aac.StartAnim(aac.index, anim_attack, combat_ms, 0, 19);
            if (state == 3 && !aac.AnimMatch(aac.index, anim_dead)) aac.StartAnim(aac.index, anim_dead, combat_ms, 0, 0);
            if ((state == 4 || state == 5) && !aac.AnimMatch(aac.index, anim_broken)) aac.StartAnim(aac.index, anim_broken, combat_ms, 0, 20);
            if (state == 6 && !aac.AnimMatch(aac.index, aac.def_walk)) aac.StartAnim(aac.index, aac.def_walk, combat_ms, 0, 21);
            if (state == 9 && !aac.AnimMatch(aac.index, anim_spent)) aac.StartAnim(aac.index, anim_spent, combat_ms, 0, 22);
            // walking towards target
            for (i = 0; i < step; i++)
            {
                // Movement runs once per time unit, like the attack loop. Move receives the
                // player's position and rotation whatever the focus is.
                if ((state == 1 || state == 6) && !aac.amc.NearTarget(1.0f))
                    aac.amc.Move(false, p.amc.Trans, p.amc.Rot);
            }
        }

        /// <summary>
        /// Cast spells throughout state machine.
        /// </summary>
        public void CastSpells(int step)
        {
            // Tick calls this only while state is 2 and the actor is not stunned. It works in
            // three phases that share timer: start a cast, apply the spell when timer reaches
            // zero, and count timer down while the effect follows the target.
            int sind = -1;
            // control spell casting cooldowns
            for (int i = 0; i < spell_cooldown.Count; i++)
            {
                // Cooldowns drop by the frame's time units and stop at 0. A cooldown of 100 with
                // step 30 reads 70, 40, 10, then 0.
                if (spell_cooldown[i] > 0) spell_cooldown[i] -= step;
                if (spell_cooldown[i] < 0) spell_cooldown[i] = 0;
            }
            if (!casting)
            {
                for (int i = 0; i < spell_ind.Count; i++)
                {
                    // Entries pointing past the spell list are skipped. The first spell that finds
                    // a target starts the cast; the later ones wait while it runs.
                    if (!casting && spell_ind[i] < spell.Count && spell_cooldown[i] == 0)
                    {
                        // aspell is overwritten for each ready entry while no cast is running.
                        aspell = spell[spell_ind[i]];
                        starg.Clear();
                        for (int j = 0; j < ac.Count; j++)
                        {
                            // effect only on enemies
                            if (aspell.target == 0 && ac[j].cai.state < 3 && ac[j].cai.cmode != cmode &&
                                (aac.amc.Trans - ac[j].amc.Trans).Length() <= aspell.range) starg.Add(j);
                            // effect only on teammates
                            if (aspell.target == 1 && j != aac.index && ac[j].cai.state < 3 && ac[j].cai.cmode == cmode &&
                                (aac.amc.Trans - ac[j].amc.Trans).Length() <= aspell.range) starg.Add(j);
                        }
                        if (aspell.target == 3) starg.Add(aac.index);
                        // Conditions narrow the candidates. 0 keeps targets at or below 75% of
                        // hp_max and 1 at or below 50%; 2 and 3 apply the same limits to mp. 6
                        // removes every candidate when there is no focus. With hp_max 80,
                        // condition 1 keeps hp 40 but drops hp 41.
                        for (int j = 0; j < starg.Count; j++)
                        {
                            // condition - target has hp left
                            if (aspell.condition == 0 && ac[starg[j]].cai.hp > (ac[starg[j]].cai.hp_max * 0.75))
                            {
                                starg.RemoveAt(j);
                                j--;
                            }
                            else if (aspell.condition == 1 && ac[starg[j]].cai.hp > (ac[starg[j]].cai.hp_max * 0.5))
                            {
                                starg.RemoveAt(j);
                                j--;
                            }
                            // condition - target has mana left
                            else if (aspell.condition == 2 && ac[starg[j]].cai.mp > (ac[starg[j]].cai.mp_max * 0.75))
                            {
                                starg.RemoveAt(j);
                                j--;
                            }
                            else if (aspell.condition == 3 && ac[starg[j]].cai.mp > (ac[starg[j]].cai.mp_max * 0.5))
                            {
                                starg.RemoveAt(j);
                                j--;
                            }
                            // condition - has target
                            else if (aspell.condition == 6 && focus == -1)
                            {
                                starg.RemoveAt(j);
                                j--;
                            }
                        }
                        sind = -1;
                        // One remaining candidate is picked at random. It becomes the focus, which
                        // the effect position, the repeats and the script targets then follow.
                        if (starg.Count > 0) sind = starg[ra1.Next(starg.Count)];
                        if (sind != -1)
                        {
                            spelleffect_ind = p.AddSpellEffect(device, ac[sind].amc.Trans, aspell.model, aspell.anim, uresp_dir, sind);
                            focus = sind;
                            casting = true;
                            // Timer now counts down the casting time.
                            timer = aspell.casting_time;
                            aac.StartAnim(aac.index, anim_cast[aspell.cast_anim], combat_ms, 0, 0);
                            spell_repeat = aspell.repeat_nmr;
                            if (focus >= 0) spell_targ = ac[focus].amc.Trans;
                            if (focus == -2) spell_targ = p.amc.Trans;
                        }
                    }
                }
            }
            // apply spell effect to target
            if (casting && timer <= 0 && state < 3)
            {
                // Scripts that change hp or mp or apply a stun are pointed at the current focus
                // before they run. The scripts run only when the focus is negative or an actor
                // below state 3.
                for (int j = 0; j < aspell.script.Count; j++)
                {
                    if (aspell.script[j].str == "combat" && aspell.script[j].op == "hp+") aspell.script[j].ind = focus;
                    if (aspell.script[j].str == "combat" && aspell.script[j].op == "mp+") aspell.script[j].ind = focus;
                    if (aspell.script[j].str == "combat" && aspell.script[j].op == "stun") aspell.script[j].ind = focus;
                }
                if (focus < 0 || ac[focus].cai.state < 3) aac.ApplyScripts(aspell.script, -1);
                // After the last application, every spell_ind entry naming this spell gets its
                // cooldown, the effect is disabled and the actor returns to peaceful. Example:
                // repeat_nmr 3 with casting_time 60 applies the spell three times about 60 units
                // apart, then starts the cooldown.
                if (spell_repeat <= 1)
                {
                    for (int i = 0; i < spell_ind.Count; i++)
                    {
                        if (spell_ind[i] == aspell.sindex)
                            spell_cooldown[i] = aspell.cooldown;
                    }
                    if (spelleffect_ind != -1) p.proj[spelleffect_ind].Disable(2);
                    casting = false;
                    focus = -1;
                    SetState(0);
                }
                else
                {
                    spell_repeat--;
                    timer = aspell.casting_time;
                }
            }
            // update spell effect position
            if (casting && timer > 0)
            {
                // While the cast runs, the effect and spell_targ track the target.
                timer -= step;
                if (spelleffect_ind != -1 && focus >= 0)
                {
                    p.proj[spelleffect_ind].Reposition(ac[focus].amc.Trans);
                    spell_targ = ac[focus].amc.Trans;
                }
                if (spelleffect_ind != -1 && focus == -2)
                {
                    p.proj[spelleffect_ind].Reposition(p.amc.Trans);
                    spell_targ = p.amc.Trans;
                }
            }
        }

        /// <summary>
        /// Applies spell effect to all actors and player in the area.
        /// </summary>
        public void AreaEffect(ScriptInfo script)
        {
            // One amount is rolled for everyone hit: val up to val2 - 1, or exactly val when the
            // two are equal. op area_heal heals and any other op damages. Living combat-channel
            // actors within script.ind of spell_targ are damaged if their mode differs from the
            // caster's and healed if it matches. The player is damaged only by a mode 0 caster and
            // healed only by a mode 1 caster.
            int dmg = script.val + ra1.Next(script.val2 - script.val);
            int t = 0;
            if (script.op == "area_heal") t = 1;
            for (int i = 0; i < ac.Count; i++)
            {
                if (ac[i].occupied == (int)ChannelLocks.COMBAT && ac[i].cai.state < 3)
                {
                    if (t == 0 && ac[i].cai.cmode != cmode && (ac[i].amc.Trans - spell_targ).Length() <= script.ind && ac[i].cai.state < 3)
                        ac[i].cai.hp -= dmg;
                    if (t == 1 && ac[i].cai.cmode == cmode && (ac[i].amc.Trans - spell_targ).Length() <= script.ind && ac[i].cai.state < 3)
                        ac[i].cai.hp += dmg;
                }
            }
            if (t == 0 && cmode == 0 && (p.amc.Trans - spell_targ).Length() <= script.ind) p.cai.HP -= dmg;
            if (t == 1 && cmode == 1 && (p.amc.Trans - spell_targ).Length() <= script.ind) p.cai.HP += dmg;
        }

        /// <summary>
        /// Sets combat state.
        /// </summary>
        public void SetState(int new_state)
        {
            // In state 3 or above, a request for a state below 3 is ignored, while moves among the
            // higher states are allowed. EndCombat and EndPlayerScene assign state directly to
            // leave those states.
            bool go = true;
            if (state >= 3 && new_state < 3) go = false;
            if (go) state = new_state;
        }

        public void Stun(int time)
        {
            // Actors in state 3 or above ignore stuns. Interrupting a cast disables its effect and
            // starts the spell's cooldown as if the cast had finished, and timer 0 restarts the
            // attack cadence.
            if (state < 3)
            {
                stun = time;
                aac.StartAnim(aac.index, anim_stun, combat_ms, 0, 0);
                if (casting)
                {
                    if (spelleffect_ind != -1) p.proj[spelleffect_ind].Disable(3);
                    casting = false;
                    for (int i = 0; i < spell_ind.Count; i++)
                    {
                        if (spell_ind[i] == aspell.sindex)
                            spell_cooldown[i] = aspell.cooldown;
                    }
                    timer = 0;
                }
            }
        }

        /// <summary>
        /// Moves actor near player.
        /// </summary>
        public void GetCloseToP()
        {
            // The actor teleports when it is more than 80 units away or in no room (InRoom returns
            // -1). It lands at a random offset of -4 to 4 on X and Y around the player, since
            // Next(9) gives 0 to 8. Attackers focused on this actor drop it and go peaceful.
            if ((aac.amc.Trans - p.amc.Trans).Length() > 80.0f || aac.amc.InRoom() == -1)
            {
                aac.amc.SetPosition(p.amc.Trans + new Vector3((float)(ra1.Next(9) - 4), (float)(ra1.Next(9) - 4), 0.0f), 20);
                SetState(0);
                focus = -1;
                for (int i = 0; i < ac.Count; i++)
                {
                    if (ac[i].cai.focus == aac.index)
                    {
                        ac[i].cai.focus = -1;
                        ac[i].cai.SetState(0);
                    }
                }
            }
        }

        /// <summary>
        /// Sets focus to target and reserves a follow position near it.
        /// </summary>
        public void Refocus(int focus, int range_type)
        {
            // Changing focus first releases the old slot, because RemoveFollowPosition reads the
            // old focus and then clears it. It then sets the new focus and reserves a slot on it.
            // Refocusing the same target keeps the current slot.
            if (this.focus != focus)
            {
                RemoveFollowPosition(4);
                this.focus = focus;
                ReserveFollowPosition(range_type);
            }
        }

        /// <summary>
        /// Determines if target is within certain range type and modifier.
        /// </summary>
        public bool InRange(Vector3 target, int range_type, float range_mod)
        {
            // Range type 0 uses range and type 1 uses engage_dist, each scaled by range_mod; other
            // types return false. Example: engage_dist 20 with mod 0.7 accepts up to 14 units.
            bool ret = false;
            if (range_type == 0) ret = (aac.amc.Trans - target).Length() <= range * range_mod;
            if (range_type == 1) ret = (aac.amc.Trans - target).Length() <= engage_dist * range_mod;
            return ret;
        }

        /// <summary>
        /// Determines if this instance can go to combat mode 2.
        /// </summary>
        public bool CombatStart()
        {
            // engage_mod is 1.0, or 0.4 across rooms, plus 0.3 while the player is in combat and
            // attacking. The reach is therefore 0.4, 0.7, 1.0 or 1.3 times engage_dist. Mode 0
            // actors also start when a combat-channel actor of mode 1 or 2 is that close.
            float engage_mod = 1.0f;
            if (aac.amc.InRoom() != p.amc.InRoom()) engage_mod = 0.4f;
            if (p.in_combat && p.cai.state == 2) engage_mod += 0.3f;
            bool ret = InRange(p.amc.Trans, 1, engage_mod);
            if (cmode == 0)
            {
                for (int i = 0; i < ac.Count; i++)
                {
                    if (ac[i].occupied == (int)ChannelLocks.COMBAT && (ac[i].cai.cmode == 1 || ac[i].cai.cmode == 2) && InRange(ac[i].amc.Trans, 1, engage_mod))
                        ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Removes followpos reservation if exists.
        /// </summary>
        public void RemoveFollowPosition(int src)
        {
            // The slot lives in the fp list of whatever focus names. Other actors with the same
            // focus and a higher slot index shift down by one to match the removal; with slots 0,
            // 1 and 2, removing slot 1 moves the holder of 2 to 1. follow_ind and focus are
            // cleared whether or not a slot was held.
            if (follow_ind != -1 && focus == -2 && follow_ind < p.amc.fp.Count)
            {
                for (int i = 0; i < ac.Count; i++)
                {
                    if (ac[i].cai.follow_ind > follow_ind && ac[i].cai.focus == focus)
                        ac[i].cai.follow_ind--;
                }
                p.amc.fp.RemoveAt(follow_ind);
            }
            if (follow_ind != -1 && focus >= 0)
            {
                for (int i = 0; i < ac.Count; i++)
                {
                    if (ac[i].cai.follow_ind > follow_ind && ac[i].cai.focus == focus)
                        ac[i].cai.follow_ind--;
                }
                if (follow_ind < ac[focus].amc.fp.Count)
                    ac[focus].amc.fp.RemoveAt(follow_ind);
            }
            follow_ind = -1;
            focus = -1;
        }

        /// <summary>
        /// Reserves new follow position.
        /// </summary>
        public void ReserveFollowPosition(int range_type)
        {
            // Range type 1 asks for 8 to 12 units, using integer division of Next(50) by 10, and
            // turns the angle by -1.0 to 0.9 radians. Any other type asks for range - 0.5.
            // GetFreeFP also receives the angle from the target to this actor. With no focus
            // nothing is reserved, and follow_ind is left as it is.
            Random ra = new Random();
            float rot = 0.0f;
            float nrange = range - 0.5f;
            if (range_type == 1)
            {
                nrange = 8 + ra.Next(50) / 10;
                rot += ((float)ra.Next(20) / 10 - 1.0f);
            }
            if (focus == -2)
            {
                rot += (float)(Math.Atan2((double)(aac.amc.Trans.Y - p.amc.Trans.Y), (double)(aac.amc.Trans.X - p.amc.Trans.X)));
                follow_ind = p.amc.GetFreeFP(aac.index, nrange, rot);
            }
            if (focus >= 0)
            {
                rot += (float)(Math.Atan2((double)(aac.amc.Trans.Y - famc.Trans.Y), (double)(aac.amc.Trans.X - famc.Trans.X)));
                follow_ind = famc.GetFreeFP(aac.index, nrange, rot);
            }
        }

        /// <summary>
        /// When NPC is broken, try to find player or NPC to enter scene with.
        /// </summary>
        public void CheckBrokenAction()
        {
            // Collects spots of anim_type 1 that have no player role. Each role naming an actor of
            // another clone_org must be filled by a living mode 1 combat-channel actor that shares
            // that actor's clone_of and is within its own engage_dist of this actor. The last such
            // actor in ac is stored in ac_ind, and a spot with an unfilled role is dropped.
            List<int> sp = new List<int>();
            bool add;
            int ind, spi;
            for (int i = 0; i < aac.spot2.Count; i++)
            {
                if (aac.spot2[i].anim_type == 1)
                {
                    add = true;
                    for (int j = 0; j < aac.spot2[i].actor.Count; j++)
                    {
                        if (aac.spot2[i].actor[j].ac_ind == -2) add = false;
                        if (add && aac.spot2[i].actor[j].ac_org > -1 && ac[aac.spot2[i].actor[j].ac_org].clone_org != aac.clone_org)
                        {
                            ind = -1;
                            for (int k = 0; k < ac.Count; k++)
                            {
                                if (ac[k].clone_of == ac[aac.spot2[i].actor[j].ac_org].clone_of && ac[k].occupied == (int)ChannelLocks.COMBAT && ac[k].cai.cmode == 1 && ac[k].cai.state < 3
                                    && ac[k].cai.InRange(aac.amc.Trans, 1, 1.0f))
                                    ind = k;
                            }
                            if (ind == -1) add = false;
                            else aac.spot2[i].actor[j].ac_ind = ind;
                        }
                    }
                    if (add) sp.Add(i);
                }
            }
            // A random candidate spot plays out. This actor's role enters state 7 and starts the
            // spot index as its animation. Other roles walk in through state 6 with this actor as
            // focus, and the player gains each partner's com_p.
            if (sp.Count > 0)
            {
                spi = sp[ra1.Next(sp.Count)];
                for (int i = 0; i < aac.spot2[spi].actor.Count; i++)
                {
                    if (aac.spot2[spi].actor[i].ac_org == aac.index)
                    {
                        SetState(7);
                        if (focus == -2) focus = -1;
                        aac.StartAnim(aac.index, spi, -1, 0, 0);
                        anim_scn_spot = -1;
                    }
                    else if (aac.spot2[spi].actor[i].ac_org > -1)
                    {
                        ind = aac.spot2[spi].actor[i].ac_ind;
                        ac[ind].cai.SetState(6);
                        ac[ind].cai.focus = aac.index;
                        ac[ind].cai.anim_scn_spot = spi;
                        p.cai.com_p += ac[ind].cai.com_p;
                    }
                }
            }
        }

        /// <summary>
        /// Searches for player available scene spots, finds NPC who can enter that scene and executes it.
        /// </summary>
        public void CheckPlayerAction()
        {
            // Works like CheckBrokenAction, but over every spot and keeping only spots that have a
            // player role (ac_ind -2). Roles are matched through ac_ind rather than ac_org, and
            // roles that already name this actor are not resolved again.
            List<int> sp = new List<int>();
            bool add, player;
            int ind, spi;
            for (int i = 0; i < aac.spot2.Count; i++)
            {
                add = true;
                player = false;
                for (int j = 0; j < aac.spot2[i].actor.Count; j++)
                {
                    if (aac.spot2[i].actor[j].ac_ind == -2) player = true;
                    if (aac.spot2[i].actor[j].ac_ind > -1 && aac.spot2[i].actor[j].ac_ind != aac.index)
                    {
                        ind = -1;
                        for (int k = 0; k < ac.Count; k++)
                        {
                            if (ac[k].clone_of == ac[aac.spot2[i].actor[j].ac_ind].clone_of && ac[k].occupied == (int)ChannelLocks.COMBAT && ac[k].cai.cmode == 1
                                && ac[k].cai.state < 3 && ac[k].cai.InRange(aac.amc.Trans, 1, 1.0f))
                                ind = k;
                        }
                        if (ind == -1) add = false;
                        else aac.spot2[i].actor[j].ac_ind = ind;
                    }
                }
                if (player == false) add = false;
                if (add) sp.Add(i);
            }
            if (sp.Count > 0)
            {
                spi = sp[ra1.Next(sp.Count)];
                for (int i = 0; i < aac.spot2[spi].actor.Count; i++)
                {
                    if (aac.spot2[spi].actor[i].ac_ind == aac.index)
                    {
                        SetState(8);
                        aac.StartAnim(aac.index, spi, -1, 0, 0);
                        anim_scn_spot = -1;
                        // This actor holds the scene for 20 * 60 = 1200 time units, counted down
                        // in state 8.
                        timer = 20 * 60;
                    }
                    else if (aac.spot2[spi].actor[i].ac_ind > -1)
                    {
                        ind = aac.spot2[spi].actor[i].ac_ind;
                        ac[ind].cai.SetState(6);
                        ac[ind].cai.focus = aac.index;
                        ac[ind].cai.anim_scn_spot = spi;
                    }
                    if (aac.spot2[spi].actor[i].ac_ind == -2)
                    {
                        // The player is put in state 3 directly, made busy and uninterruptable,
                        // and sent to this actor's position. EndPlayerScene undoes these changes.
                        p.cai.state = 3;
                        p.amc.moving = true;
                        p.occupied = 0;
                        p.interruptable = false;
                        p.cai.focus = aac.index;
                        p.cai.anim_scn_spot = spi;
                        p.amc.mov_targ = aac.amc.Trans;
                        p.amc.fin_targ = aac.amc.Trans;
                    }
                }
            }
        }

        public void EndCombat()
        {
            // The cmode guard makes a second call do nothing. State is assigned directly because
            // SetState refuses to leave state 3. Clearing this actor's fp list drops every slot
            // other actors reserved on it. hp and mp are refilled, and the actor is deactivated.
            if (cmode != -1)
            {
                state = 0;
                follow_ind = -1;
                aac.amc.fp.Clear();
                cmode = -1;
                aac.occupied = -1;
                focus = -1;
                break_ready = false;
                hp = hp_max;
                mp = mp_max;
                aac.cit_ind = -1;
                aac.asch = -1;
                aac.active = false;
            }
        }

        public void EndPlayerScene()
        {
            // The player's state is assigned directly because SetState would not leave state 3.
            // Partners focused on this actor return to peaceful, and this actor becomes spent.
            p.cai.state = 0;
            p.occupied = -1;
            p.interruptable = true;
            p.cai.focus = -1;
            p.StartAnim(-2, p.def_stand, p.def_clothes, 0, 15);
            for (int i = 0; i < ac.Count; i++)
            {
                if (ac[i].cai.focus == aac.index)
                {
                    ac[i].cai.SetState(0);
                    ac[i].cai.focus = -1;
                }
            }
            SetState(9);
            focus = -1;
        }

        /// <summary>
        /// Writes data to game progress file.
        /// </summary>
        public void SaveProgress(System.IO.BinaryWriter w)
        {
            // The field order here must match LoadProgress exactly. The trailing five zeros and
            // three false values are placeholders that LoadProgress reads and discards.
            w.Write(cmode);
            w.Write(state);
            w.Write(hp);
            w.Write(focus);
            w.Write(follow_ind);
            w.Write(break_ready);
            w.Write(anim_scn_spot);
            w.Write(level);
            w.Write(casting);
            w.Write(mp);
            w.Write(stun);
            w.Write(spell_cooldown.Count);
            // Cooldowns are preceded by their count so the reader knows how many to consume.
            for (int i = 0; i < spell_cooldown.Count; i++) w.Write(spell_cooldown[i]);
            w.Write(spell_targ.X);
            w.Write(spell_targ.Y);
            w.Write(spell_targ.Z);
            w.Write(exp);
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
        /// Read data from game progress file.
        /// </summary>
        public void LoadProgress(System.IO.BinaryReader r)
        {
            cmode = r.ReadInt32();
            state = r.ReadInt32();
            hp = r.ReadInt32();
            focus = r.ReadInt32();
            follow_ind = r.ReadInt32();
            break_ready = r.ReadBoolean();
            anim_scn_spot = r.ReadInt32();
            level = r.ReadInt32();
            casting = r.ReadBoolean();
            mp = r.ReadInt32();
            stun = r.ReadInt32();
            // Saved cooldowns beyond the current list are read and discarded. If fewer were saved,
            // the remaining entries keep their values.
            int cc = r.ReadInt32();
            for (int i = 0; i < cc; i++)
            {
                if (i < spell_cooldown.Count) spell_cooldown[i] = r.ReadInt32();
                else r.ReadInt32();
            }
            spell_targ = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            exp = r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadBoolean();
            r.ReadBoolean();
            r.ReadBoolean();
            // Runs last so the stats derived from level are rebuilt from org_val for the restored
            // level.
            SetLevel(level);
        }

        /// <summary>
        /// Loads actor combat settings from file.
        /// </summary>
        public void Load(System.IO.BinaryReader r)
        {
            // Reads the combat definition in a fixed layout. Reads whose results are not stored
            // skip values so the stream stays in position, so the order of reads must follow the
            // file layout exactly.
            diff = r.ReadInt32();
            r.ReadInt32();
            hp_max = r.ReadInt32();
            speed = r.ReadInt32();
            damage1 = r.ReadInt32();
            damage2 = r.ReadInt32();
            r.ReadInt32();
            dmg_phys_perc = r.ReadInt32();
            range = r.ReadInt32();
            engage_dist = r.ReadInt32();
            armor = r.ReadInt32();
            // The stored value is one less than the file value.
            combat_ms = r.ReadInt32() - 1;
            resist = r.ReadInt32();
            com_p = r.ReadInt32();
            mp_cost = r.ReadInt32();
            anim_attack = r.ReadInt32();
            anim_dead = r.ReadInt32();
            anim_broken = r.ReadInt32();
            anim_spent = r.ReadInt32();
            r.ReadInt32();
            anim_cast[0] = r.ReadInt32();
            anim_cast[1] = r.ReadInt32();
            anim_cast[2] = r.ReadInt32();
            anim_stun = r.ReadInt32();
            hud_pos = r.ReadInt32();
            hud_icon = r.ReadString();
            mp_max = r.ReadInt32();
            // mp starts full.
            mp = mp_max;
            duel_eq_cat = r.ReadInt32();
            duel_comb_stat = r.ReadInt32();
            int c = r.ReadInt32();
            sound_attack.Clear();
            for (int i = 0; i < c; i++) sound_attack.Add(r.ReadString());
            c = r.ReadInt32();
            sound_dead.Clear();
            for (int i = 0; i < c; i++) sound_dead.Add(r.ReadString());
            c = r.ReadInt32();
            sound_broken.Clear();
            for (int i = 0; i < c; i++) sound_broken.Add(r.ReadString());
            c = r.ReadInt32();
            spell_ind.Clear();
            spell_lr.Clear();
            // Each spell entry appends a zero cooldown, so each of these spells starts ready.
            for (int i = 0; i < c; i++)
            {
                spell_ind.Add(r.ReadInt32());
                spell_lr.Add(r.ReadInt32());
                spell_cooldown.Add(0);
            }
            r.ReadSingle();
            ddelay = r.ReadInt32();
            desch = r.ReadString();
            r.ReadInt32();
            r.ReadSingle();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadSingle();
            r.ReadInt32();
            r.ReadBoolean();
            r.ReadBoolean();
            r.ReadBoolean();
            can_break = r.ReadInt32();
            rank = r.ReadInt32();
            proj_joint = r.ReadInt32();
            proj_model = r.ReadString();
            proj_anim = r.ReadString();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadString(); // addon - deprecated
            r.ReadString(); // folder - deprecated
            r.ReadString(); // sound - deprecated
            c = r.ReadInt32();
            lvlup.Clear();
            for (int i = 0; i < c; i++) lvlup.Add(new LevelUpInfo(r));

            // Base stats are captured after hp is set to full, so SetLevel can rebuild from them.
            hp = hp_max;
            org_val.hp = hp;
            org_val.dmg = damage1;
            org_val.dmg2 = damage2;
            org_val.armor = armor;
            org_val.resist = resist;
            org_val.range = range;
        }

        /// <summary>
        /// Adds acquired experience points and raises level if conditions met.
        /// </summary>
        public void AddExp(int nmr)
        {
            // The level is the last lvlup index, in list order, whose exp_tr has been reached,
            // with 0 as the floor. Example: thresholds 0, 100 and 250 with exp 120 give level 1.
            // SetLevel then also refills hp.
            int rlvl = 0;
            exp += nmr;
            for (int i = 0; i < lvlup.Count; i++)
            {
                if (exp >= lvlup[i].exp_tr)
                    rlvl = i;
            }
            SetLevel(rlvl);
        }

        public void SetLevel(int lvl)
        {
            // Rebuilds from the base values and adds bonuses 0 through lvl, so level 0 already
            // includes lvlup[0]; levels past the list add only the entries that exist. Both damage
            // bounds rise by the same dmg. Example: base hp 100 with hp bonuses 0, 20 and 30 gives
            // 150 at level 2, and hp is set to that maximum.
            level = lvl;
            hp = org_val.hp;
            hp_max = hp;
            damage1 = org_val.dmg;
            damage2 = org_val.dmg2;
            armor = org_val.armor;
            resist = org_val.resist;
            range = org_val.range;
            for (int i = 0; i <= lvl; i++)
            {
                if (i < lvlup.Count)
                {
                    hp += lvlup[i].hp;
                    hp_max = hp;
                    damage1 += lvlup[i].dmg;
                    damage2 += lvlup[i].dmg;
                    armor += lvlup[i].armor;
                    resist += lvlup[i].resist;
                    range += lvlup[i].range;
                }
            }
        }

        /// <summary>
        /// Returns movecontrol of focus target, or player if focus is player.
        /// </summary>
        public ActorMoveControl famc
        {
            // Any negative focus, including -1 for no target, resolves to the player's move
            // control.
            get
            {
                if (focus >= 0)
                    return ac[focus].amc;
                else
                    return p.amc;
            }
        }
    }
}
