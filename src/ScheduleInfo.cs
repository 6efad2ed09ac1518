/*
 * Holds one schedule entry: timing, repeat settings, next-item and conversation links, animations,
 * sounds and start, end and insert scripts. It also holds runtime state such as timer, comp, seen
 * and the chosen sound. It is read from a binary stream, and ActorAI saves and restores its
 * runtime fields and changed scripts. Helper methods search start_script and end_script, derive
 * start and end times in minutes, and pick a weighted sound.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RPGView
{
    public class ScheduleInfo
    {        
            public string name="";
            public string gal_name = "";
            public int trigger;
            public int rtype;
            /// <summary>
            /// comp holds the current value; org_comp keeps the value Load read, which
            /// ActorAI.LoadProgress checks before restoring saved values.
            /// </summary>
            public int comp=-1;
            public int org_comp;
            public int comp_specific;
            public int next_type;
            /// <summary>
            /// last is added to the start minutes in GetEndMinutes; its default is -1.
            /// </summary>
            public int last = -1;
            public int sel_anim;
            public int sel_phase;
            public int prior;
            public int insert_order;
            public int atype;
            public int time_control;            
            public int time_min;
            public int time_hour;            
            public List<ScriptInfo> start_script = new List<ScriptInfo>();
            public List<ScriptInfo> end_script = new List<ScriptInfo>();
            public List<ScriptInfo> insert_script = new List<ScriptInfo>();
            public List<SoundInfo> sound = new List<SoundInfo>();
            public List<ProbListItem> next_item = new List<ProbListItem>();
            public List<ButtonInfo> but_info = new List<ButtonInfo>();
            public List<ProbListItem> conv_ind = new List<ProbListItem>();
            public List<int> eve_ind = new List<int>();
            public List<AnimItem> anim = new List<AnimItem>();
            public int anim_control = 0;
            public int timer;
            public int counter;
            /// <summary>
            /// Seven entries, one per day, filled in order by Load.
            /// </summary>
            public int[] day_prob = new int[7];
            /// <summary>
            /// Index into sound chosen by GetSound, or -1 for none.
            /// </summary>
            public int sch_sound = -1;

            public bool is_hidden = false;
            public bool seen = false;
            public bool script_changed = false;
            /// <summary>
            /// Stores a weighted random index instead of a file name. The selection uses the same
            /// rule as InteractionInfo.GetSound, and it leaves -1 when there are no sounds.
            /// </summary>
            public void GetSound()
            {
                sch_sound = -1;
                if (sound.Count > 0)
                {
                    Random ra1 = new Random();
                    int total = 0, x = 0;
                    for (int a = 0; a < sound.Count; a++) total += sound[a].prob;
                    total = ra1.Next(total);
                    for (int a = 0; a < sound.Count; a++)
                    {
                        if (x - 1 < total && x + sound[a].prob >= total) sch_sound = a;  
                        x += sound[a].prob;
                    }
                }
            }
            public bool FollowingSch()
            {
                if (this.name == "follow" || this.name=="following") return true;
                else return false;
            }
            /// <summary>
            /// The result depends on start_script only, so call this again after those scripts
            /// change.
            /// </summary>
            public void CheckHidden()
            {
                is_hidden = false;
                if (IsScript("actor", "hidden") != -1 || IsScript("status", "hidden") != -1) is_hidden = true;
            }
        
            /// <summary>
            /// For example, 8 hours and 30 minutes gives 510.
            /// </summary>
            public int GetStartMinutes()
            {
                return time_hour * 60 + time_min;
            }
            /// <summary>
            /// With the 8:30 start and a last of 90, this gives 600.
            /// </summary>
            public int GetEndMinutes()
            {
                return time_hour * 60 + time_min + last;
            }
            /// <summary>
            /// The getter indexes sound directly, so it needs GetSound to have chosen a valid
            /// index. With -1, List throws ArgumentOutOfRangeException.
            /// </summary>
            public SoundInfo Act_Sound
            {
                get 
                { 
                    return sound[sch_sound]; 
                }
            }
            public void Load(BinaryReader r)
            {
                name = r.ReadString();
                gal_name = r.ReadString();
                // An empty gal_name falls back to name.
                if (gal_name == "") gal_name = name;
                trigger = r.ReadInt32();
                rtype = r.ReadInt32();
                comp = r.ReadInt32();
                org_comp = comp;
                comp_specific = r.ReadInt32();
                last = r.ReadInt32();
                next_type = r.ReadInt32();
                int cc = r.ReadInt32();
                next_item.Clear();
                // Each next item is stored as an index followed by its probability.
                for (int a = 0; a < cc; a++) { next_item.Add(new ProbListItem()); next_item[a].ind = r.ReadInt32(); next_item[a].prob = r.ReadInt32(); }
                cc = r.ReadInt32();
                start_script.Clear();
                for (int a = 0; a < cc; a++) { start_script.Add(new ScriptInfo()); start_script[a].Load(r); }
                cc = r.ReadInt32();
                end_script.Clear();
                for (int a = 0; a < cc; a++) { end_script.Add(new ScriptInfo()); end_script[a].Load(r); }
                cc = r.ReadInt32();
                sound.Clear();
                for (int a = 0; a < cc; a++) { sound.Add(new SoundInfo()); sound[a].Load(r); }
                cc = r.ReadInt32();
                conv_ind.Clear();
                for (int a = 0; a < cc; a++)
                {
                    // Conversation links store only an index; no probability is read here.
                    conv_ind.Add(new ProbListItem(r.ReadInt32()));
                }
                cc = r.ReadInt32();
                eve_ind.Clear();
                for (int a = 0; a < cc; a++) eve_ind.Add(r.ReadInt32());
                cc = r.ReadInt32();
                insert_script.Clear();
                for (int a = 0; a < cc; a++) { insert_script.Add(new ScriptInfo()); insert_script[a].Load(r); }
                // One reserved int sits between insert_script and the animation list.
                r.ReadInt32();
                cc = r.ReadInt32();
                anim.Clear();
                for (int a = 0; a < cc; a++) anim.Add(new AnimItem(r));
                // The first animation's index and item become the initial selection.
                if (anim.Count > 0) { sel_anim = anim[0].index; sel_phase = anim[0].item; }
                prior = r.ReadInt32();
                time_control = r.ReadInt32();
                time_min = r.ReadInt32();
                time_hour = r.ReadInt32();
                for (int a = 0; a < 7; a++) day_prob[a] = r.ReadInt32();
                cc = r.ReadInt32();
                but_info.Clear();
                for (int a = 0; a < cc; a++) { but_info.Add(new ButtonInfo()); but_info[a].Load(r); }
                atype = r.ReadInt32();
                anim_control = r.ReadInt32();
                insert_order = r.ReadInt32();
                r.ReadInt32(); r.ReadInt32(); r.ReadInt32(); r.ReadInt32();
                r.ReadBoolean(); r.ReadBoolean(); r.ReadBoolean();
            }
            /// <summary>
            /// Searches start_script only, returning the last match or a new unlisted ScriptInfo.
            /// </summary>
            public ScriptInfo GetScript(string stat, string op)
            {
                int ind = -1;
                for (int d = 0; d < start_script.Count; d++)
                    if (start_script[d].str == stat && (start_script[d].op == op||op=="")) ind = d;
                if (ind != -1) return start_script[ind];
                else return new ScriptInfo();
            }
            /// <summary>
            /// Returns the index of the last matching start script, or -1; an empty op matches any
            /// op.
            /// </summary>
            public int IsScript(string str, string op)
            {
                int ind = -1;
                for (int d = 0; d < start_script.Count; d++)
                    if (start_script[d].str == str && (start_script[d].op == op || op == "")) ind = d;
                return ind;
            }
            public int IsEndScript(string str, string op)
            {
                int ind = -1;
                for (int d = 0; d < end_script.Count; d++)
                    if (end_script[d].str == str && (end_script[d].op == op || op == "")) ind = d;
                return ind;
            }
    }
}
