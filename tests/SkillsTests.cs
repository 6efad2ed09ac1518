/*
 * Checks the sample game's skill tree. A game built by SampleData is run for a set number of ticks
 * or frames, so that the level-up check hands out points. Clicks are then sent to a SkillsWindow
 * over the player's skill data. The unlocked flags, the points left, the strength value and the
 * queued messages are read back. One test drives the GameWindow instead, opening the tree with K
 * and closing it.
 */
using System.Windows.Forms;
using Xunit;

namespace RPGView.Tests
{
    // The sample game's skill tree: Strong arm (0, Strength +2) and Heavy lifter (1, Strength +3, needs Strong arm);
    // the start point's script gives 120 EXP, one level-up worth two points.
    public class SkillsTests
    {
        // A game minute (100 ticks) runs the level-up check.
        static Scene AfterAMinute()
        {
            Scene s = SampleData.NewGame();
            // Ten ticks past the minute, so the check at the minute has run before anything is
            // asserted.
            SampleData.Ticks(s, 110);
            return s;
        }

        static StatInfo Strength(Scene s)
        {
            return s.p.si.Find(x => x.name == "strength");
        }

        // A left click on a skill's icon, as the window passes it on.
        static void Click(SkillsWindow w, int sk)
        {
            SkillsData d = w.skill;
            // The icon's position is scaled by koefx and koefy, and point_offs shifts it down, so
            // the click lands where the window draws the icon.
            w.skill.MouseControl((int)(d.sk[sk].posx * d.koefx), (int)(d.sk[sk].posy * d.koefy + d.point_offs), 1);
        }

        [Fact]
        public void ExpFromTheStartScriptRaisesTheLevelAndGivesSkillPoints()
        {
            Scene s = AfterAMinute();
            SPoint sp = s.p.skill.sp[0];
            Assert.Equal(1, sp.level);
            Assert.Equal(2, sp.skillp);
            // Of the 120 EXP, the level took 100, leaving the asserted 20; the next level needs
            // 150.
            Assert.Equal(20, sp.EXP);
            Assert.Equal(150, sp.exp_next);
            Assert.True(s.p.skillp_avail);
        }

        [Fact]
        public void KOpensTheTreeWhilePointsWaitAndTheGameWaitsUntilItCloses()
        {
            GameWindow w = SampleData.NewGameWindow();
            for (int i = 0; i < 110; i++)
                w.Frame();
            Assert.Contains("Skill points to spend (K).", w.Controls[w.Controls.Count - 1].Text);
            w.KeyAt(System.Windows.Forms.Keys.K);
            Assert.True(w.SkillsOpen());
            Assert.NotNull(w.scene.p.skill.img);
            // The seconds show that a frame with the tree open leaves game time still, and that
            // the first frame after Close moves it again.
            int s = w.scene.time.s;
            w.Frame();
            Assert.Equal(s, w.scene.time.s);
            w.skills.Close();
            w.Frame();
            Assert.NotEqual(s, w.scene.time.s);
            w.Dispose();
        }

        [Fact]
        public void WhenTheSkillsWindowClosesTheGameWindowTakesTheKeysAgain()
        {
            GameWindow w = SampleData.NewGameWindow();
            // The form is shown and its messages pumped so it has a window that can take focus; a
            // form never shown is not Focused.
            w.Show();
            Application.DoEvents();
            w.KeyAt(Keys.K);
            Application.DoEvents();
            w.skills.Close();
            Application.DoEvents();
            Assert.True(w.Focused);
            w.Dispose();
        }

        [Fact]
        public void AClickOnASkillWhoseRequirementIsMetUnlocksItAndRunsItsScript()
        {
            Scene s = AfterAMinute();
            SkillsWindow w = new SkillsWindow(s.p.skill);
            Click(w, 0);
            Assert.True(s.p.skill.sk[0].unlocked);
            Assert.Equal(1, s.p.skill.sp[0].skillp);
            // The base strength of 5 plus Strong arm's 2; the third argument compares the doubles
            // to 6 decimal places.
            Assert.Equal(7, Strength(s).Val, 6);
            Assert.Contains(s.p.im, m => m.type == 7 && m.msg == "Strong arm learned: Strength +2.");
        }

        [Fact]
        public void ASkillWhoseRequirementIsNotMetStaysLockedUntilItIs()
        {
            Scene s = AfterAMinute();
            SkillsWindow w = new SkillsWindow(s.p.skill);
            Click(w, 1);
            Assert.False(s.p.skill.sk[1].unlocked);
            // The refused click spends no point and leaves strength at 5.
            Assert.Equal(2, s.p.skill.sp[0].skillp);
            Assert.Equal(5, Strength(s).Val, 6);

            Click(w, 0);
            Click(w, 1);
            Assert.True(s.p.skill.sk[1].unlocked);
            Assert.Equal(0, s.p.skill.sp[0].skillp);
            // Both points are spent, and strength is 5 + 2 + 3 = 10.
            Assert.Equal(10, Strength(s).Val, 6);
        }

        [Fact]
        public void WithoutSkillPointsASkillStaysLocked()
        {
            // No ticks are run, so no level-up has given points.
            Scene s = SampleData.NewGame();
            SkillsWindow w = new SkillsWindow(s.p.skill);
            Click(w, 0);
            Assert.False(s.p.skill.sk[0].unlocked);
            Assert.Equal(5, Strength(s).Val, 6);
        }
    }
}
