/*
 * Holds a named group of scripts with a caller index and writes or reads it as one binary record:
 * name, caller, script count, each script in order, then three zero integers.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace RPGView
{
    // class handles scripts that are still embedded in a block file
    public class BlockScripts
    {
        public List<ScriptInfo> script = new List<ScriptInfo>();
        public string name = "new_block";
        public int caller = -1;

        // saves the scripts
        public void Save(BinaryWriter w) {
            w.Write(name);
            w.Write(caller);
            w.Write(script.Count);
            for (int i = 0; i < script.Count; i++) {
                script[i].Save(w);
            }
            // These three trailing zeros must stay in step with the three reads at the end of
            // Load, or the next record in the stream is read from the wrong position.
            w.Write(0);
            w.Write(0);
            w.Write(0);
        }

        // loads the scripts
        public void Load(BinaryReader r) {
            name = r.ReadString();
            caller = r.ReadInt32();
            script.Clear();
            for (int i = 0, size = r.ReadInt32(); i < size; i++)
                script.Add(new ScriptInfo(r));
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
        }
    }
}
