/*
 * Drives the real game window through its menu rows, mouse clicks and keys to check starting a
 * game, walking and saving and loading.
 */
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX;
using Xunit;

namespace RPGView.Tests
{
    // The game window as Main starts it, on a copy of data/: its menu, a click on the floor, saving and loading.
    public class GameWindowTests : WindowTest
    {
        // the new game on purpose through the menu rows: universe, scenario, start point, "New game"
        void NewGame()
        {
            NewGameOnTheMenu();
            Frames(10);
        }

        void AssertAt(Vector3 v)
        {
            // The player must end within 0.6 units of the target, measured as 3D distance.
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
        public void MenuRefusesToStartWithoutAStartPointOrToLoadWithoutASlot()
        {
            // With no start point picked, "New game" creates no scene and a menu row asks for one;
            // after one is picked, "Load game" with no slot is refused the same way.
            PickScenario();
            ClickRow("New game");
            Assert.Null(w.scene);
            Assert.Contains(w.rows, r => r.text.Contains("start point first"));

            ClickRow(w.gi.ascen.start[0].name);
            ClickRow("Load game");
            Assert.Null(w.scene);
            Assert.Contains(w.rows, r => r.text.Contains("saved slot first"));
        }

        [Fact]
        public void ClickOnTheFloorWalksThePlayerThere()
        {
            NewGame();
            Vector3 target = w.scene.p.amc.Trans + new Vector3(3, 2, 0);
            // 50 frames give the player time to walk the 3-by-2 offset.
            ClickWorld(target);
            Frames(50);
            AssertAt(target);
        }

        [Fact]
        public void F5SavesAndF9OrTheMenuLoadsTheGame()
        {
            NewGame();
            Vector3 saved = w.scene.p.amc.Trans + new Vector3(3, 2, 0);
            ClickWorld(saved);
            Frames(50);
            w.KeyAt(Keys.F5);
            // F5 saves to slot 1, written as save01.dat.
            Assert.True(File.Exists(Path.Combine(dir, "univ", "scen", "saves", "save01.dat")));

            // Moving 3 units away first means F9 must really restore the saved position.
            ClickWorld(saved + new Vector3(-3, 0, 0));
            Frames(50);
            w.KeyAt(Keys.F9);
            Frames(1);
            AssertAt(saved);

            // Escape drops the scene and returns to the menu.
            w.KeyAt(Keys.Escape);
            Assert.Null(w.scene);
            ClickRow("Slot 1");
            ClickRow("Load game");
            // On failure the message shows the menu's reason.
            Assert.True(w.scene != null, w.menu_word);
            Frames(1);
            AssertAt(saved);
        }
    }
}
