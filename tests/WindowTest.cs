using System;
using System.Drawing;
using System.IO;
using Microsoft.DirectX;
using Xunit;

namespace RPGView.Tests
{
    // The game window as Main starts it, on a copy of data/ (the game writes saves and logs into its
    // folder), and the helpers of the tests that play through it: menu rows, frames, clicks on the screen.
    // The window makes that copy the current directory, so these tests never run at once (SampleData).
    public abstract class WindowTest : IDisposable
    {
        string old_dir = Directory.GetCurrentDirectory();
        protected string dir;
        protected GameWindow w;

        protected WindowTest()
        {
            dir = SampleData.CopyToTemp();
            w = new GameWindow(dir);
        }

        public void Dispose()
        {
            // no ticks of this game in a later test's DoEvents
            w.timer.Stop();
            if (w.scene != null)
                w.scene.gm.timer1.Enabled = false;
            w.Dispose();
            Directory.SetCurrentDirectory(old_dir);
            Directory.Delete(dir, true);
        }

        // Clicks the menu row whose text ends with text.
        protected void ClickRow(string text)
        {
            MenuRow r = w.rows.Find(x => x.act != null && x.text.Trim().EndsWith(text));
            Assert.True(r != null, "no menu row " + text);
            w.MenuClick(r.rect.X + 5, r.rect.Y + 5);
        }

        // The menu rows of the first universe and of its first scenario.
        protected void PickScenario()
        {
            ClickRow(w.gi.univ[0].name);
            ClickRow(w.gi.univ[0].scen[0].name);
        }

        // The scenario's rows, then the row of the start point named start (by default the first one).
        protected void PickStart(string start = null)
        {
            PickScenario();
            ClickRow(start ?? w.gi.ascen.start[0].name);
        }

        // "New game" on the menu; the game has to start. The start tips pause it until they are clicked away.
        protected void ClickNewGame(bool click_tips_away = true)
        {
            ClickRow("New game");
            Assert.True(w.scene != null, w.menu_word);
            if (click_tips_away)
                SampleData.ClickTipsAway(w);
        }

        // A new game started through the menu rows, on the start point named start (by default the first one).
        protected void NewGameOnTheMenu(string start = null, bool click_tips_away = true)
        {
            PickStart(start);
            ClickNewGame(click_tips_away);
        }

        // n frames of the window; once the game has ended (no scene) a frame does nothing.
        protected void Frames(int n)
        {
            for (int i = 0; i < n; i++)
                w.Frame();
        }

        // the character (or thing) of that name in the scene
        protected ActorInfo Actor(string name)
        {
            return w.scene.ac.Find(a => a.pers.name == name);
        }

        // the screen point of world point v, in pixels of the device's viewport (z 0), not rounded
        protected Vector3 ScreenPosition(Vector3 v)
        {
            Vector3 s = Vector3.TransformCoordinate(v, w.device.Transform.View * w.device.Transform.Projection);
            return new Vector3((s.X + 1) / 2 * w.device.Viewport.Width, (1 - s.Y) / 2 * w.device.Viewport.Height, 0);
        }

        // the screen point of world point v, in whole pixels
        protected Point Screen(Vector3 v)
        {
            Vector3 s = ScreenPosition(v);
            return new Point((int)s.X, (int)s.Y);
        }

        // a character's head joint on the screen
        protected Point Head(ActorInfo a)
        {
            Matrix m = a.mod.JointPos(a.mod.jo.Count - 1) * Matrix.RotationZ(a.amc.Rot.Z) * Matrix.Translation(a.amc.Trans);
            return Screen(Vector3.TransformCoordinate(new Vector3(0, 0, 0), m));
        }

        // a left click at screen point (x, y), the mouse moved there first
        protected void ClickScreen(int x, int y)
        {
            w.MouseMoveAt(x, y);
            w.MouseDownAt(x, y);
            w.MouseUpAt();
        }

        protected void ClickScreen(Point pt)
        {
            ClickScreen(pt.X, pt.Y);
        }

        // a left click on the screen point of world point v
        protected void ClickWorld(Vector3 v)
        {
            ClickScreen(Screen(v));
        }

        // whether the conversation panel is open with a line of that text
        protected bool Shows(string text)
        {
            return w.scene.com_disp.visible && w.scene.com_disp.ld.Exists(l => l.text == text);
        }
    }
}
