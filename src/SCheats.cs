/*
 * Stores a key character, a description and a script list, and writes or reads them as a binary
 * record in that order without any trailing reserved values.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RPGView
{
    public class SCheats
    {
        public char key = 'C';
        public List<ScriptInfo> script = new List<ScriptInfo>();
        public string descr = "";

        public void Save(BinaryWriter w) {
            w.Write(key);
            w.Write(descr);
            w.Write(script.Count);
            for (int i = 0; i < script.Count; i++)
                script[i].Save(w);
        }

        public void Load(BinaryReader r) {
            // ReadChar decodes one character with the reader's encoding, which matches Write(char)
            // in Save.
            key = r.ReadChar();
            descr = r.ReadString();
            int size = r.ReadInt32();
            script.Clear();
            for (int i = 0; i < size; i++) {
                script.Add(new ScriptInfo());
                script[i].Load(r);
            }
        }
    }
}
