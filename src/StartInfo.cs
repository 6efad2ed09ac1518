/*
 * Describes one start point, with a name, a description, a map index, position and rotation,
 * availability, an integer gsite and scripts, written and read as one binary record with one
 * trailing zero integer. IsScript looks up a script by its string and operation.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RPGView
{
    public class StartInfo
    {
        public string name = "new";
        public string descr = "";
        public int map;
        public int gsite;
        public float pos_x;
        public float pos_y;
        public float rot_z;
        public bool available = false;
        public List<ScriptInfo> script = new List<ScriptInfo>();

        public void Save(BinaryWriter w) {
            w.Write(name);
            w.Write(descr);
            // gsite is written after available, not next to map, and Load reads the fields in the
            // same order.
            w.Write(map);
            w.Write(pos_x);
            w.Write(pos_y);
            w.Write(rot_z);
            w.Write(available);
            w.Write(gsite);
            w.Write(script.Count);
            for (int i = 0; i < script.Count; i++)
                script[i].Save(w);
            w.Write(0);
        }

        public void Load(BinaryReader r) {
            name = r.ReadString();
            descr = r.ReadString();
            map = r.ReadInt32();
            pos_x = r.ReadSingle();
            pos_y = r.ReadSingle();
            rot_z = r.ReadSingle();
            available = r.ReadBoolean();
            gsite = r.ReadInt32();
            int size = r.ReadInt32();
            script.Clear();
            for (int i = 0; i < size; i++) {
                script.Add(new ScriptInfo(r));
            }
            r.ReadInt32();
        }


        // checks if a script exists in start
        public int IsScript(string str, string op) {
            // Returns the last matching index, or -1 if none matches, and an empty op matches any
            // operation. Example: scripts with str "a" at indices 0 and 3 give 3.
            int ret = -1;
            for (int i = 0; i < script.Count; i++)
                if (script[i].str == str && (script[i].op == op || op == ""))
                    ret = i;
            return ret;
        }
    }
}
