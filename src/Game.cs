/*
 * Defines records that are written to and read from binary streams: jobs, character types, and a
 * set of translation entries. LangTrans reads one language file into per-category lists and then
 * writes any non-empty translations over display strings held by the Scene. Actor entries are
 * matched to scene actors by a computed id, while quest, tip, skill and item entries are matched
 * by list position. Every Save/Load pair has to keep the same field order, including the zero ints
 * written only to be skipped on read, or each later field is misread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using Microsoft.DirectX.Direct3D;

namespace RPGView
{
    /// <summary>
    /// A job record that is serialised as its name, seven ints and three zero ints. Save and Load
    /// have to be changed together.
    /// </summary>
    public class PublicJob
    {
        public string name = "new";
        public int pdef = 0;
        public int priority = 0;
        public int prob = 100;
        public int change = 0;
        public int hstart = 0;
        public int hend = 24;
        public int days = 0;
        /// <summary>
        /// Writes a length-prefixed string and then ten 4-byte ints. With the default name "new"
        /// the record is 1 + 3 + 40 = 44 bytes.
        /// </summary>
        public void Save(BinaryWriter w)
        {
            w.Write(name);
            w.Write(pdef);
            w.Write(priority);
            w.Write(prob);
            w.Write(change);
            w.Write(hstart);
            w.Write(hend);
            w.Write(days);
            // These three zeros carry no field. Load reads them and discards them, so both methods
            // keep the same record size.
            w.Write(0);
            w.Write(0);
            w.Write(0);
        }
        /// <summary>
        /// Reads fields in exactly the order Save writes them. The three trailing ints are consumed
        /// so that the next record starts at the right offset.
        /// </summary>
        public void Load(BinaryReader r)
        {
            name = r.ReadString();
            pdef = r.ReadInt32();
            priority = r.ReadInt32();
            prob = r.ReadInt32();
            change = r.ReadInt32();
            hstart = r.ReadInt32();
            hend = r.ReadInt32();
            days = r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
        }
    }
    /// <summary>
    /// A character type stored in a binary layout that Save and Load must keep in step.
    /// </summary>
    public class PublicType
    {
        public string name = "new";
        /// <summary>
        /// Job/schedule pairs. Each one is stored as four ints in the order job, sch, nmr_coef,
        /// res.
        /// </summary>
        public List<JobSch> js = new List<JobSch>();
        public int ac_ind;
        public int focus_si = 0;
        public int cit_nmr = -1;
        public int variant = -1;
        /// <summary>
        /// ms_ind/ms_prob, imp_ind/imp_prob and the four si_ lists are parallel lists: position i
        /// across a group forms one entry. Save takes each count from one list of the group and
        /// indexes the others, so a partner list shorter than that list throws during Save.
        /// </summary>
        public List<int> ms_ind = new List<int>();
        public List<int> ms_prob = new List<int>();
        public List<int> imp_ind = new List<int>();
        public List<int> imp_prob = new List<int>();
        public List<int> si_ind = new List<int>();
        public List<int> si_type = new List<int>();
        public List<int> si_val1 = new List<int>();
        public List<int> si_val2 = new List<int>();
        /// <summary>
        /// Layout: name, focus_si, variant, ten zero ints, then the job list, ac_ind, cit_nmr, and
        /// three counted sections. Each count is written just before its entries.
        /// </summary>
        public void Save(BinaryWriter w)
        {
            w.Write(name);
            w.Write(focus_si);
            w.Write(variant);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            // An empty list still writes a count of 0, so Load always finds the count int it
            // expects.
            w.Write(js.Count);
            for (int i = 0; i < js.Count; i++)
            {
                w.Write(js[i].job);
                w.Write(js[i].sch);
                w.Write(js[i].nmr_coef);
                w.Write(js[i].res);
            }
            // ac_ind and cit_nmr come between the job list and the ms section, not in the header.
            w.Write(ac_ind);
            w.Write(cit_nmr);
            // The ms count comes from ms_prob. Each pair is written probability first and index
            // second, which is the reverse of the imp section below.
            w.Write(ms_prob.Count);
            for (int i = 0; i < ms_prob.Count; i++)
            {
                w.Write(ms_prob[i]);
                w.Write(ms_ind[i]);
            }
            w.Write(imp_ind.Count);
            for (int i = 0; i < imp_ind.Count; i++)
            {
                w.Write(imp_ind[i]);
                w.Write(imp_prob[i]);
            }
            // Each si entry holds four ints in the order index, type, val1, val2, as Load reads them.
            w.Write(si_ind.Count);
            for (int i = 0; i < si_ind.Count; i++)
            {
                w.Write(si_ind[i]);
                w.Write(si_type[i]);
                w.Write(si_val1[i]);
                w.Write(si_val2[i]);
            }
        }
        /// <summary>
        /// Clears each list before filling it, so loading into a used object replaces entries
        /// instead of appending them. The ten zero ints after variant are read and discarded.
        /// </summary>
        public void Load(BinaryReader r)
        {
            name = r.ReadString();
            focus_si = r.ReadInt32();
            variant = r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            // nn is reused as the entry count for each section in turn.
            int nn = r.ReadInt32();
            js.Clear();
            for (int i = 0; i < nn; i++)
            {
                // js was cleared above, so the new element sits at index i and can be filled
                // through js[i].
                js.Add(new JobSch());
                js[i].job = r.ReadInt32();
                js[i].sch = r.ReadInt32();
                js[i].nmr_coef = r.ReadInt32();
                js[i].res = r.ReadInt32();
            }
            ac_ind = r.ReadInt32();
            cit_nmr = r.ReadInt32();
            ms_prob.Clear();
            ms_ind.Clear();
            nn = r.ReadInt32();
            for (int i = 0; i < nn; i++)
            {
                // Probability is read before index here, matching the order Save wrote them.
                ms_prob.Add(r.ReadInt32());
                ms_ind.Add(r.ReadInt32());
            }
            imp_ind.Clear();
            imp_prob.Clear();
            nn = r.ReadInt32();
            for (int i = 0; i < nn; i++)
            {
                imp_ind.Add(r.ReadInt32());
                imp_prob.Add(r.ReadInt32());
            }
            si_ind.Clear();
            si_type.Clear();
            si_val1.Clear();
            si_val2.Clear();
            // Each si entry holds four ints in the order index, type, val1, val2.
            nn = r.ReadInt32();
            for (int i = 0; i < nn; i++)
            {
                si_ind.Add(r.ReadInt32());
                si_type.Add(r.ReadInt32());
                si_val1.Add(r.ReadInt32());
                si_val2.Add(r.ReadInt32());
            }
        }
    }
    /// <summary>
    /// Default values are job 0, sch -1, nmr_coef 100 and res -1. PublicType writes the four fields
    /// in this declared order.
    /// </summary>
    public class JobSch
    {
        public int job = 0;
        public int sch = -1;
        public int nmr_coef = 100;
        public int res = -1;
    }
    /// <summary>
    /// Holds seven values passed to the constructor. The ciname argument is stored in ci_name.
    /// </summary>
    public class PomAC
    {
        public enum ACType { AC_CUSTOMER, AC_TEAM, AC_BGEN }
        public int ac_ind, cit_ind, bc, job, type;
        public string ci_name, rel;
        public PomAC(int ac_ind, int cit_ind, int bc, int job, int type, string ciname, string rel)
        {
            this.ac_ind = ac_ind;
            this.cit_ind = cit_ind;
            this.bc = bc;
            this.job = job;
            this.type = type;
            ci_name = ciname;
            this.rel = rel;
        }
    }
    // _______________ Перевод ______________
    public class LangTrans
    {
        /// <summary>
        /// Name of the active language. Activate sets it even when the file is missing.
        /// </summary>
        public string lname = "";
        /// <summary>
        /// Per-category translation lists, filled by Activate in the same order the file stores
        /// them.
        /// </summary>
        public List<TransActor> tac = new List<TransActor>();
        public List<TransQuest> tquest = new List<TransQuest>();
        public List<TransText> ttip = new List<TransText>();
        public List<TransSkill> tskill = new List<TransSkill>();
        public List<TransItems> titem = new List<TransItems>();
        /// <summary>
        /// This instance is replaced by the one passed to the constructor.
        /// </summary>
        Scene scn = new Scene();
        public string uresp_dir = "";
        public string sresp_dir = "";
        /// <summary>
        /// Set to true only when the language file exists and is opened.
        /// </summary>
        public bool loaded = false;
        public LangTrans(Scene scn, string uresp_dir, string sresp_dir)
        {
            this.scn = scn;
            this.uresp_dir = uresp_dir;
            this.sresp_dir = sresp_dir;
        }
        /// <summary>
        /// Reads sresp_dir\language\&lt;lname&gt;.dat. For lname "de" and sresp_dir "res" the path
        /// is res\language\de.dat. If the file is absent it returns with loaded false and the lists
        /// unchanged. Otherwise it reads a counted block for each category, in the order actors,
        /// quests, tips, skills, items, followed by six ints that it discards.
        /// </summary>
        public void Activate(string lname)
        {
            this.lname = lname;
            if (!File.Exists(sresp_dir + "\\language\\" + lname + ".dat")) return;
            using (FileStream stream = new FileStream(sresp_dir + "\\language\\" + lname + ".dat",
                    FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader r = new BinaryReader(stream))
                {
                    loaded = true;
                    int nn = r.ReadInt32();
                    for (int i = 0; i < nn; i++)
                    {
                        tac.Add(new TransActor());
                        tac[i].Load(r);
                    }
                    nn = r.ReadInt32();
                    for (int i = 0; i < nn; i++)
                    {
                        tquest.Add(new TransQuest());
                        tquest[i].Load(r);
                    }
                    nn = r.ReadInt32();
                    for (int i = 0; i < nn; i++)
                    {
                        ttip.Add(new TransText());
                        ttip[i].Load(r);
                    }
                    nn = r.ReadInt32();
                    for (int i = 0; i < nn; i++)
                    {
                        tskill.Add(new TransSkill());
                        tskill[i].Load(r);
                    }
                    nn = r.ReadInt32();
                    for (int i = 0; i < nn; i++)
                    {
                        titem.Add(new TransItems());
                        titem[i].Load(r);
                    }
                    // Six trailing ints end the file layout and are not used.
                    r.ReadInt32();
                    r.ReadInt32();
                    r.ReadInt32();
                    r.ReadInt32();
                    r.ReadInt32();
                    r.ReadInt32();
                }
            }
        }
        /// <summary>
        /// Applies the loaded translations to the scene. Actors are matched through TransNewClone's
        /// id rule; the other categories are matched by position. Entries beyond the scene's own
        /// list length are skipped, and an empty trans leaves the existing text unchanged.
        /// </summary>
        public void InitiateTranslation()
        {
            int ind;
            for (int i = 0; i < scn.ac.Count; i++)
            {
                // The id rule: an NPC uses its index, or clone_org when it is a clone, so a clone
                // receives its source's text. A scene object uses 10000 + bc_pdef; for example,
                // bc_pdef 7 gives 10007. Any other type keeps -1.
                int anind = -1;
                if (scn.ac[i].type == (int)SystemPartType.NPC) anind = scn.ac[i].index;
                if ((scn.ac[i].type == (int)SystemPartType.NPC) && (scn.ac[i].clone_org != -1)) anind = scn.ac[i].clone_org;
                if (scn.ac[i].type >= (int)SystemPartType.SCN_OBJ) anind = 10000 + scn.ac[i].bc_pdef;
                ind = -1;
                // The scan does not stop at the first hit, so if ids are duplicated the last
                // matching entry wins.
                for (int j = 0; j < tac.Count; j++) if (tac[j].id == anind) ind = j;
                if (ind == -1) continue;
                TransToActor(tac[ind], scn.ac[i]);
            }
            for (int i = 0; i < tquest.Count; i++)
            {
                if (i >= scn.p.quest.Count) continue;
                if (tquest[i].title.trans != "") scn.p.quest[i].title = tquest[i].title.trans;
                if (tquest[i].text.trans != "") scn.p.quest[i].start_text =  tquest[i].text.trans;
                if (tquest[i].end_text.trans != "") scn.p.quest[i].end_text = tquest[i].end_text.trans;
            }
            for (int i = 0; i < ttip.Count; i++)
            {
                if (i >= scn.p.tip.Count) continue;
                if (ttip[i].trans == "") continue;
                // The tip's lines are rebuilt by splitting trans at each '\n'. For example,
                // "A\nB\n" yields "A", "B" and a final empty line, because the remainder after the
                // last newline is always added.
                scn.p.tip[i].line.Clear();
                string plusstr = ttip[i].trans;
                while (plusstr.Contains('\n')) {
                    scn.p.tip[i].line.Add(plusstr.Substring(0, plusstr.IndexOf('\n')));
                    plusstr = plusstr.Substring(plusstr.IndexOf('\n') + 1);
                }
                scn.p.tip[i].line.Add(plusstr);
            }
            for (int i = 0; i < tskill.Count; i++)
            {
                if (i >= scn.p.skill.sk.Count) continue;
                if (tskill[i].name.trans != "") scn.p.skill.sk[i].disp_name = tskill[i].name.trans;
                if (tskill[i].text.trans != "") scn.p.skill.sk[i].disp_text = tskill[i].text.trans;
            }
            for (int i = 0; i < titem.Count; i++)
            {
                if (i >= scn.p.item.ic.Count) continue;
                if (titem[i].cname.trans != "") scn.p.item.ic[i].name = titem[i].cname.trans;
                if (titem[i].ctext.trans != "") scn.p.item.ic[i].descr = titem[i].ctext.trans;
                // itext[j] is read with iname's index. TransItems.Load grows both lists together,
                // so they have the same length.
                for (int j = 0; j < titem[i].iname.Count; j++)
                {
                    if (j >= scn.p.item.ic[i].it.Count) continue;
                    if (titem[i].iname[j].trans != "") scn.p.item.ic[i].it[j].name = titem[i].iname[j].trans;
                    if (titem[i].itext[j].trans != "") scn.p.item.ic[i].it[j].desc = titem[i].itext[j].trans;
                }
            }
        }
        /// <summary>
        /// Applies the same id rule and lookup as InitiateTranslation to a single actor. This lets
        /// an actor added after the initial pass, such as a clone, get the same text.
        /// </summary>
        public void TransNewClone(ActorInfo act)
        {
            int ind;
            int anind = -1;
            if (act.type == (int)SystemPartType.NPC) anind = act.index;
            if ((act.type == (int)SystemPartType.NPC) && (act.clone_org != -1)) anind = act.clone_org;
            if (act.type >= (int)SystemPartType.SCN_OBJ) anind = 10000 + act.bc_pdef;
            ind = -1;
            for (int j = 0; j < tac.Count; j++) if (tac[j].id == anind) ind = j;
            if (ind == -1) return;
            TransToActor(tac[ind], act);
        }
        /// <summary>
        /// Copies non-empty translations into the actor's schedule button names, con texts, ite
        /// text/reply/description, variants and pers.si entries. Every index is checked against the
        /// actor's own list, so a translation with more entries than the actor is truncated without
        /// error.
        /// </summary>
        public void TransToActor(TransActor tac, ActorInfo act)
        {
            for (int j = 0; j < tac.tsch.Count; j++)
            {
                for (int k = 0; k < tac.tsch[j].butt.Count; k++)
                {
                    // The bounds checks sit inside the inner loop, so an out-of-range schedule j
                    // is tested once for each button before being skipped.
                    if (j >= act.aai.sch.Count) continue;
                    if (k >= act.aai.sch[j].but_info.Count) continue;
                    if (tac.tsch[j].butt[k].trans != "") act.aai.sch[j].but_info[k].name = tac.tsch[j].butt[k].trans;
                }
            }
            for (int j = 0; j < tac.tcon.Count; j++)
            {
                for (int k = 0; k < tac.tcon[j].ct.Count; k++)
                {
                    // Empty translations are filtered before the bounds checks; either condition
                    // skips the entry.
                    if (tac.tcon[j].ct[k].trans == "") continue;
                    if (j >= act.aai.con.Count) continue;
                    if (k >= act.aai.con[j].ct.Count) continue;
                    act.aai.con[j].ct[k].text = tac.tcon[j].ct[k].trans;
                }
            }
            for (int j = 0; j < tac.tite.Count; j++)
            {
                if (j >= act.aai.ite.Count) continue;
                if (tac.tite[j].text.trans != "") act.aai.ite[j].text = tac.tite[j].text.trans;
                if (tac.tite[j].rep.trans != "") act.aai.ite[j].reply = tac.tite[j].rep.trans;
                if (tac.tite[j].dsc.trans != "") act.aai.ite[j].description = tac.tite[j].dsc.trans;
            }
            for (int j = 0; j < tac.tvar.Count; j++)
            {
                if (j >= act.va.Count)  continue;
                if (tac.tvar[j].cname.trans != "") act.va[j].com_title = tac.tvar[j].cname.trans;
                if (tac.tvar[j].rel.trans != "") act.va[j].relation = tac.tvar[j].rel.trans;
                if (tac.tvar[j].desc.trans != "") act.va[j].descr = tac.tvar[j].desc.trans;
                if (tac.tvar[j].port_name.trans != "") act.va[j].port_name = tac.tvar[j].port_name.trans;
                if (tac.tvar[j].port_text.trans != "") act.va[j].port_text = tac.tvar[j].port_text.trans;
                // pers took the variant's name, relation and description when the actor loaded
                if (j == act.variant && tac.tvar[j].cname.trans != "") act.pers.com_title = act.va[j].com_title;
                if (j == act.variant && tac.tvar[j].rel.trans != "") act.pers.relation = act.va[j].relation;
                if (j == act.variant && tac.tvar[j].desc.trans != "") act.pers.descr = act.va[j].descr;
            }
            // tsi entries are TransSkill records. They are applied by position to pers.si display
            // names and descriptions.
            for (int j = 0; j < tac.tsi.Count; j++)
            {
                if (j >= act.pers.si.Count) continue;
                if (tac.tsi[j].name.trans != "") act.pers.si[j].disp_name = tac.tsi[j].name.trans;
                if (tac.tsi[j].text.trans != "") act.pers.si[j].descr = tac.tsi[j].text.trans;
            }
        }
    }
    /// <summary>
    /// Translations for one item category, with a name and text for the category and a name/text
    /// pair for each item in it.
    /// </summary>
    public class TransItems
    {
        public TransText cname = new TransText();
        public TransText ctext = new TransText();
        public List<TransText> iname = new List<TransText>();
        public List<TransText> itext = new List<TransText>();
        public bool translated = false;
        /// <summary>
        /// The count comes from iname, and itext[i] is written with each iname[i]. itext therefore
        /// has to be at least as long as iname.
        /// </summary>
        public void Save(BinaryWriter w)
        {
            cname.Save(w);
            ctext.Save(w);
            w.Write(iname.Count);
            for (int i = 0; i < iname.Count; i++)
            {
                iname[i].Save(w);
                itext[i].Save(w);
            }
        }
        /// <summary>
        /// Reads the category texts, then the item pairs. org is not part of the stream, so the
        /// translated flag here depends only on org values set before Load ran.
        /// </summary>
        public void Load(BinaryReader r)
        {
            cname.Load(r);
            ctext.Load(r);
            translated = true;
            int nn = r.ReadInt32();
            for (int i = 0; i < nn; i++)
            {
                // Entries beyond the preallocated iname/itext lists are added, so a fresh
                // TransItems keeps every item's name and description.
                if (i >= iname.Count) iname.Add(new TransText());
                iname[i].Load(r);
                if (i >= itext.Count) itext.Add(new TransText());
                itext[i].Load(r);
            }
            // The category counts as translated unless a text with a non-empty org has an empty
            // trans. Item names and texts are not part of this check.
            if (cname.org != "")if (cname.trans == "") translated = false;
            if (ctext.org != "") if (ctext.trans == "") translated = false;
        }
        /// <summary>
        /// Recomputes the flag from the current texts using the same rule as Load, and stores the
        /// result as well as returning it.
        /// </summary>
        public bool Translated()
        {
            translated = true;
            if (cname.org != "")if (cname.trans == "") translated = false;
            if (ctext.org != "") if (ctext.trans == "") translated = false;
            return translated;
        }
    }
    /// <summary>
    /// A name and text pair. It is used both for global skills and for an actor's si entries.
    /// </summary>
    public class TransSkill
    {
        public TransText name = new TransText();
        public TransText text = new TransText();
        public bool translated = false;
        public void Save(BinaryWriter w)
        {
            name.Save(w);
            text.Save(w);
        }
        /// <summary>
        /// The flag starts as true and is cleared when either text has an org but no trans.
        /// </summary>
        public void Load(BinaryReader r)
        {
            name.Load(r);
            text.Load(r);
            translated = true;
            if (name.org != "") if (name.trans == "") translated = false;
            if (text.org != "") if (text.trans == "") translated = false;
        }
        public bool Translated()
        {
            translated = true;
            if (name.org != "") if (name.trans == "") translated = false;
            if (text.org != "") if (text.trans == "") translated = false;
            return translated;
        }
    }
    /// <summary>
    /// Three texts, kept in the order title, text, end_text. InitiateTranslation maps them to the
    /// quest's title, start_text and end_text.
    /// </summary>
    public class TransQuest
    {
        public TransText title = new TransText();
        public TransText text = new TransText();
        public TransText end_text = new TransText();
        public bool translated = false;
        public void Save(BinaryWriter w)
        {
            title.Save(w);
            text.Save(w);
            end_text.Save(w);
        }
        public void Load(BinaryReader r)
        {
            title.Load(r);
            text.Load(r);
            end_text.Load(r);
            translated = true;
            if (title.org != "") if (title.trans == "") translated = false;
            if (text.org != "") if (text.trans == "") translated = false;
            if (end_text.org != "") if (end_text.trans == "") translated = false;
        }
        /// <summary>
        /// Rebuilds the flag from all three texts. Any text that has an org but an empty trans
        /// makes the result false.
        /// </summary>
        public bool Translated()
        {
            translated = true;
            if (title.org != "") if (title.trans == "") translated = false;
            if (text.org != "") if (text.trans == "") translated = false;
            if (end_text.org != "") if (end_text.trans == "") translated = false;
            return translated;
        }
    }
    /// <summary>
    /// id is compared with the actor id computed in LangTrans. The five lists are serialised in the
    /// order schedules, cons, ites, variants, si.
    /// </summary>
    public class TransActor
    {
        public string name = "";
        public int id;
        public List<TransSch> tsch = new List<TransSch>();
        public List<TransCon> tcon = new List<TransCon>();
        public List<TransIte> tite = new List<TransIte>();
        public List<TransPersonal> tvar = new List<TransPersonal>();
        public List<TransSkill> tsi = new List<TransSkill>();
        public void Save(BinaryWriter w)
        {
            w.Write(name);
            w.Write(id);
            w.Write(tsch.Count);
            for (int i = 0; i < tsch.Count; i++) tsch[i].Save(w);
            w.Write(tcon.Count);
            for (int i = 0; i < tcon.Count; i++) tcon[i].Save(w);
            w.Write(tite.Count);
            for (int i = 0; i < tite.Count; i++) tite[i].Save(w);
            w.Write(tvar.Count);
            for (int i = 0; i < tvar.Count; i++) tvar[i].Save(w);
            w.Write(tsi.Count);
            for (int i = 0; i < tsi.Count; i++) tsi[i].Save(w);
        }
        /// <summary>
        /// Appends to the lists without clearing them, so it is meant for a new TransActor, which
        /// is how Activate uses it.
        /// </summary>
        public void Load(BinaryReader r)
        {
            name = r.ReadString();
            id = r.ReadInt32();
            int nn = r.ReadInt32();
            for (int i = 0; i < nn; i++)
            {
                tsch.Add(new TransSch(""));
                tsch[i].Load(r);
            }
            nn = r.ReadInt32();
            for (int i = 0; i < nn; i++)
            {
                tcon.Add(new TransCon(""));
                tcon[i].Load(r);
            }
            nn = r.ReadInt32();
            for (int i = 0; i < nn; i++)
            {
                tite.Add(new TransIte(""));
                tite[i].Load(r);
            }
            nn = r.ReadInt32();
            for (int i = 0; i < nn; i++)
            {
                tvar.Add(new TransPersonal());
                tvar[i].Load(r);
            }
            nn = r.ReadInt32();
            for (int i = 0; i < nn; i++)
            {
                tsi.Add(new TransSkill());
                tsi[i].Load(r);
            }
        }
    }
    /// <summary>
    /// Five texts per actor variant, saved and loaded in the declared order.
    /// </summary>
    public class TransPersonal
    {
        public TransText cname = new TransText();
        public TransText rel = new TransText();
        public TransText desc = new TransText();
        public TransText port_name = new TransText();
        public TransText port_text = new TransText();
        public bool translated = false;
        /// <summary>
        /// Computes the result in a local variable and leaves the translated field unchanged.
        /// </summary>
        public bool Translated() 
        {
            bool res = true;
            if (cname.org != "") if (cname.trans == "") res = false;
            if (rel.org != "") if (rel.trans == "") res = false;
            if (desc.org != "") if (desc.trans == "") res = false;
            if (port_name.org != "") if (port_name.trans == "") res = false;
            if (port_text.org != "") if (port_text.trans == "") res = false;
            return res;
        }
        public void Save(BinaryWriter w)
        {
            cname.Save(w);
            rel.Save(w);
            desc.Save(w);
            port_name.Save(w);
            port_text.Save(w);
        }
        /// <summary>
        /// After reading, the checks use loaded, the string read from the stream, rather than org.
        /// They can only set translated to false.
        /// </summary>
        public void Load(BinaryReader r)
        {
            cname.Load(r);
            rel.Load(r);
            desc.Load(r);
            port_name.Load(r);
            port_text.Load(r);
            if (cname.loaded != "") if (cname.trans == "") translated = false;
            if (rel.loaded != "") if (rel.trans == "") translated = false;
            if (desc.loaded != "") if (desc.trans == "") translated = false;
            if (port_name.loaded != "") if (port_name.trans == "") translated = false;
            if (port_text.loaded != "") if (port_text.trans == "") translated = false;
        }
    }
    /// <summary>
    /// A schedule name with one text per button. TransToActor matches buttons by position.
    /// </summary>
    public class TransSch
    {
        public string name = "";
        public List<TransText> butt = new List<TransText>();
        public bool translated = false;
        public TransSch(string na)
        {
            name = na;
        }
        public void Save(BinaryWriter w)
        {
            w.Write(name);
            w.Write(butt.Count);
            for (int i = 0; i < butt.Count; i++) butt[i].Save(w);
        }
        /// <summary>
        /// Appends buttons, so loading the same object twice would double the list.
        /// </summary>
        public void Load(BinaryReader r)
        {
            name = r.ReadString();
            int nn = r.ReadInt32();
            for (int i = 0; i < nn; i++) 
            {
                butt.Add(new TransText());
                butt[i].Load(r);
            }
        }
    }
    /// <summary>
    /// A con name with its texts, which are applied by position to the actor's con entries.
    /// </summary>
    public class TransCon
    {
        public string name = "";
        public List<TransText> ct = new List<TransText>(); 
        public bool translated = false;
        public TransCon(string na)
        {
            name = na;
        }
        public void Save(BinaryWriter w)
        {
            w.Write(name);
            w.Write(ct.Count);
            for (int i = 0; i < ct.Count; i++) ct[i].Save(w);
        }
        public void Load(BinaryReader r)
        {
            name = r.ReadString();
            int nn = r.ReadInt32();
            for (int i = 0; i < nn; i++) 
            {
                ct.Add(new TransText());
                ct[i].Load(r);
            }
        }
    }
    /// <summary>
    /// An entry's name followed by its text, reply and description, written in that order.
    /// </summary>
    public class TransIte
    {
        public string name = "";
        public bool translated = false;
        public TransText text = new TransText();
        public TransText rep = new TransText();
        public TransText dsc = new TransText();
        public TransIte(string na)
        {
            name = na;
        }
        public void Save(BinaryWriter w)
        {
            w.Write(name);
            text.Save(w);
            rep.Save(w);
            dsc.Save(w);
        }
        public void Load(BinaryReader r)
        {
            name = r.ReadString();
            text.Load(r);
            rep.Load(r);
            dsc.Load(r);
        }
    }
    /// <summary>
    /// loaded holds the string read from the stream. org is set only by the string constructor.
    /// trans holds the translation, and autot is a flag stored with it.
    /// </summary>
    public class TransText
    {
        public string loaded = "";
        public string org = "";
        public string trans = "";
        public bool autot = false;
        public TransText() 
        {
        }
        public TransText(string orgin) 
        {
            org = orgin;
        }
        /// <summary>
        /// Builds the object straight from a stream, consuming the same bytes that Load reads.
        /// </summary>
        public TransText(BinaryReader r)
        {
            Load(r);
        }
        /// <summary>
        /// Writes loaded, then trans, then autot as a one-byte bool. org is never written, so it
        /// does not survive a save and load.
        /// </summary>
        public void Save(BinaryWriter w)
        {
            w.Write(loaded);
            w.Write(trans);
            w.Write(autot);
        }
        public void Load(BinaryReader r)
        {
            loaded = r.ReadString();
            trans = r.ReadString();
            autot = r.ReadBoolean();
        }
        /// <summary>
        /// Returns false only when org is non-empty and trans is empty. For example, org "Sword"
        /// with trans "" gives false, and an empty org always gives true.
        /// </summary>
        public bool Translated()
        {
            if (org != "") if (trans == "") return false;
            return true;
        }
    }
}
