using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DirXObjects;

namespace RPGView
{
    // What the scene has for the player besides the 3D view: quest texts (QuestionForm), the tip's
    // Next/Close label, the player's idea and floating messages (a plain text line above the status).
    public partial class GameWindow
    {
        public QuestionForm quest_form;     // the quest text on screen; the game waits while it is open
        public string fm_text = "";         // floating messages taken from scene.fm, shown for fm_timer frames
        private int fm_timer;
        public Label notes = new Label();     // the idea and the floating messages
        private const int FM_FRAMES = 75;

        void InitNotes()
        {
            notes.ForeColor = Color.LightYellow;
            notes.Visible = false;
            Controls.Add(notes);
            notes.BringToFront();
        }

        public bool QuestOpen()
        {
            return quest_form != null && quest_form.Visible;
        }

        // once a frame, after the messages
        void ShowNotes()
        {
            // A pausing tip pauses the game while it shows; it may also go by other ways than its
            // label (a load, a conversation), which must not leave the game paused.
            if (scene.pause_game && scene.p.tip_showing == -1)
                scene.pause_game = false;

            if (quest_form != null && !quest_form.Visible)
            {
                quest_form.Dispose();
                quest_form = null;
            }
            // CheckQuests keeps show_quest until it is shown: start_text when the quest starts, end_text when it ends.
            if (scene.show_quest != -1 && quest_form == null)
            {
                QuestInfo q = scene.p.quest[scene.show_quest];
                quest_form = new QuestionForm(gi.ascen.dir);
                quest_form.q_txt = q.title + "\n" + (q.phase == 3 ? q.end_text : q.start_text);
                quest_form.b1_txt = "OK";
                scene.show_quest = -1;
                quest_form.Show(this);
            }

            // messages of type 0 become ideas in the scene; the others are shown here once
            List<string> msg = new List<string>();
            for (int i = 0; i < scene.fm.Count; i++)
                if (scene.fm[i].type != 0)
                {
                    msg.Add(scene.fm[i].text);
                    scene.fm.RemoveAt(i);
                    i--;
                }
            if (msg.Count > 0)
            {
                fm_text = string.Join("   ", msg.ToArray());
                fm_timer = FM_FRAMES;
            }
            else if (fm_timer > 0 && --fm_timer == 0)
                fm_text = "";

            IdeaControl idea = scene.p.idea;
            idea.is_new = false;
            // a new idea slides up by off_y
            notes.SetBounds(10, ClientSize.Height - 70 + idea.off_y, ClientSize.Width - 20, 40);
            notes.Text = (idea.HasIdea ? "Idea: " + idea.GetText : "") + "\n" + fm_text;
            notes.Visible = true;
        }

        void HideNotes()
        {
            if (quest_form != null)
                quest_form.Dispose();
            quest_form = null;
            fm_text = "";
            fm_timer = 0;
            notes.Visible = false;
        }

        // The tip's Next/Close label (td[14]) takes a click first. While a tip pauses the game or a
        // quest text is open, no other click goes through.
        bool TipClick(int x, int y)
        {
            TextData b = scene.tip_disp.td[14];
            if (scene.tip_disp.visible && x >= b.x - 10 && x < b.x + 70 && y >= b.y - 5 && y < b.y + 25)
            {
                scene.pause_game = false;
                scene.ShowTip(-2, true);
                return true;
            }
            return scene.pause_game || QuestOpen();
        }
    }
}
