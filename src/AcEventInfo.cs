/*
 * Holds one actor event: a name, several integer settings, a primed flag and an ordered list of
 * scripts. It writes them to a binary stream and reads them back in a fixed field order, and it
 * can search the scripts by stat and op.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RPGView
{
    public class AcEventInfo
    {        
            public string name="";
            public int trigger;
            public int reset;
            public int type;
            public int test = 0;
            public int index;
            public int dist;
            public List<ScriptInfo> script = new List<ScriptInfo>();
            public bool primed = true;

            /// <summary>
            /// The stream order is name, trigger, type, test, index, reset, dist, the script count,
            /// each script, then six zero ints. Load reads in the same order, so the two methods
            /// must change together. Note that reset is written after index, not in the order the
            /// fields are declared.
            /// </summary>
            public void Save(BinaryWriter w)
            {
                w.Write(name);
                w.Write(trigger);
                w.Write(type);
                w.Write(test);
                w.Write(index);
                w.Write(reset);
                w.Write(dist);
                w.Write(script.Count);
                for (int a = 0; a < script.Count; a++) script[a].Save(w);
                w.Write(0);
                w.Write(0);
                w.Write(0);
                w.Write(0);
                w.Write(0);
                w.Write(0);
            }
            public void Load(BinaryReader r)
            {
                name = r.ReadString();
                trigger = r.ReadInt32();
                type = r.ReadInt32();
                test = r.ReadInt32();
                index = r.ReadInt32();
                reset = r.ReadInt32();
                dist = r.ReadInt32();
                int cc = r.ReadInt32();
                // Clearing first means that loading into a reused object replaces its scripts
                // instead of appending to them.
                script.Clear();
                for (int a = 0; a < cc; a++) { script.Add(new ScriptInfo()); script[a].Load(r); }
                r.ReadInt32(); r.ReadInt32(); r.ReadInt32(); r.ReadInt32(); r.ReadInt32(); r.ReadInt32();  
            }
            
            /// <summary>
            /// Returns the last script whose str equals stat and whose op equals op; an empty op
            /// matches any op. With no match it returns a new ScriptInfo that is not added to the
            /// list, so changes made to it are not kept.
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
            /// True if any script matches, using the same rules as GetScript.
            /// </summary>
            public bool IsScript(string stat, string op)
            {
                bool found = false;
                for (int d = 0; d < script.Count; d++)
                    if (script[d].str == stat && (script[d].op == op||op=="")) found = true;
                return found;
            }
    }
}
