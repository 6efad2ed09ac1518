using System.Windows.Forms;
using Microsoft.DirectX;
using Xunit;

namespace RPGView.Tests
{
    // Dorn's reply starts a duel between Wren (fighter 0, the keys) and Dorn (fighter 1, DuelingAI) at the
    // ring in the town; played through the game window on a copy of data/.
    public class DuelTests : WindowTest
    {
        DuelingAI d;

        // new game in the town square (unless one runs), a click on Dorn, a click on his reply
        void StartDuel()
        {
            if (w.scene == null)
                NewGameOnTheMenu();
            d = w.scene.p.duel;
            Frames(20);
            ClickWorld(Actor("Dorn").amc.Trans + new Vector3(0, 0, 1));
            DirXObjects.DisplayLine reply = null;
            for (int i = 0; i < 1000 && reply == null; i++)
            {
                Frames(1);
                reply = w.scene.com_disp.ld.Find(l => l.kind == 2 && l.text.StartsWith("I'll lead Wren"));
            }
            Assert.True(reply != null, "no reply to start the duel");
            ClickScreen(reply.x + 5, reply.y + 2);
            Frames(1);
            Assert.True(d.is_on && w.duel_view);
        }

        // Wren closes in and strikes high until one of them falls.
        void Fight()
        {
            for (int i = 0; i < 30000 && d.duel_phase == 0; i++)
            {
                if (d.p[0].action == 0)
                    w.KeyAt(d.p[1].pos - d.p[0].pos > d.p[0].dval.range - 0.5f ? Keys.Right : Keys.Z);
                Frames(1);
            }
            Assert.Equal(1, d.duel_phase);
        }

        // Waits through the finishing phase and the results; only then a key ends the duel.
        void EndWithAKey()
        {
            for (int i = 0; i < 2000 && !(d.duel_phase == 2 && d.p[0].timer <= 0); i++)
                Frames(1);
            Frames(20);
            Assert.True(d.is_on, "the duel ended without a key");
            w.KeyAt(Keys.Enter);
            Frames(1);
            Assert.False(d.is_on);
            Assert.False(w.duel_view);
        }

        [Fact]
        public void TheKeysLeadWrenInADuelFromDornsReplyAndAKeyEndsItWithItsScripts()
        {
            StartDuel();
            // the duel's camera: Wren on the left, Dorn on the right
            Assert.True(ScreenPosition(Actor("Wren").amc.Trans).X < w.device.Viewport.Width / 2);
            Assert.True(ScreenPosition(Actor("Dorn").amc.Trans).X > w.device.Viewport.Width / 2);
            Assert.Contains("Wren 100 : Dorn 100", Status());

            w.KeyAt(Keys.Right);
            Frames(20);
            Assert.True(d.p[0].pos > -5 && d.p[0].act_speed > 0);
            w.KeyUpAt(Keys.Right);
            Assert.Equal(0, d.p[0].act_speed);
            w.KeyAt(Keys.Space);
            Assert.Equal(1, d.p[0].action);
            w.KeyAt(Keys.X);
            Assert.Equal(3, d.p[0].action);

            Fight();
            Assert.True(d.p[0].dval.health == 0 || d.p[1].dval.health == 0);
            bool won = d.p[1].dval.health == 0;

            EndWithAKey();
            Assert.Equal(won ? "Wren beat Dorn. Dorn: Well fought!" : "Dorn beat Wren. Dorn: Keep your guard up.", w.last_message);
            Assert.Equal(won ? 1 : 0, Actor("Wren").pers.si[0].Val);
        }

        // X while Wren stands as the winner executes Dorn: her spot 66 binds both; the win scripts still run. Dorn
        // as the winner decides himself.
        [Fact]
        public void XAfterAWinExecutesTheLoser()
        {
            StartDuel();
            d.p[1].ai_control = false;      // Dorn stands still, so Wren wins
            Fight();
            Frames(50);
            Assert.Equal(15, d.p[0].phase);
            w.KeyAt(Keys.X);
            Assert.Equal(1, d.execute);

            EndWithAKey();
            Assert.True(Actor("Dorn").dval.is_dead);
            Assert.Equal("Wren beat Dorn. Dorn: Well fought!", w.last_message);

            // Dorn, unhurt as the winner, decides for himself and executes Wren, who stands still
            StartDuel();
            for (int i = 0; i < 30000 && d.duel_phase == 0; i++)
                Frames(1);
            Assert.Equal(15, d.p[1].phase);
            EndWithAKey();
            Assert.True(Actor("Wren").dval.is_dead);
        }

        string Status()
        {
            Control status = w.Controls[w.Controls.Count - 1];
            return status.Text;
        }
    }
}
