/*
 * Shows a start menu drawn onto a bitmap, where clicks are matched against stored row rectangles,
 * and then runs the chosen scenario in Direct3D. The picks on the menu fill GameInfo's selections;
 * StartGame then builds the device and Scene from them, hides the menu image and starts the timer.
 * Each tick, Frame advances the scene unless an overlay window is open, handles the scene's posted
 * messages, draws, and fills the status line. Mouse and key input go through the map, tip and
 * panels first, then through picking. BackToMenu tears down the scene and device, and a null scene
 * means the menu is showing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace RPGView
{
    // one clickable (or plain, act null) text row of the start menu
    public class MenuRow
    {
        public string text;
        /// <summary>
        /// Half the image width less 60 wide and ROW_H high, so a left-column row starting at x 40
        /// ends at w/2 - 20, short of the right column.
        /// </summary>
        public Rectangle rect;
        /// <summary>
        /// Null for headings, descriptions and blank rows; MenuClick skips these rows.
        /// </summary>
        public Action act;
    }

    /// <summary>
    /// The full screen game window: the start menu (drawn with GameInfo.g on GameInfo.img), then
    /// the running scene, ticked by a 40 ms timer.
    /// </summary>
    public partial class GameWindow : Form
    {
        /// <summary>
        /// Holds the loaded universes and the menu's picks (sel_univ, auniv, ascen, astart), which
        /// StartGame hands to the Scene.
        /// </summary>
        public GameInfo gi = new GameInfo();
        /// <summary>
        /// Null while the menu shows; Frame and the mouse and key entry points check it first.
        /// </summary>
        public Scene scene;
        /// <summary>
        /// Made anew by each StartGame and disposed by BackToMenu.
        /// </summary>
        public Device device;
        public Timer timer = new Timer();
        /// <summary>
        /// Rebuilt from empty by every DrawMenu, so it only ever holds the rows now on screen.
        /// </summary>
        public List<MenuRow> rows = new List<MenuRow>();
        public string menu_word = "";      // refusal or end of game, shown on the menu
        public string last_message = "";   // last game message, shown at the bottom in game
        /// <summary>
        /// -1 means no pick; otherwise 1 to 6, reset when the universe or scenario changes.
        /// </summary>
        public int sel_slot = -1;          // save slot picked on the menu
        private Label status = new Label();
        private Font font = new Font(FontFamily.GenericSansSerif, 11f);
        /// <summary>
        /// The drawing cursor that AddRow advances by ROW_H; x is 40 for the left column and w/2
        /// for the right.
        /// </summary>
        private int col_x, row_y;
        private const int ROW_H = 20;
        /// <summary>
        /// Kept from the last Pick so that MouseDownAt can cut the same ray with the floor.
        /// </summary>
        private Vector3 near, far;

        // Sets the current directory to the game folder: dirs in the data are relative to it.
        public GameWindow(string game_dir)
        {
            // Must come before gi.Load("."), since "." then means the game folder.
            Directory.SetCurrentDirectory(game_dir);
            Text = "RPGView";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Bounds = Screen.PrimaryScreen.Bounds;
            BackColor = Color.Black;
            // The form sees key events before the focused child control, so OnKeyDown gets them
            // even while the picture box or a label has focus.
            KeyPreview = true;

            gi.img = new PictureBox();
            gi.img.Dock = DockStyle.Fill;
            gi.img.Image = new Bitmap(Bounds.Width, Bounds.Height);
            gi.g = Graphics.FromImage(gi.img.Image);
            // Menu clicks arrive here; in game the picture box is hidden, so clicks go to the
            // form's OnMouseDown instead.
            gi.img.MouseClick += new MouseEventHandler(ImgClick);
            status.Dock = DockStyle.Bottom;
            status.ForeColor = Color.White;
            status.Visible = false;
            Controls.Add(gi.img);
            Controls.Add(status);
            InitNotes();

            // 40 ms gives about 25 frames a second, so FM_FRAMES of 75 is about three seconds.
            timer.Interval = 40;
            timer.Tick += new EventHandler(TimerTick);
            // Loads the data before DrawMenu, which lists gi.univ.
            gi.Load(".");
            DrawMenu();
        }

        // MENU

        void ImgClick(object sender, MouseEventArgs e)
        {
            MenuClick(e.X, e.Y);
        }

        public void MenuClick(int x, int y)
        {
            for (int i = 0; i < rows.Count; i++)
                if (rows[i].act != null && rows[i].rect.Contains(x, y))
                {
                    // An action usually redraws the menu, and DrawMenu clears rows, so the method
                    // returns at once instead of going on over the rebuilt list.
                    rows[i].act();
                    return;
                }
        }

        public void DrawMenu()
        {
            int w = gi.img.Image.Width;
            // The wrap width in characters, taking about 9 pixels a character across half the
            // width less 80, with a floor of 20; for example, w = 1920 gives (960 - 80) / 9 = 97.
            int chars = Math.Max(20, (w / 2 - 80) / 9);
            gi.g.Clear(Color.Black);
            rows.Clear();
            col_x = 40;
            row_y = 30;
            AddRow("RPGView", Brushes.Gold, null);
            AddRow("", Brushes.Gray, null);
            AddRow("Universe:", Brushes.Gray, null);
            for (int i = 0; i < gi.univ.Count; i++)
            {
                // A copy for each pass, because all the lambdas would otherwise share the single
                // for-loop variable i and see its final value.
                int n = i;
                AddRow(Mark(i == gi.sel_univ) + gi.univ[i].name, Brushes.White, () => PickUniv(n));
            }
            if (gi.sel_univ != -1)
            {
                AddText(gi.auniv.descr, chars);
                AddRow("Scenario:", Brushes.Gray, null);
                for (int i = 0; i < gi.auniv.scen.Count; i++)
                {
                    int n = i;
                    AddRow(Mark(i == gi.sel_scen) + gi.auniv.scen[i].name, Brushes.White, () => PickScen(n));
                }
            }
            if (gi.sel_scen != -1)
                AddText(gi.ascen.descr, chars);

            // The right column starts at mid-width, back at the top.
            col_x = w / 2;
            row_y = 30;
            if (gi.sel_scen != -1)
            {
                AddRow("Start point:", Brushes.Gray, null);
                for (int i = 0; i < gi.ascen.start.Count; i++) if (gi.ascen.start[i].available)
                    {
                        // n keeps the index in the full start list, so PickStart indexes
                        // ascen.start correctly even though unavailable entries are skipped.
                        int n = i;
                        AddRow(Mark(i == gi.sel_start) + gi.ascen.start[i].name, Brushes.White, () => PickStart(n));
                    }
                if (gi.sel_start != -1)
                    AddText(gi.astart.descr, chars);
                if (gi.ascen.opt.Count > 0)
                    AddRow("Options:", Brushes.Gray, null);
                for (int i = 0; i < gi.ascen.opt.Count; i++)
                {
                    OptionInfo o = gi.ascen.opt[i];
                    // o is a new variable on each pass, so each row toggles its own OptionInfo and
                    // then redraws to show the new mark.
                    AddRow((o.active ? "[x] " : "[ ] ") + o.name, Brushes.White, () => { o.active = !o.active; DrawMenu(); });
                }
                LanguageRows();
                AddRow("", Brushes.Gray, null);
                AddRow("New game", Brushes.LightGreen, () => StartGame(-1));
                AddRow("Load game", Brushes.LightGreen, () => StartGame(Math.Max(sel_slot, 0)));   // slot 0, never saved, when none is picked
                // Only slots 1 to 6 whose file exists are listed; slot 6 is labelled autosave.
                for (int i = 1; i <= 6; i++) if (File.Exists(SaveFile(i)))
                    {
                        int n = i;
                        AddRow(Mark(i == sel_slot) + "Slot " + i + (i == 6 ? " (autosave)" : ""), Brushes.White, () => { sel_slot = n; DrawMenu(); });
                    }
            }
            AddRow("", Brushes.Gray, null);
            AddText(menu_word, chars);
            AddRow("Quit", Brushes.LightGreen, () => Close());
            // Drawing into the bitmap does not repaint the picture box by itself.
            gi.img.Invalidate();
        }

        string Mark(bool picked)
        {
            return picked ? "> " : "   ";
        }

        void AddRow(string text, Brush brush, Action act)
        {
            gi.g.DrawString(text, font, brush, col_x, row_y);
            rows.Add(new MenuRow { text = text, rect = new Rectangle(col_x, row_y, gi.img.Image.Width / 2 - 60, ROW_H), act = act });
            row_y += ROW_H;
        }

        // plain rows, wrapped with ParseLongStr
        void AddText(string text, int chars)
        {
            string line, rest;
            // Carriage returns are dropped and each paragraph is wrapped separately; an empty
            // paragraph or an empty text adds no rows, because the inner loop never runs.
            foreach (string part in text.Replace("\r", "").Split('\n'))
            {
                rest = part;
                while (rest != "")
                {
                    // Splits off one line of at most chars and leaves the remainder in rest; the
                    // loop stops once rest is "".
                    gi.ParseLongStr(rest, out line, out rest, chars);
                    AddRow(line, Brushes.Silver, null);
                }
            }
        }

        void PickUniv(int n)
        {
            gi.sel_univ = n;
            gi.auniv = gi.univ[n];
            // The old scenario, start and slot indexes refer to the previous universe's lists, so
            // they are cleared.
            gi.sel_scen = -1;
            gi.sel_start = -1;
            sel_slot = -1;
            menu_word = "";
            DrawMenu();
        }

        void PickScen(int n)
        {
            gi.sel_scen = n;
            gi.ascen = gi.auniv.scen[n];
            gi.sel_start = -1;
            sel_slot = -1;
            // Languages are read from the scenario's folder, so a pick does not carry over to
            // another scenario.
            sel_lang = "";
            menu_word = "";
            DrawMenu();
        }

        void PickStart(int n)
        {
            gi.sel_start = n;
            gi.astart = gi.ascen.start[n];
            menu_word = "";
            DrawMenu();
        }

        string SaveFile(int slot)
        {
            // The slot is padded to two digits: slot 3 gives saves\save03.dat under the scenario's
            // folder.
            return string.Format(gi.ascen.dir + @"saves\save{0:00}.dat", slot);
        }

        // GAME

        // New game with slot -1, else the game saved in slot. Refused without a start point.
        public bool StartGame(int slot)
        {
            menu_word = "";
            // The start point is checked before the slot, so with neither picked the message asks
            // for the start point.
            if (gi.sel_start == -1)
                menu_word = "Pick a start point first.";
            else if (slot != -1 && !File.Exists(SaveFile(slot)))
                menu_word = "Pick a saved slot first.";
            if (menu_word != "")
            {
                DrawMenu();
                return false;
            }
            try
            {
                // Makes sure the saves folder exists before the scene saves into it.
                Directory.CreateDirectory(gi.ascen.dir + @"saves\");
                device = new Device(0, DeviceType.Hardware, this, CreateFlags.SoftwareVertexProcessing, new PresentParameters());
                scene = new Scene(device, gi, Bounds.Width, Bounds.Height);
                // InitData also loads the start map and places the player on the start point.
                scene.InitData();
                if (sel_lang != "")
                    scene.InitLanguage(sel_lang);
                if (slot != -1)
                    scene.LoadScene(slot);
            }
            catch (Exception ex)
            {
                // Any failure in creating the device or the scene, or in loading, lands here;
                // BackToMenu disposes a device made before the failure.
                BackToMenu("Could not start: " + ex.Message);
                return false;
            }
            last_message = "";
            // Hides the menu image so the device's output shows, and shows the status line
            // instead.
            gi.img.Visible = false;
            status.Visible = true;
            SetCamera();
            timer.Start();
            return true;
        }

        public void BackToMenu(string word)
        {
            // Stops the frames until the next StartGame.
            timer.Stop();
            HideNotes();
            // an open job offer goes too, taken by no one
            if (job_offer != null)
                job_offer.Dispose();
            job_offer = null;
            // The scene is dropped before its device is disposed.
            scene = null;
            if (device != null)
                device.Dispose();
            device = null;
            menu_word = word;
            status.Visible = false;
            if (switch_label != null)
                switch_label.Visible = false;
            gi.img.Visible = true;
            DrawMenu();
        }

        void TimerTick(object sender, EventArgs e)
        {
            Frame();
        }

        // one 40 ms frame
        public void Frame()
        {
            // While the items, skills or job window is open nothing advances or redraws; the last
            // frame stays on screen.
            if (scene == null || ItemsOpen() || SkillsOpen() || JobOfferOpen())
                return;
            // A pause or an open quest text stops only the scene's tick; messages, notes and
            // drawing go on.
            if (!scene.pause_game && !QuestOpen())
                scene.Tick(1);
            // fade_timer moves one step a frame toward zero from either sign.
            if (scene.fade_timer > 0)
                scene.fade_timer--;
            if (scene.fade_timer < 0)
                scene.fade_timer++;
            // ReadMessages may call BackToMenu, which nulls the scene and disposes the device;
            // returning here keeps the drawing below from using them.
            if (ReadMessages())
                return;
            ShowNotes();

            // Set every frame because the player or the duel ring moves.
            SetCamera();
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.Black, 1f, 0);
            device.BeginScene();
            scene.Draw();
            scene.p.DrawHUD();
            if (scene.gm.global_ind != -1)
                scene.gm.disp.Draw(device);
            device.EndScene();
            device.Present();
            // Runs before status.Text is set, so map lines it puts into last_message show in this
            // frame.
            MapStatus();
            // The duel's health, then the skill point hint, then the last message.
            status.Text = DuelStatus() + SkillsStatus() + last_message;
            ShowSwitches();
        }

        // Empties scene.p.im; true when the game ended (back on the menu).
        bool ReadMessages()
        {
            List<InternalMessager> im = scene.p.im;
            string end = null;
            // Every message is handled in order; if several end the game, the last one's text
            // wins, and the messages after it are still handled before the return to the menu.
            for (int i = 0; i < im.Count; i++)
            {
                switch (im[i].type)
                {
                    case 2:
                        // -1 death, -2 game end with a text, 0 map end: all end the game
                        if (im[i].ind == -1)
                            end = "You died.";
                        else if (im[i].ind == -2)
                            end = "The game has ended. " + im[i].msg;
                        else
                            end = "The map has ended.";
                        break;
                    case 0:
                        OpenShop(im[i].ind);
                        break;
                    case 6:
                        OpenTransfer(im[i].ind);
                        break;
                    case 1:
                        OfferJob(im[i].ind);
                        break;
                    case 3:
                        EndJob(im[i].ind);
                        break;
                    case 7:
                        last_message = im[i].msg;
                        break;
                    case 4:
                    case 8:
                        TalkMessage(im[i]);
                        break;
                    case 5:
                        // MP3 (-3) is the duel's view
                        if (im[i].ind != (int)StandardActionType.MP3)
                            TalkMessage(im[i]);
                        SceneMessage(im[i].ind);
                        break;
                    default:
                        // the game posts no other kinds
                        break;
                }
            }
            // Clears the list so each message is handled only once.
            im.Clear();
            // Returns to the menu only after the loop, since BackToMenu drops the scene the loop
            // reads.
            if (end != null)
                BackToMenu(end);
            return end != null;
        }

        // Behind and above the player, looking at him. Up is -Z (GetMapHeight takes the lowest
        // surface as the floor).
        void SetCamera()
        {
            if (DuelCamera())
                return;
            // The target is one unit above the player's position, up being -Z.
            Vector3 at = scene.p.amc.Trans + new Vector3(0, 0, -1);
            float rot = scene.p.amc.Rot.Z;
            // Eight units behind along the facing and six above it; for example, with rot = 0 the
            // eye is at + (-8, 0, -6).
            Vector3 eye = at + new Vector3(-8 * (float)Math.Cos(rot), -8 * (float)Math.Sin(rot), -6);
            device.Transform.View = Matrix.LookAtLH(eye, at, new Vector3(0, 0, -1));
            device.Transform.Projection = Matrix.PerspectiveFovLH((float)Math.PI / 4, (float)Bounds.Width / Bounds.Height, 0.5f, 1000f);
        }

        // near and far points under the mouse, then the actor under it
        void Pick(int x, int y)
        {
            near = new Vector3(x, y, 0);
            // With an identity world matrix, unprojecting the screen point at depth 0 and at depth
            // 1 gives the world ray under the mouse.
            near.Unproject(device.Viewport, device.Transform.Projection, device.Transform.View, Matrix.Identity);
            far = new Vector3(x, y, 1);
            far.Unproject(device.Viewport, device.Transform.Projection, device.Transform.View, Matrix.Identity);
            scene.FindSelection(near, far);
        }

        public void MouseMoveAt(int x, int y)
        {
            // While the map is open it takes mouse moves, and nothing below runs.
            if (scene == null || MapMouseMove(x, y))
                return;
            if (scene.com_disp.visible)
                scene.FindIteSel(x, y, false);
            if (scene.aspot.disp_visible)
                scene.aspot.FindOptSel(x, y, false, InSpotPanel(x, y));
            Pick(x, y);
        }

        // the spot menu's panel, as SpotControl.InitDisplay lays it out
        bool InSpotPanel(int x, int y)
        {
            // A 245-pixel-wide strip at the right edge, from y 5 to y 365.
            return x >= Bounds.Width - 250 && x <= Bounds.Width - 5 && y >= 5 && y <= 365;
        }

        // Panels that take a click first; true when one took it.
        bool PanelClick(int x, int y)
        {
            // Checked in order: map, spot menu panel, then a conversation line.
            if (MapClick(x, y))
                return true;
            if (scene.aspot.disp_visible && InSpotPanel(x, y))
            {
                scene.aspot.FindOptSel(x, y, true, true);
                return true;
            }
            if (scene.com_disp.visible && scene.com_disp.FindIteLine(x, y) != -1)
            {
                scene.FindIteSel(x, y, true);
                return true;
            }
            return false;
        }

        public void MouseDownAt(int x, int y)
        {
            if (scene == null)
                return;
            // Set even when a tip or panel takes the click; MouseUpAt clears it.
            scene.p.l_mouse = true;
            if (TipClick(x, y) || PanelClick(x, y))
                return;
            Pick(x, y);
            // the floor point: the near-far ray meets z = ground_Z
            float t = (scene.ground_Z - near.Z) / (far.Z - near.Z);
            // Outside 0 to 1 the floor lies beyond the ray's ends, and the click is ignored.
            if (t >= 0 && t <= 1)
                scene.p.ClickPerformed(near + (far - near) * t, new Vector2(x, y));
        }

        public void MouseUpAt()
        {
            if (scene == null)
                return;
            scene.p.l_mouse = false;
            scene.MouseUp();
        }

        // F5 saves to slot 1, F9 loads slot 1, I opens the inventory, K the skills, Esc goes back to the menu (quits on the
        // menu); the map's keys first (GameWindow.Map.cs); 1 to 9 turn switches on and off, a cheat's letter runs
        // the cheat
        public void KeyAt(Keys key)
        {
            // On the menu only Esc matters, and it quits.
            if (scene == null)
            {
                if (key == Keys.Escape)
                    Close();
                return;
            }
            // The map or the duel may take the key wholly; otherwise every handler below sees it,
            // and ExtraKey skips the window's own keys.
            if (MapKey(key))
                return;
            if (DuelKey(key))
                return;
            CombatKey(key);
            ExtraKey(key);
            if (key == Keys.F5)
            {
                Directory.CreateDirectory(gi.ascen.dir + @"saves\");
                scene.SaveScene(1);
                last_message = "Saved to slot 1.";
            }
            if (key == Keys.F9)
            {
                if (File.Exists(SaveFile(1)))
                {
                    scene.LoadScene(1);
                    last_message = "Loaded slot 1.";
                }
                else
                    last_message = "Nothing saved in slot 1.";
            }
            if (key == Keys.I)
                OpenInventory();
            if (key == Keys.K)
                OpenSkills();
            // Checked last, because BackToMenu drops the scene that the handlers above use.
            if (key == Keys.Escape)
                BackToMenu("");
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            MouseMoveAt(e.X, e.Y);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Only the left button acts in the game.
            if (e.Button == MouseButtons.Left)
                MouseDownAt(e.X, e.Y);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button == MouseButtons.Left)
                MouseUpAt();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            KeyAt(e.KeyCode);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Stops the timer so that no tick comes after closing.
            timer.Stop();
            base.OnFormClosed(e);
        }
    }
}
