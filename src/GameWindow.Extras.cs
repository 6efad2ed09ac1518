using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace RPGView
{
    // The scenario's languages on the start menu, its cheats and the player's switches in the game.
    public partial class GameWindow
    {
        public string sel_lang = "";        // language picked on the menu (<scen>\language\<sel_lang>.dat), "" none
        public Label switch_label;          // the visible switches, at the top in game

        // keys of the window itself (with the duel's): a cheat on one of them never runs
        static readonly Keys[] own_keys = { Keys.F5, Keys.F9, Keys.Escape, Keys.I, Keys.K, Keys.A,
            Keys.Right, Keys.Left, Keys.Down, Keys.Up, Keys.Space, Keys.Z, Keys.X };

        // The language files of the scenario, by name; the pick goes to Scene.InitLanguage after InitData.
        void LanguageRows()
        {
            string dir = gi.ascen.dir + @"language\";
            if (!Directory.Exists(dir))
                return;
            string[] files = Directory.GetFiles(dir, "*.dat");
            if (files.Length == 0)
                return;
            Array.Sort(files, StringComparer.Ordinal);
            AddRow("Language:", Brushes.Gray, null);
            AddRow(Mark(sel_lang == "") + "As written", Brushes.White, () => { sel_lang = ""; DrawMenu(); });
            foreach (string f in files)
            {
                string n = Path.GetFileNameWithoutExtension(f.Replace('\\', '/'));
                AddRow(Mark(sel_lang == n) + n, Brushes.White, () => { sel_lang = n; DrawMenu(); });
            }
        }

        // 1 to 9 turn the visible switch of that number on or off; a letter of a cheat runs its scripts.
        void ExtraKey(Keys key)
        {
            if (key >= Keys.D1 && key <= Keys.D9)
            {
                int n = key - Keys.D1;
                for (int i = 0; i < scene.p.swit.Count; i++)
                    if (scene.p.swit[i].is_vis && n-- == 0)
                        scene.p.ClickSwitch(i);
                return;
            }
            if (Array.IndexOf(own_keys, key) != -1)
                return;
            foreach (SCheats c in gi.ascen.cheat)
                if ((int)key == char.ToUpper(c.key))
                    scene.p.ac_dummy.ApplyScripts(c.script, -1);
        }

        // the names of the visible switches with their keys, or nothing
        void ShowSwitches()
        {
            if (switch_label == null)
            {
                switch_label = new Label { Dock = DockStyle.Top, ForeColor = Color.White, BackColor = Color.Black };
                Controls.Add(switch_label);
                switch_label.BringToFront();
            }
            string text = "";
            int n = 0;
            for (int i = 0; i < scene.p.swit.Count; i++)
                if (scene.p.swit[i].is_vis)
                    text += (++n) + " " + scene.p.swit[i].name + (scene.p.swit[i].is_on ? ": on   " : ": off   ");
            switch_label.Text = text.TrimEnd();
            switch_label.Visible = text != "";
        }
    }
}
