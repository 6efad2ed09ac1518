/*
 * Keeps a table of timed effects, each keyed by an id and a level, and switches them on and off
 * for a player. Activate and Deactivate apply or reverse an effect's scripts through p.ac_dummy.
 * TickMinute moves timers and counters and runs script-based start and end checks as game minutes
 * pass. Save and Load store effect definitions in files\\teffects.dat under resp_dir, while
 * SaveProgress and LoadProgress carry only changing state, so Load must run before LoadProgress
 * for that state to land on the right entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace RPGView {
    public delegate void SkipTimeHandler(int min, bool in_conv);
    public delegate void ExitConversationHandler(int src);
    public delegate void ResetCustomers();
    public delegate void PeriodAddHandler(int nmr, bool fade);
    public delegate void CloneActorHandler(int ind, int src, int variant);
    public delegate void PlaySoundHandler(string file, int src, bool interrupt);
    public delegate void ShowGlobalHandler(int ind, int val1, int val2);
    public delegate void ShowTipHandler(int ind, bool is_index);
    public delegate bool InitMapHandler(int nmr, int bc_pdef, List<ScriptInfo> script, bool new_sch, bool init_cust, int ac_call);

    public class TEffectInfo {
        public List<TEffectData> te = new List<TEffectData>();
        public List<int> counter = new List<int>();
        public string resp_dir = "";
        public TEffectData ate = new TEffectData();
        public string cdescr = "";
        public PlayerInfo p;
        /// <summary>
        /// Minutes ticked across calls, so the five-minute cadence in TickMinute carries over
        /// between calls; it is not saved.
        /// </summary>
        private int tcounter = 0;
        /// <summary>
        /// Sink that lets LoadProgress consume stored script progress that has no matching entry in
        /// te.
        /// </summary>
        private ScriptInfo dummy_script = new ScriptInfo();

        /// <summary>
        /// Turns on each inactive entry matching id and lvl; an already active entry keeps its
        /// current timer. Any active entry of the same id at another level is deactivated first, so
        /// only one level of an id runs at a time. A timer of -1 takes the entry's def_timer.
        /// </summary>
        public void Activate(int id, int lvl, int timer) {
            for (int i = 0; i < te.Count; i++) if (te[i].id == id & te[i].lvl == lvl & te[i].active == false) {
                    for (int j = 0; j < te.Count; j++)
                        if (te[j].id == id && te[j].lvl != lvl && te[j].active)
                            Deactivate(j);
                    te[i].timer = timer;
                    if (timer == -1) te[i].timer = te[i].def_timer;
                    p.ac_dummy.ApplyScripts(te[i].script, -1);
                    te[i].active = true;
                }
        }

        public void Deactivate(int id, int lvl) {
            for (int i = 0; i < te.Count; i++) if (te[i].id == id & te[i].lvl == lvl) Deactivate(i);
        }

        /// <summary>
        /// Does nothing for an inactive entry, so repeated calls are harmless. The entry is marked
        /// inactive before its follow-ups run, so the chained Activate below does not deactivate it
        /// again.
        /// </summary>
        public void Deactivate(int ind) {
            if (te[ind].active) {
                te[ind].active = false;
                // Only type 0 effects have their scripts reversed; other types keep whatever
                // ApplyScripts changed.
                if (te[ind].type == 0) p.ac_dummy.ReverseScript(te[ind].script);
                if (te[ind].job_id != -1) { p.im.Add(new InternalMessager(3, te[ind].job_id)); te[ind].job_id = -1; } // if running; stop it :)
                // Ids from MODIFIER up to MOD_DISABLE pass (0, offset, next) to SetBGenChange, and
                // ids from MOD_DISABLE below 3000 pass (1, offset, next). Any other id activates
                // level next of the same id with its default timer. Example: id MODIFIER+3 with
                // next 2 calls SetBGenChange(0, 3, 2).
                if (te[ind].next != -1) { // next automatic level
                    if (te[ind].id >= (int)TEffectClass.MODIFIER & te[ind].id < (int)TEffectClass.MOD_DISABLE) p.SetBGenChange(0, te[ind].id - (int)TEffectClass.MODIFIER, te[ind].next);
                    else if (te[ind].id >= (int)TEffectClass.MOD_DISABLE & te[ind].id < 3000) p.SetBGenChange(1, te[ind].id - (int)TEffectClass.MOD_DISABLE, te[ind].next);
                    else Activate(te[ind].id, te[ind].next, -1);
                }
            }
        }

        public bool Is_Active(int id) {
            return Is_Active(id, -1);
        }

        /// <summary>
        /// lvl -1 matches any level.
        /// </summary>
        public bool Is_Active(int id, int lvl) {
            bool rslt = false;
            for (int i = 0; i < te.Count; i++) if (te[i].id == id & te[i].active == true & (te[i].lvl == lvl | lvl == -1)) rslt = true;
            return rslt;
        }

        /// <summary>
        /// Runs cnt one-minute steps. Each step counts positive counters down toward zero. Effect
        /// timers move only on every fifth minute by tcounter, or on every step when period is
        /// true, and then drop by 5. Example: tcounter 3 and cnt 7 check at minutes 5 and 10, so a
        /// timer of 12 ends at 2 and stays active.
        /// </summary>
        public void TickMinute(int cnt, bool period) {
            for (int i = 0; i < cnt; i++) {
                for (int j = 0; j < counter.Count; j++) if (counter[j] > 0) counter[j]--; // decrease counters anyway
                tcounter++;
                if (tcounter % 5 == 0 | period) { // only every fifth minute or on a period change
                    for (int j = 0; j < te.Count; j++) {
                        // Timers of -2 or lower never count down. A timer reaching 0 or below ends
                        // the effect.
                        if (te[j].active & te[j].timer > -2) {
                            te[j].timer -= 5;
                            if (te[j].timer <= 0) Deactivate(j);
                        }
                        if (te[j].active) {
                            if (te[j].active & te[j].start_check == 0 & te[j].end_script.Count > 0 && p.ac_dummy.CheckScripts(te[j].end_script, false, 14)) Deactivate(j);
                        }
                        // Runs after the timer and end checks, so an entry deactivated earlier in
                        // this pass can be switched on again at once with its default timer.
                        if (!te[j].active & te[j].start_check == 0 && p.ac_dummy.CheckScripts(te[j].script, false, 15)) Activate(te[j].id, te[j].lvl, -1); // only with CheckAll start checks
                    }
                }
            }
        }

        /// <summary>
        /// Writes only runtime state per entry plus the counters; definitions come from Save. The
        /// zero ints are padding that LoadProgress reads and discards.
        /// </summary>
        public void SaveProgress(BinaryWriter w) {
            w.Write(te.Count);
            for (int i = 0; i < te.Count; i++) {
                w.Write(te[i].active);
                w.Write(te[i].timer);
                w.Write(te[i].job_id);
                w.Write(te[i].script.Count);
                for (int j = 0; j < te[i].script.Count; j++)
                    te[i].script[j].SaveProgress(w);
                w.Write(0);
                w.Write(0);
            }
            w.Write(counter.Count);
            for (int i = 0; i < counter.Count; i++) w.Write(counter[i]);
            w.Write(0);
            w.Write(0);
            w.Write(0);
        }

        /// <summary>
        /// Reads in the same order as SaveProgress. Stored entries or scripts beyond the current
        /// lists are read and dropped, and list items without stored data keep their values. This
        /// way the stream stays aligned even when the effect table has changed size.
        /// </summary>
        public void LoadProgress(BinaryReader r) {
            int rcnt = r.ReadInt32();
            int rcnt2;
            for (int i = 0; i < rcnt; i++) {
                if (i < te.Count) {
                    te[i].active = r.ReadBoolean();
                    te[i].timer = r.ReadInt32();
                    te[i].job_id = r.ReadInt32();
                    rcnt2 = r.ReadInt32();
                    for (int j = 0; j < rcnt2; j++)
                        if (j < te[i].script.Count) te[i].script[j].LoadProgress(r);
                        else dummy_script.LoadProgress(r);
                    r.ReadInt32();
                    r.ReadInt32();
                } else {
                    r.ReadBoolean();
                    r.ReadInt32();
                    r.ReadInt32();
                    rcnt2 = r.ReadInt32();
                    for (int j = 0; j < rcnt2; j++)
                        dummy_script.LoadProgress(r);
                    r.ReadInt32();
                    r.ReadInt32();
                }
            }
            rcnt = r.ReadInt32();
            for (int i = 0; i < rcnt; i++)
                if (i < counter.Count) counter[i] = r.ReadInt32();
                else r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
        }

        /// <summary>
        /// Overwrites any existing file with the definitions, then counters, cdescr and three
        /// padding ints.
        /// </summary>
        public void Save() {
            using (FileStream sa = new FileStream(resp_dir + "files\\teffects.dat", FileMode.Create))
            using (BinaryWriter rds = new BinaryWriter(sa)) {
                rds.Write(te.Count);
                for (int i = 0; i < te.Count; i++)
                    te[i].Save(rds);
                rds.Write(counter.Count);
                for (int i = 0; i < counter.Count; i++)
                    rds.Write(counter[i]);
                rds.Write(cdescr);
                rds.Write(0);
                rds.Write(0);
                rds.Write(0);
            }
        }

        /// <summary>
        /// If the file is missing, only resp_dir changes. Otherwise the lists are rebuilt, so new
        /// entries start inactive with job_id -1 and timer 0 until LoadProgress or Activate sets
        /// them.
        /// </summary>
        public void Load(string resp_dir) {
            this.resp_dir = resp_dir;
            if (File.Exists(resp_dir + "files\\teffects.dat"))
            using (FileStream a = new FileStream(resp_dir + "files\\teffects.dat", FileMode.Open, FileAccess.Read))
            using (BinaryReader rds = new BinaryReader(a)) {
                int cnt;
                te.Clear();
                cnt = rds.ReadInt32();
                for (int i = 0; i < cnt; i++) {
                    te.Add(new TEffectData());
                    te[i].Load(rds);
                }
                counter.Clear();
                cnt = rds.ReadInt32();
                for (int i = 0; i < cnt; i++) {
                    counter.Add(rds.ReadInt32());
                }
                cdescr = rds.ReadString();
                rds.ReadInt32();
                rds.ReadInt32();
                rds.ReadInt32();
            }
        }
    }

    /// <summary>
    /// Definition and runtime state of one effect level. Save and Load carry only the definition;
    /// active, timer and job_id travel through TEffectInfo's progress methods.
    /// </summary>
    public class TEffectData {
        public string name = "";
        public string descr = "";
        public int id, lvl;
        public int type;
        public int start_check; // 0 for CheckAll
        public bool show_char = false;
        /// <summary>
        /// Minutes used when Activate gets a timer of -1.
        /// </summary>
        public int def_timer;
        public int timer;
        public bool active = false;
        public int job_id = -1; // if running
        public List<ScriptInfo> script = new List<ScriptInfo>();
        public List<ScriptInfo> end_script = new List<ScriptInfo>();
        /// <summary>
        /// Level to switch to when this one ends, or -1 for none.
        /// </summary>
        public int next;

        public string GetString() {
            return String.Format("[{0},{1}] {2}", id, lvl, name);
        }

        /// <summary>
        /// Field order, including end_script before script and def_timer before show_char, must
        /// match Load exactly.
        /// </summary>
        public void Save(BinaryWriter w) {
            w.Write(name);
            w.Write(descr);
            w.Write(id);
            w.Write(lvl);
            w.Write(type);
            w.Write(start_check);
            w.Write(def_timer);
            w.Write(show_char);
            w.Write(end_script.Count);
            for (int i = 0; i < end_script.Count; i++)
                end_script[i].Save(w);
            w.Write(script.Count);
            for (int i = 0; i < script.Count; i++)
                script[i].Save(w);
            w.Write(next);
            w.Write(0);
            w.Write(0);
        }

        /// <summary>
        /// Both script lists are cleared first, so loading into a reused object replaces rather
        /// than appends.
        /// </summary>
        public void Load(BinaryReader r) {
            name = r.ReadString();
            descr = r.ReadString();
            id = r.ReadInt32();
            lvl = r.ReadInt32();
            type = r.ReadInt32();
            start_check = r.ReadInt32();
            def_timer = r.ReadInt32();
            show_char = r.ReadBoolean();
            int cnt = r.ReadInt32();
            end_script.Clear();
            for (int i = 0; i < cnt; i++) {
                end_script.Add(new ScriptInfo());
                end_script[i].Load(r);
            }
            cnt = r.ReadInt32();
            script.Clear();
            for (int i = 0; i < cnt; i++) {
                script.Add(new ScriptInfo());
                script[i].Load(r);
            }
            next = r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
        }
    }

}
