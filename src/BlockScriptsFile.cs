/*
 * Reads and writes the whole collection of block script groups as one binary file: an integer
 * count followed by each group's record in order, with each record handled by BlockScripts. Saving
 * replaces any existing file, and loading empties the list first and leaves it empty when the file
 * does not exist.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace RPGView
{
    // class for file with all block scripts that exist
    public class BlockScriptsFile
    {
        public List<BlockScripts> bs = new List<BlockScripts>();
        
        // saves the file
        public void Save(string file) {
            using (FileStream fs = new FileStream(file, FileMode.Create)) {
                using (BinaryWriter w = new BinaryWriter(fs)) {
                    w.Write(bs.Count);
                    for (int i = 0; i < bs.Count; i++)
                        bs[i].Save(w);
                }
                fs.Close();
            }
        }

        // loads the file
        public void Load(string file) {
            bs.Clear();
            if (File.Exists(file)) {
                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read)) {
                    using (BinaryReader r = new BinaryReader(fs)) {
                        int size = r.ReadInt32();
                        for (int i = 0; i < size; i++) {
                            bs.Add(new BlockScripts());
                            // Load is called on the entry just added, so index i refers to it
                            // because the list was cleared before the loop.
                            bs[i].Load(r);
                        }
                    }
                    fs.Close();
                }
            }
        }
    }
}
