/*
 * Manages a rotating list of hint texts shown to the player. Ideas loaded from the ideas file
 * carry a priority, scripts and candidate texts. On each call, Control counts the timer down, and
 * when it reaches zero it picks texts from the highest-priority ideas whose scripts pass the check
 * on p's dummy. Add and Force insert texts directly, and SaveProgress and LoadProgress store the
 * timer, offset, index and texts in matching order. HasIdea and GetText check ind against the list
 * size, so callers never index out of range; p must be set before Control runs.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RPGView
{
    public class IdeaControl
    {
        /// <summary>
        /// Calls left before the current text is replaced. A value of 0 means the text has expired,
        /// and -1 (set by Force) never counts down because Control only decrements positive values.
        /// </summary>
        public int timer = 0;
        public int ind = -1;
        public int max_prio;
        public int def_timer = 30;
        /// <summary>
        /// Reset to 25 each time a text becomes new.
        /// </summary>
        public int off_y;
        public bool is_new = false;
        public Random ra1 = new Random();

        public List<string> txt = new List<string>();
        public List<IdeasInfo> idi = new List<IdeasInfo>();
        public PlayerInfo p;


        // a new idea, text is added to list and timer is set, if timer was over already
        public void Add(string text) {
            // Duplicate texts are ignored. ind only moves to the new text when the timer has run
            // out, so a text already being shown is not interrupted.
            if (!txt.Contains(text)) {
                txt.Add(text);
                is_new = true;
                off_y = 25;
                if (timer == 0) {
                    timer = def_timer;
                    ind = txt.Count - 1;
                }
            }
        }

        public void Force(string text) {
            txt.Clear();
            txt.Add(text);
            is_new = true;
            off_y = 25;
            timer = -1;
            ind = 0;
        }


        // loads ideas info
        public void Load(string sdir) {
            idi.Clear();
            if (File.Exists(sdir + "files\\ideas.dat")) {
                using (FileStream fs = new FileStream(sdir + "files\\ideas.dat", FileMode.Open, FileAccess.Read)) {
                    using (BinaryReader r = new BinaryReader(fs)) {
                        int size = r.ReadInt32();
                        for (int i = 0; i < size; i++) {
                            idi.Add(new IdeasInfo());
                            idi[i].Load(r);
                        }
                    }
                    fs.Close();
                }
            }
        }

        // saves the current progress of idea interface
        public void SaveProgress(BinaryWriter w) {
            w.Write(timer);
            w.Write(off_y);
            w.Write(ind);
            w.Write(txt.Count);
            for (int i = 0; i < txt.Count; i++)
                w.Write(txt[i]);
            w.Write(0);
            w.Write(0);
            w.Write(0);
        }

        // loads idea info
        public void LoadProgress(BinaryReader r) {
            timer = r.ReadInt32();
            off_y = r.ReadInt32();
            ind = r.ReadInt32();
            int size = r.ReadInt32();
            txt.Clear();
            for (int i = 0; i < size; i++)
                txt.Add(r.ReadString());
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
        }

        // checks if any new ideas are applicable, and otherwise confirms that current idea is shown
        // controls the amount of time that idea is shown until it is replaced with a new one
        public void Control() {
            if (timer > 0) timer--;
            if (timer == 0 && idi.Count > 0) {
                // check if there are any ideas that are applicable at the moment
                txt.Clear();
                // Two passes: the first finds the highest priority among ideas whose scripts pass,
                // and the second takes one random text from each passing idea with exactly that
                // priority. Example: passing priorities 2, 5 and 5 give a max_prio of 5 and up to
                // two texts. A priority below 0 never counts, because max_prio starts at -1.
                max_prio = -1;
                for (int i = 0; i < idi.Count; i++)
                    if (p.ac.Count > 0 && p.ac_dummy.CheckScripts(idi[i].script, false, 10) && idi[i].priority > max_prio)
                        max_prio = idi[i].priority;
                if (max_prio > -1) {
                    for (int i = 0; i < idi.Count; i++)
                        if (p.ac.Count > 0 && p.ac_dummy.CheckScripts(idi[i].script, false, 11) && idi[i].priority == max_prio && idi[i].text.Count > 0)
                            txt.Add(idi[i].text[ra1.Next(idi[i].text.Count)]);
                }
                    
                
                // If nothing applies, txt stays empty and timer stays 0, so the selection is tried
                // again on the next call.
                if (txt.Count > 0) {
                    ind = ra1.Next(txt.Count);
                    timer = def_timer;
                    is_new = true;
                    off_y = 25;
                }
            }
            // A fresh selection has already set the timer to def_timer, so this rotation only runs
            // when the timer is zero without a reselection, as when idi is empty. ind wraps from
            // the last text back to 0.
            if (timer == 0 && txt.Count > 1) {
                ind++;
                if (ind >= txt.Count) ind = 0;
                timer = def_timer;
                is_new = true;
                off_y = 25;
            }
        }

        public void Clear() {
            ind = -1;
            txt.Clear();
            timer = 0;
        }

        public bool HasIdea {
            get {
                if (ind >= 0 && ind < txt.Count) return true;
                return false;
            }
        }

        public string GetText {
            get {
                if (ind >= 0 && ind < txt.Count) return txt[ind];
                return "";
            }
        }
    }
}
