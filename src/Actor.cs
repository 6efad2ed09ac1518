/*
 * Moves one actor across a map of rooms joined by circular doors, and seats it on map components
 * held in so.bc. A caller picks a component with SelectTargetComponent or a point with SetTarget.
 * SetTarget turns the final goal fin_targ into a nearby step goal mov_targ, using FindPath for the
 * door sequence. Each frame Move walks toward mov_targ and, once it is reached, calls SetTarget
 * again for the next step until fin_targ is reached. Components are reserved through their ac_res
 * and ac_pers fields, and comp_act and comp_target hold -1 when no component is involved.
 */
using System;
using System.Collections.Generic;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Windows.Forms;
using System.CodeDom.Compiler;
using System.IO;   



namespace RPGView
{
    public partial class ActorMoveControl
    {


        public Vector3 mov_targ;   //  one step targer 
        public Vector3 fin_targ;  //  final target for pathfinding 

        /// <summary>
        /// Current position. GetMapHeight keeps Z on the terrain, while DistToTarget and NearTarget
        /// measure only X and Y.
        /// </summary>
        public Vector3 Trans;
        public Vector3 Rot;
        public Vector3 OldRot;
        public float max_speed;
        /// <summary>
        /// Distance covered per Walk call. It is split into X and Y along the heading, so a
        /// diagonal step has the same length.
        /// </summary>
        public float speed = 0.12f;
        public float def_speed = 0.12f;
        public bool moving = false;

        public int dir_swap;
        public int ac_ind;        // kind of ro record - used in multiple map code

        public float req_dist = 0.5f;  // distance when move accomplished  (recomended  5.0f * def_speed  - fine for framerate 65)
        /// <summary>
        /// Side of the square sur grid. Walk treats cell sur_size/2 (10 for 20) as the actor's own
        /// cell.
        /// </summary>
        public int sur_size = 20;

        public StaticObjects so = new StaticObjects();
        /// <summary>
        /// Obstacle grid around the actor, allocated only by the parameterised constructor. Walk
        /// reads it when obstacle checks are on.
        /// </summary>
        public SurroundInfo[][] sur;
        public double bp_sampling;
        /// <summary>
        /// Door indices leading from the actor's room to the goal room, filled by FindPath.
        /// </summary>
        public List<int> path = new List<int>();

      
        public int comp_target;  // bc. detination
        public int comp_act;   // baricade component actually in 
        /// <summary>
        /// While this is not -1, Move does not advance to the next step goal by itself.
        /// </summary>
        public int ac_targ;    // ChangeTarget();

        /// <summary>
        /// Set by Walk when the next cell is an obstacle. NearTarget then accepts a goal three
        /// times farther away.
        /// </summary>
        public bool stucked = false;
        public Vector3 follow_pos;
        public Vector3 follow_offset;

        public string name;

        private Vector3 vpom;

        /// <summary>
        /// Components this actor has claimed in selection mode 1, each stored with its map index so
        /// the choice can be reused.
        /// </summary>
        public List<PersonBC> pbc = new List<PersonBC>();

        /// <summary>
        /// Random source for selection modes 4 and 5.
        /// </summary>
        public Random ra1 = new Random();

        public ActorMoveControl()
        {
        }

        /// <summary>
        /// Builds the sur_size by sur_size obstacle grid and starts with no component and no target
        /// actor (-1).
        /// </summary>
        public ActorMoveControl(double bp_sampling, string name, int ac_ind)
        {
            sur = new SurroundInfo[sur_size][];
            for (int a = 0; a < sur_size; a++) sur[a] = new SurroundInfo[sur_size];
            for (int a = 0; a < sur_size; a++)
            {
                for (int b = 0; b < sur_size; b++)
                {
                    sur[a][b] = new SurroundInfo();
                }
            }
            this.bp_sampling = bp_sampling;
            this.dir_swap = 0;
            this.comp_act = -1;
            this.comp_target = -1;
            this.ac_targ = -1;
            this.name = name;
            this.ac_ind = ac_ind;
        }


 

        /// <summary>
        /// Per-frame update. A pending component change is applied only while the actor stands
        /// still: the actor is put on the old component's first access point, its own reservation
        /// there is released, and it heads for the new component's nearest access point. It then
        /// steps toward mov_targ if that is farther than req_dist, and updates follow_pos from the
        /// leader's pose.
        /// </summary>
        public void Move(bool check_obstacles, Vector3 ptrans, Vector3 prot)
        {


            if (comp_target != -1)  // component change 
            {
                if (comp_target != comp_act)
                {
                    if (!this.moving)
                    {
                        if ((comp_act != -1) && (comp_act < so.bc.Count))
                        {
                            Trans = so.bc[comp_act].acc_point[0];
                            if (so.bc[comp_act].ac_res == ac_ind) so.bc[comp_act].ac_res = -1;
                        }
                        SetTargetAccessP(comp_target);
                        // Clearing comp_act marks the actor as outside any component while it
                        // walks to comp_target; its own reservation of the one it left is freed.
                        comp_act = -1;
                    }
                }
            }


            // moving is recomputed every frame, so it is true only on frames where a step was
            // taken.
            moving = false;
            if (this.DistToTarget() > req_dist)
            {
                moving = true;
                this.Walk(check_obstacles);
                this.GetMapHeight();
            }
            // The step goal has been reached but the final goal is still farther away, so
            // SetTarget recomputes the next step goal, such as the next door on the path.
            if ((ac_targ == -1) && (this.DistToTarget() <= req_dist) && ((mov_targ - fin_targ).Length() > req_dist))
            {
                SetTarget(fin_targ);
            }
            SetFollowPos(ptrans, prot, false);
        }
    


        /// <summary>
        /// Snaps Z to the terrain height at the current X and Y.
        /// </summary>
        public void GetMapHeight()
        {
            Trans = new Vector3(Trans.X, Trans.Y, so.GetMapHeight(Trans));
        }

 
        /// <summary>
        /// Rotates follow_offset about Z by the leader's heading and adds the leader's position.
        /// With offset (2,0,0) and prot.Z = π/2, the follow point is ptrans + (0,2,0). With
        /// transport set, the actor is placed there at once and routed from there.
        /// </summary>
        public void SetFollowPos(Vector3 ptrans, Vector3 prot, bool transport)
        {
            vpom = follow_offset;
            vpom.TransformCoordinate(Matrix.RotationZ(prot.Z));
            follow_pos = ptrans + vpom;
            if (transport)
            {
                SetPosition(follow_pos, 6);
                SetTarget(follow_pos);
            }
        }



        /// <summary>
        /// True only while the actor stands still within req_dist of one of the target component's
        /// access points (measured from its XY) or of the component's own position.
        /// </summary>
        public bool NearTargetComponent()
        {
            bool ret = false;
            if ((comp_target != -1) && (comp_target < so.bc.Count))
            {
                for (int a = 0; a < so.bc[comp_target].acc_point.Count; a++) if ((!moving) && ((this.TransXY - so.bc[comp_target].acc_point[a]).Length() < req_dist)) ret = true;
                if ((!moving) && ((this.Trans - so.bc[comp_target].trans).Length() < req_dist)) ret = true;
            }
            return ret;
        }





        /// <summary>
        /// Compares the XY distance to the final goal with req_dist * dist_multiplier. With
        /// req_dist 0.5 and a multiplier of 2 the limit is 1.0. It widens to 3.0 when the actor is
        /// stuck and in the same room as the goal, and being outside any room (-1 for both) also
        /// counts as the same room.
        /// </summary>
        public bool NearTarget(float dist_multiplier)
        {
            bool ret = false;

            float dmm = (this.TransXY - this.Fin_targXY).Length();
            if (dmm < req_dist * dist_multiplier) ret = true;

            if ((dmm < req_dist * dist_multiplier * 3) && this.stucked && (InRoom() == InRoom(fin_targ))) ret = true;
            return ret;
        }




        /// <summary>
        /// Chooses a visible component whose pdef1 equals id, with id 0 treated as -1, according to
        /// specify. Mode 0 takes the nearest. Mode 1 takes one remembered in pbc, else a new one
        /// not claimed by another person. Mode 2 takes forced_comp, mode 3 the nearest other than
        /// the current one, mode 4 a random one not reserved by others (or any if none are free),
        /// and mode 5 the ticket_order-th match. The result becomes comp_target and is reserved.
        /// With no match, both component indices are reset to -1.
        /// </summary>
        public void SelectTargetComponent(int id, //  pdef1
                                          int specify,  // 1 next, 0 id, 2 cc, 3 next comp also 
                                          int actor_id, // to claim by id
                                          int forced_comp, // signed specify=2
                                          bool move_to_bc,   // if in map move instantly to target 
                                          bool in_map,
                                          int ticket_order
                                          )
        {
            int at = -1;
            float dtarg = 100000;

            if (id == 0) id = -1;

            if (specify == 0)
            {
                for (int b = 0; b < so.bc.Count; b++)
                {
                    if ((so.bc[b].pdef1 == id) && so.bc[b].visible && ((so.bc[b].trans - Trans).Length() < dtarg))
                    {
                        at = b;
                        dtarg = (so.bc[b].trans - Trans).Length();
                    }
                }
            }
            if (specify == 1)
            {
                for (int a = 0; a < pbc.Count; a++)
                {
                    // A remembered claim is reused only if the component at that index still has
                    // the same pdef1 and is visible. The last matching entry wins.
                    if ((pbc[a].pdef1 == id) && (pbc[a].bc_ind < so.bc.Count) && (so.bc[pbc[a].bc_ind].pdef1 == id) &&
                        (so.bc[pbc[a].bc_ind].visible)) at = pbc[a].bc_ind;
                }
                if (at == -1)
                {
                    bci.Clear();
                    for (int b = 0; b < so.bc.Count; b++)
                    {
                        // Candidates are components not claimed by another person, that is,
                        // ac_pers is -1 or actor_id.
                        if ((so.bc[b].pdef1 == id) && so.bc[b].visible && ((so.bc[b].ac_pers == -1) || (so.bc[b].ac_pers == actor_id))) bci.Add(b);
                    }
                    for (int a = 0; a < bci.Count; a++)
                    {
                        for (int b = 0; b < this.pbc.Count; b++)
                        {
                            // Prefers a candidate in the same room as any earlier claim on this
                            // map. The last such pair wins.
                            if ((pbc[b].map_ind == so.map_ind) && (InRoom(so.bc[bci[a]].trans) == InRoom(pbc[b].trans))) at = bci[a];
                        }
                    }
                    if (at == -1)
                    {
                        for (int a = 0; a < bci.Count; a++)
                        {
                            for (int b = 0; b < this.pbc.Count; b++)
                            {
                                // Otherwise takes the candidate nearest to any earlier claim on
                                // this map.
                                if ((pbc[b].map_ind == so.map_ind) && ((so.bc[bci[a]].trans - pbc[b].trans).Length() < dtarg))
                                {
                                    at = bci[a];
                                    dtarg = (so.bc[bci[a]].trans - pbc[b].trans).Length();
                                }
                            }
                        }
                    }
                    if ((at == -1) & in_map)   // actor in map, destination bc in the same room
                    {
                        for (int a = 0; a < bci.Count; a++)
                        {
                            if (InRoom(so.bc[bci[a]].trans) == InRoom(Trans)) at = bci[a];
                        }
                    }
                    // As a last resort, takes the first candidate in index order.
                    if ((at == -1) && (bci.Count > 0)) at = bci[0];

                    if (at != -1)
                    {
                        // Records the claim with its map index and marks the component as claimed
                        // by actor_id, so mode 1 finds the same component next time.
                        this.pbc.Add(new PersonBC());
                        pbc[pbc.Count - 1].bc_ind = at;
                        pbc[pbc.Count - 1].pdef1 = id;
                        pbc[pbc.Count - 1].trans = so.bc[at].trans;
                        pbc[pbc.Count - 1].map_ind = so.map_ind;
                        so.bc[at].ac_pers = actor_id;
                    }

                }
            }
            if (specify == 2) at = forced_comp;
            if (specify == 3)
            {
                for (int b = 0; b < so.bc.Count; b++)
                {
                    if ((so.bc[b].pdef1 == id) && so.bc[b].visible && ((so.bc[b].trans - Trans).Length() < dtarg) && (b != comp_act))
                    {
                        at = b;
                        dtarg = (so.bc[b].trans - Trans).Length();
                    }
                }
            }
            if (specify == 4)
            {

                bci.Clear();
                for (int b = 0; b < so.bc.Count; b++)
                {
                    // Skips components reserved by another actor, unless every match is reserved,
                    // in which case the fallback below uses them all.
                    if ((so.bc[b].pdef1 == id) && so.bc[b].visible && ((so.bc[b].ac_res == -1) || (so.bc[b].ac_res == actor_id))) bci.Add(b);
                }
                if (bci.Count == 0)
                {
                    for (int b = 0; b < so.bc.Count; b++)
                    {
                        if ((so.bc[b].pdef1 == id) && so.bc[b].visible) bci.Add(b);
                    }
                }

                if (bci.Count > 0) at = bci[ra1.Next(bci.Count)];

                bci.Clear();
            }
            if (specify == 5)
            {
                bci.Clear();
                for (int b = 0; b < so.bc.Count; b++)
                {
                    if ((so.bc[b].pdef1 == id) && so.bc[b].visible) bci.Add(b);
                }
                // ticket_order counts matching components in index order, so 1 picks the second
                // match. Negative or out-of-range values fall back to a random match.
                if ((ticket_order > -1) && (ticket_order < bci.Count)) at = bci[ticket_order];
                else if (bci.Count > 0) at = bci[ra1.Next(bci.Count)];
                bci.Clear();
            }

            if (at != -1)
            {
                comp_target = at;
                so.bc[at].ac_res = actor_id;
                // Walks only when asked to and inside the map, and not when the actor already sits
                // in that component.
                if ((comp_act != at) & (move_to_bc) & in_map) SetTargetAccessP(at);
                // Outside the map the actor is placed on the component immediately. The
                // reservation is then rewritten with the field ac_ind when that is not negative.
                if (!in_map) EnterComponent(ac_ind);
            }
            else
            {
                comp_target = -1;
                comp_act = -1;
            }
        }

        /// <summary>
        /// Scratch list of candidate component indices shared by modes 1, 4 and 5. Each mode clears
        /// it before filling it.
        /// </summary>
        List<int> bci = new List<int>();



        /// <summary>
        /// Places the actor on comp_target at the component's XY with terrain height, or at the
        /// component's full position when that lies below the terrain. Rotation is copied from the
        /// component, and the previous rotation is kept in OldRot. Both targets are set to the new
        /// position and the path is cleared, so Move does not walk off. A non-negative argument is
        /// stored as the reservation.
        /// </summary>
        public void EnterComponent(int ac_ind)  // actor is abpve baricade's transformation
        {
            if ((comp_target > -1) && (comp_target < so.bc.Count))
            {
                Trans = new Vector3(so.bc[comp_target].trans.X, so.bc[comp_target].trans.Y, 0.0f);
                GetMapHeight();
                if (so.bc[comp_target].trans.Z < Trans.Z) Trans = so.bc[comp_target].trans;
                OldRot = Rot;
                Rot = so.bc[comp_target].rot;
                if (ac_ind >= 0) so.bc[comp_target].ac_res = ac_ind;
                
                comp_act = comp_target;
                fin_targ = Trans;
                mov_targ = Trans;
                path.Clear();
                moving = false;
            }
        }

        /// <summary>
        /// Leaves the current component without stepping away. It then enters the first component
        /// in index order whose pdef1 matches, whether visible or not. Nothing is entered if none
        /// matches.
        /// </summary>
        public void JumpToBC(int pdef1, int ac_ind)
        {
            int targ = -1;
            if (comp_act != -1) ExitComponent(false, 12);
            for (int a = 0; a < so.bc.Count; a++)
            {
                if ((so.bc[a].pdef1 == pdef1) && (targ == -1)) targ = a;
            }
            if (targ != -1)
            {
                comp_target = targ;
                EnterComponent(ac_ind);
            }
        }

        public void EnterComponent(int ctarg, int src)  // actor is abpve baricade's transformation
        {
            comp_target = ctarg;
            // The src argument is unused; the component is reserved for this actor (field ac_ind).
            EnterComponent(ac_ind);
        }


        /// <summary>
        /// Puts the actor on the first access point. With move_further it is pushed 3 units farther
        /// from the component: a component at (0,0,0) with access point (2,0,0) gives (5,0,0). The
        /// reservation is cleared whichever actor held it, and the component indices and targets
        /// are reset. Does nothing when the actor is in no component.
        /// </summary>
        public void ExitComponent(bool move_further, int src)   // actor knows that BC is where he's in
        {
            if (comp_act != -1)
            {
                if ((comp_act < so.bc.Count))
                {
                    Trans = so.bc[comp_act].acc_point[0];
                    if (move_further && (so.bc[comp_act].acc_point[0] != so.bc[comp_act].trans))
                        Trans += (so.bc[comp_act].acc_point[0] - so.bc[comp_act].trans) * (3f / (so.bc[comp_act].acc_point[0] - so.bc[comp_act].trans).Length());
                    GetMapHeight();

                    so.bc[comp_act].ac_res = -1;
                }
                comp_act = -1;
                comp_target = -1;
                fin_targ = Trans;
                mov_targ = Trans;
            }
        }

        /// <summary>
        /// Routes to the access point nearest the actor, skipping points equal to the component's
        /// own position. If every point equals it, the first point is used. Out-of-range indices do
        /// nothing.
        /// </summary>
        public void SetTargetAccessP(int bc_ind)
        {
            float dist = 10000;
            int ind = -1;
            if ((bc_ind > -1) && (bc_ind < so.bc.Count))
            {
                for (int a = 0; a < so.bc[bc_ind].acc_point.Count; a++)
                {
                    if ((so.bc[bc_ind].acc_point[a] != so.bc[bc_ind].trans) && ((so.bc[bc_ind].acc_point[a] - Trans).Length() < dist))
                    {
                        dist = (so.bc[bc_ind].acc_point[a] - Trans).Length();
                         ind = a;
                    }
                }
                if (ind == -1) ind = 0;
                SetTarget(so.bc[bc_ind].acc_point[ind]);
            }
        }

        /// <summary>
        /// Stores tar as the final goal and sets mov_targ to the next step. Within the same room
        /// that step is the goal itself; otherwise it is a point near a door circle on the FindPath
        /// route. The goal room is found with InRoom, then InExtendedRoom. If the goal is in
        /// neither, the actor stops and a message is written to a log file, replacing its contents.
        /// A locked room on the way also stops the actor, by setting both targets to the current
        /// position.
        /// </summary>
        public void SetTarget(Vector3 tar)
        {
            int ae = -1;
            int be = -1;
            fin_targ = tar;

            // from point to point 
            int da = InDoor(Trans);
            ae = InRoom(Trans) ;
            if (ae == -1) ae = InExtendedRoom(Trans);

            be = InRoom(fin_targ);
            if (be == -1) be = InExtendedRoom(fin_targ);

            float dmin = 100000;

            // Outside every room, the start falls back to the room whose middle is nearest.
            if (ae == -1)
            {
                for (int a = 0; a < so.room.Count; a++) if ((Trans - so.room[a].middle).Length() < dmin) 
                {
                    ae = a;
                    dmin = (Trans - so.room[a].middle).Length();
                }
            }


            if (be != -1)
            {
                if ((ae == be) || (ae == -1)) mov_targ = fin_targ;
                else
                {
                    FindPath();
                    Vector3 vpom = new Vector3();
                    // Outside any door, the actor aims inside the first door's circle, r - 2 from
                    // its centre on the actor's side. A door at (10,0) with r = 3 and the actor at
                    // (0,0) gives (9,0).
                    if (da == -1 && path.Count > 0)
                    {
                        vpom = Trans - so.door[path[0]].pos;
                        vpom.Normalize();
                        vpom *= so.door[path[0]].r - 2.0f;
                        mov_targ = so.door[path[0]].pos + vpom;
                    }
                    // Inside a door that does not open into the goal room, the actor steps just
                    // outside the circle (r + 1) toward the next door, or toward the middle of the
                    // room the two doors share.
                    if ((da != -1) && (!so.door[da].con.Contains(be)) && path.Count > 0)        // from door 2 room
                    {
                        int chang;
                        chang = -1;
                        // Heads for path[0] when that is not the current door, and otherwise for
                        // path[1].
                        if (da != path[0]) vpom = so.door[path[0]].pos;
                        else if (path.Count > 1)
                        {
                            vpom = so.door[path[1]].pos;
                            for (int t = 0; t < so.door[path[1]].con.Count; t++) if (so.door[da].con.Contains(so.door[path[1]].con[t])) chang = so.door[path[1]].con[t];
                            if (chang != -1) vpom = so.room[chang].middle;
                        }

                        float fi = (float)Math.Atan2(vpom.Y - so.door[da].pos.Y, vpom.X - so.door[da].pos.X);
                        vpom = new Vector3((float)Math.Cos(fi), (float)Math.Sin(fi), 0.0f);
                        vpom *= (so.door[da].r + 1.0f);
                        mov_targ = so.door[da].pos + vpom;
                        if ((chang != -1) && (so.rm.CheckLocked(so.map_ind, chang)))
                        {
                            mov_targ = Trans;
                            fin_targ = Trans;
                        }
                    }
                    // Inside a door that opens into the goal room, the actor goes straight to the
                    // goal if it lies within the circle. Otherwise it goes to r + 1 from the door
                    // centre, in the direction of the goal as seen from the actor.
                    if ((da != -1) && (so.door[da].con.Contains(be)))   // in door to room UNLOK
                    {
                        if ((be != -1) && (so.rm.CheckLocked(so.map_ind, be)))
                        {
                            mov_targ = Trans;
                            fin_targ = Trans;
                        }
                        else if ((fin_targ - so.door[da].pos).Length() <= so.door[da].r)
                        {
                            mov_targ = fin_targ;
                        }
                        else
                        {
                            float fi = (float)Math.Atan2(fin_targ.Y - Trans.Y, fin_targ.X - Trans.X);
                            if (fi < 0.0f) fi += (float)(2 * Math.PI);
                            vpom = new Vector3((float)Math.Cos(fi), (float)Math.Sin(fi), 0.0f);
                            vpom *= (so.door[da].r + 1.0f);
                            mov_targ = so.door[da].pos + vpom;
                        }
                    }
                }

            }
            else
            {
                fin_targ = Trans;
                mov_targ = Trans;
                using (StreamWriter sw = File.CreateText("files\\log.txt"))
                {
                    sw.WriteLine(@"Target location out of defined area.");
                }
            }
        }




        public int InRoom()
        {
            return InRoom(Trans);
        }

        /// <summary>
        /// Index of the room containing pos, or -1 if none does. With overlapping rooms the highest
        /// index wins.
        /// </summary>
        public int InRoom(Vector3 pos)
        {
            int ret = -1;
            for (int a = 0; a < so.room.Count; a++) if (so.room[a].InRoom(pos)) ret = a;
            return ret;
        }

        /// <summary>
        /// Same as InRoom but tests each room's extended area.
        /// </summary>
        public int InExtendedRoom(Vector3 pos)
        {
            int ret = -1;
            for (int a = 0; a < so.room.Count; a++) if (so.room[a].InExtRoom(pos)) ret = a;
            return ret;
        }


        /// <summary>
        /// Index of the door whose circle (distance ≤ r) contains pos, or -1 if none does. The
        /// highest index wins if circles overlap.
        /// </summary>
        public int InDoor(Vector3 pos)
        {
            int ret = -1;
            for (int a = 0; a < so.door.Count; a++) if ((pos - so.door[a].pos).Length() <= so.door[a].r) ret = a;
            return ret;
        }

        /// <summary>
        /// Teleports the actor and cancels any pending movement by setting both targets to the new
        /// position. src is not read.
        /// </summary>
        public void SetPosition(Vector3 trans, int src)
        {
            Trans = trans;
            mov_targ = trans;
            fin_targ = trans;
        }

        public Vector3 TransXY
        {
            get
            {
                return new Vector3(Trans.X, Trans.Y, 0.0f);
            }
        }

        public Vector3 Fin_targXY
        {
            get
            {
                return new Vector3(fin_targ.X, fin_targ.Y, 0.0f);
            }
        }

        public List<FollowPosition> fp = new List<FollowPosition>();

        /// <summary>
        /// World position of follower slot ind. An index out of range gives the origin.
        /// </summary>
        public Vector3 GetFollowPos(int ind, int source)
        {
            if ((ind > -1) && (ind < fp.Count)) return this.Trans + fp[ind].Pos(); else return new Vector3(0, 0, 0);
        }

        /// <summary>
        /// Adds a follower slot at distance dist. The angle is turned away from existing slots that
        /// are within 4 units in distance and π/4.5 (40°) in angle. Offsets are tried in the order
        /// π/3, -π/3, 2π/3, -2π/3, π and so on, for at most 20 tries, after which the last offset
        /// is used even if still blocked. Returns the new slot's index in fp.
        /// </summary>
        public int GetFreeFP(int index, float dist, float angle)
        {
            float angle_min = (float)(Math.PI / 3.0f);
            float add_angle = 0.0f;
            bool blocked = true;
            int iter = 0;

            while (blocked && iter < 20)
            {
                blocked = false;
                for (int a = 0; a < fp.Count; a++) if ((Math.Abs(fp[a].dist - dist) < 4.00f) && (Math.Abs(fp[a].angle - (angle + add_angle))) < angle_min / 1.5f) blocked = true;
                if (blocked)
                {
                    iter++;
                    if (iter % 2 == 1) add_angle = -add_angle + angle_min;
                    else add_angle *= -1.0f;
                }
            }
            angle += add_angle;
            fp.Add(new FollowPosition(angle, dist, index));
            return fp.Count - 1;
        }
    }


    /// <summary>
    /// Follower slot around an actor in polar form, with the index cm_ind.
    /// </summary>
    public class FollowPosition
    {
        public float angle;
        public float dist;
        public int cm_ind;





        public FollowPosition()
        {
        }

        public FollowPosition(float angle, float dist, int cm_ind)
        {
            this.angle = angle;
            this.dist = dist;
            this.cm_ind = cm_ind;
        }

        /// <summary>
        /// Rotates (dist, 0, 0) about Z by angle. An angle of 0 gives (dist,0,0), and π/2 gives
        /// (0,dist,0).
        /// </summary>
        public Vector3 Pos()
        {
            Vector3 ret;
            ret = new Vector3(dist, 0.0f, 0.0f);
            ret.TransformCoordinate(Matrix.RotationZ(angle));
            return ret;
        }

        /// <summary>
        /// Load reads the same three values in the same order.
        /// </summary>
        public void Save(BinaryWriter w)
        {
            w.Write(angle);
            w.Write(dist);
            w.Write(cm_ind);
        }

        public void Load(BinaryReader r)
        {
            angle = r.ReadSingle();
            dist = r.ReadSingle();
            cm_ind = r.ReadInt32();
        }
    }

}
