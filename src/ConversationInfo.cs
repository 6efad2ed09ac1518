/*
 * Holds one conversation's settings: speaker, priority, flags, text lines, interaction indices and
 * scripts. It is read from a binary stream, and its scripts can be searched by stat and op.
 * ActorAI also saves and restores its shown flag and, when changed, its scripts.
 */
using System.Collections.Generic;
using System.IO;

namespace RPGView
{
    public class ConversationInfo
    {        
        public string name="";
        /// <summary>
        /// comp starts at -1, and Load stores the file value minus one.
        /// </summary>
        public int comp = -1;
        public int spot = -1;
        public int speaker;
        public int priority;
        public int spot_item;
        public string sspeaker = "";
        public bool interruptable;
        public bool clear_cd;
        public bool noshow;
        public bool unique;
        public bool show_all;
        public bool shown = false;
        public List<int> inter = new List<int>();
        public List<ScriptInfo> script = new List<ScriptInfo>();
        public List<ComText> ct = new List<ComText>();
        public bool script_changed = false;
            public void Load(BinaryReader r)
            {
                name = r.ReadString();
                speaker = r.ReadInt32();
                priority = r.ReadInt32();
                interruptable = r.ReadBoolean();
                spot = r.ReadInt32();                
                spot_item = r.ReadInt32();
                clear_cd = r.ReadBoolean();
                noshow = r.ReadBoolean();
                unique = r.ReadBoolean();
                sspeaker = r.ReadString();
                int cc = r.ReadInt32();
                ct.Clear();
                for (int a = 0; a < cc; a++) { ct.Add(new ComText()); ct[a].Load(r); }
                cc = r.ReadInt32();
                inter.Clear();
                for (int a = 0; a < cc; a++) inter.Add(r.ReadInt32());
                cc = r.ReadInt32();
                script.Clear();
                for (int a = 0; a < cc; a++) { script.Add(new ScriptInfo()); script[a].Load(r); }
                // The file value is one higher than comp. A stored 0 yields -1, the same as the
                // field's default, and a stored 3 yields 2.
                comp = r.ReadInt32()-1;
                // Five reserved ints come before show_all and two reserved bools after it.
                r.ReadInt32(); r.ReadInt32(); r.ReadInt32(); r.ReadInt32(); r.ReadInt32();
                show_all = r.ReadBoolean();
                r.ReadBoolean(); r.ReadBoolean();
            }
            
            /// <summary>
            /// Returns the last match, or a new unlisted ScriptInfo when none matches.
            /// </summary>
            public ScriptInfo GetScript(string stat, string op)
            {
                int ind = -1;
                for (int d = 0; d < script.Count; d++)
                    if (script[d].str == stat && (script[d].op == op||op=="")) ind = d;
                if (ind != -1) return script[ind];
                else return new ScriptInfo();
            }
            /// <summary>
            /// Like a match test, but it ignores scripts inside a block. A "block" script with op
            /// if, condition or for_ac sets free, and a "block" "end" clears it, so only the
            /// scripts outside such a section count. For example, in [block if, X, block end, X],
            /// only the last X matches. Any end clears free, whatever opened the block.
            /// </summary>
            public bool IsFreeScript(string stat, string op)
            {
                bool found = false;
                bool free = false;
                for (int d = 0; d < script.Count; d++)
                {
                    if (script[d].str == "block" && (script[d].op == "if" || script[d].op == "condition" || script[d].op=="for_ac")) free = true;
                    if (script[d].str == "block" && script[d].op == "end") free = false;
                    if (script[d].str == stat && (script[d].op == op||op=="") && !free) found = true;
                }
                return found;
            }
    }
}
