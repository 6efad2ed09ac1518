/*
 * Reads a universe record: name, description, directory and a counted list of scenarios, each read
 * by ScenarioInfo.Load, then three reserved integers that are discarded. The scenario list is
 * cleared first, so loading replaces any earlier entries.
 */
using System.Collections.Generic;
using System.IO;

namespace RPGView {
    // a class that collects information about a universe
    public class UniverseInfo {
        public List<ScenarioInfo> scen = new List<ScenarioInfo>();
        public string descr = "";
        public string name = "new";
        public string dir = "";


        // loads the info from disk
        public void Load(BinaryReader r) {
            name = r.ReadString();
            descr = r.ReadString();
            dir = r.ReadString();
            int size = r.ReadInt32();
            scen.Clear();
            for (int i = 0; i < size; i++) {
                scen.Add(new ScenarioInfo());
                scen[i].Load(r);
            }
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
        }
    }
}
