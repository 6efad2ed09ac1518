/*
 * Holds one script entry and supports two binary layouts. Save and Load write the full record,
 * including show and spom, with placeholder slots. SaveProgress and LoadProgress write a shorter
 * form that stores neg as an int and leaves out show and spom. Each reader must read exactly what
 * its writer wrote, in the same order.
 */
using System;

namespace RPGView
{
    public class ScriptInfo
    {
        public string str = "", op = "", spom = "";
        public int val, ind, val2, pom, sipom;
        public bool show, neg = false;
        
        public ScriptInfo() {
        }
        
        /// <summary>
        /// The copy constructor does not copy sipom, pom or show, so they keep their defaults.
        /// </summary>
        public ScriptInfo(ScriptInfo src)
        {
            str = src.str;
            op = src.op;
            val = src.val;
            ind = src.ind;
            val2 = src.val2;
            spom = src.spom;
            neg = src.neg;
        }
        
        public ScriptInfo(String str, String op, int ind, int val, int val2)
        {
            this.str = str;
            this.op = op;
            this.ind = ind;
            this.val = val;
            this.val2 = val2;
        }

        public ScriptInfo(System.IO.BinaryReader r)
        {
            Load(r);
        }

        public string GetString()
        {
            // For example, str "a", ind 2, op "=" and val 5 give "a [2] = 5;".
            return str + " [" + ind + "] " + op + " " + val + ";";
        }

        public void Save(System.IO.BinaryWriter w)
        {
            w.Write(str);
            w.Write(op);
            w.Write(ind);
            w.Write(val);
			w.Write(val2);
			w.Write(sipom);
			w.Write(show);
			// The three zero ints and the last false bool are placeholders that Load reads and
			// discards; neg goes between them.
			w.Write(0);
			w.Write(0);
			w.Write(0);
			w.Write(neg);
			w.Write(false);
			w.Write(spom);
        }

        public void Load(System.IO.BinaryReader r)
        {
            str = r.ReadString();
            op = r.ReadString();
            ind = r.ReadInt32();
            val = r.ReadInt32();
            val2 = r.ReadInt32();
            sipom = r.ReadInt32();
            show = r.ReadBoolean();
			r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
			// neg is read only after the three skipped ints, which matches where Save writes it.
			neg = r.ReadBoolean();
			r.ReadBoolean();
			spom = r.ReadString();
        }

        public void SaveProgress(System.IO.BinaryWriter w)
        {
            w.Write(str);
            w.Write(op);
            w.Write(ind);
            w.Write(val);
            w.Write(val2);
            w.Write(sipom);
            // In this layout neg is stored as the int 1 or 0 rather than as a bool, and
            // LoadProgress turns 1 back into true.
            if (neg)
                w.Write(1);
            else
                w.Write(0);
            w.Write(0);
			w.Write(0);
			w.Write(0);
			w.Write(0);
        }

        public void LoadProgress(System.IO.BinaryReader r)
        {
            str = r.ReadString();
            op = r.ReadString();
            ind = r.ReadInt32();
            val = r.ReadInt32();
            val2 = r.ReadInt32();
            sipom = r.ReadInt32();
            // pom keeps the raw stored int, and any value other than 1 reads as neg false.
            pom = r.ReadInt32();
            neg = pom == 1;
			// Skips the four trailing zeros that SaveProgress writes.
			r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
        }
    }
}
