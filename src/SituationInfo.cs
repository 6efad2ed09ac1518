/*
 * Holds a named situation with type and spec integers, a list of target type integers and scripts,
 * and stores it as a binary record ending in four zero integers and one false boolean, which Load
 * reads and discards.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RPGView
{
    // class holds a situation with its target types and scripts
    public class SituationInfo
    {
        public string name = "new_sit";
        public int type;
        public int spec;
        public List<int> act = new List<int>(); // target types
        public List<ScriptInfo> script = new List<ScriptInfo>();

        // saves / loads situation info
        public void Save(BinaryWriter w) {
            w.Write(name);
            w.Write(type);
            w.Write(spec);
            w.Write(act.Count);
            for (int i = 0; i < act.Count; i++)
                w.Write(act[i]);
            w.Write(script.Count);
            for (int i = 0; i < script.Count; i++)
                script[i].Save(w);
            // Load must read exactly these four integers and the boolean to stay aligned with the
            // next record.
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(false);
        }

        public void Load(BinaryReader r) {
            name = r.ReadString();
            type = r.ReadInt32();
            spec = r.ReadInt32();
            // Both lists are cleared before filling, so a reused instance holds only the loaded
            // entries.
            int size = r.ReadInt32();
            act.Clear();
            for (int i = 0; i < size; i++)
                act.Add(r.ReadInt32());
            size = r.ReadInt32();
            script.Clear();
            for (int i = 0; i < size; i++) {
                script.Add(new ScriptInfo());
                script[i].Load(r);
            }
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadBoolean();
        }
    }
}
