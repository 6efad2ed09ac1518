using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace RPGView
{
    // question window with up to three buttons that is drawn to a picture box
    public partial class QuestionForm : Form
    {
        public string b1_txt = "";
        public string b2_txt = "";
        public string b3_txt = "";
        public string q_txt = "";
        /// <summary>
        /// Stays -1 until a button is pressed, then holds 1, 2 or 3.
        /// </summary>
        public int return_but = -1;
        public bool closed = false;

        Font myFont = new Font("Gabriola", 18);
        private Graphics g;
        SolidBrush sb = new SolidBrush(Color.FromArgb(240, 220, 200));
        private string sresp_dir;
        public Image pimg;

        public QuestionForm(string sresp_dir) {
            InitializeComponent();

            this.sresp_dir = sresp_dir;
            this.BackColor = Color.FromArgb(85, 80, 80);

            button1.BackColor = Color.FromArgb(65, 60, 60);
            button1.FlatAppearance.BorderColor = Color.FromArgb(100, 100, 100);
            button1.ForeColor = Color.FromArgb(240, 220, 200);
            button2.BackColor = Color.FromArgb(65, 60, 60);
            button2.FlatAppearance.BorderColor = Color.FromArgb(100, 100, 100);
            button2.ForeColor = Color.FromArgb(240, 220, 200);
            button3.BackColor = Color.FromArgb(65, 60, 60);
            button3.FlatAppearance.BorderColor = Color.FromArgb(100, 100, 100);
            button3.ForeColor = Color.FromArgb(240, 220, 200);

            pictureBox1.Image = new Bitmap(pictureBox1.Width, pictureBox1.Height);
            // g draws into a bitmap fixed at the picture box's size when the form is built.
            g = Graphics.FromImage(pictureBox1.Image);
            Image bmp = pictureBox1.Image;
            Disposed += (s, e) => { g.Dispose(); myFont.Dispose(); sb.Dispose(); bmp.Dispose(); };
        }

        // show window, read in text, make buttons visible
        private void QuestionForm_Shown(object sender, EventArgs e) {
            int maxchar = 55;
            int cline = 0;
            int hstep = 30;
            // Starting at -5 means the first picture is never pushed down, since 0 - (-5) = 5 is
            // at least 4.
            int cline2 = -5; //line of the last picture
            bool in_tag = false;
            string ostr = "";

            // A button is shown only when its text is non-empty.
            if (b1_txt != "") {
                button1.Enabled = true;
                button1.Visible = true;
                button1.Text = b1_txt;
            } else button1.Visible = false;
            if (b2_txt != "") {
                button2.Enabled = true;
                button2.Visible = true;
                button2.Text = b2_txt;
            } else button2.Visible = false;
            if (b3_txt != "") {
                button3.Enabled = true;
                button3.Visible = true;
                button3.Text = b3_txt;
            } else button3.Visible = false;

            g.Clear(Color.FromArgb(85, 80, 80));
            for (int i = 0; i < q_txt.Length; i++) {
                char x = q_txt[i];

                if (x == '<') {
                    // Text gathered before the tag is drawn on the next line. Tag characters
                    // are then collected in ostr.
                    in_tag = true;
                    if (ostr.Trim() != "") cline++;
                    g.DrawString(ostr, myFont, sb, new PointF(120, cline * hstep));
                    ostr = "";
                }

                // explicit line break
                if (x == '\n') {
                    // The line counter advances before drawing, so the text goes on the next line,
                    // and the newline itself becomes a space.
                    cline++;
                    g.DrawString(ostr, myFont, sb, new PointF(120, cline * hstep));
                    ostr = "";
                    x = ' ';
                }

                ostr += x;

                // when printed out line is too long, it is split into two, unless a tag is still open
                if (ostr.Length > maxchar && x == ' ' && !in_tag) {
                    cline++;
                    g.DrawString(ostr, myFont, sb, new PointF(120, cline * hstep));
                    ostr = "";
                }

                // tag closed: the picture is drawn below the current line, keeping distance to the previous picture
                if (x == '>') {
                    in_tag = false;
                    ostr = ostr.Replace("<", "").Replace(">", "");
                    if (cline - cline2 < 4) cline = cline2 + 4;
                    if (File.Exists(sresp_dir + "quests\\img\\" + ostr)) {
                        // GDI+ takes the path as it is: under Mono backslashes must become slashes.
                        pimg = Image.FromFile((sresp_dir + "quests\\img\\" + ostr).Replace('\\', Path.DirectorySeparatorChar));
                        g.DrawImage(pimg, 10, (cline + 1) * hstep);
                        // Disposed right after drawing so the image file is not held open.
                        pimg.Dispose();
                    }
                    ostr = "";
                    cline2 = cline;
                }
            }
            // Whatever text is left goes on one more line.
            cline++;
            g.DrawString(ostr, myFont, sb, new PointF(120, cline * hstep));
            pictureBox1.Refresh();
            closed = false;
        }


        // Only the buttons close the window, so that a wait on closed ends.
        protected override void OnFormClosing(FormClosingEventArgs e) {
            if (!closed && e.CloseReason == CloseReason.UserClosing)
                e.Cancel = true;
            base.OnFormClosing(e);
        }

        // reaction to input
        private void button1_Click(object sender, EventArgs e) {
            return_but = 1;
            // Set before Close so the caller can read the choice after the form closes.
            closed = true;
            Close();
        }

        private void button2_Click(object sender, EventArgs e) {
            return_but = 2;
            closed = true;
            Close();
        }

        private void button3_Click(object sender, EventArgs e) {
            return_but = 3;
            closed = true;
            Close();
        }
    }
}
