/*
 * Reads one scenario's binary record: descriptive strings and flags, then the lists of start
 * points, cheats and options, each read by its own Load, and finally reserved values. IsOpt then
 * searches the entry types of the loaded options.
 */
using System.Collections.Generic;
using System.IO;

namespace RPGView
{
    // a class that collects information about a scenario
    public class ScenarioInfo
    {
        public string name = "new";
        public string descr = "";
        public string dir = "";
        public string wiki = "";
        public string pmodel = "";
        public string pname = "";
        public string gname = "";
        public string gversion = "";
        public int time_type;
        public bool has_ideas;
        public bool can_fasttravel;
        public bool can_skiptime;
        public List<StartInfo> start = new List<StartInfo>();
        public List<SCheats> cheat = new List<SCheats>();
        public List<OptionInfo> opt = new List<OptionInfo>();

        // loads info
        public void Load(BinaryReader r) {
            // The read order differs from the declaration order (time_type sits between pname and
            // wiki) and must match the writer exactly.
            name = r.ReadString();
            descr = r.ReadString();
            dir = r.ReadString();
            pmodel = r.ReadString();
            pname = r.ReadString();
            time_type = r.ReadInt32();
            wiki = r.ReadString();
            gname = r.ReadString();
            gversion = r.ReadString();
            has_ideas = r.ReadBoolean();
            can_fasttravel = r.ReadBoolean();
            can_skiptime = r.ReadBoolean();
            // This string and the next two integers are read and not kept, and only the third
            // integer sets how many start points follow.
            r.ReadString();
            int size = r.ReadInt32();
            r.ReadInt32();
            size = r.ReadInt32();
            start.Clear();
            for (int i = 0; i < size; i++) {
                start.Add(new StartInfo());
                start[i].Load(r);
            }
            size = r.ReadInt32();
            cheat.Clear();
            for (int i = 0; i < size; i++) {
                cheat.Add(new SCheats());
                cheat[i].Load(r);
            }
            size = r.ReadInt32();
            opt.Clear();
            for (int i = 0; i < size; i++) {
                opt.Add(new OptionInfo());
                opt[i].Load(r);
            }
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadString();
            r.ReadString();
            r.ReadString();
        }

        // checks if a certain opt type is active for this scenario
        public bool IsOpt(int opt_type) {
            // Returns true when any entry of any option has the given type, whatever each option's
            // active flag is. Example: options with types {1, 4} and {7} give true for 4 and false
            // for 2.
            bool ret = false;
            for (int i = 0; i < opt.Count; i++) {
                for (int j = 0; j < opt[i].oe_type.Count; j++)
                    if (opt[i].oe_type[j] == opt_type)
                        ret = true;
            }
            return ret;
        }
    }
}
