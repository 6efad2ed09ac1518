using System.Collections.Generic;
using System.IO;
using RPGView;

namespace DataGen
{
    // Issue 14: the bard (act080) at his post in the town square, who greets the player with a spoken line
    // and plays the lute (his schedule's background sound); the town's music; the lantern switch; and a
    // German language file for the bard (written after WriteActors, since it names him by his index).
    // The scenario's cheat (G: $100 more) is in Scenario.cs, the bard's post and the music in Universe.cs.
    static partial class Program
    {
        public const int PDEF_BARD_POST = 580;
        // the player stat "dollar" (cat 5): Shop() adds the first player stat
        public const int PS_MONEY = 0;
        // Placeholder sounds (silent WAV files), named as the game passes them to the sound control.
        public const string TOWN_MUSIC = @".\univ\sounds\town_theme.wav";
        public const string BARD_SPEECH = @".\univ\scen\sounds\bard_greeting.wav";
        public const string BARD_LUTE = @".\univ\scen\sounds\lute.wav";

        static ActorSpec bard;

        static void Extras()
        {
            foreach (string f in new[] { TOWN_MUSIC, BARD_SPEECH, BARD_LUTE })
                SilentWav(f.Substring(2));

            bard = new ActorSpec
            {
                name = "Bard", model = "person.vel", com_title = "Bard", relation = "Musician",
                descr = "He plays the lute in the square."
            };
            int stand = bard.Spot("stand.spot", 0, SELF);
            bard.Spot("walk.spot", 0, SELF);
            int bye = bard.Reply("Goodbye.");
            int hello = bard.Conversation("Greeting", "Welcome, traveller! Sit down and hear a song.", bye);
            bard.conversations[hello].ct[0].sound = BARD_SPEECH;
            int play = bard.Schedule("Playing the lute", 0, 0, PDEF_BARD_POST, stand, 0, hello);
            // heard within 15 of him
            bard.schedules[play].sound.Add(new SoundInfo(BARD_LUTE, 15) { prob = 100 });
            AddActor(@"univ\scen\actors\act080.dat", bard);

            // <scen>\files\switch.dat, in the order of SwitchInfo.Load
            using (BinaryWriter w = Bin(@"univ\scen\files\switch.dat"))
            {
                w.Write(1);
                Strs(w, "Lantern", "The lantern by the gate.", "");
                w.Write(true);                          // visible at start
                w.Write(false);                         // off at start
                Ints(w, 0, 0, 0, 0, 0, 0, 0);           // type, six reserved ints
                w.Write(false);
                w.Write(false);
                w.Write(false);
                WriteScripts(w, new List<ScriptInfo> { Script("show", "message", 0, 0, "The lantern is lit.") });
                WriteScripts(w, new List<ScriptInfo> { Script("show", "message", 0, 0, "The lantern is out.") });
            }
        }

        // <scen>\language\Deutsch.dat, in the order of LangTrans.Activate: the bard's name, line and reply.
        static void WriteLanguage()
        {
            TransActor t = new TransActor { name = bard.name, id = bard.index };
            TransPersonal va = new TransPersonal();
            va.cname = Trans(bard.com_title, "Barde");
            t.tvar.Add(va);
            TransCon con = new TransCon(bard.conversations[0].name);
            con.ct.Add(Trans(bard.conversations[0].ct[0].text, "Willkommen, Reisender! Setz dich und hör ein Lied."));
            t.tcon.Add(con);
            TransIte ite = new TransIte(bard.replies[0].name);
            ite.text = Trans(bard.replies[0].text, "Auf Wiedersehen.");
            t.tite.Add(ite);
            using (BinaryWriter w = Bin(@"univ\scen\language\Deutsch.dat"))
            {
                w.Write(1);
                t.Save(w);
                Ints(w, 0, 0, 0, 0);                    // quests, tips, skills, items
                Ints(w, 0, 0, 0, 0, 0, 0);
            }
        }

        static TransText Trans(string org, string trans)
        {
            return new TransText { loaded = org, trans = trans };
        }

        // A WAV file of a tenth of a second of silence (8 kHz, 8 bit, mono).
        static void SilentWav(string path)
        {
            const int n = 800;
            using (BinaryWriter w = Bin(path))
            {
                w.Write("RIFF".ToCharArray());
                w.Write(36 + n);
                w.Write("WAVEfmt ".ToCharArray());
                w.Write(16);
                w.Write((short)1);                      // PCM
                w.Write((short)1);                      // mono
                w.Write(8000);
                w.Write(8000);                          // bytes a second
                w.Write((short)1);                      // block align
                w.Write((short)8);
                w.Write("data".ToCharArray());
                w.Write(n);
                for (int i = 0; i < n; i++)
                    w.Write((byte)128);
            }
        }
    }
}
