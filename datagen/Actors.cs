using System.Collections.Generic;
using System.IO;
using RPGView;

namespace DataGen
{
    // A character (type 0, <scen>\actors\act###.dat) or an object (type 1, <scen>\components\icomp####.dat)
    // as ActorInfo.LoadData reads it. The lists hold the game's own records; the helper methods fill them
    // with values that load and run safely and return the new entry's index, for cross-references.
    class ActorSpec
    {
        public int index = -1;              // place in the scene's actor list, set by WriteActors
        public string name = "";
        public int type;                    // 0 character, 1 object; the loader takes the type from the file
        public int pdef = -1;               // objects: pdef1 of the map components they belong to (bc_pdef)
        public string notes = "";
        public int gender;
        public int body_type;
        public bool draw_last;
        public string inv_img = "";
        public int pick = 2;                // objects: how far off the mouse ray they are picked (dat id 0)

        // The one variant, va[0].
        public string model = "";           // model_file, under <univ>\models\ (characters only)
        public string com_title = "";       // name shown as speaker
        public string descr = "";
        public string relation = "";
        public int copies;                  // 0: one actor with its own day schedule; n >= 1: a clone group of n,
                                            // which DaySchedule skips for characters (clone_of = own index)
        public bool port_show;              // portrait view of the conversation display
        public string port_name = "", port_image = "", port_text = "";

        public List<AnimationInfo> spots = new List<AnimationInfo>();        // spot2 (characters only)
        public List<ScheduleInfo> schedules = new List<ScheduleInfo>();      // aai.sch
        public List<ConversationInfo> conversations = new List<ConversationInfo>();   // aai.con
        public List<InteractionInfo> replies = new List<InteractionInfo>(); // aai.ite
        public List<AcEventInfo> events = new List<AcEventInfo>();           // aai.eve
        public List<ActorFlag> flags = new List<ActorFlag>();                // pers.af
        public List<int> sic_ind = new List<int>();     // item slots: item category (p.item.ic index) ...
        public List<int> scat_ind = new List<int>();    // ... and slot category, pairwise
        public List<TalentInfo> talents = new List<TalentInfo>();
        public List<TopicInfo> topics = new List<TopicInfo>();
        public CombatSpec combat = new CombatSpec();
        public List<ScriptInfo> start_script = new List<ScriptInfo>();     // aai.start_script
        public List<StatInfo> stats = new List<StatInfo>();                  // pers.si

        // A spot file under <univ>\anims\ and, a slot each, the ac index of the actor playing it (-1 none).
        // A character's own index (its place in the scene's actor list: act files in number order, from 0)
        // must fill one slot of each spot it plays, or StartAnim reads ac[-1]. Spot 0 is the standing and
        // spot 1 the walking animation (def_stand, def_walk). Objects' spots are not loaded.
        public int Spot(string file, int spot_type, params int[] actors)
        {
            AnimationInfo s = new AnimationInfo { name = Path.GetFileNameWithoutExtension(file), file = file, type = spot_type };
            foreach (int ac_ind in actors)
                s.actor.Add(new AnimInfoItem { ac_ind = ac_ind });
            spots.Add(s);
            return spots.Count - 1;
        }

        // A daily entry (trigger 0) at hour:minute, on every day. comp is the pdef1 of the map component
        // to go to (-1 stay in the current one, -2 stay where the actor is), spot/phase what it plays
        // there, conv the conversation offered while it runs (-1 none).
        public int Schedule(string name, int hour, int minute, int comp = -2, int spot = -1, int phase = 0,
            int conv = -1, params ScriptInfo[] start)
        {
            ScheduleInfo s = new ScheduleInfo { name = name, gal_name = name, comp = comp, time_hour = hour, time_min = minute };
            for (int d = 0; d < 7; d++)
                s.day_prob[d] = 100;
            if (spot >= 0)
                s.anim.Add(new AnimItem(spot, phase));
            if (conv >= 0)
                s.conv_ind.Add(new ProbListItem(conv));
            s.start_script.AddRange(start);
            schedules.Add(s);
            return schedules.Count - 1;
        }

        // A conversation spoken by the actor itself (speaker -1): one line, then the replies offered.
        public int Conversation(string name, string text, params int[] reply)
        {
            ConversationInfo c = new ConversationInfo { name = name, speaker = -1 };
            c.ct.Add(new ComText(text));
            c.inter.AddRange(reply);
            conversations.Add(c);
            return conversations.Count - 1;
        }

        // A reply of the player: it runs its scripts, then continues with conversation next (start_type 1)
        // or, with next -1, ends the conversation.
        public int Reply(string text, int next = -1, params ScriptInfo[] script)
        {
            InteractionInfo r = new InteractionInfo { name = text, text = text };
            if (next >= 0)
            {
                r.start_type = 1;
                r.start_itm.Add(new ProbListItem(next));
            }
            else
                r.start_type = 3;
            r.script.AddRange(script);
            replies.Add(r);
            return replies.Count - 1;
        }

        public int Stat(string name, string disp_name, int val, int min = 0, int max = 100)
        {
            StatInfo s = new StatInfo(name, val, min, max) { name = name, disp_name = disp_name, start_val = val };
            stats.Add(s);
            return stats.Count - 1;
        }

        public void Slot(int item_cat, int slot_cat)
        {
            sic_ind.Add(item_cat);
            scat_ind.Add(slot_cat);
        }

        public static ScriptInfo Script(string str, string op, int ind = 0, int val = 0, int val2 = 0, string spom = "")
        {
            return new ScriptInfo(str, op, ind, val, val2) { spom = spom };
        }
    }

    // CombatAI.Load's settings. Nothing here makes an actor hostile: cai.cmode is not stored and starts
    // at -1 (peaceful); only scripts ("combat" ops, a schedule's "combat enemy") change it.
    class CombatSpec
    {
        public int diff;
        public int hp = 10;
        public int speed = 10;
        public int damage1 = 1, damage2 = 2;
        public int dmg_phys_perc = 100;
        public int range = 1;
        public int engage_dist = 5;
        public int armor, resist;
        public int combat_ms = -1;          // -1: the default clothes
        public int com_p, mp_cost, mp_max;
        public int anim_attack, anim_dead, anim_broken, anim_spent, anim_stun;   // spot indices
        public int[] anim_cast = new int[3];
        public int hud_pos;                 // summon slot, 0..9
        public string hud_icon = "";
        public int duel_eq_cat = -1, duel_comb_stat = -1;
        public int death_delay = 100;
        public string desch = "";
        public int can_break, rank;
        public int proj_joint = -1;
        public string proj_model = "", proj_anim = "";
        public List<LevelUpInfo> lvlup = new List<LevelUpInfo>();
    }

    static partial class Program
    {
        // A spot slot played by the actor itself.
        public const int SELF = -100;

        // Actors of every part of the sample game, written together so that each knows its index.
        static List<KeyValuePair<string, ActorSpec>> actors = new List<KeyValuePair<string, ActorSpec>>();
        static List<KeyValuePair<ScriptInfo, ActorSpec>> refs = new List<KeyValuePair<ScriptInfo, ActorSpec>>();
        static List<KeyValuePair<ScriptInfo, ActorSpec>> val_refs = new List<KeyValuePair<ScriptInfo, ActorSpec>>();

        static ActorSpec AddActor(string path, ActorSpec a)
        {
            actors.Add(new KeyValuePair<string, ActorSpec>(path, a));
            return a;
        }

        // s.ind becomes the index of target.
        static ScriptInfo Ref(ScriptInfo s, ActorSpec target)
        {
            refs.Add(new KeyValuePair<ScriptInfo, ActorSpec>(s, target));
            return s;
        }

        // s.val becomes the index of target (scripts that take an actor in val, e.g. "combat unlock_summon").
        static ScriptInfo RefVal(ScriptInfo s, ActorSpec target)
        {
            val_refs.Add(new KeyValuePair<ScriptInfo, ActorSpec>(s, target));
            return s;
        }

        static int Kind(string path)
        {
            return path.Contains("icomp") ? 1 : path.Contains("dgcomp") ? 2 : 0;
        }

        // In Scene.InitData's order: act files by number, then icomp, then dgcomp files (each actor has
        // one variant and no copies, so each file is one actor; copies of characters come after all files).
        static void WriteActors()
        {
            List<KeyValuePair<string, ActorSpec>> order = new List<KeyValuePair<string, ActorSpec>>(actors);
            order.Sort((x, y) => Kind(x.Key) != Kind(y.Key) ? Kind(x.Key) - Kind(y.Key) : string.CompareOrdinal(x.Key, y.Key));
            for (int i = 0; i < order.Count; i++)
            {
                order[i].Value.index = i;
                // Characters are numbered by their index, so a file's number is its place in the list.
                if (Kind(order[i].Key) == 0)
                    order[i] = new KeyValuePair<string, ActorSpec>(string.Format(@"univ\scen\actors\act{0:000}.dat", i), order[i].Value);
            }
            foreach (KeyValuePair<ScriptInfo, ActorSpec> r in refs)
                r.Key.ind = r.Value.index;
            foreach (KeyValuePair<ScriptInfo, ActorSpec> r in val_refs)
                r.Key.val = r.Value.index;
            foreach (KeyValuePair<string, ActorSpec> a in order)
            {
                foreach (AnimationInfo sp in a.Value.spots)
                    foreach (AnimInfoItem it in sp.actor)
                        if (it.ac_ind == SELF) it.ac_ind = a.Value.index;
                WriteActor(a.Key, a.Value);
            }
        }

        // Writes an actor file, given with backslashes relative to the game folder.
        static void WriteActor(string path, ActorSpec a)
        {
            using (BinaryWriter w = Bin(path))
            {
                w.Write(a.name);
                Strs(w, "", "", "", "", "");
                w.Write(a.notes);
                Ints(w, a.gender, a.type, a.pdef);
                w.Write(a.draw_last);
                w.Write(a.inv_img);
                w.Write(1);                                 // dat pairs: id 0, the pick radius
                Ints(w, 0, a.pick);
                w.Write(a.body_type);

                w.Write(1);
                new Variant
                {
                    relation = a.relation, model_file = a.model, com_title = a.com_title, descr = a.descr,
                    copies_nmr = a.copies, port_show = a.port_show, port_name = a.port_name,
                    port_image = a.port_image, port_text = a.port_text
                }.Save(w);

                w.Write(a.spots.Count);
                foreach (AnimationInfo s in a.spots)
                    WriteSpot(w, s);
                Ints(w, 0, 0);                              // two retired animation lists

                // ActorAI.LoadData
                w.Write(a.schedules.Count);
                foreach (ScheduleInfo s in a.schedules)
                    WriteSchedule(w, s);
                w.Write(a.conversations.Count);
                foreach (ConversationInfo c in a.conversations)
                    WriteConversation(w, c);
                w.Write(a.replies.Count);
                foreach (InteractionInfo r in a.replies)
                    r.Save(w);
                w.Write(a.events.Count);
                foreach (AcEventInfo e in a.events)
                    e.Save(w);

                w.Write(a.flags.Count);
                foreach (ActorFlag f in a.flags)
                    f.Save(w);
                w.Write(a.sic_ind.Count);
                for (int i = 0; i < a.sic_ind.Count; i++)
                    Ints(w, a.sic_ind[i], a.scat_ind[i]);
                w.Write(a.talents.Count);
                foreach (TalentInfo t in a.talents)
                    t.Save(w);
                w.Write(a.topics.Count);
                foreach (TopicInfo t in a.topics)
                    t.Save(w);
                w.Write(0);

                WriteCombat(w, a.combat);
                w.Write(0);
                Strs(w, "", "", "");
                w.Write(false);
                Ints(w, 0, 0, 0);
                w.Write("");
                w.Write(false);

                w.Write(a.start_script.Count);
                foreach (ScriptInfo s in a.start_script)
                    s.Save(w);
                w.Write(a.stats.Count);
                foreach (StatInfo s in a.stats)
                    WriteStat(w, s);
                Ints(w, 0, 0, 0, 0, 0, 0);
                w.Write(false);
                w.Write(false);
                w.Write(false);
                Strs(w, "", "", "");
            }
        }

        // AnimationInfo(BinaryReader) and AnimInfoItem.Load.
        static void WriteSpot(BinaryWriter w, AnimationInfo s)
        {
            w.Write(s.name);
            w.Write(s.file);
            w.Write(s.duel_equip);
            w.Write(s.actor.Count);
            foreach (AnimInfoItem i in s.actor)
            {
                w.Write(i.file);
                w.Write(i.ac_ind);
                w.Write(i.modified);
                w.Write(i.role);
                Ints(w, 0, 0, 0);
            }
            w.Write(s.type);
            w.Write(0);
        }

        // ScheduleInfo.Load.
        static void WriteSchedule(BinaryWriter w, ScheduleInfo s)
        {
            Strs(w, s.name, s.gal_name);
            Ints(w, s.trigger, s.rtype, s.comp, s.comp_specific, s.last, s.next_type);
            w.Write(s.next_item.Count);
            foreach (ProbListItem n in s.next_item)
                Ints(w, n.ind, n.prob);
            WriteScripts(w, s.start_script);
            WriteScripts(w, s.end_script);
            w.Write(s.sound.Count);
            foreach (SoundInfo n in s.sound)
                n.Save(w);
            w.Write(s.conv_ind.Count);                      // indices only: the weights load as 100
            foreach (ProbListItem c in s.conv_ind)
                w.Write(c.ind);
            w.Write(s.eve_ind.Count);
            foreach (int e in s.eve_ind)
                w.Write(e);
            WriteScripts(w, s.insert_script);
            w.Write(0);
            w.Write(s.anim.Count);
            foreach (AnimItem i in s.anim)
                i.Save(w);
            Ints(w, s.prior, s.time_control, s.time_min, s.time_hour);
            Ints(w, s.day_prob);
            w.Write(s.but_info.Count);
            foreach (ButtonInfo b in s.but_info)
                b.Save(w);
            Ints(w, s.atype, s.anim_control, s.insert_order);
            Ints(w, 0, 0, 0, 0);
            w.Write(false);
            w.Write(false);
            w.Write(false);
        }

        // ConversationInfo.Load.
        static void WriteConversation(BinaryWriter w, ConversationInfo c)
        {
            w.Write(c.name);
            Ints(w, c.speaker, c.priority);
            w.Write(c.interruptable);
            Ints(w, c.spot, c.spot_item);
            w.Write(c.clear_cd);
            w.Write(c.noshow);
            w.Write(c.unique);
            w.Write(c.sspeaker);
            w.Write(c.ct.Count);
            foreach (ComText t in c.ct)
                t.Save(w);
            w.Write(c.inter.Count);
            foreach (int i in c.inter)
                w.Write(i);
            WriteScripts(w, c.script);
            w.Write(c.comp + 1);                            // stored one higher
            Ints(w, 0, 0, 0, 0, 0);
            w.Write(c.show_all);
            w.Write(false);
            w.Write(false);
        }

        // CombatAI.Load.
        static void WriteCombat(BinaryWriter w, CombatSpec c)
        {
            Ints(w, c.diff, 0, c.hp, c.speed, c.damage1, c.damage2, 0, c.dmg_phys_perc, c.range, c.engage_dist,
                c.armor, c.combat_ms + 1, c.resist, c.com_p, c.mp_cost,
                c.anim_attack, c.anim_dead, c.anim_broken, c.anim_spent, 0,
                c.anim_cast[0], c.anim_cast[1], c.anim_cast[2], c.anim_stun, c.hud_pos);
            w.Write(c.hud_icon);
            Ints(w, c.mp_max, c.duel_eq_cat, c.duel_comb_stat);
            Ints(w, 0, 0, 0, 0);                            // attack, death and broken sounds; spells
            w.Write(0f);
            w.Write(c.death_delay);
            w.Write(c.desch);
            w.Write(0);
            w.Write(0f);
            Ints(w, 0, 0);
            w.Write(0f);
            w.Write(0);
            w.Write(false);
            w.Write(false);
            w.Write(false);
            Ints(w, c.can_break, c.rank, c.proj_joint);
            Strs(w, c.proj_model, c.proj_anim);
            Ints(w, 0, 0, 0);
            Strs(w, "", "", "");                            // addon, folder, sound: deprecated
            w.Write(c.lvlup.Count);
            foreach (LevelUpInfo l in c.lvlup)
                l.Save(w);
        }

        // StatInfo(BinaryReader); StatInfo.Save is the progress format, not this one. The stat's
        // current value is stored as its start value.
        static void WriteStat(BinaryWriter w, StatInfo s)
        {
            Strs(w, s.name, s.disp_name);
            Ints(w, s.max_val, s.min_val);
            w.Write(s.Val);
            w.Write(s.cat);
            w.Write(s.descr);
            Ints(w, s.bar_r, s.bar_g, s.bar_b, s.pval1, s.pval2);
            w.Write(s.si_effect.Count);
            for (int i = 0; i < s.si_effect.Count; i++)
            {
                w.Write(s.si_effect[i]);
                w.Write(i < s.si_eff_descr.Count ? s.si_eff_descr[i] : "");
            }
            w.Write(0);
            w.Write(s.depend);
            Ints(w, 0, 0, 0);
        }

        static void WriteScripts(BinaryWriter w, List<ScriptInfo> scripts)
        {
            w.Write(scripts.Count);
            foreach (ScriptInfo s in scripts)
                s.Save(w);
        }
    }
}
