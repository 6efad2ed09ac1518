using System;
using System.IO;

namespace DataGen
{
    // Writes the sample game: a universe (univ\) with one scenario (univ\scen\), through the game's own
    // record writers where it has them and field by field in the order of its loaders where it has none.
    static partial class Program
    {
        static string root;

        static void Main(string[] args)
        {
            root = Path.GetFullPath(args.Length > 0 ? args[0] : "data");
            if (Directory.Exists(root))
                Directory.Delete(root, true);
            Directory.CreateDirectory(Path.Combine(root, "files"));
            // The game writes files\log.txt into this folder, which must exist.
            File.WriteAllText(Path.Combine(root, "files", ".keep"), "");
            Universe();
            Scenario();
            Shop();
            Combat();
            Talk();
            Dungeon();
            Quests();
            Duel();
            WorldMap();
            Extras();
            Skills();
            Town();
            WriteItems();
            WriteActors();
            WriteJobs();
            WriteLanguage();
            Console.WriteLine("Sample game written to " + root);
        }

        // The full name of a file under the game folder, given with backslashes as the game names it;
        // its folder is made.
        static string Full(string path)
        {
            string full = Path.Combine(root, path.Replace('\\', '/'));
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            return full;
        }

        static BinaryWriter Bin(string path)
        {
            return new BinaryWriter(File.Create(Full(path)));
        }

        static void Text(string path, string text)
        {
            File.WriteAllText(Full(path), text);
        }

        static void Ints(BinaryWriter w, params int[] v)
        {
            foreach (int i in v)
                w.Write(i);
        }

        static void Strs(BinaryWriter w, params string[] v)
        {
            foreach (string s in v)
                w.Write(s);
        }
    }
}
