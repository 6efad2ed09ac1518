/*
 * Loads skill definitions, skill-point tracks and tree names from skills.dat. It draws the active
 * tree, an info panel and an experience bar into the bitmap behind a PictureBox, and turns mouse
 * input into selection, tree switching and unlocking. Load has to run before SetImage and Redraw,
 * and p must be set first because drawing reads p.skill.sp. Redraw clears unl_sel, DispInfo sets
 * it again when the selected skill or one of its sub-skills can be unlocked, and MouseControl
 * unlocks only what that pass left in unl_sel. SaveProgress and LoadProgress persist unlock flags,
 * the effect list and point progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.IO;



namespace RPGView
{
    public class SkillsData
    {
        public List<Skill>    sk = new List<Skill>();
        public List<SPoint>   sp = new List<SPoint>();


        public string resp_dir = "";

        public PictureBox     img;
        public Graphics       g;

        /// <summary>
        /// Scale from the 1000-unit skill coordinates to pixels, set by SetImage.
        /// </summary>
        public float          koefx;
        public float          koefy;

        public string         icon_dir;
        public int            act_tree;


        /// <summary>
        /// Index into sk of the skill under the last position passed to MouseControl, or -1;
        /// DispInfo draws info for it.
        /// </summary>
        public int            skill_sel = -1;
        /// <summary>
        /// Skill that the next type 1 MouseControl call will unlock, or -1 when none; only DispInfo
        /// sets it.
        /// </summary>
        public int            unl_sel = -1;
        /// <summary>
        /// Width in pixels of the right-hand info panel. point_offs is the height of the top band
        /// (tab strip plus points area) above the tree.
        /// </summary>
        public int            info_offs = 300;
        public int            point_offs = 150;
        public int            last_tree = 0;

        public List<SkillEffect>    effect = new List<SkillEffect>();


        public PlayerInfo     p;

        public Image          pimg;

        /// <summary>
        /// Current text row of the info panel at 20 pixels per row; DispInfo advances it across its
        /// recursive calls.
        /// </summary>
        private int           line;

        /// <summary>
        /// Tab titles; Redraw lays out one per third of the width.
        /// </summary>
        public List<string>   stree_name = new List<string>();
        public List<int>      stree_stype = new List<int>();

        public SolidBrush     sbLight = new SolidBrush(Color.FromArgb(240, 220, 200));
        public SolidBrush     sbGrey = new SolidBrush(Color.FromArgb(160, 150, 145));
        public SolidBrush     sbDark = new SolidBrush(Color.FromArgb(35, 35, 35));
        public Font           fCalibry18b = new Font("Calibri", 18.0f, FontStyle.Bold);



        /// <summary>
        /// Sets the value on every entry with this index, since the loop does not stop at the first
        /// match. A new entry is appended only when none matched, so each index normally appears
        /// once.
        /// </summary>
        public void AddEffect(int ind, int val)
        {
            int      ifas = -1;
            int      i;

            for (i = 0; i < this.effect.Count; i++)
            {
                if (this.effect[i].ind == ind)
                {
                    ifas = i;
                    this.effect[i].val = val;
                }
            }

            if (ifas == -1)
                this.effect.Add(new SkillEffect(ind,val));
        }
        /// <summary>
        /// Returns the value of the last entry with this index, or -1 when there is none.
        /// </summary>
        public int GetEffectVal(int ind)
        {
            int      ifas = -1;
            int      i;

            for (i = 0; i < this.effect.Count; i++)
                if (this.effect[i].ind == ind)
                    ifas = this.effect[i].val;

            return ifas;
        }


        public void SetImage(PictureBox simg)
        {
            this.img = simg;
            // Maps the 0–1000 range into the area left of the info panel and below the top band. A
            // 1300x850 box with offsets 300 and 150 gives koefx 1.0 and koefy 0.7, so posy 500
            // lands at 350+150 = 500.
            this.koefx = (float)(simg.Width - this.info_offs) / 1000.0f;
            this.koefy = (float)(simg.Height - this.point_offs) / 1000.0f;
            // Drawing goes into img.Image, which must already exist; Redraw calls Refresh to show
            // it.
            this.g = Graphics.FromImage(this.img.Image);
        }

        public void Redraw(int tree)
        {
            int      nast;
            int      pos;
            int      i;
            int      j;

            nast = 0;
            this.act_tree = tree;


            //bckg
            this.g.Clear(Color.FromArgb(75, 70, 70));

            // Tab strip across the top 50 pixels; MouseControl treats clicks above y 50 as tab
            // clicks.
            this.g.FillRectangle(this.sbDark, 1, 1, this.img.Width - 2, 49);
            this.g.DrawRectangle(new Pen(Color.Black,1), 1,1,this.img.Width-2,49);

            this.g.DrawRectangle(new Pen(Color.Black,1), 1,50,this.img.Width-this.info_offs, this.img.Height-2);
            this.g.DrawRectangle(new Pen(Color.Black,1), this.img.Width - this.info_offs + 1, 50,this.info_offs-2,this.img.Height - 52);
            this.g.DrawRectangle(new Pen(Color.Black,1), 1,50,this.img.Width-this.info_offs,this.point_offs-50);

            //trees
            for (i = 0; i < this.stree_name.Count; i++)
            {
                // Centres the title in its third of the width: at width 1200, tab 1 centres at
                // 400+200 = 600, and half the text width is then subtracted. Only three tabs fit
                // across.
                pos = this.img.Width / 3 * i + this.img.Width / 6;
                pos -= TextRenderer.MeasureText(this.stree_name[i], this.fCalibry18b).Width / 2;


                // The active tab is filled with the page background so it blends into the area
                // below.
                if (i == this.act_tree)
                {
                    this.g.FillRectangle(new SolidBrush(Color.FromArgb(75, 70, 70)), 5+this.img.Width/3*i,5,this.img.Width/3-10,39);
                    this.g.DrawRectangle(new Pen(Color.Black,1), 5+this.img.Width/3*i,5,this.img.Width/3-10,39);
                    this.g.DrawString(this.stree_name[i], this.fCalibry18b, this.sbLight, pos,8);
                }
                else
                {
                    this.g.FillRectangle(this.sbDark, 5+this.img.Width/3*i,5,this.img.Width/3-10,39);
                    this.g.DrawRectangle(new Pen(Color.Black,1),5+this.img.Width/3*i,5,this.img.Width/3-10,39);
                    this.g.DrawString(this.stree_name[i], this.fCalibry18b, this.sbGrey, pos,8);
                }
            }


            //skills
            for (i = 0; i < this.sk.Count; i++)
            {
                // Connector lines to each prerequisite are drawn first so the icons painted next
                // cover their ends; req_skill holds indices into sk.
                if ((this.sk[i].master_skill == -1) && (this.sk[i].tree == tree))
                {
                    for (j = 0; j < this.sk[i].req_skill.Count; j++)
                        this.g.DrawLine(new Pen(Color.Black,2), this.sk[i].posx*this.koefx, this.sk[i].posy*this.koefy+this.point_offs, this.sk[this.sk[i].req_skill[j]].posx*this.koefx, this.sk[this.sk[i].req_skill[j]].posy*this.koefy+this.point_offs);
                }
            }

            for (i = 0; i < this.sk.Count; i++)
            {
                if ((this.sk[i].master_skill == -1) && (this.sk[i].tree == tree))
                {
                    // A skill with no icon is shown as an empty 40x40 black frame centred on its
                    // position.
                    if (this.sk[i].icon == "")
                        this.g.DrawRectangle(new Pen(Color.Black,3), this.sk[i].posx*this.koefx-20.0f, this.sk[i].posy*this.koefy-20 + this.point_offs, 40,40);
                    else
                    {
                        // The icon file is reopened on each redraw and disposed right after
                        // drawing.
                        this.pimg = Image.FromFile(this.icon_dir + this.sk[i].icon);
                        this.g.DrawImage(this.pimg, this.sk[i].posx*this.koefx-20.0f, this.sk[i].posy*this.koefy- 20.0f + this.point_offs);
                        this.pimg.Dispose();

                        // Locked skills get a translucent dark overlay over their icon.
                        if (!this.sk[i].unlocked)
                            this.g.FillRectangle(new SolidBrush(Color.FromArgb(150,30,30,30)), this.sk[i].posx*this.koefx-20.0f,this.sk[i].posy*this.koefy- 20.0f + this.point_offs, 40,40);
                    }

                    // The type of the last top-level skill drawn in this tree picks the point
                    // track shown below; with no skills in the tree it stays 0.
                    nast = this.sk[i].type;
                }
            }



            //points
            if (nast < this.p.skill.sp.Count)
            {
                int      sp_act;
                int      exp_act;
                int      exp_next;

                sp_act = p.skill.sp[nast].skillp;
                exp_act = (int)p.skill.sp[nast].EXP;
                exp_next = (int)p.skill.sp[nast].exp_next;

                // Cleared before DispInfo runs, so only a skill found unlockable in this pass can
                // be unlocked by a click.
                this.unl_sel = -1;

                if (this.skill_sel != -1)
                {
                    // Restarts text at the top of the info panel.
                    this.line = 0;
                    this.DispInfo(this.skill_sel);
                }

                this.g.DrawString("Level " + this.p.skill.sp[nast].level, new Font("Verdana", 12.0f, FontStyle.Italic), this.sbLight, 15,70);

                if (sp_act > 0)
                    this.g.DrawString(this.p.skill.sp[nast].name + " points: " + sp_act, new Font("Verdana", 12.0f, FontStyle.Italic), new SolidBrush(Color.FromArgb(30,180,30)), 15,105);
                else
                    this.g.DrawString(this.p.skill.sp[nast].name + " points: " + sp_act, new Font("Verdana", 12.0f, FontStyle.Italic), this.sbGrey, 15,105);

                // The text is drawn before the zero check, so it still shows 0 as the target.
                this.g.DrawString(exp_act + "/" + exp_next + " exp", new Font("Verdana", 10.0f, FontStyle.Regular), this.sbLight, this.img.Width - this.info_offs - 100,73);

                // With a zero threshold, the bar is scaled against 10 instead.
                if (exp_next == 0)
                    exp_next = 10;
                this.DrawBar(100, 80, this.img.Width - this.info_offs - 220, 5, exp_act, exp_next, Color.FromArgb(200,200,200));
            }


            this.img.Refresh();
        }

        public void MouseControl(int x, int y, int type)
        {
            int      i;
            int      sel;


            sel = -1;

            // Hit test around each top-level skill of the active tree: within 40 pixels
            // horizontally (inclusive) and under 40 vertically. When icons overlap, the last match
            // in sk wins.
            for (i = 0; i < this.sk.Count; i++)
                if ((this.sk[i].tree == this.act_tree) && (this.sk[i].master_skill == -1) && (Math.Abs(this.sk[i].posx * this.koefx - x) <= 40) && (Math.Abs(this.sk[i].posy * this.koefy + this.point_offs - y) < 40))
                {
                    sel = i;
                }

            // Redraws only on a change, which also recomputes unl_sel for the new selection.
            if (sel != this.skill_sel)
            {
                this.skill_sel = sel;
                this.Redraw(this.act_tree);
            }


            //unlock skill
            if ((type == 1) && (this.unl_sel != -1) && (this.sp[this.sk[this.unl_sel].type].skillp > 0) && (this.p.ac_dummy.CheckScripts(this.sk[this.unl_sel].script[0], false, 9)) && (!this.sk[this.unl_sel].unlocked) && (this.skill_sel != -1))
            {
                // Reached only on a type 1 call that also meets every condition: a skill offered
                // by the last DispInfo, at least one point on its track, script[0] passing
                // CheckScripts, the skill still locked, and a selection present. One point is then
                // spent and the view redrawn.
                this.UnlockSkill(this.unl_sel);
                this.p.skill.sp[this.sk[this.unl_sel].type].skillp--;
                this.Redraw(this.act_tree);
            }



            //select tree
            if ((type == 1) && (y < 50))
            {
                // Tab index from x: at width 1200 each tab is 400 pixels wide, so x 850 gives 2.
                // Indexes past the tree names are ignored.
                sel = x / (this.img.Width / 3);

                if (sel < this.stree_name.Count)
                {
                    // Switching tree drops the selection, since its index belongs to the old tree.
                    this.skill_sel = -1;
                    this.last_tree = sel;
                    this.Redraw(sel);
                }
            }
        }

        public void UnlockSkill(int skind)
        {
            // The flag is set and script[0] applied through p.ac_dummy before p.SolveDepend runs.
            this.sk[skind].unlocked = true;
            this.p.ac_dummy.ApplyScripts(this.sk[skind].script[0], -1);
            this.p.SolveDepend();
        }

        public void DispInfo(int sind)
        {
            int          i;

            int          k;
            int          j;

            string       conv;
            string       conv_rest;

            int          slength = 45;
            bool         avail;

            Color        actc;


            // Bright for unlocked skills, greyed otherwise; used for all of this entry's text.
            actc = Color.FromArgb(240,220,200);
            if (!this.sk[sind].unlocked)
                actc = Color.FromArgb(160,150,140);


            //name
            this.g.DrawString(this.sk[sind].disp_name, new Font("Verdana", 10.0f, FontStyle.Bold), new SolidBrush(actc), this.img.Width - this.info_offs + 10,70+this.line*20);
            //unlock
            if ((this.p.skill.sp[this.sk[sind].type].level >= this.sk[sind].req_lvl) && (this.p.skill.sp[this.sk[sind].type].skillp > 0) && (!this.sk[sind].unlocked) && ((this.sk[sind].master_skill == -1) || (this.sk[this.sk[sind].master_skill].unlocked)))
            {
                // The offer requires four things: the track level reaches req_lvl, a point is
                // free, the skill is still locked, and it is top-level or its master is unlocked.
                // Prerequisites are then checked on the root of the master chain, so sub-skills
                // inherit their root's requirements.
                k = sind;
                avail = true;

                while (this.sk[k].master_skill != -1)
                    k = this.sk[k].master_skill;

                for (j = 0; j < this.sk[k].req_skill.Count; j++)
                    if (!this.sk[this.sk[k].req_skill[j]].unlocked)
                        avail = false;

                if (avail)
                {
                    this.g.DrawString("(click to unlock)", new Font("Calibri", 10.0f, FontStyle.Regular), new SolidBrush(Color.FromArgb(30,180,30)), this.img.Width - this.info_offs + 170,70+this.line*20);

                    // When several entries qualify, the last one drawn keeps unl_sel.
                    this.unl_sel = sind;
                }
            }
            this.line++;


            //text
            conv_rest = this.sk[sind].disp_text;
            // Wraps disp_text into chunks of at most 45 characters via ParseLongStr. A newline
            // inside a chunk cuts it there, and the rest is pushed back to be wrapped again.
            while (conv_rest.Length > slength)
            {
                this.ParseLongStr(conv_rest, out conv, out conv_rest, slength);

                while (conv.Contains('\n'))
                {
                    i = conv.IndexOf('\n');
                    conv_rest = conv.Substring(i+1) + conv_rest;
                    conv = conv.Substring(0, i);
                }

                this.g.DrawString(conv, new Font("Calibri", 10.0f, FontStyle.Regular), new SolidBrush(actc), this.img.Width - this.info_offs + 15, 70 + this.line * 20);
                this.line++;
            }

            // The last piece is drawn in one call, and each newline in it renders as an extra row,
            // so line is advanced once per newline.
            this.g.DrawString(conv_rest, new Font("Calibri", 10.0f, FontStyle.Regular), new SolidBrush(actc), this.img.Width - this.info_offs + 15, 70 + this.line * 20);
            this.line++;
            for (i = 0; i < conv_rest.Length; i++)
                if (conv_rest[i] == '\n')
                    this.line++;

            if (this.sk[sind].req_lvl > 0)
            {
                this.g.DrawString("Level req.: " + this.sk[sind].req_lvl, new Font("Calibri", 10.0f, FontStyle.Bold), new SolidBrush(actc), this.img.Width - this.info_offs + 15, 70 + this.line * 20);
                this.line++;
            }
            // Blank row between entries.
            this.line++;


            // Sub-skills are listed under their master recursively, sharing the line counter.
            for (j = 0; j < this.sk.Count; j++)
                if (this.sk[j].master_skill == sind)
                    this.DispInfo(j);
        }

        public void DrawBar(int x, int y, int width, int thick, double val, double max_val, Color c)
        {
            int      act_width;
            int      i;
            int      r;
            int      g;
            int      b;

            //compute end
            act_width = 0;
            // act_width is the x end of the filled part, not a width: x 100, width 600, val 30 and
            // max 120 give 100+150 = 250. With max 0 it stays 0.
            if (max_val != 0)
                act_width = (int)((float)width * (val / max_val) + x);

            // Draws one pixel row per thickness step. The unfilled part runs from the end to
            // x+width in a grey that lightens by 8 per row. The filled part runs from x to the end
            // in c darkened by 5 per row, clamped at 0.
            for (i = 0; i < thick; i++)
            {
                //bck
                this.g.DrawLine(new Pen(Color.FromArgb(10+i*8, 10+i*8, 10+i*8), 1), act_width, y+i, x+width, y+i);

                //progress
                r = c.R;
                g = c.G;
                b = c.B;
                r -= i * 5;
                g -= i * 5;
                b -= i * 5;
                if (r < 0)
                    r = 0;
                if (g < 0)
                    g = 0;
                if (b < 0)
                    b = 0;

                this.g.DrawLine(new Pen(Color.FromArgb(r,g,b), 1), x, y+i, act_width, y+i);
            }
        }

        public void Load(string resp_dir)
        {
            // resp_dir is concatenated directly, so it must end with a path separator.
            string   fname = resp_dir + "files\\skills.dat";

            this.resp_dir = resp_dir;

            // With no file nothing is loaded, but icon_dir is still set.
            if (File.Exists(fname))
            {
                using (FileStream fs = new FileStream(fname, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader r = new BinaryReader(fs))
                    {
                        int     count;


                        // File layout: the skill count and skills, the point-track count and
                        // tracks, the tree count and name/int pairs, then two reserved ints. sk
                        // and sp are appended to, while the tree lists are cleared first.
                        count = r.ReadInt32();
                        for (int i=0; i<count; i++)
                            this.sk.Add(new Skill(r));

                        count = r.ReadInt32();
                        for (int i=0; i<count; i++)
                            this.sp.Add(new SPoint(r));

                        count = r.ReadInt32();
                        this.stree_name.Clear();
                        this.stree_stype.Clear();
                        for (int i=0; i<count; i++)
                        {
                            this.stree_name.Add(r.ReadString());
                            this.stree_stype.Add(r.ReadInt32());
                        }

                        r.ReadInt32(); r.ReadInt32();
                    }
                }
            }

            this.icon_dir = resp_dir + "images\\skills\\";
        }

        public void Save()
        {
        }

        public void ParseLongStr(string iconv, out string conv, out string conv_rest, int slength)
        {
            int      j;

            conv = iconv;
            conv_rest = "";

            // Only strings longer than slength are split, so conv[slength] exists.
            if (conv.Length > slength)
            {
                j = slength;
                // Walks back to the last space at or before slength; with no space there, the
                // cut is at slength.
                while (j > 0 && conv[j] != ' ')
                    j--;
                if (j == 0 && conv[0] != ' ')
                    j = slength - 1;
                // Moves the cut past the found space so the space ends conv: for "aaa bbb" with
                // slength 5 the walk stops at index 3, giving "aaa " and "bbb".
                j++;
                conv_rest = conv.Substring(j);
                conv = conv.Substring(0, j);
            }
        }





        public void SaveProgress(BinaryWriter w)
        {
            // Layout: the skill count and one flag per skill, the effect count and index/value
            // pairs, the track count and each SPoint progress record, then three reserved ints.
            w.Write(this.sk.Count);
            for (int i = 0; i < this.sk.Count; i++)
                w.Write(this.sk[i].unlocked);

            //effect
            w.Write(this.effect.Count);
            for (int i = 0; i < this.effect.Count; i++)
            {
                w.Write(this.effect[i].ind);
                w.Write(this.effect[i].val);
            }

            w.Write(this.sp.Count);
            for (int i=0; i<this.sp.Count; i++)
                this.sp[i].SaveProgress(w);


            w.Write(0);
            w.Write(0);
            w.Write(0);
        }

        /// <summary>
        /// Must run after Load, since it fills the existing skills and tracks by position.
        /// </summary>
        public void LoadProgress(BinaryReader r)
        {
            bool        sk_unl;


            int      count;
            int      i;

            //skills
            count = r.ReadInt32();
            for (i = 0; i < count; i++)
            {
                sk_unl = r.ReadBoolean();
                // Flags beyond the loaded skills are read and dropped; skills past the saved count
                // keep their current flags.
                if (i < this.sk.Count)
                    this.sk[i].unlocked = sk_unl;
            }

            //effects
            count = r.ReadInt32();
            // Effects are replaced wholesale.
            this.effect.Clear();
            for (i = 0; i < count; i++)
                this.effect.Add(new SkillEffect(r.ReadInt32(),r.ReadInt32()));

            //special points
            count = r.ReadInt32();
            for (i = 0; i < count; i++)
                if (i < this.sp.Count)
                    this.sp[i].LoadProgress(r);
                else
                {
                    // Skips a surplus record in the shape SPoint.SaveProgress writes: two doubles
                    // and six ints.
                    r.ReadDouble();
                    r.ReadDouble();
                    r.ReadInt32();
                    r.ReadInt32();
                    r.ReadInt32();
                    r.ReadInt32();
                    r.ReadInt32();
                    r.ReadInt32();
                }

             // Three reserved ints close the progress block.
             r.ReadInt32();
             r.ReadInt32();
             r.ReadInt32();
        }
    }
}
