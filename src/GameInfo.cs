using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace RPGView
{
    // class that handles starting process for the game with different scenarios
    public class GameInfo
    {
        public List<UniverseInfo> univ = new List<UniverseInfo>();
        public UniverseInfo auniv = new UniverseInfo();
        public ScenarioInfo ascen = new ScenarioInfo();
        public StartInfo astart = new StartInfo();
        public int sel_univ = -1;
        public int sel_scen = -1;
        public int sel_start = -1;
        public int opt_sel = -1;
        public string resp_dir = "";
        public PictureBox img;
        public Graphics g;

        // loads all scenarios
        public void Load(string resp_dir) {
            this.resp_dir = resp_dir;
            // univ is not cleared, so each call appends the scenarios again.
            string str1 = "";
            int ind1;
            // Every scenarioinfo.dat under resp_dir, in any subfolder.
            string[] sd1 = Directory.GetFiles(resp_dir, "scenarioinfo.dat", SearchOption.AllDirectories); //searches for all files with scenario info 
            for (int k = 0; k < sd1.Length; k++) {
                using (FileStream fs = new FileStream(sd1[k], FileMode.Open, FileAccess.Read)) {
                    using (BinaryReader r = new BinaryReader(fs)) {
                        str1 = r.ReadString(); //universe identical its a part of 
                        ind1 = -1;
                        for (int i = 0; i < univ.Count; i++)
                            if (univ[i].dir == str1) ind1 = i; //universe already exists
                        if (ind1 == -1) {
                            univ.Add(new UniverseInfo());
                            ind1 = univ.Count - 1;
                            univ[ind1].dir = str1;
                        }
                        univ[ind1].name = r.ReadString(); //name of universe
                        univ[ind1].descr = r.ReadString(); //description of universe
                        univ[ind1].scen.Add(new ScenarioInfo());
                        univ[ind1].scen[univ[ind1].scen.Count - 1].Load(r); //scenario itself
                        // Three reserved ints.
                        r.ReadInt32();
                        r.ReadInt32();
                        r.ReadInt32();
                    }
                    fs.Close();
                }
            }
        }

        // handles a string that is longer than a given length, returns the part that can be shortened when passing over another conv string
        public void ParseLongStr(string iconv, out string conv, out string conv_rest, int slength) {
            // Splits after the last space at or before index slength, keeping the space in conv.
            // For example, "hello world foo" with 8 gives "hello " and "world foo". With no such
            // space, the cut is at slength.
            conv = iconv;
            conv_rest = "";
            if (conv.Length > slength) {
                int i = slength;
                while (i > 0 && conv[i] != ' ')
                    i--;
                if (i == 0 && conv[0] != ' ') i = slength - 1;
                i++;
                conv_rest = conv.Substring(i);
                conv = conv.Substring(0, i);
            }
        }
    }
}
