using System;
using System.IO;
using System.Windows.Forms;

namespace RPGView
{
    static class Program
    {
        // The game folder is args[0], else "data" in the current directory. The window makes it
        // the current directory, as the dirs stored in the data are relative to it.
        [STAThread]
        static void Main(string[] args)
        {
            string dir = args.Length > 0 ? args[0] : "data";
            if (!Directory.Exists(dir))
            {
                Console.Error.WriteLine("No game folder: " + Path.GetFullPath(dir));
                return;
            }
            Application.EnableVisualStyles();
            Application.Run(new GameWindow(dir));
        }
    }
}
