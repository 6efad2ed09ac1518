using System.Collections.Generic;
using System.IO;
using RPGView;

namespace DataGen
{
    // Jobs and timed effects of every part of the sample game, added to these lists and written together
    // after the actors (a public type names its actor by index): public jobs in <univ>\files\jobsinfo.dat,
    // player jobs and public types in <scen>\files\jobsinfo.dat (JobsInfo.Load), timed effects in
    // <scen>\files\teffects.dat (TEffectInfo.Load).
    static partial class Program
    {
        static List<PublicJob> public_jobs = new List<PublicJob>();
        static List<KeyValuePair<PublicType, ActorSpec>> public_types = new List<KeyValuePair<PublicType, ActorSpec>>();
        static List<PlayerJob> player_jobs = new List<PlayerJob>();
        static List<TEffectData> teffects = new List<TEffectData>();

        // Each returns the new entry's index (public job: uj index, as JobSch.job and "job switch" take it).
        static int AddPublicJob(PublicJob j)
        {
            public_jobs.Add(j);
            return public_jobs.Count - 1;
        }

        // t.ac_ind becomes the index of master, the character its citizens and customers are made of.
        static int AddPublicType(PublicType t, ActorSpec master)
        {
            public_types.Add(new KeyValuePair<PublicType, ActorSpec>(t, master));
            return public_types.Count - 1;
        }

        static int AddPlayerJob(PlayerJob j)
        {
            player_jobs.Add(j);
            return player_jobs.Count - 1;
        }

        static int AddTEffect(TEffectData t)
        {
            teffects.Add(t);
            return teffects.Count - 1;
        }

        static void WriteJobs()
        {
            using (BinaryWriter w = Bin(@"univ\files\jobsinfo.dat"))
            {
                w.Write(public_jobs.Count);
                foreach (PublicJob j in public_jobs)
                    j.Save(w);
            }
            using (BinaryWriter w = Bin(@"univ\scen\files\jobsinfo.dat"))
            {
                w.Write(player_jobs.Count);
                foreach (PlayerJob j in player_jobs)
                    WritePlayerJob(w, j);
                w.Write(public_types.Count);
                foreach (KeyValuePair<PublicType, ActorSpec> t in public_types)
                {
                    t.Key.ac_ind = t.Value.index;
                    t.Key.Save(w);
                }
            }
            // TEffectInfo.Save's layout.
            using (BinaryWriter w = Bin(@"univ\scen\files\teffects.dat"))
            {
                w.Write(teffects.Count);
                foreach (TEffectData t in teffects)
                    t.Save(w);
                w.Write(0);                                 // counters
                w.Write("");                                // cdescr
                Ints(w, 0, 0, 0);
            }
        }

        // PlayerJob.Load.
        static void WritePlayerJob(BinaryWriter w, PlayerJob j)
        {
            WriteScripts(w, j.sscript);
            WriteScripts(w, j.escript);
            w.Write(0);                                     // was module name
            Strs(w, j.name, j.descr);
            Ints(w, j.salary, j.length, 0, 0, 0, j.targ_bc);
            w.Write(j.force_sch);
            Ints(w, 0, 0, 0, 0, 0);
        }
    }
}
