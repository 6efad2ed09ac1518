/*
 * Holds one interaction: its texts, weighted start items, scripts and weighted sounds. It is
 * stored in a binary stream, picks a sound by weight, and tests its scripts by stat, op, index and
 * value. ActorAI can replace the scripts from saved progress when script_changed is set.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RPGView
{
    public class InteractionInfo
    {        
        public string name="";
        public string text = "";
        public string description = "";
        public string reply = "";
        public int start_type;
        public List<ProbListItem> start_itm = new List<ProbListItem>();
        public List<ScriptInfo> script = new List<ScriptInfo>();
        public List<SoundInfo> sound = new List<SoundInfo>();
        public bool script_changed = false;
            public void Save(BinaryWriter w)
            {
                w.Write(name);
                w.Write(text);
                w.Write(description);
                w.Write(reply);
                w.Write(start_type);
                // Start items are written as two separately counted arrays, indices then
                // probabilities, and Load pairs them by position.
                w.Write(start_itm.Count);
                for (int a = 0; a < start_itm.Count; a++) w.Write(start_itm[a].ind);
                w.Write(start_itm.Count);
                for (int a = 0; a < start_itm.Count; a++) w.Write(start_itm[a].prob);
                w.Write(script.Count);
                for (int a = 0; a < script.Count; a++) script[a].Save(w);
                w.Write(sound.Count);
                for (int a = 0; a < sound.Count; a++) sound[a].Save(w);
                w.Write(0);
                w.Write(0);
                w.Write(0);
                w.Write(0);
                w.Write(0);
                w.Write(0);
                w.Write(false);
                w.Write(false);
                w.Write(false);                
            }
            public void Load(BinaryReader r)
            {
                name = r.ReadString();
                text = r.ReadString();
                description = r.ReadString();
                reply = r.ReadString();
                start_type = r.ReadInt32();
                int cc = r.ReadInt32();
                start_itm.Clear();
                for (int a = 0; a < cc; a++)
                    start_itm.Add(new ProbListItem(r.ReadInt32()));
                cc = r.ReadInt32();
                // Probabilities are assigned by position to the items created just above, so this
                // count must not exceed the item count.
                for (int a = 0; a < cc; a++) start_itm[a].prob = r.ReadInt32();
                cc = r.ReadInt32();
                script.Clear();
                for (int a = 0; a < cc; a++) { script.Add(new ScriptInfo()); script[a].Load(r); }
                cc = r.ReadInt32();
                sound.Clear();
                for (int a = 0; a < cc; a++) { sound.Add(new SoundInfo()); sound[a].Load(r); }
                // Six reserved ints and three reserved bools, as written by Save.
                r.ReadInt32(); r.ReadInt32(); r.ReadInt32(); r.ReadInt32(); r.ReadInt32(); r.ReadInt32();
                r.ReadBoolean();
                r.ReadBoolean(); r.ReadBoolean();
            }
            /// <summary>
            /// Makes a weighted random pick of a sound file, or returns "" if there are none. A
            /// fresh Random is built on each call. A later match overwrites an earlier one, so a
            /// boundary value goes to the later entry. With weights 2 and 3, Next(5) returns 0 to
            /// 4: values 0 and 1 pick the first sound, and 2 to 4 pick the second.
            /// </summary>
            public string GetSound()
            {
                string snd = "";
                if (sound.Count > 0)
                {
                    Random ra1 = new Random();
                    int total = 0, x = 0;
                    for (int a = 0; a < sound.Count; a++) total += sound[a].prob;
                    total=ra1.Next(total);
                    for (int a = 0; a < sound.Count; a++)
                    {
                        if (x - 1 < total && x + sound[a].prob >= total) snd = sound[a].file;  
                        x += sound[a].prob;
                    }
                }                
                return snd;
            }
            /// <summary>
            /// Unlike the other overloads, this one and the two-argument IsScript also treat an
            /// empty op on the stored script as a match for any requested op. It returns the last
            /// match, or a new unlisted ScriptInfo.
            /// </summary>
            public ScriptInfo GetScript(string stat, string op)
            {
                int ind = -1;
                for (int d = 0; d < script.Count; d++)
                    if (script[d].str == stat && (script[d].op == op||op=="" || script[d].op=="")) ind = d;
                if (ind != -1) return script[ind];
                else return new ScriptInfo();
            }
            public bool IsScript(string stat, string op)
            {
                bool found = false;
                for (int d = 0; d < script.Count; d++)
                    if (script[d].str == stat && (script[d].op == op||op=="" || script[d].op=="")) found = true;
                return found;
            }
            /// <summary>
            /// This overload also requires an exact ind, and the next one an exact val as well. A
            /// stored empty op is not treated as a wildcard in either.
            /// </summary>
            public bool IsScript(string stat, string op, int ind)
            {
                bool found = false;
                for (int d = 0; d < script.Count; d++)
                    if (script[d].str == stat && (script[d].op == op||op=="") && ind==script[d].ind) found = true;
                return found;
            }
            public bool IsScript(string stat, string op, int ind, int val)
            {
                bool found = false;
                for (int d = 0; d < script.Count; d++)
                    if (script[d].str == stat && (script[d].op == op || op == "") && ind == script[d].ind && val==script[d].val) found = true;
                return found;
            }
    }
}
