// Stand-in for the display panels of DirXObjects, the maker's engine library: conversation, world-map info,
// tip and person panels. It keeps the texts, rectangles and bars where it lays them out, and draws nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.DirectX.Direct3D;

namespace DirXObjects
{
    public class TextData
    {
        public string text;
        public int x, y;
        public Font font;
        public Color color;
        public bool visible = true;

        public TextData(Device device, string text, int x, int y, Font font, Color color)
        {
            this.text = text;
            this.x = x;
            this.y = y;
            this.font = font;
            this.color = color;
        }
    }

    public class DisplayRectangle : IDisposable
    {
        public int x1, y1, x2, y2;
        public float alpha;
        public string texture;
        public Color color = Color.White;
        public bool visible = true;

        public DisplayRectangle(Device device, int x1, int y1, int x2, int y2, float alpha, string texture)
        {
            this.x1 = x1;
            this.y1 = y1;
            this.x2 = x2;
            this.y2 = y2;
            this.alpha = alpha;
            this.texture = texture;
        }

        public void SetColor(Device device, int a, int r, int g, int b)
        {
            color = Color.FromArgb(a, r, g, b);
        }

        public void SetTexture(Device device, string file)
        {
            texture = file;
        }

        public void Dispose() { }
    }

    public class DisplayBar
    {
        public bool visible;
        public int val, max;

        public void Update(int val, int max)
        {
            this.val = val;
            this.max = max;
        }
    }

    // One laid-out line of the conversation panel: kind 0 speaker, 1 line, 2 reply.
    public class DisplayLine
    {
        public string text;
        public int kind, color, x, y, h;
        public bool previous;

        public void SetColor(int c)
        {
            color = c;
        }
    }

    public class DirXDisplay
    {
        public const int LINE_H = 18, CHARS = 60;

        public List<TextData> td = new List<TextData>();
        public List<DisplayRectangle> dr = new List<DisplayRectangle>();
        public List<DisplayBar> bd = new List<DisplayBar>();
        public List<DisplayLine> ld = new List<DisplayLine>();
        public string descr = "";
        public bool descr_failed;
        public bool visible = false;
        public int w, h, mode = -1;
        public int ina_sel_line = -1;
        public int x0 = 20, y0;
        private string dir = "";

        public DirXDisplay() { }

        public DirXDisplay(string dir)
        {
            this.dir = dir;
        }

        private void Init(int width, int height)
        {
            w = width;
            h = height;
            td.Clear();
            dr.Clear();
            bd.Clear();
            ld.Clear();
        }

        private void AddTexts(Device device, int count, int x, int y)
        {
            for (int i = 0; i < count; i++)
                td.Add(new TextData(device, "", x, y + i * LINE_H, new Font(FontFamily.GenericSansSerif, 10f), Color.White));
        }

        // Conversation panel at the bottom of the screen.
        public void InitDisplayType01(Device device, int width, int height)
        {
            Init(width, height);
            y0 = height * 2 / 3;
            dr.Add(new DisplayRectangle(device, 0, y0, width, height, 0.6f, ""));
        }

        // World-map info: td[0] site name or travel line, td[1..5] description (GlobalMapControl.ShowDescrText).
        public void InitDisplayType02(Device device, int width, int height)
        {
            Init(width, height);
            dr.Add(new DisplayRectangle(device, 5, 5, 305, 15 + 6 * LINE_H, 0.6f, ""));
            AddTexts(device, 6, 10, 10);
        }

        // Tip: td[0..13] its text lines, td[14] the Next/Close label, dr[1] its picture.
        public void InitDisplayType03(Device device, int width, int height)
        {
            Init(width, height);
            int x = width / 2 - 250, y = height / 2 - 200;
            dr.Add(new DisplayRectangle(device, x, y, x + 500, y + 400, 0.7f, ""));
            dr.Add(new DisplayRectangle(device, x + 10, y + 10, x + 110, y + 110, 1f, ""));
            AddTexts(device, 14, x + 120, y + 10);
            td.Add(new TextData(device, "", x + 420, y + 370, new Font(FontFamily.GenericSansSerif, 10f), Color.Yellow));
        }

        // Person panel at the right: td[0] title, td[1] state, td[2..5] stat names, td[6..7] values,
        // bd[0..3] bars, dr[0] the panel and dr[1..] stat icons.
        public void InitDisplayType04(Device device, int width, int height)
        {
            Init(width, height);
            dr.Add(new DisplayRectangle(device, width - 270, 5, width - 5, 200, 0.6f, ""));
            AddTexts(device, 8, width - 260, 10);
            for (int i = 0; i < 4; i++)
                bd.Add(new DisplayBar());
            for (int i = 0; i < 8; i++)
                dr.Add(new DisplayRectangle(device, 0, 0, 0, 0, 0.3f, ""));
        }

        // mode 0 with a portrait, 1 without, -1 as it was.
        public void Show(int mode)
        {
            if (mode != -1)
                this.mode = mode;
            visible = true;
        }

        public void Hide(bool clear)
        {
            visible = false;
            if (clear)
                ClearAllText();
        }

        public void Draw(Device device) { }

        public void AddText(string text, int kind)
        {
            string rest = text ?? "";
            do
            {
                string line = rest.Length > CHARS ? rest.Substring(0, CHARS) : rest;
                rest = rest.Substring(line.Length);
                ld.Add(new DisplayLine { text = line, kind = kind, color = kind });
            }
            while (rest.Length > 0 && kind != 2);
            DisplayText();
        }

        public void AddDescrText(string text, bool failed)
        {
            descr = text;
            descr_failed = failed;
        }

        public void ClearDescrText()
        {
            descr = "";
        }

        public void ClearAllText()
        {
            ld.Clear();
            descr = "";
            ina_sel_line = -1;
        }

        public void ClearIteLines()
        {
            ld.RemoveAll(l => l.kind == 2);
            ina_sel_line = -1;
            DisplayText();
        }

        // Earlier lines are dimmed once the talk goes on.
        public void RecolorPrev()
        {
            foreach (DisplayLine l in ld)
                l.previous = true;
        }

        // Lays the lines out from the panel's top, keeping the newest ones in view.
        public void DisplayText()
        {
            int rows = Math.Max(1, (h - y0) / LINE_H - 1);
            int first = Math.Max(0, ld.Count - rows);
            for (int i = 0; i < ld.Count; i++)
            {
                ld[i].x = x0;
                ld[i].y = i < first ? -LINE_H : y0 + 5 + (i - first) * LINE_H;
                ld[i].h = i < first ? 0 : LINE_H;
            }
        }

        // The reply under (x, y), counted among the reply lines, or -1.
        public int FindIteLine(int x, int y)
        {
            int n = 0;
            for (int i = 0; i < ld.Count; i++)
            {
                if (ld[i].kind != 2)
                    continue;
                if (visible && ld[i].h > 0 && y >= ld[i].y && y < ld[i].y + ld[i].h && x >= x0 && x < w - x0)
                {
                    ina_sel_line = i;
                    return n;
                }
                n++;
            }
            ina_sel_line = -1;
            return -1;
        }
    }
}
