/*
 * Keeps two parallel string lists that Add always extends together, so each tfrom entry has a tto
 * entry at the same index.
 */
using System.Collections.Generic;

namespace RPGView
{
    public class TextFilter
    {
        public List<string> tfrom = new List<string>();
        public List<string> tto = new List<string>();

        public void Add(string t1, string t2) {
            tfrom.Add(t1);
            tto.Add(t2);
        }
    }
}
