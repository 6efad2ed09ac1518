/*
 * Drives the game window on a new game to test conversations and the workbench's spot menu. Screen
 * points are taken from the conversation panel's reply lines, from fixed rows of the spot menu,
 * and from actors' heads or positions. After each click, frames are run so the game can react. The
 * scene's panels, the player's occupied state, stats and last message are then checked. Each test
 * starts from the constructor's new game after 20 frames.
 */
using System.Collections.Generic;
using DirXObjects;
using Microsoft.DirectX;
using Xunit;

namespace RPGView.Tests
{
    // Talking to Mira and working at the workbench with Tom, through the game window on a copy of data/.
    public class TalkTests : WindowTest
    {
        public TalkTests()
        {
            NewGameOnTheMenu();
            Frames(20);
        }

        // a reply line of the conversation panel
        System.Drawing.Point Reply(string text)
        {
            // Replies are the panel lines of kind 2; the returned point lies 10 right and 5 down
            // from the line's corner, so it falls inside the line.
            DisplayLine l = w.scene.com_disp.ld.Find(x => x.kind == 2 && x.text == text);
            Assert.True(l != null, "no reply " + text);
            return new System.Drawing.Point(l.x + 10, l.y + 5);
        }

        // a row of the spot menu
        System.Drawing.Point Option(int k)
        {
            // Rows start 100 pixels from the top and sit 25 apart, 200 pixels in from the right
            // edge; row 2 is clicked at y 160.
            return new System.Drawing.Point(w.Bounds.Width - 200, 100 + k * 25 + 10);
        }

        void StartTalk()
        {
            ClickScreen(Head(Actor("Mira")));
            // Two frames let the click start the talk before the greeting is checked.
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

            // The bottom centre of the window is away from Mira, so moving there clears the
            // highlight and hides the person panel.
            w.MouseMoveAt(w.Bounds.Width / 2, w.Bounds.Height - 40);
            Assert.False(mira.highlight);
            Assert.False(w.scene.pers_disp.visible);

            StartTalk();
            // While talking, occupied is 1 and sync_to holds Mira's index; when a talk ends,
            // occupied goes back to -1.
            Assert.Equal(1, w.scene.p.occupied);
            Assert.Equal(mira.index, w.scene.p.sync_to);
            Assert.True(Shows("What herbs do you sell?"));
            Assert.True(Shows("Your herbs look splendid."));
        }

        [Fact]
        public void AReplyGoesOnWithTheTalkAndAnotherRunsItsScriptAndEndsIt()
        {
            ActorInfo mira = Actor("Mira");
            // tags in a line: her trust (stat 0) and her name
            ComText herbs = mira.aai.con.Find(c => c.name == "Herbs").ct[0];
            herbs.text = "<stat0> <acname>: " + herbs.text;
            StartTalk();
            ClickScreen(Reply("What herbs do you sell?"));
            Frames(10);
            // The tags are filled in: <stat0> by her trust of 50 and <acname> by her name, giving
            // a line that starts with "50 Mira:".
            Assert.Contains(w.scene.com_disp.ld, l => l.text.StartsWith("50 Mira: Sage, mint and thyme"));
            // A chosen reply is taken off the panel.
            Assert.False(Shows("What herbs do you sell?"));
            ClickScreen(Reply("Goodbye."));
            Frames(20);
            Assert.False(w.scene.com_disp.visible);
            Assert.Equal(-1, w.scene.p.occupied);

            StartTalk();
            ClickScreen(Reply("Your herbs look splendid."));
            Frames(2);
            // The splendid reply's script raises trust from 50 to 60 and ends the talk within
            // those two frames.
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
            // Three line heights below that reply the click hits no reply, so trust stays 50, the
            // reply stays and the talk goes on.
            ClickScreen(new System.Drawing.Point(r.X, r.Y + DirXDisplay.LINE_H * 3));
            Frames(10);
            Assert.Equal(50, (int)Actor("Mira").pers.si[0].Val);
            Assert.True(Shows("Your herbs look splendid."));
            Assert.Equal(1, w.scene.p.occupied);
        }

        [Fact]
        public void TheWorkbenchMenuTakesAChoiceAndEndsWithItsScore()
        {
            ActorInfo bench = Actor("Workbench");
            ActorInfo tom = Actor("Tom");
            ScheduleInfo work = tom.aai.sch.Find(x => x.name == "Bench work");
            // The first button also gets a script that sets the parameter Wood, which shows up at
            // text 12 of the menu after the load at the end.
            work.but_info[0].script.Add(new ScriptInfo("scene", "param_def", -2, 0, 0) { spom = "Wood" });
            work.but_info.Add(new ButtonInfo("Ask Tom", 0, -5));        // a branch of its own
            work.but_info.Add(new ButtonInfo("Tom's tip", -5, -3));
            tom.spot2[2].actor[0].ac_ind = -2;                          // the player in the first slot
            tom.spot2[2].actor[1].ac_ind = tom.index;
            // A point 2.5 below the bench component's position along z is projected to the screen,
            // then hovered and clicked.
            System.Drawing.Point pt = Screen(w.scene.so.bc[bench.bc_ind_sel].trans + new Vector3(0, 0, -2.5f));
            w.MouseMoveAt(pt.X, pt.Y);
            Assert.True(bench.highlight);
            Assert.Equal("Workbench", w.scene.pers_disp.td[0].text);
            ClickScreen(pt);
            // 150 frames let the player walk over before the bench's talk is checked.
            Frames(150);
            Assert.True(Shows("Saws, chisels and planks. Tom keeps the tools sharp."), "player at " + w.scene.p.amc.Trans);

            ClickScreen(Reply("Work at the bench with Tom."));
            // Tom takes the inserted schedule at the next game minute (200 steps of 2)
            Frames(110);
            Assert.True(w.scene.aspot.disp_visible);
            Assert.Equal("Saw the planks", w.scene.aspot.spot_disp.td[0].text);
            Assert.Equal("Carve a spoon", w.scene.aspot.spot_disp.td[1].text);
            // Row 2 is the added Ask Tom, whose branch lists Tom's tip first; row 0 of that branch
            // is clicked next.
            ClickScreen(Option(2));
            Frames(12);
            Assert.Equal("Tom's tip", w.scene.aspot.spot_disp.td[0].text);
            ClickScreen(Option(0));
            Frames(12);

            ClickScreen(Option(0));
            Frames(12);
            // After the following choice, the score reads 10 and Finish is the top row.
            Assert.Equal(10, w.scene.aspot.score);
            Assert.Equal("Finish", w.scene.aspot.spot_disp.td[0].text);
            // F5 saves while the menu is still open, which is the state the load at the end brings
            // back.
            w.KeyAt(System.Windows.Forms.Keys.F5);
            ClickScreen(Option(0));
            Frames(2);
            Assert.False(w.scene.aspot.disp_visible);
            // Finishing hides the menu and reports Tom's score; 20 frames later the player is no
            // longer occupied.
            Assert.Equal("Tom: score 10", w.last_message);
            Frames(20);
            Assert.Equal(-1, w.scene.p.occupied);

            // the menu saved with its parameter comes back in a game loaded from the start menu
            w.KeyAt(System.Windows.Forms.Keys.Escape);
            ClickRow("Slot 1");
            ClickRow("Load game");
            Assert.Equal("Wood", w.scene.aspot.spot_disp.td[12].text);
        }

        [Fact]
        public void PconsoleShowsThePersonPanelAndChangeSceneTheCameraModeButNotTheDuelsView()
        {
            ActorInfo mira = Actor("Mira");
            // Tom runs show pconsole with Mira's index, so the person panel opens for her rather
            // than for Tom.
            Actor("Tom").ApplyScripts(new List<ScriptInfo> { new ScriptInfo("show", "pconsole", mira.index, 0, 0) }, -1);
            Frames(1);
            Assert.True(w.scene.pers_disp.visible);
            Assert.Equal("Mira", w.scene.pers_disp.td[0].text);

            mira.ApplyScripts(new List<ScriptInfo> { new ScriptInfo("change", "scene", 2, 0, 0) }, -1);
            Frames(1);
            Assert.Equal(2, w.scene.camera_mode);
            // A queued message of the MP3 action type, added after the scene change, leaves
            // camera_mode at 2.
            w.scene.p.im.Add(new InternalMessager(5, (int)StandardActionType.MP3));
            Frames(1);
            Assert.Equal(2, w.scene.camera_mode);
        }
    }
}
