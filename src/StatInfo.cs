/*
 * Holds one numeric stat: its names, limits, category, bar colour, a bonus percent and effect
 * lists. It can be built from a definition stream, from a name and limits, or as a copy of another
 * stat. Save and Load store the runtime form in a separate layout, and LoadDummy consumes one such
 * record without using it. Writes through Val apply the bonus and clamp to the limits, while the
 * constructors and Load set the private val directly.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RPGView
{
    public class StatInfo
    {    
        public string name = "new";
        public string disp_name = "";
        public string descr = "";
        public string depend = "";
        private double val;
        public int max_val = 100;
        public int min_val = 0;
        public int cat = 0;
        public int pval1 = 0;
        public int pval2 = 0;
        public int bonus_gain = 0;
        public double start_val = 0;
        public int bar_r = 200;
        public int bar_g = 200;
        public int bar_b = 200;
        public List<int> si_effect=new List<int>();
        public List<string> si_eff_descr = new List<string>();
        /// <summary>
        /// Reads a definition record. val is set straight from start_val, so no bonus or clamp is
        /// applied.
        /// </summary>
        public StatInfo(BinaryReader r)
        {
            name = r.ReadString();
            disp_name = r.ReadString();
            max_val = r.ReadInt32();
            min_val = r.ReadInt32();
            start_val = r.ReadDouble();
            cat = r.ReadInt32();
            descr = r.ReadString();
            bar_r = r.ReadInt32();
            bar_g = r.ReadInt32();
            bar_b = r.ReadInt32();
            pval1 = r.ReadInt32();
            pval2 = r.ReadInt32();
            si_effect.Clear();
            int cc=r.ReadInt32();
            // Effects are stored as interleaved pairs of an int and its description string.
            for (int b = 0; b < cc; b++) 
            { 
                si_effect.Add(r.ReadInt32()); 
                si_eff_descr.Add(r.ReadString()); 
            }
            // A reserved int comes before depend, and three more follow it.
            r.ReadInt32();
            depend = r.ReadString();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            val = start_val;
        }
        /// <summary>
        /// disp_name keeps the given casing while name is lowercased, so "Health" gives name
        /// "health".
        /// </summary>
        public StatInfo(string name, double start_val, int min_val, int max_val)
        {
            this.disp_name = name;
            this.name = name.ToLower();
            this.max_val = max_val;
            this.min_val = min_val;
            this.val = start_val;
        }
        /// <summary>
        /// The effect lists are copied into new lists, not shared.
        /// </summary>
        public StatInfo(StatInfo src)
        {
            this.name = src.name;
            this.disp_name = src.disp_name;
            this.descr = src.descr;
            this.depend = src.depend;
            this.max_val = src.max_val;
            this.min_val = src.min_val;
            this.cat = src.cat;
            this.pval1 = src.pval1;
            this.pval2 = src.pval2;
            this.bonus_gain = src.bonus_gain;
            this.start_val = src.start_val;
            this.val = src.val;
            this.bar_r = src.bar_r;
            this.bar_g = src.bar_g;
            this.bar_b = src.bar_b;
            si_effect.Clear();
            for (int b = 0; b < src.si_effect.Count; b++) si_effect.Add(src.si_effect[b]);
            si_eff_descr.Clear();
            for (int b = 0; b < src.si_eff_descr.Count; b++) si_eff_descr.Add(src.si_eff_descr[b]);
        }
        public double Val
        {
           get
           {
               return val;           
           }
            set
            {
                // Setting applies bonus_gain as a percent, then clamps; e.g. value 50 with
                // bonus_gain 20 gives 50*120/100 = 60, capped at max_val. Multiplying first keeps
                // whole values whole (29/100*100 is 28.999...).
                val = value * (bonus_gain+100) / 100;
                if (val > max_val) val = max_val;
                // A negative bonus_gain lowers the value. For example, a bonus of -50 turns 80
                // into 40, and -100 turns any value into 0 before the min_val clamp.
                if (val < min_val) val = min_val;                
            }
        }        
        public void Save(BinaryWriter w, int type)
        {
                w.Write(val);
                w.Write(max_val);
                w.Write(min_val);
                w.Write(pval1);
                w.Write(pval2);
                w.Write(name);
                w.Write(disp_name);
                w.Write(bonus_gain);
                // The category is stored plus one, so 0 can mean "no category" to Load.
                w.Write(cat+1);
                w.Write(0);
        }
        public void Load(BinaryReader r, int type)
        {
            val = r.ReadDouble();
            max_val = r.ReadInt32();
            min_val = r.ReadInt32();
            pval1 = r.ReadInt32();
            pval2 = r.ReadInt32();
            name = r.ReadString();
            disp_name = r.ReadString();
            bonus_gain = r.ReadInt32();
            int t = r.ReadInt32();
            // The category is applied only when one was stored and type equals StatSource.ALL;
            // otherwise the current cat is kept.
            if (t > 0 && type==(int)StatSource.ALL) cat = t-1;
            r.ReadInt32();
        }
        /// <summary>
        /// Reads and discards one record in Load's layout (a double, four ints, two strings, three
        /// ints) to keep the stream aligned.
        /// </summary>
        public void LoadDummy(BinaryReader r)
        {
            r.ReadDouble();
            r.ReadInt32();r.ReadInt32();r.ReadInt32();r.ReadInt32();
            r.ReadString();r.ReadString();
            r.ReadInt32();r.ReadInt32();r.ReadInt32();
        }
    }
}
