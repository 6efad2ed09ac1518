/*
 * Low-level movement for ActorMoveControl. Walk advances the actor one step toward mov_targ and
 * checks the obstacle grid. FindPath computes the door sequence between the actor's room and the
 * goal's room, and DistToTarget gives the remaining XY distance. SaveProgress and LoadProgress
 * write and read the movement state in one fixed binary order, including follower slots and
 * claimed components stored as PersonBC records.
 */
using System;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Windows.Forms;
using System.CodeDom.Compiler;
using System.IO;   


namespace RPGView
{
    public partial class ActorMoveControl
    {
        /// <summary>
        /// Moves speed units toward mov_targ in XY and turns to face that heading. With obstacle
        /// checks, the sur cell the step points to is tested. If it is marked 1, the actor stays
        /// put, stucked is set and both targets are reset to the current position, which ends the
        /// walk.
        /// </summary>
        void Walk(bool check_obstacles)
        {
            float dx = 0.0f;
            float dy = 0.0f;
            int a, b;


            bool ok = true;
            stucked = false;

            float fi = (float)Math.Atan2(mov_targ.Y - Trans.Y, mov_targ.X - Trans.X);
            dx = speed * (float)Math.Cos(fi);
            dy = speed * (float)Math.Sin(fi);

            if (check_obstacles)
            {
                // The step is scaled by 12 and offset to the grid centre. At speed 0.12 heading
                // +X, a = (int)(1.44 + 10) = 11 and b = 10, the cell next to the centre. Indices
                // are clamped to the grid.
                a = (int)(dx * 12f + sur_size / 2);
                b = (int)(dy * 12f + sur_size / 2);
                if (a < 0) a = 0; if (b < 0) b = 0;
                if (a > (sur_size - 1)) a = sur_size - 1; if (b > (sur_size - 1)) b = sur_size - 1;

                if (sur[a][b].obst == 1) ok = false;
            }
            else ok = true;

            if (ok) Trans = new Vector3(Trans.X + dx, Trans.Y + dy, Trans.Z);
            else
            {
                stucked = true;
                SetPosition(Trans, 0);
                moving = false;
            }

            // Rotation follows the intended heading even when the step was blocked.
            fi = (float)Math.Atan2(dy, dx);

            Rot = new Vector3(0, 0, fi);


        }

        /// <summary>
        /// The field order here must match LoadProgress exactly.
        /// </summary>
        public void SaveProgress(BinaryWriter w)
        {
            w.Write(mov_targ.X);
            w.Write(mov_targ.Y);
            w.Write(mov_targ.Z);
            w.Write(fin_targ.X);
            w.Write(fin_targ.Y);
            w.Write(fin_targ.Z);
            w.Write(Trans.X);
            w.Write(Trans.Y);
            w.Write(Trans.Z);
            w.Write(Rot.X);
            w.Write(Rot.Y);
            w.Write(Rot.Z);
            w.Write(speed);
            w.Write(moving);
            w.Write(comp_target);
            w.Write(comp_act);
            w.Write(stucked);
            w.Write(ac_targ);
            w.Write(path.Count);
            for (int a = 0; a < path.Count; a++) w.Write(path[a]);
            w.Write(fp.Count);
            for (int a = 0; a < fp.Count; a++) fp[a].Save(w);
            w.Write(follow_offset.X);
            w.Write(follow_offset.Y);
            w.Write(follow_offset.Z);
            w.Write(pbc.Count);
            for (int a = 0; a < pbc.Count; a++) pbc[a].Save(w);

            //anim		    // not used
            w.Write((float)(0));
            // LoadProgress reads these floats and the values after them and discards them, so
            // their count and types must stay as they are.
            w.Write((float)(0));
            w.Write((float)(0));
            w.Write((float)(0));
            w.Write((float)(0));
            w.Write((float)(0));
            w.Write((float)(0));
            w.Write((float)(0));
            w.Write((float)(0));
            w.Write(0);// act_time
            w.Write(0); // cont_time
            w.Write(0);// peak_time
            w.Write(0); // back_time
            w.Write(88888); // act_seq
            w.Write(false);//rand_seq
            w.Write(false);//swimming
            w.Write(false);//swimming
        }

        /// <summary>
        /// Reads the record written by SaveProgress in the same order. path, fp and pbc are cleared
        /// first and then refilled from their stored counts.
        /// </summary>
        public void LoadProgress(BinaryReader r)
        {
            mov_targ = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            fin_targ = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            Trans = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            Rot = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            speed = r.ReadSingle();
            moving = r.ReadBoolean();
            comp_target = r.ReadInt32();
            comp_act = r.ReadInt32();
            stucked = r.ReadBoolean();
            ac_targ = r.ReadInt32();
            path.Clear();
            int i = r.ReadInt32();
            for (int a = 0; a < i; a++) path.Add(r.ReadInt32());
            fp.Clear();
            i = r.ReadInt32();
            for (int a = 0; a < i; a++)
            {
                fp.Add(new FollowPosition());
                fp[a].Load(r);
            }
            follow_offset = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            pbc.Clear();
            i = r.ReadInt32();
            for (int a = i; a > 0; a--) pbc.Add(new PersonBC(r));

            // The values after pbc are read only to advance past them.
            r.ReadSingle();
            r.ReadSingle();
            r.ReadSingle();
            r.ReadSingle();
            r.ReadSingle();
            r.ReadSingle();
            r.ReadSingle();
            r.ReadSingle();
            r.ReadSingle();
            r.ReadInt32();// act_time
            r.ReadInt32(); // cont_time
            r.ReadInt32();// peak_time
            r.ReadInt32(); // back_time
            i = r.ReadInt32(); // act_seq
            r.ReadBoolean();//rand_seq
            r.ReadBoolean();//swimming
            r.ReadBoolean();//swimming
        }


        /// <summary>
        /// Planar distance to the step goal, ignoring Z: Trans (0,0,5) and mov_targ (3,4,0) give 5.
        /// </summary>
        public float DistToTarget()
        {
            return (float)Math.Sqrt(Math.Pow(mov_targ.X - Trans.X, 2) + Math.Pow(mov_targ.Y - Trans.Y, 2));
        }




        /// <summary>
        /// Finds the start room (the one holding the actor, else the one with the nearest middle)
        /// and the goal room (InRoom, then InExtendedRoom, then the nearest middle). Each door gets
        /// a hop count to the goal room: 0 for doors opening into it, and otherwise one more than a
        /// door of an adjacent room. Starting from the start room, the door with the lowest count
        /// is taken repeatedly, crossing to that door's other room, until the goal room is reached.
        /// Doors left at 1000 are never chosen, and both loops stop after 10000 passes.
        /// </summary>
        public void FindPath()
        {
            int ae, be;
            int a, b, minP;
            bool modif;

            float dmin = 10000000;

            ae = InRoom();	//  position 2 position  bez dveri
            be = InRoom(fin_targ);
            if (be == -1) be = InExtendedRoom(fin_targ);

            if (ae == -1)
            {
                for (int d = 0; d < so.room.Count; d++) if ((Trans - so.room[d].middle).Length() < dmin)
                {
                    ae = d;
                    dmin = (Trans - so.room[d].middle).Length();
                }
            }

            dmin = 10000000;

            // An unknown goal room falls back to the room nearest the goal.
            if (be == -1)
            {
                for (int d = 0; d < so.room.Count; d++) if ((fin_targ - so.room[d].middle).Length() < dmin)
                {
                    be = d;
                    dmin = (fin_targ - so.room[d].middle).Length();
                }
            }


            // Doors hold room indices in con and rooms hold door indices in con, so this
            // relaxation goes from door to room to door.
            for (int a1 = 0; a1 < so.door.Count; a1++) if (so.door[a1].con.Contains(be)) so.door[a1].dist = 0; else so.door[a1].dist = 1000;
            modif = true;
            int safe = 0;
            while (modif && (safe < 10000))
            {
                modif = false;

                for (int a1 = 0; a1 < so.door.Count; a1++)
                {
                    a = so.door[a1].dist;
                    for (int c = 0; c < so.door[a1].con.Count; c++)
                    {
                        for (int d = 0; d < so.room[so.door[a1].con[c]].con.Count; d++) if (a > so.door[so.room[so.door[a1].con[c]].con[d]].dist + 1) a = so.door[so.room[so.door[a1].con[c]].con[d]].dist + 1;
                    }
                    // The loop repeats while a pass still lowers a distance.
                    if (a < so.door[a1].dist) modif = true;
                    so.door[a1].dist = a;
                }
                safe++;
            }


            // Example: rooms 0, 1 and 2 are joined by door 0 (rooms 0 and 1) and door 1 (rooms 1
            // and 2), with goal room 2. The counts are 1 and 0, and from room 0 the path becomes
            // [0, 1].
            int step = 0; b = ae; minP = -1; safe = 0;
            while ((b != be) && (safe < 10000))
            {
                a = 1000;
                for (int c = 0; c < so.room[b].con.Count; c++) if (so.door[so.room[b].con[c]].dist < a)
                    {
                        a = so.door[so.room[b].con[c]].dist;
                        minP = so.room[b].con[c];
                    }
                if (minP != -1)
                {
                    // path is overwritten in place, and entries beyond the new length are removed
                    // after the loop.
                    if (step < path.Count) path[step] = minP;
                    else path.Add(minP);
                    // A door is crossed using its first two connected rooms.
                    if (so.door[minP].con[0] == b) b = so.door[minP].con[1];
                    else b = so.door[minP].con[0];
                    step++;
                }
                safe++;
            }
            while (path.Count > step) path.RemoveAt(step);
        }
    }

    /// <summary>
    /// Record of a component claimed by a person, holding its index, pdef1, position and map index.
    /// Mode 1 of SelectTargetComponent checks it again before reusing it.
    /// </summary>
    public class PersonBC
    {
        public int bc_ind;
        public int pdef1;
        public int map_ind;
        public Vector3 trans;

        public PersonBC()
        {
        }

        public PersonBC(BinaryReader r)
        {
            Load(r);
        }

        /// <summary>
        /// The two trailing zeros are read and dropped by Load.
        /// </summary>
        public void Save(BinaryWriter w)
        {
            w.Write(bc_ind);
            w.Write(pdef1);
            w.Write(trans.X);
            w.Write(trans.Y);
            w.Write(trans.Z);
            w.Write(map_ind);
            w.Write(0);
            w.Write(0);
        }

        public void Load(BinaryReader r)
        {
            bc_ind = r.ReadInt32();
            pdef1 = r.ReadInt32();
            trans = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            map_ind = r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
        }

    }
}
