// Stand-in for the animations and spots of DirXObjects, the maker's engine library. It keeps phases, sets and
// steps so the game's timing runs, and moves no bones.
//
// Placeholder spot file (what Spot2Info.Load reads), one item a line, '#' starts a comment:
//   actor <phases> [phase_length]      an actor slot whose animation has that many phases (default length 20)
//   sound <background file>            background sound of the animations' set
//   step <phase> <ntime> <x_ray> [<speak> <text...>]
//                                      a step: the phase it plays, its time, its x-ray part and a spoken line
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.DirectX;

namespace DirXObjects
{
    public class AnimSound
    {
        public string bcg_sound_file = "";
        public List<string> rnd_sound_file = new List<string>();
        public int rnd_prob, rnd_dist, stype, sdir;
    }

    public class AnimSet
    {
        public AnimSound snd = new AnimSound();
        public float speed = 1f;
    }

    public class Animation
    {
        public List<int> phase = new List<int>();
        public List<AnimSet> aset = new List<AnimSet> { new AnimSet() };
        public int act_phase, last_phase, time;
        public int act_set, old_set;
        public bool lipsync, reload_sound = true;
        public Vector3 off_pos;
        public Random ra1;

        public Animation(int seed)
        {
            ra1 = new Random(seed);
        }

        public AnimSet Act_Aset
        {
            get { return aset[act_set < aset.Count ? act_set : 0]; }
        }

        public void Copy(Animation src)
        {
            phase = new List<int>(src.phase);
            aset = src.aset;
            act_phase = src.act_phase;
            last_phase = src.last_phase;
            time = src.time;
            act_set = src.act_set;
            old_set = src.old_set;
            off_pos = src.off_pos;
            reload_sound = true;
        }

        public void Save(BinaryWriter w)
        {
            w.Write(act_phase);
            w.Write(last_phase);
            w.Write(time);
            w.Write(act_set);
            w.Write(old_set);
        }

        public void Load(BinaryReader r)
        {
            act_phase = r.ReadInt32();
            last_phase = r.ReadInt32();
            time = r.ReadInt32();
            act_set = r.ReadInt32();
            old_set = r.ReadInt32();
            reload_sound = true;
        }

        // Moves time on; at the end of a phase the next one starts, the last one loops to the first.
        public void Tick(int step)
        {
            if (phase.Count == 0)
                return;
            time += step;
            while (act_phase < phase.Count && time >= phase[act_phase] && phase[act_phase] > 0)
            {
                time -= phase[act_phase];
                last_phase = act_phase;
                act_phase = (act_phase + 1) % phase.Count;
            }
        }

        public void ChangePhase(int p, int t)
        {
            last_phase = act_phase;
            act_phase = p;
            time = t;
        }

        public void ForcePhase(int p, int t)
        {
            ChangePhase(p, t);
        }

        // Follows master's phase; returns the step to tick with (master's pace when step is -1).
        public int SyncAnim(Animation master, int step)
        {
            if (master == null)
                return step;
            last_phase = act_phase;
            act_phase = master.act_phase;
            time = master.time;
            return step == -1 ? 1 : step;
        }

        public void StartLipsync()
        {
            lipsync = true;
        }

        public void StopLipsync()
        {
            lipsync = false;
        }
    }

    public class Spot2Actor
    {
        public int ac_ind = -1, ac_org = -1, val;
        public Animation anim;
        public bool changed, flag1, modified;
        public string file = "";
    }

    public class Spot2Step
    {
        public int phase = -1, ntime, x_ray = -1;
        public List<string> txt = new List<string>();
        public List<int> speak = new List<int>();
    }

    public class Spot2Info : IDisposable
    {
        public List<Spot2Actor> actor = new List<Spot2Actor>();
        public List<Spot2Step> sd = new List<Spot2Step>();
        public string fname = "";
        public int act_sd, anim_type, type;

        // Reads the placeholder spot file; a missing file gives one actor slot with no steps.
        public void Load(string path, int seed)
        {
            fname = Path.GetFileName(path.Replace('\\', '/'));
            actor.Clear();
            sd.Clear();
            string bcg = "";
            string[] lines = File.Exists(path) ? File.ReadAllLines(path) : new[] { "actor 1" };
            foreach (string raw in lines)
            {
                string line = raw.Split('#')[0].Trim();
                if (line == "")
                    continue;
                string[] f = line.Split(new[] { ' ', '\t' }, 5, StringSplitOptions.RemoveEmptyEntries);
                if (f[0] == "actor")
                {
                    Spot2Actor a = new Spot2Actor { anim = new Animation(seed + actor.Count) };
                    int n = f.Length > 1 ? int.Parse(f[1]) : 1, len = f.Length > 2 ? int.Parse(f[2]) : 20;
                    for (int i = 0; i < n; i++)
                        a.anim.phase.Add(len);
                    actor.Add(a);
                }
                else if (f[0] == "sound" && f.Length > 1)
                    bcg = f[1];
                else if (f[0] == "step")
                {
                    Spot2Step s = new Spot2Step { phase = int.Parse(f[1]), ntime = int.Parse(f[2]), x_ray = int.Parse(f[3]) };
                    if (f.Length > 4)
                    {
                        string[] t = f[4].Split(new[] { ' ' }, 2);
                        s.speak.Add(int.Parse(t[0]));
                        s.txt.Add(t.Length > 1 ? t[1] : "");
                    }
                    sd.Add(s);
                }
            }
            foreach (Spot2Actor a in actor)
                a.anim.aset[0].snd.bcg_sound_file = bcg;
        }

        public void Dispose() { }
    }
}
