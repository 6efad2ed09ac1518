/*
 * Holds data for talents and conversation topics, each with script lists and binary Save and Load
 * methods. Load must read exactly what Save wrote, including trailing values that it drops.
 * TalentInfo decides through IsOn whether a talent applies. TopicInfo keeps definition data
 * (Save/Load) apart from play progress (SaveProgress/LoadProgress). The progress is a queue of
 * caller ids, filled by Add and drained by Use, plus a done counter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;


namespace RPGView
{
    public class TalentInfo
    {
        public string name = "new_talent"; public string descr = "";




        public int show = 0;
        public int s_ind = 0;
        public int s_val = 0;



        public bool active_hidden = true;  //   0/1    hidden not possible until use    
        public int exclusive = 0;//   0/1  delete other talent from the same class  
        public int impact = 0;
        public bool hidden = true;       //  0/1    not visible in training 
        public bool disabled = false;         //  0/1
        public int prob = 5;
        /// <summary>
        /// Starts with three script lists. Load replaces them with however many the stream holds.
        /// </summary>
        public List<List<ScriptInfo>> script = new List<List<ScriptInfo>>();

        public TalentInfo()
        {
            for (int a = 0; a < 3; a++)
            {
                script.Add(new List<ScriptInfo>());
            }
        }

        /// <summary>
        /// On unless disabled, provided active_hidden is set or the talent is not hidden.
        /// </summary>
        public bool IsOn()
        {
            bool ret = false;
            if ((active_hidden) || (!hidden)) 
            {
                if (!disabled) ret = true;
            }
            return ret;
        }
 

        /// <summary>
        /// hidden and disabled are not written. Load derives hidden from show.
        /// </summary>
        public void Save(BinaryWriter w)
        {
            w.Write(name);
            w.Write(descr);
            w.Write(show);
            w.Write(s_ind);
            w.Write(s_val);
            w.Write(active_hidden);
            w.Write(exclusive);
            w.Write(impact);
            w.Write(script.Count);
            for (int a = 0; a < script.Count; a++)
            {
                w.Write(script[a].Count);
                for (int c = 0; c < script[a].Count; c++)
                {
                    script[a][c].Save(w);
                }
            }
            w.Write(prob);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(false);
        }

        /// <summary>
        /// Reads the layout written by Save. When show is nonzero, hidden keeps the value it had
        /// before Load, which is true for a new instance.
        /// </summary>
        public void Load(BinaryReader r)
        {
            name = r.ReadString();
            descr = r.ReadString();
            show = r.ReadInt32();
            s_ind = r.ReadInt32();
            s_val = r.ReadInt32();
            active_hidden = r.ReadBoolean();
            exclusive = r.ReadInt32();
            impact = r.ReadInt32();
            int i = r.ReadInt32();
            script.Clear();
            int j;
            for (int a = 0; a < i; a++)
            {
                script.Add(new List<ScriptInfo>());
                j = r.ReadInt32();
                for (int c = 0; c < j; c++)
                {
                    script[a].Add(new ScriptInfo());
                    script[a][c].Load(r);
                }
            }
             prob = r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadBoolean();
            if (show == 0) hidden = false; // visible by default when in code show == 0
        }

    }

    public class TopicInfo
    {
        public string name = "new";
        public int type = 0;   // 0 talk 1 order 2 frequent order 
        public int done = 0;
        public List<ScriptInfo> add_script = new List<ScriptInfo>();
        public List<ScriptInfo> use_script = new List<ScriptInfo>();
        /// <summary>
        /// Ids of callers waiting for this topic, oldest first. Only SaveProgress stores them.
        /// </summary>
        public List<int> caller = new List<int>();

        public void Save(BinaryWriter w)
        {
            w.Write(name);
            w.Write(type);
            w.Write(add_script.Count);
            for (int a = 0; a < add_script.Count; a++)
            {
                add_script[a].Save(w);
            }
            w.Write(use_script.Count);
            for (int c = 0; c < use_script.Count; c++)
            {
                use_script[c].Save(w);
            }
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(false);
        }

        public void Load(BinaryReader r)
        {
            name = r.ReadString();
            type = r.ReadInt32();
            int i = r.ReadInt32();
            add_script.Clear();
            for (int a = 0; a < i; a++)
            {
                add_script.Add(new ScriptInfo());
                add_script[a].Load(r);
            }
            i = r.ReadInt32();
            use_script.Clear();
            for (int a = 0; a < i ; a++)
            {
                use_script.Add(new ScriptInfo());
                use_script[a].Load(r);
            }
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadBoolean();
        }

        /// <summary>
        /// Saves only play state: the caller queue and done, followed by two zero ints that
        /// LoadProgress skips.
        /// </summary>
        public void SaveProgress(BinaryWriter w)
        {
            w.Write(caller.Count);
            for (int a = 0; a < caller.Count; a++)
            {
                w.Write(caller[a]);
            }
            w.Write(done);
            w.Write(0);
            w.Write(0);
        }

        public void LoadProgress(BinaryReader r)
        {
            caller.Clear();
            int i = r.ReadInt32();
            for (int a = i; a > 0; a--)
            {
                caller.Add(r.ReadInt32());
            }
             done = r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
        }

        /// <summary>
        /// Queues a caller according to type. Type 0 queues only when nothing is queued and the
        /// topic was never used. Type 1 queues on every call, including repeats. Type 2 queues each
        /// distinct caller once.
        /// </summary>
        public void Add(int acall)
        {
            if ((type == 0) && (caller.Count == 0) && (done == 0)) caller.Add(acall);   // check is done - can't say again
            if (type == 1) caller.Add(acall);
            if ((type == 2) && (!caller.Contains(acall))) caller.Add(acall);
        }

        public bool Is()    // caller .count
        {
            if (caller.Count > 0) return true;
            else return false;
        }

        /// <summary>
        /// Counts one use. For types 0 and 1 the oldest caller is removed. Type 2 callers stay
        /// queued, so Is stays true for them.
        /// </summary>
        public void Use()   // caller .count
        {
            if ((caller.Count > 0) && (type != 2)) caller.RemoveAt(0);
            done++;
        }

        /// <summary>
        /// True once done is nonzero, either after a Use call or from loaded progress.
        /// </summary>
        public bool Done()
        {
            if (done == 0) return false;
            else return true;
        }
    }
}
