using RPGView;

namespace DataGen
{
    // Issue 5: someone to talk to and something to use in the town. Mira sells herbs at her stall and
    // talks; the workbench (an object) sends the player to work with Tom, whose bench spot is a menu.
    static partial class Program
    {
        static void Talk()
        {
            ActorSpec mira = new ActorSpec
            {
                name = "Mira", gender = 1, model = "person.vel", com_title = "Mira", relation = "Herbalist",
                descr = "A herbalist with a stall in the square."
            };
            mira.Spot("stand.spot", 0, SELF);
            mira.Spot("walk.spot", 0, SELF);
            int trust = mira.Stat("trust", "Trust", 50);
            mira.stats[trust].cat = 1;                  // a bar in the person panel
            int bye = mira.Reply("Goodbye.");
            int herbs = mira.Conversation("Herbs", "Sage, mint and thyme, picked in the forest clearing.", bye);
            int more = mira.Reply("What herbs do you sell?", herbs);
            int praise = mira.Reply("Your herbs look splendid.", -1,
                Script("astat", "+", trust, 10, "", -1),
                Script("show", "message", 0, 0, "Mira smiles: her trust in you grows."));
            int hello = mira.Conversation("Greeting", "Good day! Fresh herbs from the forest, if you like.", more, praise);
            mira.Schedule("Selling herbs", 0, 0, PDEF_MIRA_STALL, 0, 0, hello);
            mira.Schedule("Closing the stall", 21, 0, PDEF_MIRA_STALL, 0, 0);
            AddActor(@"univ\scen\actors\act000.dat", mira);

            // Tom works the bench with the player: slot 0 is Tom, slot 1 (-2) the player, so the
            // schedule forces the player (rtype 2) and, being time controlled, runs the spot at once.
            Text(@"univ\anims\bench.spot", "actor 3 20\nactor 3 20\nstep 0 0 -1\nstep 1 0 -1 1 Tom nods at the planks.\nstep 2 0 -1 1 Tom grins at the spoon.\n");
            ActorSpec tom = new ActorSpec
            {
                name = "Tom", model = "person.vel", com_title = "Tom", relation = "Carpenter",
                descr = "The carpenter who keeps the workbench."
            };
            tom.Spot("stand.spot", 0, SELF);
            tom.Spot("walk.spot", 0, SELF);
            int bench = tom.Spot("bench.spot", 0, SELF, -2);
            tom.Schedule("At his stall", 0, 0, PDEF_TOM_STALL, 0);
            int work = tom.Schedule("Bench work", 0, 0, PDEF_BENCH, bench, 0);
            ScheduleInfo w = tom.schedules[work];
            w.trigger = 1;                              // not a daily entry: the workbench inserts it
            w.time_control = 1;
            w.last = 30;                                // "Finish" moves the clock to the entry after it
            // The menu: a start button (next_sitem -1) makes the spot scored; the two jobs lead to
            // items 1 and 2, from which "Finish" ends the spot with its score.
            ButtonInfo scored = new ButtonInfo { next_sitem = -1 };
            scored.req_sitem.Clear();
            scored.script.Add(Script("scene", "is_scored", 0, 1));
            w.but_info.Add(scored);
            ButtonInfo saw = new ButtonInfo("Saw the planks", 0, 1);
            saw.script.Add(Script("scene", "score+", 0, 10));
            w.but_info.Add(saw);
            ButtonInfo carve = new ButtonInfo("Carve a spoon", 0, 2);
            carve.script.Add(Script("scene", "score+", 0, 5));
            w.but_info.Add(carve);
            ButtonInfo finish = new ButtonInfo("Finish", 1, -2);
            finish.req_sitem.Add(2);
            w.but_info.Add(finish);
            AddActor(@"univ\scen\actors\act001.dat", tom);

            ActorSpec wb = new ActorSpec
            {
                name = "Workbench", type = 1, pdef = PDEF_BENCH, com_title = "Workbench",
                descr = "Saws, chisels and a pile of planks."
            };
            int leave = wb.Reply("Leave it.");
            int use = wb.Reply("Work at the bench with Tom.", -1, Ref(Script("schedule", "force_act", 0, work), tom));
            int look = wb.Conversation("Bench", "Saws, chisels and planks. Tom keeps the tools sharp.", use, leave);
            wb.Schedule("Standing", 0, 0, -2, -1, 0, look);
            AddActor(@"univ\scen\components\icomp0000.dat", wb);
        }
    }
}
