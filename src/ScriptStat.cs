/*
 * Describes a script stat: its name, a type number, whether it takes an index, and a list of
 * allowed op strings.
 */
using System.Collections.Generic;

namespace RPGView
{
    public class ScriptStat
    {
        public string name;
        public List<string> op = new List<string>();
        public bool has_index = false;
        public int type = 0;
        public ScriptStat(string name, int type, bool has_index)
        {
            this.name = name;
            this.type = type;
            this.has_index = has_index;
        }
    }
}
