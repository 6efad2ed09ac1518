using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX;
using Xunit;

namespace RPGView.Tests
{
    // The game window as Main starts it, on a copy of data/ (the game writes saves and logs into
    // its folder). The window makes that copy the current directory, so these tests share a class.
    public class GameWindowTests : IDisposable
    {
        string old_dir = Directory.GetCurrentDirectory();
        string dir = Path.Combine(Path.GetTempPath(), "rpgview_win_" + Path.GetRandomFileName());
        GameWindow w;

        public GameWindowTests()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "RPGView.slnx")))
                root = Path.GetDirectoryName(root);
            string src = Path.Combine(root, "data");
            foreach (string f in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
            {
                string t = Path.Combine(dir, f.Substring(src.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(t));
                File.Copy(f, t);
            }
            w = new GameWindow(dir);
        }

        public void Dispose()
        {
            w.Dispose();
            Directory.SetCurrentDirectory(old_dir);
            Directory.Delete(dir, true);
        }

        void Click(string text)
        {
            MenuRow r = w.rows.Find(x => x.act != null && x.text.Trim().EndsWith(text));
            Assert.True(r != null, "no menu row " + text);
            w.MenuClick(r.rect.X + 5, r.rect.Y + 5);
        }

        void PickScenario()
        {
            Click(w.gi.univ[0].name);
            Click(w.gi.univ[0].scen[0].name);
        }

        void NewGame()
        {
            PickScenario();
            Click(w.gi.ascen.start[0].name);
            Click("New game");
            Assert.True(w.scene != null, w.menu_word);
            SampleData.ClickTipsAway(w);
            Frames(10);
        }

        void Frames(int n)
        {
            for (int i = 0; i < n; i++)
                w.Frame();
        }

        // a left click on the screen point of floor point f
        void ClickFloor(Vector3 f)
        {
            Vector3 s = Vector3.TransformCoordinate(f, w.device.Transform.View * w.device.Transform.Projection);
            int x = (int)((s.X + 1) / 2 * w.device.Viewport.Width);
            int y = (int)((1 - s.Y) / 2 * w.device.Viewport.Height);
            w.MouseMoveAt(x, y);
            w.MouseDownAt(x, y);
            w.MouseUpAt();
        }

        void AssertAt(Vector3 v)
        {
            Assert.True((w.scene.p.amc.Trans - v).Length() < 0.6f, "player at " + w.scene.p.amc.Trans + ", not " + v);
        }

        [Fact]
        public void NewGameStartsOnThePickedStartPoint()
        {
            NewGame();
            Assert.Equal(w.gi.astart.map, w.scene.act_map);
            AssertAt(new Vector3(w.gi.astart.pos_x, w.gi.astart.pos_y, 0));
        }

        [Fact]
        public void MenuRefusesToStartWithoutAStartPoint()
        {
            PickScenario();
            Click("New game");
            Assert.Null(w.scene);
            Assert.Contains(w.rows, r => r.text.Contains("start point first"));
        }

        [Fact]
        public void ClickOnTheFloorWalksThePlayerThere()
        {
            NewGame();
            Vector3 target = w.scene.p.amc.Trans + new Vector3(3, 2, 0);
            ClickFloor(target);
            Frames(50);
            AssertAt(target);
        }

        [Fact]
        public void F5SavesAndF9OrTheMenuLoadsTheGame()
        {
            NewGame();
            Vector3 saved = w.scene.p.amc.Trans + new Vector3(3, 2, 0);
            ClickFloor(saved);
            Frames(50);
            w.KeyAt(Keys.F5);
            Assert.True(File.Exists(Path.Combine(dir, "univ", "scen", "saves", "save01.dat")));

            ClickFloor(saved + new Vector3(-3, 0, 0));
            Frames(50);
            w.KeyAt(Keys.F9);
            Frames(1);
            AssertAt(saved);

            w.KeyAt(Keys.Escape);
            Assert.Null(w.scene);
            Click("Slot 1");
            Click("Load game");
            Assert.True(w.scene != null, w.menu_word);
            Frames(1);
            AssertAt(saved);
        }
    }
}
