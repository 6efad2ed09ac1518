/*
 * Pairs two integers, index and item, with a list of scripts, and can be copied or stored in a
 * binary stream.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RPGView
{
    public class AnimItem
    {
        public int index;
        public int item;
        public List<ScriptInfo> script = new List<ScriptInfo>();
        public AnimItem() { }
        public AnimItem(int index, int item)
        {
            this.index = index; this.item = item;
        }
        /// <summary>
        /// Reads the fields straight from the stream, in the layout that Save writes.
        /// </summary>
        public AnimItem(BinaryReader r)
        {
            Load(r);
        }
        /// <summary>
        /// The copy gets its own list, filled with new ScriptInfo objects built from the source
        /// entries.
        /// </summary>
        public AnimItem(AnimItem src)
        {
            this.index = src.index; this.item = src.item;
            script.Clear();
            for (int a = 0; a < src.script.Count; a++)
                this.script.Add(new ScriptInfo(src.script[a]));
        }
        /// <summary>
        /// Writes index, item, the script count, each script, then three zero ints that Load reads
        /// and discards.
        /// </summary>
        public void Save(BinaryWriter w)
        {
            w.Write(index);
            w.Write(item);
            w.Write(script.Count);
            for (int a = 0; a < script.Count; a++) script[a].Save(w);
            w.Write(0);
            w.Write(0);
            w.Write(0);
        }
        public void Load(BinaryReader r)
        {
            index = r.ReadInt32();
            item = r.ReadInt32();
            int cc = r.ReadInt32();
            script.Clear();
            for (int a = 0; a < cc; a++) { script.Add(new ScriptInfo()); script[a].Load(r); }
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
        }
    }
}
