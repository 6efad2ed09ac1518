/*
 * Lets an actor pick partners for multi-actor animation spots, build a random duel opponent, set
 * up random sites, run its half of a duel each step, load its definition from a binary file and
 * write its identity and progress to a save stream. Most methods share the global actor list ac,
 * this actor's position in it (index), the spot list spot2, the scratch lists slist and plist and
 * the random source ra1. LoadData has to run first, because it builds va, spot2, talent and the
 * other lists that the later methods index into. SaveProgress writes values in a fixed order, and
 * that order is the layout of the saved data.
 */
using System.Collections.Generic;
using System.IO;
using System;
using System.Linq;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using DirXObjects;

namespace RPGView
{
    public partial class ActorInfo
    {
        /// <summary>
        /// Splits sch_list on ';' into slist and drops empty pieces. Candidates go into plist:
        /// other active actors within 40 units of p's position that are unoccupied, have a
        /// schedule, and whose current schedule name is in slist. When sp_ind is -1 this only
        /// checks whether at_ind fits within the candidate count. Otherwise it assigns a random
        /// remaining candidate to slot at_ind of spot sp_ind.
        /// </summary>
        public bool SetPartner(int sp_ind, int at_ind, string sch_list)
        {
            // bnd stays false when nothing is assigned or at_ind is outside the checked range.
            bool bnd = false;
            int partner=-1;
            // slist and plist are shared fields, so they are cleared on every call; FillSpot also
            // reuses plist.
            slist.Clear();
            plist.Clear();

            //parse pattern
            while (sch_list.Contains(';'))
            {
                // Each pass moves the text before the first ';' into slist and cuts it off
                // together with its separator, so "guard;;cook" yields "guard", "" and then "cook"
                // after the loop.
                slist.Add(sch_list.Substring(0,sch_list.IndexOf(';')));
                sch_list = sch_list.Substring(sch_list.IndexOf(';')+1);
            }
            slist.Add(sch_list);
            for (int i = 0; i < slist.Count; i++)
                if (slist[i] == "")
                {
                    // After RemoveAt, the next element moves into slot i, so i is stepped back to
                    // test it too.
                    slist.RemoveAt(i);
                    i--;
                }

            // The distance is measured from p's position, not from this actor's own amc, and the
            // actor at index is never a candidate.
            for (int i = 0; i < ac.Count; i++)
                if (i != index && ac[i].active && (ac[i].amc.Trans - p.amc.Trans).Length() < 40 && ac[i].occupied==-1 && ac[i].asch!=-1 && slist.Contains(ac[i].Act_Sch.name))
                    plist.Add(i);
                    
            // at_ind equal to plist.Count still passes this test, so the result can be true with
            // no candidate at that position.
            if (sp_ind == -1 && at_ind <= plist.Count) bnd = true;//no effect if out of bounds

            // Assignment happens only when at_ind is a valid slot of the spot's actor list.
            if (sp_ind != -1 && at_ind != -1 && at_ind<spot2[sp_ind].actor.Count)//if is partner:
            {//exclude characters which are already set as partners
                for(int i = 0;i<spot2[sp_ind].actor.Count;i++)
                    for(int j = 0;j<plist.Count;j++)
                        if (spot2[sp_ind].actor[i].ac_ind == plist[j])
                        {
                            // Actors already placed in any slot of this spot are removed, so one
                            // actor is not put into the same spot twice.
                            plist.RemoveAt(j);
                            j--;
                        }                        
                if (plist.Count > 0)
                {                    
                    bnd = true;
                    // Picks uniformly: ra1.Next(Count) returns 0 to Count-1.
                    partner = plist[ra1.Next(plist.Count)];
                    spot2[sp_ind].actor[at_ind].ac_ind = partner; ;
                    // changed makes SaveProgress write this ac_ind; slots that are not changed are
                    // saved as -1.
                    spot2[sp_ind].actor[at_ind].changed = true;
                }
            }
            
            return bnd;
        }

        /// <summary>
        /// Fills spot sp_ind of actor ac_ind, where -1 means this actor. A slot that is empty
        /// (negative) or already holds ac_ind is accepted as it is. Any other slot is refilled with
        /// a random NPC of the same body type as the slot's original actor (ac_org), found in the
        /// same room or within 40 units. Returns true only if every slot ends up accepted.
        /// </summary>
        public bool FillSpot(int ac_ind, int sp_ind)// na ponad, okrem empty fillov
        {
            bool ok = false;
            if (ac_ind == -1) ac_ind = index;
            // sd is the spot inside ac[ac_ind], so refills are written into that actor's spot
            // data, but changed is not set on them.
            Spot2Info sd = ac[ac_ind].spot2[sp_ind];
            for (int i = 0; i < sd.actor.Count; i++)
                if (sd.actor[i].ac_ind < 0 || sd.actor[i].ac_ind == ac_ind)
                    sd.actor[i].flag1 = true;
                else
                {
                    plist.Clear();
                    // flag1 is cleared first, so a slot with no candidate makes the overall result
                    // false.
                    sd.actor[i].flag1 = false;
                    for (int j = 0; j < ac.Count; j++)
                        if (j != index && ac[j].type == (int)SystemPartType.NPC && ac[j].active && ac[j].pers.body_type == ac[sd.actor[i].ac_org].pers.body_type &&
                           (ac[j].amc.InRoom() == ac[ac_ind].amc.InRoom() || (ac[j].amc.Trans - ac[ac_ind].amc.Trans).Length() < 40) && ac[j].asch != -1)
                        {
                            // A candidate is rejected if it already sits in a different slot of
                            // this spot. The slot being refilled may keep its current occupant if
                            // that actor still qualifies. Refills made for earlier slots are seen
                            // here because sd.actor is read live.
                            bool ok2 = true;
                            for (int k = 0; k < sd.actor.Count; k++)
                                if (sd.actor[k].ac_ind == j && k != i) ok2 = false;

                            if (ok2)//to prevent standing in spot more than once
                                plist.Add(j);
                        }

                    if (plist.Count > 0)
                    {
                        sd.actor[i].ac_ind = plist[ra1.Next(plist.Count)];
                        sd.actor[i].flag1 = true;
                    }
                }
            // An empty actor list leaves ok true.
            ok = true;
            for (int i = 0; i < sd.actor.Count; i++)
                if (sd.actor[i].flag1 == false)
                    ok = false;

            return ok;
        }

        /// <summary>
        /// Sets the duel difficulty and a random name and modifiers, clears equipment and
        /// inventory, and restores every modifier set. For each of three duel roles (duel_role 2 to
        /// 4) it draws a target level near diff and equips one item close to that target. The
        /// combat stat becomes the average target, and the current animation is restarted.
        /// </summary>
        public void GenDuelFighter(int diff)//duel stats arent limited to diff but diff influences item quality selection
        {
            // diff 0 gives 0.5 and diff 25 gives 1.0; diff is not clamped here.
            dval.difficulty = 0.50f+((float)diff)/50.0f;
            int i,j,tk;
            int[] ov = new int[3];

            RandomName();

            mod.RandomizeModifiers();
            p.item.InitTransfer(this);
            p.item.UnequipAll();
            inv.Clear();
            
            for (j = 0; j < mod.ms.Count; j++)
                mod.ms[j].Restore();

            for (j = 0; j < 3; j++)
            {
                // ra1.Next(30) returns 0 to 29, so the target spans diff-15 to diff+14 before it
                // is clamped to 0 to 100; for example diff 10 with a roll of 2 gives -3, which
                // becomes 0.
                ov[j] = diff - 15 + ra1.Next(30);
                if (ov[j] < 0) ov[j] = 0;
                if (ov[j] > 100) ov[j] = 100;
            }

            int ic_ind, sel_i, sel_j, it_ind, lbnd2, hbnd2;
      
            for (i = 0; i < 3; i++)
            {
                ic_ind = -1; it_ind = -1; tk = -1;
                // 10000 serves as the "nothing found yet" distance for both searches.
                lbnd2 = 10000; hbnd2 = 10000; sel_i = -1; sel_j = -1;

                // For role i+2 this tracks two items: the closest one at or below the target
                // (ic_ind/it_ind, distance lbnd2) and the closest one above it (sel_i/sel_j,
                // distance hbnd2).
                for (j = 0; j < p.item.ic.Count; j++)
                {
                    for (tk = 0; tk < p.item.ic[j].it.Count; tk++)
                    
                        if (p.item.ic[j].it[tk].duel_role == i + 2)
                        {                            
                            // The strict < keeps the first item found when two are equally close.
                            if (p.item.ic[j].it[tk].duel_diff <= ov[i] && Math.Abs(p.item.ic[j].it[tk].duel_diff - ov[i]) < lbnd2)
                            {
                                lbnd2 = Math.Abs(p.item.ic[j].it[tk].duel_diff - ov[i]);
                                ic_ind = j;
                                it_ind = tk;
                            }

                            if (p.item.ic[j].it[tk].duel_diff > ov[i] && Math.Abs(p.item.ic[j].it[tk].duel_diff - ov[i]) < hbnd2)
                            {
                                hbnd2 = Math.Abs(p.item.ic[j].it[tk].duel_diff - ov[i]);
                                sel_i = j;
                                sel_j = tk;
                            }
                        }
                }

                // With no item at or below the target, the lower distance becomes the target
                // itself, as if a candidate sat at level 0.
                if (ic_ind == -1) lbnd2 = ov[i];
                // ra1.Next(l+h) > h holds for l-1 of the l+h possible rolls. With l=6 and h=2,
                // rolls 3 to 7 pick the upper item, 5 of 8. An exact lower match (l=0) never
                // switches, and a closer upper item is preferred more often.
                if (sel_i > -1 && ra1.Next(lbnd2 + hbnd2) > hbnd2)
                {
                    ic_ind = sel_i;
                    it_ind = sel_j;
                }

                // If no item has this role, nothing is equipped for it.
                if (ic_ind != -1)
                {
                    p.item.EquipItem(ic_ind, it_ind);
                }
              }
            // Integer division, so targets 10, 20 and 31 give 61/3 = 20; it is skipped when no
            // combat stat is configured.
            if(dval.combat_stat!=-1)
                pers.si[dval.combat_stat].Val = (ov[0] + ov[1] + ov[2]) / 3;
          
            StartAnim(anim_ac, anim_ind, mod.act_ms, Act_Anim.act_phase, 55);
        }

        /// <summary>
        /// Replaces the script list of the site that the random site rs_ind points to. The new list
        /// holds new ScriptInfo copies of its map scripts followed by an "rs_cmactivate" entry
        /// carrying gm_ind and rs_ind. script_change is set, and the site is placed at the random
        /// site's X and Y plus a random offset.
        /// </summary>
        public void InitRandomSite(int gm_ind, int rs_ind)
        {
            int pom;
            RandomSite temp = gm.gmi[gm_ind].rs[rs_ind];

            gm.gmi[gm_ind].site[temp.site_ind].script.Clear();
            gm.gmi[gm_ind].site[temp.site_ind].script_change = true;
            
            for (int i = 0; i < temp.map_script.Count; i++)
                gm.gmi[gm_ind].site[temp.site_ind].script.Add(new ScriptInfo(temp.map_script[i]));

            gm.gmi[gm_ind].site[temp.site_ind].script.Add( new ScriptInfo("dung", "rs_cmactivate",gm_ind,rs_ind,0));

            // The offset is drawn in hundredths: pX 1.5 gives Next(150), so 0 to 1.49 with a
            // random sign is added to X. pX under 0.01 truncates to Next(0), which yields 0.
            pom = ra1.Next( (int) (temp.pX*100));
            if (ra1.Next(2) == 0) pom *= -1;
            gm.gmi[gm_ind].site[temp.site_ind].p.X = temp.X + pom / 100.0f;
            
            pom = ra1.Next((int)(temp.pY * 100));
            if (ra1.Next(2) == 0) pom *= -1;
            gm.gmi[gm_ind].site[temp.site_ind].p.Y = temp.Y + pom / 100.0f;
        }

        /// <summary>
        /// For each component of random site rs_ind, finds the actor whose bc_pdef equals the
        /// component id. ctype 0 looks among scene objects and ctype 1 among placement objects.
        /// stype then picks the named list whose script is replaced by the component's scripts,
        /// marking it script_changed: 0 is a schedule's start_script, 1 a con entry, 2 an ite
        /// entry.
        /// </summary>
        public void ActivateRSComponents(int gm_ind,int rs_ind)
        {

            RandomSite temp = gm.gmi[gm_ind].rs[rs_ind];

            for(int i = 0;i<temp.cm.Count;i++)
            {
                int ind = -1;
                // There is no break, so if several actors match, the last one in ac is used; the
                // same holds for the name searches below.
                for (int j = 0; j < ac.Count; j++)
                {
                    if (temp.cm[i].ctype == 0 && ac[j].type == (int)SystemPartType.SCN_OBJ && temp.cm[i].id == ac[j].bc_pdef)
                        ind = j;

                    if (temp.cm[i].ctype == 1 && ac[j].type == (int)SystemPartType.PLCMT_OBJ && temp.cm[i].id == ac[j].bc_pdef)
                        ind = j;
                }

                // A component with no matching actor, or whose mname is not found, changes
                // nothing.
                if (ind > -1)
                {
                    if (temp.cm[i].stype == 0)
                    {   
                        int ind2 = -1;
                        for(int j = 0;j<ac[ind].aai.sch.Count;j++)
                            if (ac[ind].aai.sch[j].name == temp.cm[i].mname)
                                ind2 = j;
                        if (ind2 > -1)
                        {
                            ac[ind].aai.sch[ind2].script_changed = true;
                            ac[ind].aai.sch[ind2].start_script.Clear();

                            for (int j = 0; j < temp.cm[i].script.Count; j++)
                                ac[ind].aai.sch[ind2].start_script.Add(temp.cm[i].script[j]);
                        }
                    }

                    if (temp.cm[i].stype == 1)
                    {
                        int ind2 = -1;
                        for (int j = 0; j < ac[ind].aai.con.Count; j++)
                            if (ac[ind].aai.con[j].name == temp.cm[i].mname)
                                ind2 = j;
                        if (ind2 > -1)
                        {
                            ac[ind].aai.con[ind2].script_changed = true;
                            ac[ind].aai.con[ind2].script.Clear();

                            for (int j = 0; j < temp.cm[i].script.Count; j++)
                                ac[ind].aai.con[ind2].script.Add(temp.cm[i].script[j]);
                        }
                    }

                    if (temp.cm[i].stype == 2)
                    {
                        int ind2 = -1;
                        for (int j = 0; j < ac[ind].aai.ite.Count; j++)
                            if (ac[ind].aai.ite[j].name == temp.cm[i].mname)
                                ind2 = j;
                        if (ind2 > -1)
                        {
                            ac[ind].aai.ite[ind2].script_changed = true;
                            ac[ind].aai.ite[ind2].script.Clear();

                            for (int j = 0; j < temp.cm[i].script.Count; j++)
                                ac[ind].aai.ite[ind2].script.Add(temp.cm[i].script[j]);
                        }
                    }
                }
            }
            
        }

        /// <summary>
        /// Rebuilds mod.dm from lmod's meshes. Each entry copies the source mesh data through Copy,
        /// takes verts from the source and gets its own new Direct3D Mesh on device, which
        /// DeformMesh then fills.
        /// </summary>
        public void LinkMod(DirXModel lmod)
        {
            mod.dm.Clear();

            for (int i = 0; i < lmod.dm.Count; i++)
            {
                mod.dm.Add(new DirXMesh());
                mod.dm[i].Copy(lmod.dm[i]);
                mod.dm[i].verts = lmod.dm[i].verts;
                // Arguments are the face count, the vertex count, the managed memory pool and a
                // vertex format of position, normal and one texture coordinate set.
                mod.dm[i].mesh = new Mesh(lmod.dm[i].f_count, lmod.dm[i].ffv_count, MeshFlags.Managed, VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture1, device);   
                mod.dm[i].DeformMesh();
            }
            
        }

        /// <summary>
        /// Detaches this actor from its citizen and clone links. reset_cit keeps the old cit_ind,
        /// and SaveProgress stores it plus one, so -1 is saved as 0.
        /// </summary>
        public void Unclone()
        {
            UnCitPers();
            reset_cit = cit_ind;
            clone_of = -1;
            cit_ind = -1;
        }

        /// <summary>
        /// pers ends up as a new Personality object built by Copy from the old one, so later edits
        /// to pers no longer go through the previous object.
        /// </summary>
        public void UnCitPers()
        {
            Personality pt = new Personality();
            pt.Copy(pers);
            pers = new Personality();
            pers.Copy(pt);
        }

        /// <summary>
        /// Removes all person bindings, then marks the actor as a clone of clone_org unless it
        /// already is a clone; LoadData sets clone_org from the variant's copy count.
        /// </summary>
        public void Clone()
        {
            Unperson(-1);

            if (clone_of == -1)
                clone_of = clone_org;
        }
        
        /// <summary>
        /// With pdef1 -1, every bc entry of amc.so bound to this actor is released and all of
        /// amc.pbc is cleared. With a given pdef1, only bc entries bound to this actor with that
        /// pdef1 are released, and pbc entries with that pdef1 are removed whatever they are bound
        /// to. Both paths reset fix_cit.
        /// </summary>
        public void Unperson(int pdef1)//unpersonalize
        {
            if (pdef1 == -1)
            {
                for (int i = 0; i < amc.so.bc.Count; i++)
                    if (amc.so.bc[i].ac_pers == index)
                    {
                        amc.so.bc[i].ac_pers = -1;
                        amc.so.bc[i].ac_res = -1;
                    }
                amc.pbc.Clear();//final - since some dungeonscripts can be processed later
            }
            else
            {
                for (int i = 0; i < amc.so.bc.Count; i++)
                    if (amc.so.bc[i].ac_pers == index && amc.so.bc[i].pdef1 == pdef1)
                    {
                        amc.so.bc[i].ac_pers = -1;
                        amc.so.bc[i].ac_res = -1;
                    }
                for (int i = 0; i < amc.pbc.Count; i++)
                    if (amc.pbc[i].pdef1 == pdef1)
                    {
                        amc.pbc.RemoveAt(i);
                        // Steps back after RemoveAt so the element that shifts into slot i is also
                        // checked.
                        i--;
                    }
            }
            fix_cit = -1;
        }

        public void ShowGlobal(int ind, int action, int val)
        {
            OnShowGlobal(ind, action, val);
         
        }

        /// <summary>
        /// Runs only if the actor is not already following. It counts the current followers into
        /// the pom field before setting its own flag, so this actor is not counted.
        /// </summary>
        public void StartFollow()
        {
            if (!following_p)
            {
                pom = 0;
                for (int i = 0; i < ac.Count; i++)
                    if (ac[i].following_p) pom++;

                // X starts between -3.5 and -4.4 and Y between 1 and 3.9.
                amc.follow_offset = new Vector3(-3.5f - ra1.Next(10) / 10.0f, 1 + ra1.Next(30) / 10.0f, 0);
                // Followers alternate sides: with an even count Y is flipped. pom/2 uses integer
                // division, so counts 2 and 3 are both pushed 4 units further back, while 0 and 1
                // are not pushed.
                if (pom % 2 == 0) amc.follow_offset.Y *= -1;
                amc.follow_offset.X -= (pom / 2) * 4;
                // The same offset is also given to p's amc.
                p.amc.follow_offset = amc.follow_offset;
                following_p = true;
                ExitComponent(1);
            }
        }


        /// <summary>
        /// Loads the name list once, only while nam is empty. The file is "names" plus the
        /// variant's name_file as two digits plus ".txt" (7 gives names07.txt). Then a random line,
        /// blank lines included, becomes com_title. Once nam holds names, later calls reuse them
        /// even if the variant changes.
        /// </summary>
        public void RandomName()
        {
            if (nam.Count == 0 && File.Exists(scn.auniv.dir + "files\\" + String.Format("names{0:00}.txt", va[variant].name_file)))
            {
                StreamReader sr = new StreamReader(scn.auniv.dir + "files\\" + String.Format("names{0:00}.txt", va[variant].name_file));
                while (!sr.EndOfStream)
                    nam.Add(sr.ReadLine());
                sr.Close();
            }

            // With no file and no cached names, com_title keeps its previous value.
            if (nam.Count > 0)//dont change if names arent available
                pers.com_title = nam[ra1.Next(nam.Count)];
        }

        public void ForceActorSchedule(int ind, int val)
        {
            // -1 means this actor.
            if (ind == -1) ind = index;
   
            ac[ind].InsertIntoSchedule(time.h,time.m,val,5);//op_mode=insert before schedule but after actual 
        }

        /// <summary>
        /// Runs one step of duel participant pi (0 or 1) in p.duel. Outside duel phase 2 it faces
        /// the actor a quarter turn (1.57 rad) either way from the duel rotation, keeps the
        /// participant's animation running and pins the actor to its duel position. It also returns
        /// an expired phase in 6 to 14 to standing (0) or crouching (3). A pending ForcePhase is
        /// applied once; phase 17 binds both duelists into the fatal spot. NPC models are ticked at
        /// the end.
        /// </summary>
        public void DuelControl(int step, int pi)
        {
            active = true;
            pdist = 0;
            Participat p1 = p.duel.p[pi];
            p1.name = pers.com_title;
            if (p.duel.duel_phase != 2)
            {
                //face duel center
                if (pi == 0)
                {
                    amc.Rot = new Vector3(0, 0, p.duel.crot.Z + 1.57f);
                }

                if (pi == 1)
                {
                    amc.Rot = new Vector3(0, 0, p.duel.crot.Z - 1.57f);
                }

                if (anim_ind != p1.anim)
                    StartAnim(index, p1.anim, -1, 0, 101);

                p1.name = pers.com_title;
                // The position is local (0, pos, -1.2), rotated about Z by the duel angle and then
                // moved to the duel centre; pos 2 places the actor 2 units along the rotated Y
                // axis.
                Vector3 temp = new Vector3(0, p1.pos, -1.2f);
                temp.TransformCoordinate(Matrix.RotationZ(p.duel.crot.Z) * Matrix.Translation(p.duel.cpos));
                amc.SetPosition(temp, 100);

                // The reset happens only when the animation is in 0 or 3, both the last and the
                // participant phase are in 6 to 14, and the participant timer has run out.
                if ((Act_Anim.act_phase == 0 || Act_Anim.act_phase == 3) && (Act_Anim.last_phase >= 6 && Act_Anim.last_phase <= 14 && p1.phase >= 6 && p1.phase <= 14 && p1.timer <= 0))
                {
                    if (p1.crouch == false)
                    {
                        p1.phase = 0;
                        Act_Anim.last_phase = 0;
                    }
                    if (p1.crouch == true)
                    {
                        p1.phase = 3;
                        Act_Anim.last_phase = 3;
                    }
                }
            }            

            // ForcePhase is cleared after use, so it acts once; if the animation is already in
            // that phase, the block is skipped and the request stays pending.
            if (p1.ForcePhase != -1 && Act_Anim.act_phase!=p1.ForcePhase)
            {
                if(p1.ForcePhase!=17)//17 is deadly and processes later
                    Act_Anim.ForcePhase(p1.ForcePhase, 100);

                if (p1.ForcePhase == 17)
                {// actor control bound to a spot (for fatal combat anim)
                    // Slot 0 of the fatal spot gets this actor and slot 1 the opponent. The
                    // opponent is first snapped to this actor's rotation and position so both
                    // start together.
                    spot2[p1.fatal_spot].actor[0].ac_ind = index;
                    spot2[p1.fatal_spot].actor[0].changed = true;

                    int sel;
                    if (pi == 0) sel = p.duel.p[1].asel;
                    else sel = p.duel.p[0].asel;

                    ac[sel].amc.Rot = amc.Rot;
                    ac[sel].amc.Trans = amc.Trans;

                    spot2[p1.fatal_spot].actor[1].ac_ind = sel;
                    spot2[p1.fatal_spot].actor[1].changed = true;

                    aspot.RunSpot(index, p1.fatal_spot, 0,-2,3); //ok, works
                }
                p1.phase = p1.ForcePhase;
                p1.ForcePhase = -1;
            }

            // While the fatal phase plays, this actor and its opponent are set to the same point
            // and the same facing each step.
            if (p.duel.duel_phase == 2 && p1.phase == 17)//move enemy facing into attack place
            {
                Vector3 temp = new Vector3(0, p1.pos, -1.2f);
                temp.TransformCoordinate(Matrix.RotationZ(p.duel.crot.Z) * Matrix.Translation(p.duel.cpos));

                amc.SetPosition(temp, 100); 
                if (pi == 0)
                {
                    amc.Rot = new Vector3(0, 0, p.duel.crot.Z + 1.57f);
                    ac[p.duel.p[1].asel].amc.SetPosition(temp, 101);
                    ac[p.duel.p[1].asel].amc.Rot = new Vector3(0, 0, p.duel.crot.Z + 1.57f);
                }
                    

                if (pi == 1)
                {
                    amc.Rot = new Vector3(0, 0, p.duel.crot.Z - 1.57f);
                    ac[p.duel.p[0].asel].amc.SetPosition(temp, 101);
                    ac[p.duel.p[0].asel].amc.Rot = new Vector3(0, 0, p.duel.crot.Z - 1.57f);
                }
            }

            if(type==(int)SystemPartType.NPC)
                mod.Tick(step*aspeed_mod);
        }

        /// <summary>
        /// Reads an actor definition from a binary file in a fixed field order, reading and
        /// discarding many values so that later fields line up. If the file is missing nothing is
        /// read, but the type-dependent setup below still runs with the current values. For NPCs it
        /// loads the variant's model, sets mod_ok and builds spot2 from the spot animation list,
        /// copying each slot's actor index into ac_ind and ac_org.
        /// </summary>
        public void LoadData(String fname, bool load_model)
        {
            BinaryReader sr;
            int pom;
            int pdef = -1;
            List<AnimationInfo> ai = new List<AnimationInfo>();
            List<AnimationInfo> spt = new List<AnimationInfo>();
            if (File.Exists(fname))
            {
                using (sr = new BinaryReader(new FileStream(fname, FileMode.Open, FileAccess.Read)))
                {
                    pers.name = sr.ReadString();
                    // These discarded reads advance the stream past fields this actor does not
                    // keep.
                    sr.ReadString();
                    sr.ReadString();
                    sr.ReadString();
                    sr.ReadString();
                    sr.ReadString();

                    pers.notes = sr.ReadString();
                    pers.gender = sr.ReadInt32();

                    type = sr.ReadInt32();              

                    pdef = sr.ReadInt32();// bc_pdef
                    draw_last = sr.ReadBoolean();
                    inv_img = sr.ReadString();

                    pom = sr.ReadInt32();
                    dat.Clear();
                    for (int i = 0; i < pom; i++)
                        dat.Add(new DatInfo(sr.ReadInt32(), sr.ReadInt32()));

                    pers.body_type = sr.ReadInt32();
                    //variants

                    pom = sr.ReadInt32();
                    va.Clear();

                    for(int i = 0;i<pom;i++)
                    {
                        va.Add(new Variant());
                        va[i].Load(sr);
                    }
                    //animations

                    pom = sr.ReadInt32();
                    spt.Clear();
                    for (int i = 0; i < pom; i++)
                        spt.Add(new AnimationInfo(sr));

                    // Two more animation lists are read through ai only to advance the stream; ai
                    // is cleared at the end and only spt is used later.
                    pom = sr.ReadInt32();

                    ai.Clear();
                    for (int i = 0; i < pom; i++)
                        ai.Add(new AnimationInfo(sr));

                    pom = sr.ReadInt32();

                    ai.Clear();
                    for (int i = 0; i < pom; i++)
                        ai.Add(new AnimationInfo(sr));

                    aai.LoadData(sr);

                    pom = sr.ReadInt32();
                    pers.af.Clear();
                    for (int i = 0; i < pom; i++)
                    {
                        pers.af.Add(new ActorFlag());
                        pers.af[i].Load(sr);
                    }

                     // posledna z veci ktore boli na zaciatku
                    pom = sr.ReadInt32();             
                    sic_ind.Clear();
                    scat_ind.Clear();
                    for (int i = 0; i < pom; i++)
                    {
                        // Each entry is a pair of ints, so pom counts pairs.
                        sic_ind.Add(sr.ReadInt32());//basic reading of credits file, better but can not be null then
                        scat_ind.Add(sr.ReadInt32());
                    }


                    //basic talent system loader
                    pom = sr.ReadInt32();         
                    // After loading, a talent is disabled when prob is below a roll of 0 to 99;
                    // prob 30 survives rolls 0 to 30, a 31% chance. A talent whose exclusive index
                    // points at an earlier talent that is still enabled is then disabled as well;
                    // an exclusive index that points at a later talent has no effect.
                    talent.Clear();
                    for(int i = 0;i<pom;i++)
                    {
                        talent.Add(new TalentInfo());
                        talent[i].Load(sr);
                    }

                    //first disable all based on probability
                    for (int i = 0; i < talent.Count; i++)
                        if (talent[i].prob < ra1.Next(100))
                            talent[i].disabled = true;

                    //step 2 - find random excluded talents
                    for (int i = 1; i < talent.Count; i++)
                        for (int j = 0; j < i; j++)
                            if (!talent[i].disabled && !talent[j].disabled && talent[i].exclusive == j) talent[i].disabled = true;

                    pom = sr.ReadInt32();

                    topic.Clear();
                    for (int i = 0; i < pom; i++)
                    {
                        topic.Add(new TopicInfo());
                        topic[i].Load(sr);
                    }
                       
                    sr.ReadInt32();

                    // cai's duel settings are copied into dval at the end of this method.
                    cai.Load(sr);
                    sr.ReadInt32();
                    sr.ReadString();
                    sr.ReadString();
                    sr.ReadString();
                    sr.ReadBoolean();
                    sr.ReadInt32();
                    sr.ReadInt32();
                    sr.ReadInt32();
                    sr.ReadString();
                    sr.ReadBoolean();
     
                    pom = sr.ReadInt32();
                    aai.start_script.Clear();
                    for (int i = 0; i < pom; i++)
                    {
                        aai.start_script.Add(new ScriptInfo());
                        aai.start_script[i].Load(sr);
                    }
                            
                    pom = sr.ReadInt32();
                    pers.si.Clear();
                    for (int i = 0; i < pom; i++)
                    {
                        pers.si.Add(new StatInfo(sr));
                    }
                    sr.ReadInt32(); 
                    sr.ReadInt32(); 
                    sr.ReadInt32();
                    sr.ReadInt32(); 
                    sr.ReadInt32(); 
                    sr.ReadInt32();

                    sr.ReadBoolean();
                    sr.ReadBoolean();
                    sr.ReadBoolean();
                    sr.ReadString();
                    sr.ReadString();
                    sr.ReadString();
                    //coppying a variant
                    pers.relation = va[variant].relation;
                    // variant must already be a valid index into the va list just loaded.
                    pers.com_title = va[variant].com_title;
                    pers.descr = va[variant].descr;
                    clone_nmr = va[variant].copies_nmr;               
                    // A copy count of 0 means not a clone, and above 0 makes the actor its own
                    // clone origin; a negative count leaves clone_of unchanged.
                    if (clone_nmr == 0) clone_of = -1;
                    if (clone_nmr > 0) clone_of = index;
                    clone_org = clone_of;
                }
            }
            // bc_pdef is only taken for scene and placement objects; with no file read, pdef is
            // still -1.
            if (type == (int)SystemPartType.SCN_OBJ)
                bc_pdef = pdef;

            if (type == (int)SystemPartType.PLCMT_OBJ)
                bc_pdef = pdef;

            if (type == (int)SystemPartType.NPC)
            {
                if (File.Exists(scn.auniv.dir + "models\\" + va[variant].model_file))//PATH
                {
                    mod.from3DFile(device, scn.auniv.dir, "models\\" + va[variant].model_file, 1.0f, index, load_model);
                    mod_ok = true;
                }
                else mod_ok = false;

                // spot_id_txt keeps the model file name and is written at the end of SaveProgress.
                spot_id_txt = va[variant].model_file;
                spot2.Clear();
                for (int i = 0; i < spt.Count; i++)
                {
                    spot2.Add(new Spot2Info());
                    // Each spot gets its own random seed from ra1.Next(100000).
                    spot2[i].Load(scn.auniv.dir + "anims\\" + spt[i].file, ra1.Next(100000));//PATH
                    spot2[i].anim_type = spt[i].type;
                    // Only slots present in both lists are copied, so the smaller of the two
                    // counts wins.
                    for (int j = 0; j < spt[i].actor.Count; j++)
                        if (j < spot2[i].actor.Count)
                        {
                            spot2[i].actor[j].ac_ind = spt[i].actor[j].ac_ind;
                            spot2[i].actor[j].ac_org = spt[i].actor[j].ac_ind;
                            // Loaded defaults are not changed, so SaveProgress writes -1 for them.
                            spot2[i].actor[j].changed = false;
                            spot2[i].actor[j].file = spt[i].actor[j].file;
                        }
                }

                if (load_model)
                    if (spot2.Count > 0)
                    {
                        // This assumes the first spot has at least one actor slot.
                        mod.null_anim = spot2[0].actor[0].anim;
                        mod.anim = mod.null_anim;
                    }
            }

            ai.Clear();
            spt.Clear();

            dval.eq_cat = cai.duel_eq_cat;
            dval.combat_stat = cai.duel_comb_stat;
        }

        /// <summary>
        /// For each schedule, sets rtype from the spot of its first animation: 0 by default, 2 if
        /// any slot is -2, and 1 if a slot holds another actor or repeats this actor after its
        /// first slot. -2 always wins: slots [5, -2] end as 2. Slots [index, 5] give 1, and [index,
        /// index] gives 1 on the second slot.
        /// </summary>
        public void SolveRType()//should only be requested before any animation phase, not sure its working properly but seems ok
        {
            if (type == (int)SystemPartType.NPC)
            {
                int ind;
                bool first;
                for (int i = 0; i < aai.sch.Count; i++)
                {
                    first = false;
                    aai.sch[i].rtype = 0;
                    if (aai.sch[i].anim.Count > 0)
                    {
                        for (int j = 0; j < spot2[aai.sch[i].anim[0].index].actor.Count; j++)
                        {//if ac so same clone, just fix it
                            // A slot held by another clone of the same origin is rewritten to this
                            // actor.
                            if (spot2[aai.sch[i].anim[0].index].actor[j].ac_ind >= 0 && clone_org != -1 && ac[spot2[aai.sch[i].anim[0].index].actor[j].ac_ind].clone_org == clone_org)
                                spot2[aai.sch[i].anim[0].index].actor[j].ac_ind = index;

                            ind = spot2[aai.sch[i].anim[0].index].actor[j].ac_ind;
                            if (ind == -2) aai.sch[i].rtype = 2;//empty                            
                            if (ind >= 0 && (ind != index || first) && aai.sch[i].rtype == 0) aai.sch[i].rtype = 1;//to prevent empty before full
                            if (ind == index) first = true;//not first partner, so empty 
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes six identity values followed by two zero fill ints.
        /// </summary>
        public void SaveID(BinaryWriter w)
        {
            w.Write(index);
            w.Write(type);
            w.Write(clone_of);
            w.Write(bc_pdef);
            w.Write(clone_org);
            w.Write(variant);
            w.Write(0);//fill
            w.Write(0);
        }

        /// <summary>
        /// Writes runtime state in a fixed order, with each list written as its count followed by
        /// its entries. Optional indices such as fix_cit, reset_cit, bc_variation and override_ms
        /// are written plus one, so -1 is stored as 0. Talents save only their hidden and disabled
        /// flags, so the random disabling from LoadData carries over.
        /// </summary>
        public void SaveProgress(BinaryWriter w) // save index is at begining = check for number of actors
        {
            //references to person and model
            pers.SaveProgress(w);   
            //variant savings
            amc.SaveProgress(w);//there was a VERY tricky bug, position stored as normalized vector in older versions
            w.Write(index); //to make it iteratable needed - not working somehow (error in ac order generally?)
            w.Write(active);
            w.Write(highlight);
            w.Write(in_map);

            w.Write(cit_ind);

            w.Write(aspot.timer);

            w.Write(following_p);
            w.Write(newday_sch);

            w.Write(asch);
            w.Write(aconv);
            w.Write(fix_cit+1);//always >=0
            w.Write(spot_act);
            w.Write(sync_to);
            w.Write(occupied);

            w.Write(cust_free);
            w.Write(after_job);
            w.Write(reset_cit+1);// -1 no reset
            w.Write(force_hidden);

            w.Write(def_stand);
            w.Write(def_walk);
            w.Write(bc_ind_sel);//probably no need for it since this is used for random BC_def property

            w.Write(bc_ind.Count);
            for (int i = 0; i < bc_ind.Count; i++)
                w.Write(bc_ind[i]);

            w.Write(inv.Count);
            for (int i = 0; i < inv.Count; i++)
                inv[i].SaveProgress(w);

            w.Write(bc_variation+1); //still needed?            
            w.Write(variant);
            w.Write(before_ins_sch);
            //expiratins?
            w.Write(clone_rank);
            w.Write(expiration);
            w.Write(false);//all original controls turned off 
            w.Write(false);//now done by aic   
            w.Write(false);//which are downloaded only from south-shore
            w.Write(false);
            w.Write(false);
            w.Write(false);

            w.Write(dsch.Count);
            for (int i = 0; i < dsch.Count; i++)
                dsch[i].Save(w);

            w.Write(adsch.Count);
            for (int i = 0; i < adsch.Count; i++)
                adsch[i].Save(w);

            w.Write(spot2.Count);
            for (int i = 0; i < spot2.Count; i++)
            {
                w.Write(spot2[i].act_sd);
                w.Write(spot2[i].fname);
                w.Write(spot2[i].actor.Count);
                // Only slots marked changed keep their actor index; the rest are written as -1.
                for (int j = 0; j < spot2[i].actor.Count; j++)
                    if (spot2[i].actor[j].changed)
                        w.Write(spot2[i].actor[j].ac_ind);
                    else w.Write(-1);
            }

            w.Write(fm.Count);
            for (int i = 0; i < fm.Count; i++)
                fm[i].Save(w);

            // Without a model, a fixed sequence of zeros, an empty string and false is written in
            // place of the modifier data.
            if (mod != null)
            {
                w.Write(mod.ms.Count);
                for (int j = 0; j < mod.ms.Count; j++)
                    mod.ms[j].SaveProgress(w);//will result in null

                mod.temp_ms.SaveProgress(w);//c
                mod.bgen.SaveProgress(w);//h
            }
            else
            {
                w.Write(0);
                w.Write("");
                w.Write(0);
                w.Write(0);
                w.Write(0);
                w.Write(0);
                w.Write(false);
                w.Write(0);
                w.Write(0);
                w.Write(0);
                w.Write(0);
                w.Write(0);
                w.Write(0);
            }

            // Act_Sch is only read when a schedule is active; otherwise -1 is written.
            if (asch != -1) w.Write(Act_Sch.comp);
            else w.Write(-1);

            aai.SaveProgress(w,type);
            cai.SaveProgress(w);
            dval.SaveProgress(w);

            w.Write(slot.Count);

            for (int i = 0; i < slot.Count; i++)
                slot[i].SaveProgress(w);

            w.Write(anim_ac);
            w.Write(anim_ind);
            w.Write(last_sch);

            if (mod != null)
                w.Write(mod.override_ms + 1); //else fict var
            else w.Write(0);

            w.Write(talent.Count);

            for (int i = 0; i < talent.Count; i++)
            {
                w.Write(talent[i].hidden);
                w.Write(talent[i].disabled);
            }

            w.Write(topic.Count);

            for (int i = 0; i < topic.Count; i++)
                topic[i].SaveProgress(w);
            //==========
            w.Write(0);//fill
            w.Write(0);
            //==========

            w.Write(spot_id_txt);
            // Two empty strings and three false flags close the record after spot_id_txt.
            w.Write("");
            w.Write("");

            w.Write(false);//disabled
            w.Write(false);//disabled
            w.Write(false);//disabled
        }

        /// <summary>
        /// Only NPCs write animation state here; other types write nothing.
        /// </summary>
        public void SaveAnimsProgress(BinaryWriter w)
        {
            if (type == (int)SystemPartType.NPC)
                Act_Anim.Save(w);
        }
    }
}
