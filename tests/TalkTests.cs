using System;
using System.Collections.Generic;
using System.IO;
using DirXObjects;
using Microsoft.DirectX;
using Xunit;

namespace RPGView.Tests
{
    // Talking to Mira and working at the workbench with Tom, through the game window on a copy of data/.
    public class TalkTests : IDisposable
    {
        string old_dir = Directory.GetCurrentDirectory();
        string dir;
        GameWindow w;

        public TalkTests()
        {
            dir = SampleData.CopyToTemp();
            w = new GameWindow(dir);
            w.MenuClick(Row(w.gi.univ[0].name).X, Row(w.gi.univ[0].name).Y);
            w.MenuClick(Row(w.gi.univ[0].scen[0].name).X, Row(w.gi.univ[0].scen[0].name).Y);
            w.MenuClick(Row(w.gi.ascen.start[0].name).X, Row(w.gi.ascen.start[0].name).Y);
            w.MenuClick(Row("New game").X, Row("New game").Y);
            SampleData.ClickTipsAway(w);
            Assert.True(w.scene != null, w.menu_word);
            Frames(20);
        }

        public void Dispose()
        {
            w.Dispose();
            Directory.SetCurrentDirectory(old_dir);
            Directory.Delete(dir, true);
        }

        System.Drawing.Point Row(string text)
        {
            MenuRow r = w.rows.Find(x => x.act != null && x.text.Trim().EndsWith(text));
            Assert.True(r != null, "no menu row " + text);
            return new System.Drawing.Point(r.rect.X + 5, r.rect.Y + 5);
        }

        void Frames(int n)
        {
            for (int i = 0; i < n; i++)
                w.Frame();
        }

        ActorInfo Actor(string name)
        {
            return w.scene.ac.Find(a => a.pers.name == name);
        }

        // the screen point of world point v
        System.Drawing.Point Screen(Vector3 v)
        {
            Vector3 s = Vector3.TransformCoordinate(v, w.device.Transform.View * w.device.Transform.Projection);
            return new System.Drawing.Point((int)((s.X + 1) / 2 * w.device.Viewport.Width), (int)((1 - s.Y) / 2 * w.device.Viewport.Height));
        }

        // a character's head joint on the screen
        System.Drawing.Point Head(ActorInfo a)
        {
            Matrix m = a.mod.JointPos(a.mod.jo.Count - 1) * Matrix.RotationZ(a.amc.Rot.Z) * Matrix.Translation(a.amc.Trans);
            return Screen(Vector3.TransformCoordinate(new Vector3(0, 0, 0), m));
        }

        void Click(System.Drawing.Point pt)
        {
            w.MouseMoveAt(pt.X, pt.Y);
            w.MouseDownAt(pt.X, pt.Y);
            w.MouseUpAt();
        }

        // a reply line of the conversation panel
        System.Drawing.Point Reply(string text)
        {
            DisplayLine l = w.scene.com_disp.ld.Find(x => x.kind == 2 && x.text == text);
            Assert.True(l != null, "no reply " + text);
            return new System.Drawing.Point(l.x + 10, l.y + 5);
        }

        bool Shows(string text)
        {
            return w.scene.com_disp.visible && w.scene.com_disp.ld.Exists(x => x.text == text);
        }

        // a row of the spot menu
        System.Drawing.Point Option(int k)
        {
            return new System.Drawing.Point(w.Bounds.Width - 200, 100 + k * 25 + 10);
        }

        void StartTalk()
        {
            Click(Head(Actor("Mira")));
            Frames(2);
            Assert.True(Shows("Good day! Fresh herbs from the forest, if you like."));
        }

        [Fact]
        public void MouseOverTheCharacterHighlightsItAndAClickStartsTheTalk()
        {
            ActorInfo mira = Actor("Mira");
            w.MouseMoveAt(Head(mira).X, Head(mira).Y);
            Assert.True(mira.highlight);
            Assert.True(w.scene.pers_disp.visible);
            Assert.Equal("Mira", w.scene.pers_disp.td[0].text);
            Assert.Equal("Trust", w.scene.pers_disp.td[2].text);
            Assert.Equal(50, w.scene.pers_disp.bd[0].val);

            w.MouseMoveAt(w.Bounds.Width / 2, w.Bounds.Height - 40);
            Assert.False(mira.highlight);
            Assert.False(w.scene.pers_disp.visible);

            StartTalk();
            Assert.Equal(1, w.scene.p.occupied);
            Assert.Equal(mira.index, w.scene.p.sync_to);
            Assert.True(Shows("What herbs do you sell?"));
            Assert.True(Shows("Your herbs look splendid."));
        }

        [Fact]
        public void AReplyGoesOnWithTheTalkAndAnotherRunsItsScriptAndEndsIt()
        {
            ActorInfo mira = Actor("Mira");
            StartTalk();
            Click(Reply("What herbs do you sell?"));
            Frames(10);
            Assert.True(Shows("Sage, mint and thyme, picked in the forest clearing."));
            Assert.False(Shows("What herbs do you sell?"));
            Click(Reply("Goodbye."));
            Frames(20);
            Assert.False(w.scene.com_disp.visible);
            Assert.Equal(-1, w.scene.p.occupied);

            StartTalk();
            Click(Reply("Your herbs look splendid."));
            Frames(2);
            Assert.Equal(60, (int)mira.pers.si[0].Val);
            Assert.Equal("Mira smiles: her trust in you grows.", w.last_message);
            Assert.False(w.scene.com_disp.visible);
            Assert.Equal(-1, w.scene.p.occupied);
        }

        [Fact]
        public void AClickBesideTheRepliesChoosesNone()
        {
            StartTalk();
            System.Drawing.Point r = Reply("Your herbs look splendid.");
            Click(new System.Drawing.Point(r.X, r.Y + DirXDisplay.LINE_H * 3));
            Frames(10);
            Assert.Equal(50, (int)Actor("Mira").pers.si[0].Val);
            Assert.True(Shows("Your herbs look splendid."));
            Assert.Equal(1, w.scene.p.occupied);
        }

        [Fact]
        public void TheWorkbenchMenuTakesAChoiceAndEndsWithItsScore()
        {
            ActorInfo bench = Actor("Workbench");
            System.Drawing.Point pt = Screen(w.scene.so.bc[bench.bc_ind_sel].trans + new Vector3(0, 0, -2.5f));
            w.MouseMoveAt(pt.X, pt.Y);
            Assert.True(bench.highlight);
            Assert.Equal("Workbench", w.scene.pers_disp.td[0].text);
            Click(pt);
            Frames(150);
            Assert.True(Shows("Saws, chisels and planks. Tom keeps the tools sharp."), "player at " + w.scene.p.amc.Trans);

            Click(Reply("Work at the bench with Tom."));
            // Tom takes the inserted schedule at the next game minute (200 steps of 2)
            Frames(110);
            Assert.True(w.scene.aspot.disp_visible);
            Assert.Equal("Saw the planks", w.scene.aspot.spot_disp.td[0].text);
            Assert.Equal("Carve a spoon", w.scene.aspot.spot_disp.td[1].text);

            Click(Option(0));
            Frames(12);
            Assert.Equal(10, w.scene.aspot.score);
            Assert.Equal("Finish", w.scene.aspot.spot_disp.td[0].text);
            Click(Option(0));
            Frames(2);
            Assert.False(w.scene.aspot.disp_visible);
            Assert.Equal("Tom: score 10", w.last_message);
            Frames(20);
            Assert.Equal(-1, w.scene.p.occupied);
        }

        [Fact]
        public void PconsoleShowsThePersonPanelAndChangeSceneTheCameraModeButNotTheDuelsView()
        {
            ActorInfo mira = Actor("Mira");
            Actor("Tom").ApplyScripts(new List<ScriptInfo> { new ScriptInfo("show", "pconsole", mira.index, 0, 0) }, -1);
            Frames(1);
            Assert.True(w.scene.pers_disp.visible);
            Assert.Equal("Mira", w.scene.pers_disp.td[0].text);

            mira.ApplyScripts(new List<ScriptInfo> { new ScriptInfo("change", "scene", 2, 0, 0) }, -1);
            Frames(1);
            Assert.Equal(2, w.scene.camera_mode);
            w.scene.p.im.Add(new InternalMessager(5, (int)StandardActionType.MP3));
            Frames(1);
            Assert.Equal(2, w.scene.camera_mode);
        }
    }
}
