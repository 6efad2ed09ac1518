using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RPGView.Tests
{
    // The sample game in data/, copied to a temporary folder that becomes the working folder, as Main does.
    public static class SampleData
    {
        public static string Root()
        {
            string d = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(d, "RPGView.slnx")))
                d = Path.GetDirectoryName(d);
            return d;
        }

        public static string CopyToTemp()
        {
            string src = Path.Combine(Root(), "data");
            string dst = Path.Combine(Path.GetTempPath(), "rpgview_" + Path.GetRandomFileName());
            foreach (string f in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
            {
                string t = Path.Combine(dst, f.Substring(src.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(t));
                File.Copy(f, t);
            }
            Directory.SetCurrentDirectory(dst);
            return dst;
        }

        // GameInfo.Load on the copy, with the first universe, scenario and start point picked.
        public static GameInfo Load(int start = 0)
        {
            CopyToTemp();
            GameInfo gi = new GameInfo();
            gi.Load(".");
            Pick(gi, start);
            return gi;
        }

        // The first universe and scenario and start point start picked, as the menu rows pick them.
        public static void Pick(GameInfo gi, int start)
        {
            gi.sel_univ = 0;
            gi.auniv = gi.univ[0];
            gi.sel_scen = 0;
            gi.ascen = gi.auniv.scen[0];
            gi.sel_start = start;
            gi.astart = gi.ascen.start[start];
        }

        // A game window on a copy of data/, its new game started on start point start, the start tips clicked away.
        public static GameWindow NewGameWindow(int start = 0)
        {
            GameWindow w = new GameWindow(CopyToTemp());
            StartGame(w, start);
            return w;
        }

        // The new game of window w on start point start, picked without the menu rows, the start tips clicked away.
        public static void StartGame(GameWindow w, int start = 0)
        {
            Pick(w.gi, start);
            Assert.True(w.StartGame(-1), w.menu_word);
            ClickTipsAway(w);
        }

        // The start tips pause the game until their Next/Close label is clicked.
        public static void ClickTipsAway(GameWindow w)
        {
            while (w.scene != null && w.scene.tip_disp.visible)
                w.MouseDownAt(w.scene.tip_disp.td[14].x + 5, w.scene.tip_disp.td[14].y + 5);
        }

        public static Scene NewGame(int start = 0)
        {
            GameInfo gi = Load(start);
            Device device = new Device(0, DeviceType.Hardware, new Control(), CreateFlags.SoftwareVertexProcessing, new PresentParameters());
            Scene s = new Scene(device, gi, 1024, 768);
            s.InitData();
            return s;
        }

        // n ticks of scene s
        public static void Ticks(Scene s, int n)
        {
            for (int i = 0; i < n; i++)
                s.Tick(1);
        }
    }
}
