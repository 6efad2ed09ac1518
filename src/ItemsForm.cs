using System;
using System.Drawing;
using System.Windows.Forms;

namespace RPGView
{
    /// <summary>
    /// The inventory, shop and storage window: ItemsInfo draws its views on the picture box (its
    /// info panel starts at x 800) and takes the mouse. Closing only hides it; Esc or I close it.
    /// </summary>
    public class ItemsForm : Form
    {
        public const int W = 1050, H = 640;
        public ItemsInfo item;
        public PictureBox img = new PictureBox();

        public ItemsForm(ItemsInfo item)
        {
            this.item = item;
            Text = "Items";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(W, H);
            ShowInTaskbar = false;
            KeyPreview = true;

            img.Size = new Size(W, H);
            img.Image = new Bitmap(W, H);
            img.MouseMove += (s, e) => MouseAt(e.X, e.Y, 0);
            img.MouseClick += (s, e) => { if (e.Button == MouseButtons.Left) MouseAt(e.X, e.Y, 1); };
            img.MouseDoubleClick += (s, e) => { if (e.Button == MouseButtons.Left) MouseAt(e.X, e.Y, 2); };
            Controls.Add(img);
        }

        // the view set up by InitShop, InitTransfer or InitInventory
        public void Open(IWin32Window owner)
        {
            item.SetImage(img);
            item.Redraw();
            if (!Visible)
                Show(owner);
        }

        // 0 hover, 1 click, 2 double click
        public void MouseAt(int x, int y, int l_butt)
        {
            item.MouseControl(x, y, l_butt);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.I)
                Hide();
        }

        // the game window takes the keys again
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (!Visible && Owner != null)
                Owner.Focus();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
