using RPGView;

namespace DataGen
{
    // A duel (issue 9): Dorn, the arms master (act030), waits at the ring in the town square; his reply
    // starts a duel at the ring between Wren (act031, fighter 0, led with the keys) and himself (fighter 1,
    // led by DuelingAI). Its duel_win and duel_lost scripts show a message, and a win counts on Wren.
    static partial class Program
    {
        // pdef1 of the ring component in the town
        public const int RING = 30;

        static void Duel()
        {
            // A duel plays spot 14 of each fighter (DuelingAI's anim 14) in its phases 0..17: stand, forward,
            // backward, crouch, block, crouched block, attacks high and low, crouched attacks, hits, win, loss
            // and execution.
            Text(@"univ\anims\duel.spot", "actor 18 40\n");
            // The winner's spot 66 (Participat.fatal_spot) binds both fighters for the execution.
            Text(@"univ\anims\execute.spot", "actor 1 40\nactor 1 40\n");

            ActorSpec wren = Fighter("Wren", "Dorn's pupil, eager to fight.");
            int wins = wren.Stat("wins", "Bouts won", 0);
            wren.Schedule("At the ring", 0, 0, RING, 0);
            AddActor(@"univ\scen\actors\act031.dat", wren);

            ActorSpec dorn = Fighter("Dorn", "The arms master of the town.");
            int fight = dorn.Reply("I'll lead Wren against you.", -1,
                Ref(ActorSpec.Script("duel", "set_fighter", 0, 0), wren),
                ActorSpec.Script("duel", "set_fighter", -1, 1),
                ActorSpec.Script("block", "duel_win"),
                ActorSpec.Script("show", "message", 0, 0, 0, "Wren beat Dorn. Dorn: Well fought!"),
                ActorSpec.Script("astat", "+", wins, 1, -1),
                ActorSpec.Script("block", "end"),
                ActorSpec.Script("block", "duel_lost"),
                ActorSpec.Script("show", "message", 0, 0, 0, "Dorn beat Wren. Dorn: Keep your guard up."),
                ActorSpec.Script("block", "end"),
                ActorSpec.Script("duel", "start", RING));
            int later = dorn.Reply("Not now.");
            int hello = dorn.Conversation("Bout", "Wren wants a bout. Will you lead her against me?", fight, later);
            dorn.Schedule("At the ring", 0, 0, RING, 0, 0, hello);
            AddActor(@"univ\scen\actors\act030.dat", dorn);
        }

        // spots 0 stand and 1 walk, the duel spot 14 and the execution spot 66, standing in between
        static ActorSpec Fighter(string name, string descr)
        {
            ActorSpec a = new ActorSpec { name = name, model = "person.vel", com_title = name, descr = descr };
            a.Spot("stand.spot", 0, SELF);
            a.Spot("walk.spot", 0, SELF);
            while (a.spots.Count < 66)
                a.Spot(a.spots.Count == 14 ? "duel.spot" : "stand.spot", 0, SELF);
            a.Spot("execute.spot", 0, SELF, -1);
            return a;
        }
    }
}
