/*
 * Describes a named entry with a time, a list of required values, a following value and a list of
 * ScriptInfo records, and serializes it through BinaryWriter and BinaryReader. Save and Load
 * mirror each other field by field. Each list is prefixed by its count, and each ScriptInfo writes
 * its own layout. Trailing zero and empty-string slots are written and then skipped, which keeps
 * the record shape fixed.
 */
using System;
using System.Collections.Generic;

namespace RPGView
{
    public class ButtonInfo
    {
        /// <summary>
        /// next_sitem and fmsg default to -1, meaning no value.
        /// </summary>
        public int time, next_sitem = -1, fmsg = -1;
        public string name = "", id = "";
        public List<int> req_sitem = new List<int>();
        public List<ScriptInfo> script = new List<ScriptInfo>();

        public ButtonInfo()
        {
            // The list gets one entry because showString reads req_sitem[0].
            req_sitem.Add(0);
        }

        public ButtonInfo(string name, int ritem, int sitem)
        {
            this.name = name; next_sitem = sitem;
            req_sitem.Add(ritem);
        }

        public void Save(System.IO.BinaryWriter w)
        {
			w.Write(name);
            w.Write(time);
            w.Write(next_sitem);
            w.Write(id);
            w.Write(req_sitem.Count);
            for (int i = 0; i < req_sitem.Count; i++)
                w.Write(req_sitem[i]);
            w.Write(script.Count);
            for (int i = 0; i < script.Count; i++)
                script[i].Save(w);
            // fmsg is stored shifted up by one, so -1 is written as 0 and Load subtracts the 1
            // again.
            w.Write(fmsg + 1);
            w.Write(0);
			w.Write(0);
			w.Write(0);
			w.Write("");
        }

        public void Load(System.IO.BinaryReader r)
        {
            name = r.ReadString();
            time = r.ReadInt32();
            next_sitem = r.ReadInt32();
            id = r.ReadString();
            int kol = r.ReadInt32();
            // Clearing first makes Load on a reused object replace the list instead of appending
            // to it.
            req_sitem.Clear();
            for (int i = 0; i < kol; i++)
            {
                req_sitem.Add(r.ReadInt32());
            }
            kol = r.ReadInt32();
            script.Clear();
            for (int i = 0; i < kol; i++)
            {
                script.Add(new ScriptInfo());
                script[i].Load(r);
            }
            fmsg = r.ReadInt32() - 1;
			r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
			r.ReadString();
        }

        public string showString()
        {
            // This throws if req_sitem is empty, which happens after Load reads a zero count.
            return string.Format("{0}: req:{1}, next:{2}", name, req_sitem[0], next_sitem);
        }

        /// <summary>
        /// Copies name, time and next_sitem, plus a new list of the req_sitem values. id, fmsg and
        /// script keep their current values.
        /// </summary>
        public void Copy(ButtonInfo src)
        {
            name = src.name;
            time = src.time;
            next_sitem = src.next_sitem;
            req_sitem.Clear();
            for (int i = 0; i < src.req_sitem.Count; i++)
                req_sitem.Add(src.req_sitem[i]);
        }
    }
}
