using System.Collections.Generic;
using System.Windows.Forms;
using DirXObjects;
using Xunit;

namespace RPGView.Tests
{
    // Language, cheats, switches, sound and music, through the game window on a copy of data/.
    public class ExtrasTests : WindowTest
    {
        public ExtrasTests()
        {
            PickStart();
        }

        // "New game" on the rows picked (a language maybe among them)
        void NewGame()
        {
            ClickNewGame();
            Frames(20);
        }

        // a click on the bard's head, then the frames the player needs to reach him
        void TalkToBard()
        {
            ClickScreen(Head(Actor("Bard")));
            for (int i = 0; i < 200 && !w.scene.com_disp.visible; i++)
                w.Frame();
        }

        [Fact]
        public void TheLanguagePickedOnTheMenuTranslatesTheBardsNameAndLine()
        {
            ClickRow("Deutsch");
            NewGame();
            Assert.Equal("Barde", Actor("Bard").pers.com_title);
            TalkToBard();
            Assert.True(Shows("Barde"));
            Assert.True(Shows("Willkommen, Reisender! Setz dich und hör ein Lied."));
            Assert.True(Shows("Auf Wiedersehen."));
        }

        [Fact]
        public void TheCheatKeyRunsItsScriptsAndOtherKeysDoNot()
        {
            NewGame();
            StatInfo money = w.scene.p.si.Find(s => s.name == "dollar");
            w.KeyAt(Keys.H);
            Assert.Equal(100, (int)money.Val);
            w.KeyAt(Keys.G);
            Frames(1);
            Assert.Equal(200, (int)money.Val);
            Assert.Equal("Gold: $100 more.", w.last_message);

            // a cheat on a key of the window's own does not run
            w.gi.ascen.cheat[0].key = 'A';
            w.KeyAt(Keys.A);
            Assert.Equal(200, (int)money.Val);
        }

        [Fact]
        public void ANumberKeyTurnsTheVisibleSwitchOnAndOff()
        {
            NewGame();
            Assert.Equal("1 Lantern: off", w.switch_label.Text);
            w.KeyAt(Keys.D1);
            Frames(1);
            Assert.True(w.scene.p.swit[0].is_on);
            Assert.Equal("The lantern is lit.", w.last_message);
            Assert.Equal("1 Lantern: on", w.switch_label.Text);
            w.KeyAt(Keys.D1);
            Frames(1);
            Assert.False(w.scene.p.swit[0].is_on);
            Assert.Equal("The lantern is out.", w.last_message);

            // a hidden switch is not listed and takes no key
            w.scene.p.ac_dummy.ApplyScripts(new List<ScriptInfo> { new ScriptInfo("change", "switch_vis", 0, 0, 0) }, -1);
            Frames(1);
            Assert.False(w.switch_label.Visible);
            w.KeyAt(Keys.D1);
            Assert.False(w.scene.p.swit[0].is_on);
        }

        [Fact]
        public void TheTownsMusicTheLuteAndTheBardsSpokenLineReachTheSoundControl()
        {
            // a sound of the start's scripts, played while the game loads
            w.gi.astart.script.Add(new ScriptInfo("sound", "play", 0, 0, 0) { spom = "horn.wav" });
            NewGame();
            SoundControl snd = w.scene.snd;
            Assert.Contains("horn.wav", snd.played);
            Assert.Equal(@".\univ\sounds\town_theme.wav", snd.music_string);
            Assert.Equal(@".\univ\scen\sounds\lute.wav", snd.bck_string);

            ActorInfo bard = Actor("Bard");
            TalkToBard();
            Assert.True(Shows("Welcome, traveller! Sit down and hear a song."));
            Assert.Contains(@".\univ\scen\sounds\bard_greeting.wav", snd.played);
            Assert.Equal(bard.index, snd.lipsync);
            Assert.True(bard.mod.anim.lipsync);
            // lip-sync goes on while the line plays and ends at the frame after its end
            AudioTrack line = snd.ad[snd.ls_aud_ind];
            for (int i = 0; i < 100 && bard.mod.anim.lipsync; i++)
                w.Frame();
            Assert.False(bard.mod.anim.lipsync);
            Assert.Equal(-1, snd.lipsync);
            Assert.Equal(line.Duration, line.CurrentPosition);
        }
    }
}
