using RPGView;

namespace DataGen
{
    // The living town: Marta (act060) keeps the market in the square until a quarter to eight, then the
    // town hall, and offers the archive job, which a timed effect runs for an hour; townsfolk (act061, a
    // public type) fill the spots of two public jobs as citizens and customers, named from
    // <univ>\files\names00.txt; the archive (a map open from 8 to 17) lies behind the door in the hall
    // (objects icomp0060 and icomp0061). Map components are in Universe.cs.
    static partial class Program
    {
        public const int TE_ARCHIVE = 60;                   // the archive work's effect id

        static void Town()
        {
            Text(@"univ\files\names00.txt", "Anna\nBoris\nCecilia\nDaniel\nEva\nFilip\nGreta\nHugo\n");

            // Townsfolk: citizens of their public type, placed at the spots of the public jobs (pdef3)
            // while a job's hours last. copies 1 makes the character its own clone group, so customers
            // are it and clones of it, with no day schedule of their own.
            int shopping = AddPublicJob(new PublicJob { name = "Shopping", pdef = 60, hstart = 6, hend = 20 });
            // Shoppers keep their spot for the day (change 0), visitors are picked anew each time (4).
            int visiting = AddPublicJob(new PublicJob { name = "Visiting the hall", pdef = 61, hstart = 6, hend = 20, change = 4 });
            ActorSpec folk = new ActorSpec { name = "Townsperson", model = "person.vel", com_title = "Townsperson", descr = "Someone from the town.", copies = 1 };
            int stand = folk.Spot("stand.spot", 0, SELF);
            folk.Spot("walk.spot", 0, SELF);
            int chat = folk.Conversation("Chat", "Fine day for it, isn't it?", folk.Reply("Goodbye."));
            PublicType townsfolk = new PublicType { name = "Townsfolk", cit_nmr = 4, variant = 0, focus_si = -1 };
            townsfolk.js.Add(new JobSch { job = shopping, sch = folk.Schedule("Shopping", 0, 0, -1, stand, 0, chat) });
            townsfolk.js.Add(new JobSch { job = visiting, sch = folk.Schedule("Visiting the hall", 0, 0, -1, stand, 0, chat) });
            AddActor(@"univ\scen\actors\act061.dat", folk);
            AddPublicType(townsfolk, folk);

            // The archive job: its start scripts start the effect and tie it to the job, so that the
            // effect's end ends the job; meanwhile the hall takes no visitors.
            int te = AddTEffect(new TEffectData
            {
                name = "Archive work", descr = "You are sorting the town records.", id = TE_ARCHIVE, lvl = 0,
                start_check = 1, def_timer = 60, next = -1
            });
            PlayerJob archive = new PlayerJob { name = "Archive clerk", descr = "Sort the town records in the archive for an hour.", salary = 20, length = 60 };
            int job = AddPlayerJob(archive);
            archive.sscript.Add(ActorSpec.Script("teffect", "activate", TE_ARCHIVE, 0, -1));
            archive.sscript.Add(ActorSpec.Script("teffect", "job_id", te, job));
            archive.sscript.Add(ActorSpec.Script("job", "switch", visiting, 0));
            archive.sscript.Add(ActorSpec.Script("show", "message", spom: "You start sorting the town records."));
            archive.escript.Add(ActorSpec.Script("pstat", "+", 0, archive.salary));      // money, player stat 0
            archive.escript.Add(ActorSpec.Script("job", "switch", visiting, 1));
            archive.escript.Add(ActorSpec.Script("show", "message", spom: "Your archive work is over. Marta pays you $20."));

            // Marta: two places a day. The archive work can be stopped while it runs (shown while its effect
            // is active). Waiting passes an hour (by the minute) or a period (time_type 1).
            ActorSpec marta = new ActorSpec { name = "Marta", model = "person.vel", com_title = "Marta", descr = "The town clerk." };
            stand = marta.Spot("stand.spot", 0, SELF);
            marta.Spot("walk.spot", 0, SELF);
            int work = marta.Reply("Any work for me?", -1, ActorSpec.Script("show", "job", job));
            int stop = marta.Reply("I'll stop the archive work for today.", -1, ActorSpec.Script("teffect", "is_active", TE_ARCHIVE),
                ActorSpec.Script("teffect", "deactivate", TE_ARCHIVE, 0, 0));
            int wait = marta.Reply("I'll wait a while.", -1, ActorSpec.Script("time", "+", 0, 60), ActorSpec.Script("time", "period+", 0, 1));
            marta.replies[wait].start_type = 2;
            int hello = marta.Conversation("Hello", "Good day. I keep the market until a quarter to eight, then the town hall. The archive behind the hall is open from eight to five.",
                work, stop, wait, marta.Reply("Goodbye."));
            marta.Schedule("At the market", 0, 0, 60, stand, 0, hello);
            marta.Schedule("In the town hall", 7, 45, 61, stand, 0, hello,
                ActorSpec.Script("show", "message", spom: "Marta walks over to the town hall."));
            AddActor(@"univ\scen\actors\act060.dat", marta);

            // The archive door, on both sides: going through it changes the map.
            ActorSpec door_in = new ActorSpec { name = "Archive door", type = 1, pdef = 65 };
            int enter = door_in.Conversation("Enter", "");
            door_in.conversations[enter].script.Add(ActorSpec.Script("map", "change", map_archive, 66));
            door_in.Schedule("Door", 0, 0, -2, -1, 0, enter);
            AddActor(@"univ\scen\components\icomp0060.dat", door_in);
            ActorSpec door_out = new ActorSpec { name = "Archive door", type = 1, pdef = 66 };
            int leave = door_out.Conversation("Leave", "");
            door_out.conversations[leave].script.Add(ActorSpec.Script("map", "change", 1, 65));      // the town
            door_out.Schedule("Door", 0, 0, -2, -1, 0, leave);
            AddActor(@"univ\scen\components\icomp0061.dat", door_out);
        }
    }
}
