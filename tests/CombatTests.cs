using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Xunit;

namespace RPGView.Tests
{
    // Combat on the Outskirts (a combat map) through the game window: clicks at screen points, HUD buttons
    // at the fractions of the screen that PlayerInfo.ClickPerformed tests, keys through KeyAt.
    public class CombatTests : WindowTest
    {
        PlayerInfo p;
        ActorInfo bandit, wisp;

        public CombatTests()
        {
            NewGameOnTheMenu("Outskirts");
            p = w.scene.p;
            bandit = Actor("Bandit");
            wisp = Actor("Wisp");
            Frames(20);
        }

        // Frames until done (at most n); false when it never was.
        bool FramesUntil(Func<bool> done, int n)
        {
            for (int i = 0; i < n && w.scene != null && !done(); i++)
                w.Frame();
            return w.scene == null || done();
        }

        // a left click on a HUD button, given as fractions of the screen
        void ClickHud(double x, double y)
        {
            ClickScreen((int)(x * p.resolution.Width), (int)(y * p.resolution.Height));
        }

        [Fact]
        public void ClickedBanditIsAttackedUntilBeatenAndFightsBack()
        {
            Assert.True(p.in_combat && p.hud_on);
            Assert.Equal(0, bandit.cai.cmode);
            Assert.Equal(-1, bandit.occupied);

            ClickWorld(bandit.amc.Trans);
            Assert.Equal(2, p.cai.state);
            Assert.Equal(bandit.index, p.cai.focus);

            Assert.True(FramesUntil(() => bandit.cai.state >= 3, 3000), "bandit hp " + bandit.cai.hp);
            Assert.Equal(3, bandit.cai.state);
            Assert.True(p.cai.HP < p.cai.hp_max, "the bandit never hit back");
            Assert.NotNull(w.scene);
            // dead, it leaves the field and the player stops attacking
            Frames(200);
            Assert.False(bandit.active);
            Assert.Equal(0, p.cai.state);
        }

        [Fact]
        public void SparkFromItsHudSlotCostsManaAndHurtsTheTargetAndIsRefusedWithoutMana()
        {
            Assert.Equal(0, p.cai.spell_slot[0]);
            float mp = p.cai.MP;
            int hp = bandit.cai.hp;

            ClickHud(0.455, 0.95);
            Assert.Equal(0, p.cai.casting);
            ClickWorld(bandit.amc.Trans);
            Assert.Equal(-1, p.cai.casting);
            Assert.Equal(mp - 80, p.cai.MP);
            Assert.Equal(hp - 15, bandit.cai.hp);

            Frames(30);
            int msgs = p.fm.Count;
            ClickHud(0.455, 0.95);
            Assert.Equal(-1, p.cai.casting);
            Assert.Equal("Not enough mana", p.fm[msgs].text);
            ClickWorld(bandit.amc.Trans);
            Assert.Equal(hp - 15, bandit.cai.hp);
        }

        [Fact]
        public void SummonPlacedWithAClickAppearsAndFights()
        {
            Assert.False(wisp.active);
            float mp = p.cai.MP;
            Vector3 at = p.amc.Trans + new Vector3(3, 3, 0);

            ClickHud(0.595, 0.975);
            Assert.True(p.sum.summoning);
            ClickWorld(at);
            Assert.False(p.sum.summoning);
            Assert.Equal(mp - 30, p.cai.MP);
            Assert.True((wisp.amc.Trans - at).Length() < 0.5f, "wisp at " + wisp.amc.Trans);

            Assert.True(FramesUntil(() => wisp.active && wisp.cai.cmode == 1, 100), "the wisp did not appear");
            // it goes for the bandit and hits it (CombatAI hits each 150 ticks in state 2)
            Assert.True(FramesUntil(() => wisp.cai.state == 2 && wisp.cai.focus == bandit.index && wisp.cai.timer > 150, 1000),
                "wisp state " + wisp.cai.state + " focus " + wisp.cai.focus);
            Assert.True(bandit.cai.is_attacked);
            Assert.True(bandit.cai.hp < bandit.cai.hp_max);

            // two of its spell slots ready in one tick cast once, and that cast's effect goes when it lands
            SpellInfo bolt = new SpellInfo(p.cai.spell.Count) { range = 30, model = @"other\firearrow01.vel" };
            p.cai.spell.Add(bolt);
            wisp.cai.spell_ind = new System.Collections.Generic.List<int> { bolt.sindex, bolt.sindex };
            wisp.cai.spell_cooldown = new System.Collections.Generic.List<int> { 0, 0 };
            wisp.cai.CastSpells(1);
            Assert.Contains(p.proj, x => x.type == 1);
            Assert.DoesNotContain(p.proj, x => x.type == 1 && x.used);
        }

        [Fact]
        public void MindBreakKeyBreaksTheBeatenBanditForTwentyMana()
        {
            ClickWorld(bandit.amc.Trans);
            Assert.True(FramesUntil(() => bandit.cai.break_ready, 3000), "bandit hp " + bandit.cai.hp);
            Assert.Equal(2, bandit.cai.state);
            float mp = p.cai.MP;

            w.KeyAt(Keys.A);
            Frames(1);
            Assert.Equal(4, bandit.cai.state);
            Assert.Equal(1, p.cai.slave_cnt);
            Assert.Equal(mp - 20, p.cai.MP, 0);
            // broken, not beaten: nobody attacks it any more, and after 300 ticks it waits broken (state 5)
            Frames(350);
            Assert.Equal(5, bandit.cai.state);
            Assert.True(bandit.cai.hp > 0);
            Assert.Equal(0, p.cai.state);
        }

        [Fact]
        public void MindBreakIsRefusedWithoutMana()
        {
            ClickWorld(bandit.amc.Trans);
            Assert.True(FramesUntil(() => bandit.cai.break_ready, 3000), "bandit hp " + bandit.cai.hp);
            p.cai.MP = 10;

            ClickHud(0.405, 0.975);
            Frames(1);
            Assert.Equal(2, bandit.cai.state);
            Assert.Contains("Not enough mana", w.fm_text);
        }

        [Fact]
        public void GameEndsWhenThePlayersHealthReachesZero()
        {
            p.cai.HP = 5;
            ClickWorld(bandit.amc.Trans);
            Assert.True(FramesUntil(() => w.scene == null, 1000), "player HP " + p.cai.HP);
            Assert.Equal("You died.", w.menu_word);
        }
    }
}
