using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Xunit;

namespace RPGView.Tests
{
    // The world map, fast travel and waiting through the game window, on a copy of data/: the carter
    // (act050) in the town square opens the map; sites Town (8, 10) and Forest (14, 18) change the map
    // on arrival; the wolves' encounter asks on any journey.
    public class TravelTests : WindowTest
    {
        string asked;

        GlobalMapControl Gm { get { return w.scene.gm; } }

        void NewGame(int start)
        {
            SampleData.StartGame(w, start);
            Frames(20);
        }

        // the screen point of a site, as the window gives the mouse to the map
        Point Site(int i)
        {
            Vector3 p = Gm.Act_Gmi.site[i].p;
            return new Point((int)Math.Round((p.X - 2.3f) * 12.4f), (int)Math.Round(p.Y * 12.4f));
        }

        ActorInfo Carter { get { return Actor("Carter"); } }

        // Clicks the carter, walks to him and picks the reply that opens the map.
        void OpenMapByCarter()
        {
            Point pc = Screen(Carter.amc.Trans);
            w.MouseMoveAt(pc.X, pc.Y);
            ClickScreen(pc);
            for (int i = 0; i < 300 && !w.scene.com_disp.visible; i++)
                Frames(1);
            Assert.True(w.scene.com_disp.visible, "no talk with the carter");
            Frames(10);
            var ld = w.scene.com_disp.ld;
            int line = ld.FindIndex(l => l.kind == 2 && l.text.Contains("Show me the map"));
            Assert.True(line != -1, "no reply that opens the map");
            ClickScreen(new Point(w.scene.com_disp.x0 + 5, ld[line].y + 5));
            Frames(1);
        }

        // The encounter's question answered with the button of that text (Enter, Ignore, Disable).
        void Answer(string button)
        {
            QuestionForm q = w.scene.p.qform;
            q.Shown += (o, e) =>
            {
                asked = q.q_txt;
                q.Close();              // not by a button: stays open
                Assert.True(q.Visible);
                foreach (Control c in q.Controls)
                    if (c is Button && c.Text == button)
                        ((Button)c).PerformClick();
            };
        }

        // Hovers and clicks site i on the open map, then lets the map's timer run the journey.
        void Journey(int i)
        {
            ClickScreen(Site(i));
            DateTime t0 = DateTime.Now;
            while (Gm.timer1.Enabled && (DateTime.Now - t0).TotalSeconds < 30)
                Application.DoEvents();
            Assert.False(Gm.timer1.Enabled, "the journey did not end");
        }

        [Fact]
        public void TheCartersReplyOpensTheWorldMap()
        {
            NewGame(0);
            OpenMapByCarter();
            Assert.Equal(0, Gm.global_ind);
            Assert.True(Gm.can_close);
            Assert.False(w.scene.com_disp.visible);
        }

        [Fact]
        public void HoveringASiteNamesIt()
        {
            NewGame(0);
            OpenMapByCarter();
            Point forest = Site(1);
            w.MouseMoveAt(forest.X, forest.Y);
            Frames(1);
            Assert.Equal("Forest", Gm.disp.td[0].text);
            Assert.Contains("Old trees", w.last_message);
            Point town = Site(0);
            w.MouseMoveAt(town.X, town.Y);
            Assert.Equal("Town (Current location)", Gm.disp.td[0].text);
            w.MouseMoveAt(forest.X + 30, forest.Y);
            Assert.Equal("", Gm.disp.td[0].text);
        }

        [Fact]
        public void AClickTravelsToTheSiteAndTheArrivalChangesTheMap()
        {
            NewGame(0);
            OpenMapByCarter();
            Answer("Ignore");
            Journey(1);
            Assert.Contains("Wolves", asked);
            Assert.Equal("Arrived at destination", Gm.disp.td[0].text);
            Assert.Equal(Gm.Act_Gmi.site[1].p, Gm.Act_Gmi.ppos);
            // 20 ticks of 6 minutes from 7:30
            Assert.Equal(9, w.scene.time.h);
            Assert.Equal(30, w.scene.time.m);
            Assert.Equal(1, w.scene.act_map);

            ClickScreen(500, 500);
            Assert.Equal(-1, Gm.global_ind);
            Assert.Equal(2, w.scene.act_map);
            Assert.Equal("Forest", w.scene.so.map_name);
            // at the forest gate's access point
            Assert.True((w.scene.p.amc.Trans - new Vector3(15, 4, 0)).Length() < 0.6f, "player at " + w.scene.p.amc.Trans);
        }

        [Fact]
        public void EnteringTheEncounterLeavesTheRoadForTheForest()
        {
            NewGame(1);
            Assert.Equal(Gm.gmi[0].site[1].p, Gm.gmi[0].ppos);
            w.scene.ShowGlobal(0, 0, 0);
            Answer("Enter");
            Journey(0);
            Assert.Equal("Random Encounter", Gm.disp.td[0].text);
            Assert.Equal(-1, Gm.global_ind);
            // not the town: the forest again, entered at its gate by the forest site's scripts
            Assert.Equal(2, w.scene.act_map);
            Assert.True((w.scene.p.amc.Trans - new Vector3(15, 4, 0)).Length() < 0.6f, "player at " + w.scene.p.amc.Trans);
            // stopped half way, once only
            Vector3 pos = Gm.gmi[0].ppos;
            Assert.True((pos - Gm.gmi[0].site[0].p).Length() > 1 && (pos - Gm.gmi[0].site[1].p).Length() > 1, "marker at " + pos);
            Assert.False(Gm.gmi[0].ren[0].available);
        }

        [Fact]
        public void EscClosesTheMapOnlyWhenItMayBeClosed()
        {
            NewGame(0);
            OpenMapByCarter();
            w.KeyAt(Keys.Escape);
            Assert.Equal(-1, Gm.global_ind);
            Assert.NotNull(w.scene);
            Assert.Equal(1, w.scene.act_map);

            // "map show_gm" with val 1
            w.scene.p.ac_dummy.ApplyScripts(new System.Collections.Generic.List<ScriptInfo> { new ScriptInfo("map", "show_gm", 0, 1, 0) }, -1);
            w.KeyAt(Keys.Escape);
            Frames(3);
            Assert.Equal(0, Gm.global_ind);
            Assert.NotNull(w.scene);
            Assert.Contains("cannot be closed", w.last_message);
        }

        [Fact]
        public void AWaypointKeptInTownBringsThePlayerBackFromTheForest()
        {
            NewGame(0);
            Vector3 kept = w.scene.p.amc.Trans;
            w.KeyAt(Keys.F2);
            Assert.True(w.scene.tw[0].assigned);
            Assert.Equal(1, w.scene.tw[0].map);

            w.scene.ShowGlobal(0, 0, 0);
            Answer("Ignore");
            Journey(1);
            ClickScreen(500, 500);
            Assert.Equal(2, w.scene.act_map);
            Frames(20);
            int before = w.scene.time.h * 60 + w.scene.time.m;

            w.KeyAt(Keys.F6);
            Assert.Equal(1, w.scene.act_map);
            Assert.Equal("Town", w.scene.so.map_name);
            Assert.True((w.scene.p.amc.Trans - kept).Length() < 0.1f, "player at " + w.scene.p.amc.Trans);
            Assert.Equal(Gm.gmi[0].site[0].p, Gm.gmi[0].ppos);
            // 15 minutes and 5 a map unit: the sites are 10 apart
            Assert.Equal(before + 65, w.scene.time.h * 60 + w.scene.time.m);

            w.KeyAt(Keys.F7);
            Assert.Contains("empty", w.last_message);
        }

        [Fact]
        public void WaitingMovesTheClockAndTheCarterToWhereHisScheduleSays()
        {
            NewGame(0);
            Assert.Equal(0, Carter.asch);
            w.KeyAt(Keys.F11);
            Assert.Equal(8, w.scene.time.h);
            Assert.Equal(30, w.scene.time.m);
            Assert.Equal(1, Carter.asch);
            Assert.Equal(51, w.scene.so.bc[Carter.amc.comp_act].pdef1);     // his place in the hall
            Assert.Equal(Carter.index, w.scene.so.bc[Carter.amc.comp_act].ac_res);    // and kept for him
            Assert.True(Carter.amc.Trans.X > 20, "the carter is at " + Carter.amc.Trans + ", not in the hall");
        }

        [Fact]
        public void FastTravelAndWaitingAreRefusedWhereTheScenarioForbidsThem()
        {
            NewGame(0);
            w.gi.ascen.can_fasttravel = false;
            w.gi.ascen.can_skiptime = false;
            w.KeyAt(Keys.F2);
            Assert.False(w.scene.tw[0].assigned);
            w.scene.tw[0].Copy(new TravelWaypoint { name = "Forest", map = 2, assigned = true, mp = new Vector3(15, 15, 0) });
            w.KeyAt(Keys.F6);
            Assert.Equal(1, w.scene.act_map);
            w.KeyAt(Keys.F11);
            Assert.Equal(7, w.scene.time.h);
            Assert.Equal(30, w.scene.time.m);
            Assert.Contains("No waiting", w.last_message);
        }
    }
}
