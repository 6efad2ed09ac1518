using System.Linq;
using System.Windows.Forms;
using DirXObjects;
using Microsoft.DirectX;
using Xunit;

namespace RPGView.Tests
{
    // Tips, quests, ideas and floating messages of the sample game, through the game window: the
    // start tips, the elder in the town square (quest 0 by his replies), the idea while the quest runs.
    public class QuestTests : WindowTest
    {
        // a new game through the menu rows, its start tips left open
        void NewGame()
        {
            NewGameOnTheMenu(click_tips_away: false);
            Frames(10);
        }

        // the tip's Next/Close label
        void ClickTip()
        {
            TextData b = w.scene.tip_disp.td[14];
            ClickScreen(b.x + 5, b.y + 5);
        }

        // game time in its steps (200 a minute)
        int Clock()
        {
            return (w.scene.time.h * 60 + w.scene.time.m) * 200 + w.scene.time.s;
        }

        // clicks the elder, then his reply
        void Talk(string reply)
        {
            ActorInfo e = Actor("Elder");
            Vector3 j = new Vector3(0, 0, 0);
            j.TransformCoordinate(e.mod.JointPos(0) * Matrix.RotationZ(e.amc.Rot.Z) * Matrix.Translation(e.amc.Trans));
            ClickWorld(j);
            for (int i = 0; i < 100 && !w.scene.com_disp.visible; i++)
                w.Frame();
            DisplayLine r = w.scene.com_disp.ld.Find(l => l.kind == 2 && l.text == reply);
            Assert.True(r != null, "no reply " + reply);
            ClickScreen(r.x + 5, r.y + 5);
        }

        // frames until a quest text is open
        QuestionForm QuestText()
        {
            for (int i = 0; i < 100 && !w.QuestOpen(); i++)
                w.Frame();
            Assert.True(w.QuestOpen(), "no quest text");
            return w.quest_form;
        }

        void CloseQuestText()
        {
            w.quest_form.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
            Frames(1);
        }

        // new game with the start tips clicked away
        void Start()
        {
            NewGame();
            ClickTip();
            ClickTip();
            Frames(20);
        }

        // the quest taken from the elder, its text closed
        void TakeQuest()
        {
            Talk("I will look into it.");
            QuestText();
            CloseQuestText();
        }

        [Fact]
        public void StartTipPausesTheGameUntilItsLabelIsClickedThenTheNextTipShows()
        {
            NewGame();
            int t = Clock();
            Assert.True(w.scene.tip_disp.visible);
            Assert.Equal("Welcome to the sample game.", w.scene.tip_disp.td[0].text);
            Assert.True(w.scene.pause_game);
            Frames(100);
            Assert.Equal(t, Clock());

            ClickTip();
            Assert.False(w.scene.pause_game);
            Assert.Equal("Click a person to talk.", w.scene.tip_disp.td[0].text);
            Assert.Equal("Close", w.scene.tip_disp.td[14].text);
            Frames(100);
            Assert.True(Clock() > t);

            ClickTip();
            Assert.False(w.scene.tip_disp.visible);
            Assert.Equal(-1, w.scene.p.tip_showing);
        }

        [Fact]
        public void ElderStartsAndFinishesTheQuestWithItsTextsAndEndScripts()
        {
            Start();
            Talk("I will look into it.");
            QuestionForm f = QuestText();
            Assert.Equal("The howling\n" + w.scene.p.quest[0].start_text, f.q_txt);
            Assert.NotNull(f.pimg);                 // the <elder.png> of the text, from quests\img\
            Assert.Equal(-1, w.scene.show_quest);
            int t = Clock();
            Frames(100);
            Assert.Equal(t, Clock());             // the game waits while the text is open
            CloseQuestText();
            Assert.False(w.QuestOpen());

            Frames(20);
            Talk("The forest is quiet now.");
            f = QuestText();
            Assert.Equal("The howling\n" + w.scene.p.quest[0].end_text, f.q_txt);
            Assert.Equal(3, w.scene.p.quest[0].phase);
            Frames(1);
            Assert.Equal("The elder gives you his blessing.", w.last_message);

            // words between a line break and a picture go on a line of their own
            QuestionForm q = new QuestionForm(w.gi.ascen.dir) { q_txt = "The howling\nListen:<elder.png>", b1_txt = "OK" };
            q.Show(w);
            System.Drawing.Bitmap b = (System.Drawing.Bitmap)q.Controls.OfType<PictureBox>().First().Image;
            Assert.Contains(Enumerable.Range(120, 200), x => Enumerable.Range(66, 20).Any(y => b.GetPixel(x, y).R > 200));
            q.Dispose();
        }

        [Fact]
        public void IdeaComesUpWhileTheQuestRuns()
        {
            Start();
            Frames(80);
            Assert.DoesNotContain("Idea:", w.notes.Text);
            TakeQuest();
            Frames(40);
            Assert.Contains("Idea: The howling came from the forest.", w.notes.Text);
            Assert.False(w.scene.p.idea.is_new);
        }

        [Fact]
        public void FloatingMessageShowsOnceAndGoes()
        {
            Start();
            TakeQuest();
            Frames(20);
            Talk("The forest is quiet now.");
            Frames(1);
            Assert.Contains("The elder nods.", w.notes.Text);
            Assert.DoesNotContain(w.scene.fm, m => m.text == "The elder nods.");
            Frames(100);
            Assert.DoesNotContain("The elder nods.", w.notes.Text);
        }

        [Fact]
        public void GameLoadedFromTheMenuIsNotLeftPausedByTheStartTip()
        {
            NewGame();
            ClickTip();
            ClickTip();
            w.KeyAt(Keys.F5);
            w.KeyAt(Keys.Escape);
            ClickRow("Slot 1");
            ClickRow("Load game");
            Assert.True(w.scene != null, w.menu_word);
            // the new scene showed the start tip again; the loaded states hide it
            Assert.False(w.scene.tip_disp.visible);
            int t = Clock();
            Frames(100);
            Assert.True(Clock() > t);
        }
    }
}
