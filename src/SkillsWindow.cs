using System;
using System.Drawing;
using System.Windows.Forms;

namespace RPGView
{
    /// <summary>
    /// The skill trees: SkillsData draws into the picture box's bitmap; hovering a skill shows its
    /// info, a click unlocks it or picks a tree tab. Escape closes.
    /// </summary>
    public class SkillsWindow : Form
    {
        public SkillsData skill;
        public PictureBox img = new PictureBox();

        public SkillsWindow(SkillsData skill)
        {
            this.skill = skill;
            Text = "Skills";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            KeyPreview = true;
            ClientSize = new Size(1000, 650);

            img.Size = ClientSize;
            img.Image = new Bitmap(img.Width, img.Height);
            img.MouseMove += (s, e) => this.skill.MouseControl(e.X, e.Y, 0);
            img.MouseClick += (s, e) => { if (e.Button == MouseButtons.Left) this.skill.MouseControl(e.X, e.Y, 1); };
            Controls.Add(img);

            skill.SetImage(img);
            skill.skill_sel = -1;
            skill.Redraw(skill.last_tree);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Escape)
                Close();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // The notice stays while any category still has points to spend.
            skill.p.skillp_avail = false;
            for (int i = 0; i < skill.sp.Count; i++)
                if (skill.sp[i].skillp > 0)
                    skill.p.skillp_avail = true;
        }
    }
}
