/*
 * Holds one skill-point track: a named experience counter with a level, unspent points and a
 * percent multiplier, plus three parallel lists of integer source entries. Save and Load handle
 * its definition (name, sources, base and level values, multiplier). SaveProgress and LoadProgress
 * handle the running state (experience, next threshold, level, points, multiplier), so Load has to
 * come before LoadProgress. Every record ends with three reserved zero ints that the readers skip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;



namespace RPGView
{
    public class SPoint
    {
        public string               name = "Skill";
        public int                  exp_base;
        public int                  exp_lvl;
        /// <summary>
        /// Percent applied whenever EXP is assigned; 100 leaves the value unchanged.
        /// </summary>
        public int                  exp_mult = 100;
        public int                  sp_lvl;
        private double              exp_act = 0;      
        /// <summary>
        /// Load resets this to exp_base, and LoadProgress overwrites it with the saved value.
        /// </summary>
        public double               exp_next;        
                                    // is loaded


        public List<int>            src_exp = new List<int>();
        /// <summary>
        /// src_exp, src_val1 and src_val2 are parallel: Save writes src_exp.Count triples and
        /// indexes the other two lists with the same i, so they must be at least as long.
        /// </summary>
        public List<int>            src_val1 = new List<int>();
        public List<int>            src_val2 = new List<int>();



        public double               EXP
        {
            get { return this.exp_act; }
            // Assigning scales by exp_mult percent and rounds to a whole number before storing: a
            // value of 50 with exp_mult 150 gives 50/100*150 = 75. The getter returns the stored
            // amount unscaled.
            set { this.exp_act = (int)Math.Round(value / 100 * (double)this.exp_mult); }
        }
        public int                  skillp = 0;       
        public int                  level;



        public SPoint()
        {
        }
        public SPoint(BinaryReader r)
        {
            this.Load(r);
        }


        public void Save(BinaryWriter w)
        {
            w.Write(this.name);
            w.Write(this.src_exp.Count);
            for (int i = 0; i < this.src_exp.Count; i++)
            {
                w.Write(this.src_exp[i]);
                w.Write(this.src_val1[i]);
                w.Write(this.src_val2[i]);
            }
            w.Write(this.exp_base);
            w.Write(this.exp_lvl);
            w.Write(this.exp_mult);
            w.Write(this.sp_lvl);

            // Three reserved ints that Load reads back and discards; the layout must stay in step
            // with Load.
            w.Write(0);
            w.Write(0);
            w.Write(0);
        }

        public void Load(BinaryReader r)
        {
            int      count;
            int      i;

            this.name = r.ReadString();
            count = r.ReadInt32();
            this.src_exp.Clear();
            this.src_val1.Clear();
            this.src_val2.Clear();
            for (i = 0; i < count; i++)
            {
                this.src_exp.Add(r.ReadInt32());
                this.src_val1.Add(r.ReadInt32());
                this.src_val2.Add(r.ReadInt32());
            }
            this.exp_base = r.ReadInt32();
            this.exp_lvl = r.ReadInt32();
            this.exp_mult = r.ReadInt32();
            this.sp_lvl = r.ReadInt32();

            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();

            // The next threshold starts at the base value until LoadProgress supplies the saved
            // one.
            this.exp_next = this.exp_base;
        }



        /// <summary>
        /// Writes two doubles and then six ints. SkillsData.LoadProgress skips surplus entries by
        /// reading exactly this shape, so a change here needs the same change there.
        /// </summary>
        public void SaveProgress(BinaryWriter w)
        {
            w.Write(this.exp_act);
            w.Write(this.exp_next);
            w.Write(this.level);

            w.Write(this.skillp);
            w.Write(this.exp_mult);

            w.Write(0);
            w.Write(0);
            w.Write(0);
        }

        public void LoadProgress(BinaryReader r)
        {
            this.exp_act = r.ReadDouble();
            this.exp_next = r.ReadDouble();
            this.level = r.ReadInt32();

            this.skillp = r.ReadInt32();
            this.exp_mult = r.ReadInt32();

            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
        }
    }
}
