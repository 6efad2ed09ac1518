using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX;
using DirXObjects;
using Xunit;

namespace RPGView.Tests
{
    // The living town (datagen/Town.cs) through the game window: Marta's day, the clock's new day and its
    // autosave, both time modes, the townsfolk as citizens and customers, the archive job and its timed
    // effect, and the archive's opening hours. A game minute is 100 frames.
    public class TownTests : WindowTest
    {
        const int MARKET = 60, HALL = 61, SHOP1 = 62, SHOP2 = 63, VISIT = 64, ARCHIVE_DOOR = 65;   // pdef1s
        const int JOB_VISITING = 61;        // the public job "Visiting the hall"'s pdef
        const int TE_ARCHIVE = 60;

        public TownTests()
        {
            PickStart();
        }

        void NewGame()
        {
            ClickNewGame();
            Frames(20);
        }

        // frames until the clock reads h:m
        void Until(int h, int m)
        {
            for (int i = 0; i < 100000 && w.scene.time.GetMinutes() < h * 60 + m; i++)
                w.Frame();
        }

        Scene S
        {
            get { return w.scene; }
        }

        ActorInfo Marta
        {
            get { return S.ac.Find(a => a.pers.name == "Marta"); }
        }

        TEffectData Effect
        {
            get { return S.p.teffect.te.Find(t => t.id == TE_ARCHIVE); }
        }

        double Money
        {
            get { return S.p.si.Find(s => s.cat == 5).Val; }
        }

        string SaveFile(int slot)
        {
            return Path.Combine(dir, "univ", "scen", "saves", string.Format("save{0:00}.dat", slot));
        }

        // the component an actor stands in, by pdef1 (-1 none)
        int At(ActorInfo a)
        {
            return a.amc.comp_act >= 0 && a.amc.comp_act < S.so.bc.Count ? S.so.bc[a.amc.comp_act].pdef1 : -1;
        }

        // customers in the map at the job spot with pdef1
        List<ActorInfo> CustomersAt(int pdef1)
        {
            return S.ac.FindAll(a => a.cit_ind >= 0 && a.in_map && a.asch != -1 && a.Act_Sch.comp == pdef1);
        }

        // A minute later (after a conversation the player stands still for a moment, and after a new
        // period people take up their places at the next minute), clicks Marta; her replies.
        List<DisplayLine> Talk()
        {
            Frames(101);
            ActorInfo t = Marta;
            ClickWorld(Vector3.TransformCoordinate(new Vector3(), t.mod.JointPos(0) * Matrix.Translation(t.Act_Anim.off_pos) * Matrix.RotationZ(t.amc.Rot.Z) * Matrix.Translation(t.amc.Trans)));
            for (int i = 0; i < 1000 && !S.com_disp.visible; i++)
                Frames(1);
            Frames(10);
            return S.com_disp.ld.FindAll(l => l.kind == 2);
        }

        void Reply(string text)
        {
            Talk();
            Say(text);
        }

        // clicks a reply of the open conversation
        void Say(string text)
        {
            DisplayLine r = S.com_disp.ld.Find(l => l.kind == 2 && l.text == text);
            Assert.True(r != null, "no reply " + text);
            w.MouseMoveAt(r.x + 5, r.y + 5);
            w.MouseDownAt(r.x + 5, r.y + 5);
            w.MouseUpAt();
            Frames(1);
        }

        // a button of the job offer
        void Answer(string text)
        {
            Button b = null;
            foreach (Control c in w.job_offer.Controls)
                if (c is Button && c.Visible && c.Text == text)
                    b = (Button)c;
            Assert.True(b != null, "no button " + text);
            b.PerformClick();
        }

        void TakeTheJob()
        {
            Reply("Any work for me?");
            Assert.True(w.JobOfferOpen());
            Answer("Take the job");
        }

        // Clicks the archive door (in the hall or in the archive); true when the map changed.
        bool GoThroughTheArchiveDoor()
        {
            int start = S.act_map;
            Frames(20);
            ClickWorld(S.so.bc.Find(b => b.pdef1 == ARCHIVE_DOOR || b.pdef1 == ARCHIVE_DOOR + 1).trans + new Vector3(0, 0, -1));
            for (int i = 0; i < 2000 && S.act_map == start; i++)
                Frames(1);
            return S.act_map != start;
        }

        [Fact]
        public void AsTheClockRunsMartaGoesFromTheMarketToTheHall()
        {
            NewGame();
            Assert.Equal("At the market", Marta.Act_Sch.name);
            Assert.Equal(MARKET, At(Marta));

            Until(7, 45);
            Frames(101);
            Assert.Equal("In the town hall", Marta.Act_Sch.name);
            Assert.Equal("Marta walks over to the town hall.", w.last_message);
            Frames(1000);
            Assert.Equal(HALL, At(Marta));
        }

        [Fact]
        public void MidnightBringsANewDayAndItsAutosave()
        {
            NewGame();
            Until(7, 46);
            S.time.h = 23;
            S.time.m = 59;
            Frames(101);
            Assert.Equal(2, S.time.d);
            Assert.Equal(0, S.time.h);
            Assert.True(File.Exists(SaveFile(6)));
            Assert.Equal("At the market", Marta.Act_Sch.name);
            // the public jobs' hours (6 to 20) are over: the customers have gone
            Assert.Empty(CustomersAt(SHOP1));

            w.KeyAt(Keys.Escape);
            ClickRow("Slot 6 (autosave)");
            ClickRow("Load game");
            Assert.True(w.scene != null, w.menu_word);
            Assert.Equal(2, S.time.d);
        }

        [Fact]
        public void InPeriodsWaitingMovesOnAPeriodAndPastTheLastANewDayComes()
        {
            w.gi.ascen.time_type = 1;
            NewGame();
            Assert.True(S.time.per_active);
            Assert.Equal(0, S.time.p);
            Assert.Equal(0, S.time.h);
            Assert.Equal("At the market", Marta.Act_Sch.name);

            Reply("I'll wait a while.");
            Assert.Equal(1, S.time.p);
            Reply("I'll wait a while.");
            Assert.Equal(2, S.time.p);
            Assert.InRange(S.time.h, 12, 17);
            Frames(101);
            Assert.Equal("In the town hall", Marta.Act_Sch.name);
            Frames(1000);
            Assert.Equal(HALL, At(Marta));

            Assert.False(File.Exists(SaveFile(6)));
            Reply("I'll wait a while.");
            Reply("I'll wait a while.");
            Assert.Equal(2, S.time.d);
            Assert.Equal(0, S.time.p);
            Frames(101);
            Assert.True(File.Exists(SaveFile(6)));
            Assert.Equal("At the market", Marta.Act_Sch.name);
        }

        [Fact]
        public void TownsfolkAreCitizensAndCustomersAtTheJobSpots()
        {
            // actor files numbered from 1, not 0: clones come from their actor's own file
            for (int n = 12; n >= 0; n--)
                File.Move(Path.Combine(dir, "univ", "scen", "actors", string.Format("act{0:000}.dat", n)), Path.Combine(dir, "univ", "scen", "actors", string.Format("act{0:000}.dat", n + 1)));
            NewGame();
            string[] names = File.ReadAllLines(Path.Combine(dir, "univ", "files", "names00.txt"));
            Assert.Equal(4, S.p.job.cit.Count);
            foreach (Citizen c in S.p.job.cit)
                Assert.Contains(c.pers.com_title, names);
            foreach (int spot in new[] { SHOP1, SHOP2, VISIT })
            {
                ActorInfo a = Assert.Single(CustomersAt(spot));
                Assert.Equal("Townsperson", a.pers.name);
                Assert.Contains(a.pers.com_title, names);
                Frames(100);
                Assert.Equal(spot, At(a));
            }
            // three townsfolk at work: the type's actor and two clones of it
            Assert.Equal(3, S.ac.FindAll(a => a.pers.name == "Townsperson").Count);

            // a party of one hour ticket: "fill_close" takes one of the folk near the player for this hour and
            // stops, "unsub" lets him go
            S.p.party.Add(new PartyInfo { ticket = { new PartyTicketInfo { type = 2 } } });
            int party = S.p.party.Count - 1, h = S.time.h;
            Action<string, int> run = (op, who) => S.p.ac_dummy.ApplyScripts(new List<ScriptInfo> { new ScriptInfo("party", op, party, h, who) }, -1);
            Assert.True(System.Threading.Tasks.Task.Run(() => run("fill_close", 0)).Wait(10000), "fill_close never ends");
            int joined = S.p.party[party].ticket[0].fill[h];
            Assert.NotEqual(-1, joined);
            run("unsub", joined);
            Assert.Equal(-1, S.p.party[party].ticket[0].fill[h]);
            // spots kept for good are given up while the jobs are closed, and taken again next morning
            foreach (PublicJob j in S.p.job.uj)
                j.change = 3;
            S.time.d = 2; S.time.h = 7; S.ResetCustomers();
            S.time.h = 21; S.ResetCustomers();
            S.time.d = 3; S.time.h = 7; S.ResetCustomers();
            Frames(101);
            foreach (int spot in new[] { SHOP1, SHOP2, VISIT })
                Assert.Single(CustomersAt(spot));

            // a roll past the weights of the type's focus values takes the first value
            PublicType t = S.p.job.ut[0];
            ActorInfo a0 = CustomersAt(SHOP1)[0];
            a0.pers.si.Add(new StatInfo("Focus", 0, 0, 100));
            t.focus_si = a0.pers.si.Count - 1; t.imp_prob.Add(1); t.imp_ind.Add(5);
            S.p.job.ra1 = new Random(1);
            S.p.job.GenerateCitizen(t, a0.index, 10);
            Assert.Equal(5, a0.pers.si[t.focus_si].Val);
        }

        [Fact]
        public void TheJobSwitchEmptiesTheHallsSpotUntilTheJobIsOnAgain()
        {
            NewGame();
            TakeTheJob();
            Frames(1);
            Assert.Contains(JOB_VISITING, S.p.job.disabled);
            // the town's customers are placed anew on the way back from the archive
            Until(8, 0);
            Assert.True(GoThroughTheArchiveDoor());
            Assert.True(GoThroughTheArchiveDoor());
            Assert.Empty(CustomersAt(VISIT));
            Assert.Single(CustomersAt(SHOP1));

            for (int i = 0; i < 10000 && Effect.active; i++)
                Frames(1);
            Assert.Empty(S.p.job.disabled);
            Assert.True(GoThroughTheArchiveDoor());
            Assert.True(GoThroughTheArchiveDoor());
            Assert.Single(CustomersAt(VISIT));

            // a visitor whose schedule fails its scripts is not hidden by the shoppers' schedule
            foreach (ActorInfo a in S.ac.FindAll(x => x.aai.sch.Exists(y => y.name == "Shopping")))
            {
                Array.Clear(a.aai.sch.Find(y => y.name == "Shopping").day_prob, 0, 7);
                a.aai.sch.Find(y => y.name == "Visiting the hall").insert_script.Add(new ScriptInfo("pstat", "==", 0, -1, 0));
            }
            S.time.d++;
            S.ResetCustomers();
            Frames(101);
            Assert.False(Assert.Single(CustomersAt(VISIT)).force_hidden);
        }

        [Fact]
        public void TheJobOfferedAndTakenRunsItsStartScriptsAndEndsWithItsEffect()
        {
            NewGame();
            Reply("Any work for me?");
            Assert.True(w.JobOfferOpen());
            Assert.Contains("Archive clerk", w.job_offer.q_txt);
            Assert.Contains("Salary: 20", w.job_offer.q_txt);
            int clock = S.time.GetMinutes() * 200 + S.time.s;
            Frames(10);
            Assert.Equal(clock, S.time.GetMinutes() * 200 + S.time.s);

            Answer("Take the job");
            Assert.False(w.JobOfferOpen());
            Assert.True(Effect.active);
            Assert.Equal(60, Effect.timer);
            Frames(1);
            Assert.Equal("You start sorting the town records.", w.last_message);

            int start = S.time.GetMinutes();
            for (int i = 0; i < 10000 && Effect.active; i++)
                Frames(1);
            Assert.InRange(S.time.GetMinutes() - start, 55, 65);
            Frames(1);
            Assert.Equal(120, Money);
            Assert.Equal("Your archive work is over. Marta pays you $20.", w.last_message);
        }

        [Fact]
        public void AJobOfferTurnedDownOrLeftForTheMenuRunsNothing()
        {
            NewGame();
            Reply("Any work for me?");
            Answer("No, thanks");
            Frames(1);
            Assert.False(w.JobOfferOpen());
            Assert.False(Effect.active);
            Assert.Empty(S.p.job.disabled);

            // Esc to the menu closes an open offer, and the next game's clock runs
            Reply("Any work for me?");
            QuestionForm offer = w.job_offer;
            w.KeyAt(Keys.Escape);
            Assert.False(offer.Visible);
            NewGame();
            int clock = S.time.GetMinutes() * 200 + S.time.s;
            Frames(10);
            Assert.NotEqual(clock, S.time.GetMinutes() * 200 + S.time.s);
            Assert.False(Effect.active);
        }

        [Fact]
        public void StoppingTheWorkEndsTheEffectAndTheJobOnce()
        {
            const string STOP = "I'll stop the archive work for today.";
            NewGame();
            Assert.False(Talk().Exists(l => l.text == STOP));
            Say("Goodbye.");
            TakeTheJob();
            Reply(STOP);
            Frames(1);
            Assert.False(Effect.active);
            Assert.Equal(-1, Effect.job_id);
            Assert.Equal(120, Money);
            Assert.Equal("Your archive work is over. Marta pays you $20.", w.last_message);

            Assert.False(Talk().Exists(l => l.text == STOP));
            Say("Goodbye.");
            int start = S.time.GetMinutes();
            Frames(7000);
            Assert.True(S.time.GetMinutes() - start >= 60);
            Assert.Equal(120, Money);
        }

        [Fact]
        public void TheArchiveSendsThePlayerOutBeforeItOpensAndKeepsHimAfter()
        {
            NewGame();
            Assert.True(GoThroughTheArchiveDoor());
            Assert.Equal("Archive", S.so.map_name);
            Frames(200);
            Assert.Equal(1, S.act_map);
            // at the door in the hall
            Assert.True((S.p.amc.Trans - new Vector3(37, 6, 0)).Length() < 0.6f, "player at " + S.p.amc.Trans);

            Until(8, 0);
            Assert.True(GoThroughTheArchiveDoor());
            Frames(1000);
            Assert.Equal("Archive", S.so.map_name);
        }
    }
}
