/*
 * Holds one line of text, a sound name and the scripts attached to it, stored in a binary stream.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RPGView
{
    public class ComText
    {
        public string text = "";
        public List<ScriptInfo> script = new List<ScriptInfo>();
        public string sound = "";
        public ComText() { }
        public ComText(string txt)
        {
            this.text = txt;
        }
        /// <summary>
        /// The order is text, sound, script count, scripts, then three zero ints. Load reads the
        /// same order and skips those ints.
        /// </summary>
        public void Save(BinaryWriter w)
        {
            w.Write(text);
            w.Write(sound);
            w.Write(script.Count);
                for (int a = 0; a < script.Count; a++) script[a].Save(w);
                w.Write(0);
                w.Write(0);
                w.Write(0);
        }
        public void Load(BinaryReader r)
        {
            text = r.ReadString();
            sound = r.ReadString();
            int cc = r.ReadInt32();
            script.Clear();
            for (int a = 0; a < cc; a++) { script.Add(new ScriptInfo()); script[a].Load(r); }
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
        }
    }
}
