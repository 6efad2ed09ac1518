using System.Collections.Generic;
using System.IO;
using RPGView;

namespace DataGen
{
    // Quests, tips and ideas: the elder in the town square (act040) starts and finishes quest 0 by his
    // replies; two tips, the first shown at the start and pausing the game; an idea while the quest runs.
    static partial class Program
    {
        public const int Q_WOLVES = 0;

        static void Quests()
        {
            ActorSpec elder = AddActor(@"univ\scen\actors\act040.dat", new ActorSpec
            {
                name = "Elder", model = "person.vel", com_title = "Elder", descr = "The elder of the town."
            });
            elder.Spot("stand.spot", 0, SELF);
            elder.Spot("walk.spot", 0, SELF);
            int take = elder.Reply("I will look into it.", -1,
                Script("quest", "is_primed", Q_WOLVES), Script("quest", "start", Q_WOLVES));
            // "fm" carries its text in op and its type in ind: type 1 is shown by the game window.
            int done = elder.Reply("The forest is quiet now.", -1,
                Script("quest", "is_started", Q_WOLVES), Script("quest", "finish", Q_WOLVES),
                Script("fm", "The elder nods.", 1));
            int bye = elder.Reply("Goodbye.");
            int talk = elder.Conversation("wolves", "Something howls in the forest at night. Will you look into it?", take, done, bye);
            elder.Schedule("day", 0, 0, 40, 0, 0, talk);

            // QuestInfo.Load's order; the start time is day 0, 0:00, so the quest is primed a minute in.
            using (BinaryWriter w = Bin(@"univ\scen\quests\quests.dat"))
            {
                w.Write(1);
                Strs(w, "wolves", "The howling");
                Ints(w, 0, 0, 0, 0);                    // start day, hour, minute, start_with
                Ints(w, 500, 0, 0, 0);                  // end day, hour, minute, end_with
                w.Write(0);                             // type
                w.Write("");
                w.Write(0);                             // start scripts
                Strs(w, "<elder.png>The elder asks you to find out\nwhat howls in the forest at night.",
                    "You told the elder that the forest\nis quiet. He thanks you.");
                w.Write(1);                             // end scripts
                Script("show", "message", 0, 0, "The elder gives you his blessing.").Save(w);
                Ints(w, 0, 0, 0, 0, 0);
            }
            Blank(@"univ\scen\quests\img\elder.png");

            // Tip 0 runs at the start (run_when 1) and pauses the game until its Next label is
            // clicked; tip 1 follows it.
            List<TipInfo> tips = new List<TipInfo>
            {
                new TipInfo { name = "welcome", next = 1, run_when = 1, pause_game = true,
                    line = { "Welcome to the sample game.", "Left click on the floor to walk there." } },
                new TipInfo { name = "talk", line = { "Click a person to talk.", "The elder in the square has a task for you." } },
            };
            using (BinaryWriter w = Bin(@"univ\scen\quests\tips.dat"))
            {
                w.Write(tips.Count);
                foreach (TipInfo t in tips)
                    t.Save(w);
            }

            IdeasInfo idea = new IdeasInfo { name = "forest", priority = 1, text = { "The howling came from the forest. I should look there." } };
            idea.script.Add(Script("quest", "is_started", Q_WOLVES));
            using (BinaryWriter w = Bin(@"univ\scen\files\ideas.dat"))
            {
                w.Write(1);
                idea.Save(w);
            }
        }
    }
}
