/*
 * Describes one scenario option, with a name, a description, an active flag, a set of parallel
 * entry lists and scripts, and stores it as a binary record ending in two zero integers.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RPGView
{
    public class OptionInfo
    {
        public string name = "new";
        public string descr = "";
        public bool active = true;
        /// <summary>
        /// oe_type, oe_val1, oe_val2 and oe_str are parallel lists indexed together. Save and
        /// GetString expect each one to have at least as many entries as oe_type.
        /// </summary>
        public List<int> oe_type = new List<int>();
        public List<int> oe_val1 = new List<int>();
        public List<int> oe_val2 = new List<int>();
        public List<string> oe_str = new List<string>();
        public List<ScriptInfo> script = new List<ScriptInfo>();

        // returns a string that describes the chosen option
        public string GetString(int i) {
            // Example: type 3 with values 10 and 20 gives "3: 10, 20". oe_str is not part of the
            // string.
            return string.Format("{0}: {1}, {2}", oe_type[i], oe_val1[i], oe_val2[i]);
        }

        public void Save(BinaryWriter w) {
            w.Write(name);
            w.Write(descr);
            w.Write(active);
            w.Write(oe_type.Count);
            for (int i = 0; i < oe_type.Count; i++) {
                w.Write(oe_type[i]);
                w.Write(oe_val1[i]);
                w.Write(oe_val2[i]);
                w.Write(oe_str[i]);
            }
            w.Write(script.Count);
            for (int i = 0; i < script.Count; i++)
                script[i].Save(w);
            // These two trailing zeros match the two integers that Load reads and discards at the
            // end.
            w.Write(0);
            w.Write(0);
        }

        public void Load(BinaryReader r) {
            name = r.ReadString();
            descr = r.ReadString();
            active = r.ReadBoolean();
            oe_type.Clear();
            oe_val1.Clear();
            oe_val2.Clear();
            oe_str.Clear();
            int size = r.ReadInt32();
            for (int i = 0; i < size; i++) {
                oe_type.Add(r.ReadInt32());
                oe_val1.Add(r.ReadInt32());
                oe_val2.Add(r.ReadInt32());
                oe_str.Add(r.ReadString());
            }

            size = r.ReadInt32();
            script.Clear();
            for (int i = 0; i < size; i++) {
                script.Add(new ScriptInfo(r));
            }
            r.ReadInt32();
            r.ReadInt32();
        }
    }
}
