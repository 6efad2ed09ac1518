/*
 * Scene data for a Direct3D map view. Ground patches are read from a binary stream, placed into
 * world space by an offset, rotate and offset transform, split into shaded two-triangle tiles and
 * drawn tile by tile, with textures picked from a generator reseeded every frame so the choices
 * repeat. Rectangles, circles, building records, locked rooms, map show/hide sets and script lists
 * each read and write their own fixed binary layouts, and the read and write code must stay field
 * for field in step. The skybox builds a textured cylinder around the viewer and a wide,
 * height-jittered ground grid, and picks weighted random clutter.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;
using System.IO;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RPGView
{
    public class GroundData
    {
        /// <summary>
        /// Corners after placement into world space; ocor keeps them exactly as read.
        /// </summary>
        public Vector3[] cor = new Vector3[4];
        public Vector3[] ocor = new Vector3[4];
        /// <summary>
        /// px, py are the minimum X and Y of the placed corners, and sx, sy the extents of their
        /// axis-aligned bounding box, set at the end of Load.
        /// </summary>
        public float px, py, sx, sy;
        public float tile_size_x, tile_size_y;
        public Material mat;
        private String resp_dir;
        public List<String> tex_name = new List<string>();
        public List<int> tex_sx = new List<int>();
        public List<int> tex_sy = new List<int>();
        public int seed,improv,tile_cnt,roughness;
        /// <summary>
        /// Drives vertex shading in CreateMesh and per-tile texture choice in Draw, which reseeds
        /// it from seed on every call.
        /// </summary>
        private Random ra1;
        public VertexBuffer vtile = null;
        public int nvert = 0;
        public bool visible = true;
        public List<int> tex_ind = new List<int>();
        /// <summary>
        /// tx, ty, rz form the world transform in Draw; height is the Z of every mesh vertex.
        /// </summary>
        public float tx, ty, rz, height;
        public GroundData(String resp_dir)
        {
            tile_size_x = 5.0f;
            tile_size_y = 5.0f;
            mat.Ambient = System.Drawing.Color.FromArgb(230,230,230);
            mat.Diffuse = System.Drawing.Color.FromArgb(230, 230, 230);
            this.resp_dir = resp_dir;
            seed = 10000;
            ra1 = new Random(seed);
        }
        public void Dispose()
        {
            tex_name.Clear();
            tex_sx.Clear();
            tex_sy.Clear();
            tex_ind.Clear();
            vtile.Dispose();
        }
        /// <summary>
        /// Strict test against the bounding box grown by 15 units on each side, so points just
        /// outside the patch still count.
        /// </summary>
        public bool InGround(Vector3 pos)
        {
            if (pos.X > px-15.0f && pos.Y > py-15.0f && pos.X < px + sx+15.0f && pos.Y < py + sy+15.0f)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Reads four corners, then tile sizes, seed, a texture table and trailing values, skipping
        /// the ints this layout ignores; the read order is the file format.
        /// </summary>
        public void Load(Device device,BinaryReader r, float bx, float by, float mx, float my, float brz)
        {
            int cnt;
            float maxx, maxy;
            for (int i = 0; i < 4; i++)
            {
                ocor[i].X = r.ReadSingle();
                ocor[i].Y = r.ReadSingle();
                ocor[i].Z = r.ReadSingle();
                r.ReadInt32();
                r.ReadInt32();
                r.ReadInt32();
                // Each corner is moved by (-mx, -my), rotated about Z by brz, then moved by (bx,
                // by), which places the patch relative to its parent.
                cor[i] = ocor[i];

                cor[i].X -= mx;
                cor[i].Y -= my;
                cor[i].TransformCoordinate(Matrix.RotationZ(brz));
                cor[i].X += bx;
                cor[i].Y += by;
                // Each corner overwrites this, so the mesh takes its Z from the last corner read.
                height = ocor[i].Z;
            }
            tile_size_x = r.ReadSingle();
            tile_size_y = r.ReadSingle();
            seed = r.ReadInt32();
            cnt = r.ReadInt32();
            // Each texture entry is an ignored int, a name, two size ints and three ignored ints.
            for (int i = 0; i < cnt; i++)
            {
                r.ReadInt32();
                tex_name.Add(r.ReadString());
                tex_sx.Add(r.ReadInt32());
                tex_sy.Add(r.ReadInt32());
                r.ReadInt32();
                r.ReadInt32();
                r.ReadInt32();
            }
            improv = r.ReadInt32();
            roughness = r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();                                    
            // The ±10000 sentinels assume all placed corners lie inside that range.
            maxx = -10000.0f;
            maxy = -10000.0f;
            px = 10000.0f;
            py = 10000.0f;
            for (int i = 0; i < 4; i++)
            {
                if (cor[i].X < px)
                    px = cor[i].X;
                if (cor[i].Y < py)
                    py = cor[i].Y;
                if (cor[i].X > maxx)
                    maxx = cor[i].X;
                if (cor[i].Y > maxy)
                    maxy = cor[i].Y;
            }
            // The box is axis-aligned, so a rotated patch yields a mesh that fills its whole
            // bounding box, not just the quad.
            sx = maxx - px;
            sy = maxy - py;
        }
        /// <summary>
        /// Builds one vertex buffer holding 6 vertices per tile over a ceil(sx/tile)×ceil(sy/tile)
        /// grid, e.g. sx=12, sy=10, tile 5 gives 3×2 = 6 tiles and 36 vertices.
        /// </summary>
        public void CreateMesh(Microsoft.DirectX.Direct3D.Device device)
        {
            int xcnt, ycnt, it;
            // Next(r1) yields 0..r1-1, so shades fall in 256-r1..255; roughness 0 gives 241..255.
            int r1 = roughness + 15;
            int val;
            float it1, it2;
            CustomVertex.PositionColoredTextured[] verts;
            List<List<int>> row = new List<List<int>>();
            int[] x = new int[6];
            int[] y = new int[6];
            xcnt = (int)Math.Ceiling(sx / tile_size_x);
            ycnt = (int)Math.Ceiling(sy / tile_size_y);
            tile_cnt = xcnt * ycnt;

            // Any earlier buffer is released before it is replaced, so CreateMesh can be called
            // again after a reload.
            if (vtile != null)
                vtile.Dispose();
            device.VertexFormat = CustomVertex.PositionColoredTextured.Format;
            vtile = new VertexBuffer(typeof(CustomVertex.PositionColoredTextured), 6* tile_cnt, device, Usage.Dynamic|Usage.WriteOnly,
                          CustomVertex.PositionColoredTextured.Format,Pool.Default);
            verts = new CustomVertex.PositionColoredTextured[6* tile_cnt];

            it = 0;
            // The shade grid has one more entry than tiles in each direction because it is indexed
            // by tile corners, so neighbouring tiles share corner shades and the shading is
            // continuous.
            for (int i = 0; i <= xcnt; i++)
            {
                row.Add(new List<int>());
                for (int j = 0; j <= ycnt; j++)
                {
                    row[i].Add(255-ra1.Next(r1));
                    // Only corners with index 2..count-2 keep a random shade; the outer two rings
                    // stay at full 255, e.g. with xcnt=6 columns 0, 1, 5 and 6 are fixed.
                    if (i > 1 && j > 1 && i < xcnt - 1 && j < ycnt - 1)
                    {
                    }
                    else
                        row[i][j] = 255;
                }
            }

            for (int ix = 0; ix < xcnt; ix++)
            {
                for (int iy = 0; iy < ycnt; iy++)
                {
                    // Two triangles (0,0),(1,0),(1,1) and (1,1),(0,1),(0,0), split along one
                    // diagonal.
                    x[0] = 0; x[1] = 1; x[2] = 1; x[3] = 1; x[4] = 0; x[5] = 0;
                    y[0] = 0; y[1] = 0; y[2] = 1; y[3] = 1; y[4] = 1; y[5] = 0;
                    // Every other tile uses the opposite diagonal, (1,0)-(0,1), with the same
                    // winding, which varies the shading pattern across the grid.
                    if ((it / 6) % 2 == 1)
                    {
                        x[0] = 1; x[1] = 1; x[2] = 0; x[3] = 0; x[4] = 0; x[5] = 1;
                        y[0] = 0; y[1] = 1; y[2] = 1; y[3] = 1; y[4] = 0; y[5] = 0;
                    }
                    //set vertices

                    for (int j = 0; j < 6; j++)
                    {
                        it1 = px + (ix + x[j]) * tile_size_x;
                        it2 = py + (iy + y[j]) * tile_size_y;
                        // The last row and column of tiles may overhang the box; clamping pulls
                        // those vertices onto its edge, e.g. a column from 10 to 15 with sx=12
                        // ends at 12.
                        if (it1 > px + sx)
                            it1 = px + sx;
                        if (it2 > py + sy)
                            it2 = py + sy;                        
                        val = row[ix+x[j]][iy+y[j]];                        
                        Color c = Color.FromArgb(val, val, val);


                        // Texture coordinates come from the clamped position divided by tile size,
                        // so a clipped edge tile shows a clipped texture rather than a squeezed
                        // one.
                        verts[it + j] = new CustomVertex.PositionColoredTextured(it1, it2, height, c.ToArgb(), it1 / tile_size_x, it2 / tile_size_y);
                    }

                    it += 6;
                }
            }
            vtile.SetData(verts, 0, LockFlags.None);
            row.Clear();
        }
        /// <summary>
        /// Reseeding ra1 from seed before the tile loop makes each tile draw the same texture every
        /// frame; tex_ind holds indices into gtex.
        /// </summary>
        public void Draw(Microsoft.DirectX.Direct3D.Device device,List<Texture> gtex)
        {
            if (visible)
            {
                // Rotation is applied before translation, so the patch turns about the origin and
                // is then moved to (tx, ty).
                device.Transform.World = Matrix.RotationZ(rz) * Matrix.Translation(new Microsoft.DirectX.Vector3(tx, ty, 0.0f));
                ra1 = new Random(seed);
                device.Material = mat;

                // With no texture indices the tiles are drawn with vertex colour only.
                if (tex_ind.Count == 0)
                    device.SetTexture(0, null);




                device.SetStreamSource(0, vtile, 0);
                device.VertexFormat = CustomVertex.PositionColoredTextured.Format;
                //draw the tiles
                for (int i = 0; i < tile_cnt; i++)
                {
                    if (tex_ind.Count > 0)
                        device.SetTexture(0, gtex[tex_ind[ra1.Next(tex_ind.Count)]]);
                    // Each tile is drawn separately as two triangles starting at vertex i*6, so
                    // each can get its own texture.
                    device.DrawPrimitives(PrimitiveType.TriangleList, i * 6, 2);
                }
            }
        }
    }

    public class ERectangle
    {
        /// <summary>
        /// pom is only a swap temporary for CorrectCorners.
        /// </summary>
        public float x1, y1, x2, y2, pom;
        public Vector3 middle;
        public int dist;
        public List<int> con = new List<int>();
        public int type;
        public string name = "";

        public ERectangle(float x1, float y1, float x2, float y2)
        {
            this.x1 = x1;
            this.y1 = y1;
            this.x2 = x2;
            this.y2 = y2;
            con = new List<int>();
            // The default constructor does not set middle; FindMiddle or CorrectCorners must run
            // first.
            middle = new Vector3((x1 + x2) * 0.5f, (y1 + y2) * 0.5f, 0.0f);
        }

        public ERectangle()
        {

        }

        public void FindMiddle()
        {
            middle = new Vector3((x1 + x2) * 0.5f, (y1 + y2) * 0.5f, 0.0f);
        }

        public bool InRoom(Vector3 pos)
        {
            // Strict bounds: a point on an edge is outside.
            if (pos.X > x1 && pos.Y > y1 && pos.X < x2 && pos.Y < y2)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Same test with a 5-unit margin on every side.
        /// </summary>
        public bool InExtRoom(Vector3 pos)
        {
            if (pos.X > x1-5.0f && pos.Y > y1-5.0f && pos.X < x2+5.0f && pos.Y < y2+5.0f)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Swaps coordinates so x1 &lt;= x2 and y1 &lt;= y2, which InRoom and InExtRoom need, then
        /// refreshes middle.
        /// </summary>
        public void CorrectCorners()
        {
            if (x1 > x2)
            {
                pom = x1;
                x1 = x2;
                x2 = pom;
            }
            if (y1 > y2)
            {
                pom = y1;
                y1 = y2;
                y2 = pom;
            }
            this.FindMiddle();
        }

        /// <summary>
        /// Coordinates are stored as x1, x2, y1, y2, not corner by corner; middle is not updated
        /// here.
        /// </summary>
        public void Load(BinaryReader r)
        {
            int cnt;
            x1 = r.ReadSingle();
            x2 = r.ReadSingle();
            y1 = r.ReadSingle();
            y2 = r.ReadSingle();
            name = r.ReadString();
            cnt = r.ReadInt32();
            con.Clear();
            // con is cleared first, so a reload replaces the connection list instead of extending
            // it.
            for (int i = 0; i < cnt; i++)
                con.Add(r.ReadInt32());
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32(); // should have 3 ints
        }
    }

    public class ECircle
    {
        public Vector3 pos;
        public float r;
        public int dist;
        public List<int> con = new List<int>();

        public ECircle()
        {

        }

        public ECircle(float x, float y, float r)
        {
            pos = new Vector3(x, y, 0.0f);
            this.r = r;
            con = new List<int>();
        }

        /// <summary>
        /// The reader parameter shadows the radius field, hence this.r for the radius; the layout
        /// is X, Y, radius, connection count and list, then three ignored ints.
        /// </summary>
        public void Load(BinaryReader r)
        {
            int cnt;
            pos.X = r.ReadSingle();
            pos.Y = r.ReadSingle();
            this.r = r.ReadSingle();
            cnt = r.ReadInt32();
            con.Clear();
            for (int i = 0; i < cnt; i++)
                con.Add(r.ReadInt32());
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32(); // should have 3 ints
        }
    }
    
    public class BuildData
    {
        public string file_name;
        public int bc_count, bc_start_ind;
        public string name = "";
        public int set_nmr = -1, role_nmr = -1, pos_nmr = -1;
        public float txi,tyi,rzi; // initial translation and rotation of the building
        public List<ERectangle> rd = new List<ERectangle>();

        public BuildData(string fname)
        {
            file_name = fname;            
        }
         
        /// <summary>
        /// Applies to both corners of every rectangle the same offset, rotate by brz, offset
        /// placement GroundData.Load applies, but in polar form: radius a and angle b, with brz
        /// added to the angle.
        /// </summary>
        public void TransformRD(float mx, float my,float bx,float by,float brz)
        {
            double a,b;
            float c;
            for (int i = 0; i < rd.Count; i++)
            {
                rd[i].x1 -= mx;
                rd[i].y1 -= my;
                a = Math.Sqrt(rd[i].x1 * rd[i].x1 + rd[i].y1 * rd[i].y1);
                b = Math.Atan2(rd[i].y1, rd[i].x1);
                b += brz;
                rd[i].x1 = (float)(a*Math.Cos(b));
                rd[i].y1 = (float)(a*Math.Sin(b));
                rd[i].x1 += bx;
                rd[i].y1 += by;

                rd[i].x2 -= mx;
                rd[i].y2 -= my;
                a = Math.Sqrt(rd[i].x2 * rd[i].x2 + rd[i].y2 * rd[i].y2);
                b = Math.Atan2(rd[i].y2, rd[i].x2);
                b += brz;
                rd[i].x2 = (float)(a * Math.Cos(b));
                rd[i].y2 = (float)(a * Math.Sin(b));
                rd[i].x2 += bx;
                rd[i].y2 += by;

                // Rotation can invert corner order, e.g. with no offsets and brz=π, (1,2)-(3,4)
                // becomes (-1,-2)-(-3,-4), and these swaps give x1=-3, x2=-1, y1=-4, y2=-2.
                if (rd[i].x1 > rd[i].x2)
                {
                    c = rd[i].x2;
                    rd[i].x2 = rd[i].x1;
                    rd[i].x1 = c;
                }
                if (rd[i].y1 > rd[i].y2)
                {
                    c = rd[i].y2;
                    rd[i].y2 = rd[i].y1;
                    rd[i].y1 = c;
                }
                // middle is recomputed from the reordered corners.
                rd[i].FindMiddle();

            }
        }

    }

    public class RoomManagement
    {
        /// <summary>
        /// Parallel lists: index i of locked_map and locked_room together form one locked (map,
        /// room) pair, so both must always be changed together.
        /// </summary>
        public List<int> locked_map=new List<int>();
        public List<int> locked_room=new List<int>();

        public RoomManagement()
        {
        }

        /// <summary>
        /// A pair already present is not added again.
        /// </summary>
        public void LockRoom(int map,int room)
        {
            bool can_add = true;
            for (int i = 0; i < locked_map.Count; i++)
                if (locked_map[i] == map && locked_room[i] == room)
                    can_add = false;
            if (can_add)
            {
                locked_map.Add(map);
                locked_room.Add(room);

            }
        }

        /// <summary>
        /// Removes the last matching pair; absent pairs are ignored.
        /// </summary>
        public void UnlockRoom(int map,int room)
        {
            int ind = -1;
            for (int i = 0; i < locked_map.Count; i++)
                if (locked_map[i] == map && locked_room[i] == room)
                    ind = i;
            if (ind != -1)
            {
                locked_map.RemoveAt(ind);
                locked_room.RemoveAt(ind);
            }
        }

        public bool CheckLocked(int map,int room)
        {
            bool ret = false;
            for (int i = 0; i < locked_map.Count; i++)
                if (locked_map[i] == map && locked_room[i] == room)
                    ret = true;
            return ret;
        }

        /// <summary>
        /// Layout: the pair count, then map and room ints for each pair in list order.
        /// </summary>
        public void SaveProgress(BinaryWriter w)
        {
            w.Write(locked_map.Count);
            for (int i = 0; i < locked_map.Count; i++)
            {
                w.Write(locked_map[i]);
                w.Write(locked_room[i]);
            }            
        }

        /// <summary>
        /// Mirrors SaveProgress and replaces the current lock set; LockRoom's duplicate check is
        /// not applied here.
        /// </summary>
        public void LoadProgress(BinaryReader r)
        {
            int len=r.ReadInt32();
            locked_map.Clear();
            locked_room.Clear();
            for (int i = 0; i < len; i++)
            {
                locked_map.Add(r.ReadInt32());
                locked_room.Add(r.ReadInt32());
            }
        }
    }

    public class MapImprov
    {
        public int map;
        public List<int> show = new List<int>();
        public List<int> hide = new List<int>();
        public string name = "new";
        public bool active = false;

        /// <summary>
        /// Layout: name, map, show count and ints, hide count and ints; active is not stored.
        /// </summary>
        public void Load(BinaryReader r)
        {
            int len;
            name = r.ReadString();
            map = r.ReadInt32();
            len = r.ReadInt32();
            show.Clear();
            for (int i = 0; i < len; i++)
                show.Add(r.ReadInt32());
            len = r.ReadInt32();
            hide.Clear();
            for (int i = 0; i < len; i++)
                hide.Add(r.ReadInt32());
        }

        public void Save(BinaryWriter w)
        {
            w.Write(name);
            w.Write(map);
            w.Write(show.Count);
            for (int i = 0; i < show.Count; i++)
                w.Write(show[i]);
            w.Write(hide.Count);
            for (int i = 0; i < hide.Count; i++)
                w.Write(hide[i]);
        }

    }

    public class Skybox
    {
        private VertexBuffer surround;
        public VertexBuffer ground;
        public bool sbox_vis = true, ground_vis = true;
        public int sb_img1 = -1, sb_img2 = -1, sb_img3 = -1;
        int sky_cnt = 20, tile_cnt;
        public int cr = 0, cg = 0, cb = 0, csum = 0;
        public float sz = 300.0f;
        float tile_size_x = 15.0f;
        int seed = 1000;
        public int diameter, height, rough, pom;
        public float offx, offy;
        public string tile_prefix = "";
        public Random ra1;
        /// <summary>
        /// Skybox textures, indexed by sb_img1, sb_img2 and sb_img3.
        /// </summary>
        public List<Texture> sbtex = new List<Texture>();
        public List<int> tex_ind = new List<int>();
        public int cset = 0, dens = 0;
        /// <summary>
        /// clutter_prob holds integer weights, and csum is the total GetClutter draws against.
        /// </summary>
        public List<int> clutter_set = new List<int>();
        public List<int> clutter_prob = new List<int>();

        /// <summary>
        /// Loads skybox00.jpg, skybox01.jpg and so on from univ's textures\other folder, stopping
        /// at the first missing number, so the files must be numbered without gaps.
        /// </summary>
        public Skybox(Device device, string univ)
        {
            int i;
            ra1 = new Random(seed);
            i = 0;
            while (File.Exists(string.Format(univ + "textures\\other\\skybox{0:00}.jpg", i)))
            {
                sbtex.Add(TextureLoader.FromFile(device, string.Format(univ + "textures\\other\\skybox{0:00}.jpg", i)));
                i++;
            }
        }

        /// <summary>
        /// Collects the indices of ground texture names that contain filter; an empty filter
        /// matches every name.
        /// </summary>
        public void GetGroundTex(String filter, List<String> gtex_name)
        {
            tex_ind.Clear();
            for (int i = 0; i < gtex_name.Count; i++)
                if (gtex_name[i].Contains(filter))
                    tex_ind.Add(i);
        }

        /// <summary>
        /// Builds a square grid from -diameter in both axes with 15-unit tiles, e.g. diameter 300
        /// gives 40×40 = 1600 tiles; with an empty tile_prefix it builds nothing and the ground
        /// stays hidden.
        /// </summary>
        public void CreateGround(Device device)
        {
            int xcnt, it;
            int val;
            float it1, it2;
            CustomVertex.PositionColoredTextured[] verts;
            List<List<int>> row = new List<List<int>>();
            int[] x=new int[6];
            int[] y=new int[6];
            // Cleared first so Draw skips the ground until the new buffer is filled.
            ground_vis = false;
            if (ground!= null)
                ground.Dispose();
            if (tile_prefix != "")
            {
                xcnt = (int)(diameter * 2 / tile_size_x);
                tile_cnt = xcnt * xcnt;
                device.VertexFormat = CustomVertex.PositionColoredTextured.Format;

                ground = new VertexBuffer(typeof(CustomVertex.PositionColoredTextured), 6 * tile_cnt, device, Usage.Dynamic | Usage.WriteOnly,
                               CustomVertex.PositionColoredTextured.Format, Pool.Default);
                verts = new CustomVertex.PositionColoredTextured[6 * tile_cnt];
                it = 0;
                for (int i = 0; i <= xcnt; i++)
                {
                    row.Add(new List<int>());
                    for (int j = 0; j <= xcnt; j++)
                    {
                        // Unlike GroundData there is no fixed border, and every corner shade is
                        // 255 minus Next(rough).
                        row[i].Add(255 - ra1.Next(rough));
                    }
                }

                for (int ix = 0; ix < xcnt; ix++)
                {
                    for (int iy = 0; iy < xcnt; iy++)
                    {
                        x[0] = 0; x[1] = 1; x[2] = 1; x[3] = 1; x[4] = 0; x[5] = 0;
                        y[0] = 0; y[1] = 0; y[2] = 1; y[3] = 1; y[4] = 1; y[5] = 0;
                        if ((it / 6) % 2 == 1)
                        {
                            x[0] = 1; x[1] = 1; x[2] = 0; x[3] = 0; x[4] = 0; x[5] = 1;
                            y[0] = 0; y[1] = 1; y[2] = 1; y[3] = 1; y[4] = 0; y[5] = 0;
                        }
                        //set vertices

                        for (int j = 0; j < 6; j++)
                        {
                            it1 = -diameter + (ix + x[j]) * tile_size_x;
                            it2 = -diameter + (iy + y[j]) * tile_size_x;

                            val = row[ix + x[j]][iy + y[j]];
                            Color c = Color.FromArgb(val, val, val);
                            // Height rises as the shade darkens: Z = 0.3 + (255-val)/15, so with
                            // rough 30 the top corner is 0.3 + 29/15 ≈ 2.23.
                            verts[it + j] = new CustomVertex.PositionColoredTextured(it1, it2, 0.3f+(255-row[ix + x[j]][iy + y[j]])/15.0f, c.ToArgb(),
                                it1 / tile_size_x, it2 / tile_size_x);
                        }

                        it += 6;
                    }
                }
                ground.SetData(verts, 0, LockFlags.None);
                row.Clear();
                ground_vis = true;
            }
        }

        /// <summary>
        /// Builds a 20-segment open cylinder of radius diameter from Z=-sz to Z=sz as a strip of 42
        /// vertices, with bottom and top vertices alternating; it is only built when sb_img1 is
        /// set.
        /// </summary>
        public void CreateSkyBox(Device device)
        {
            int i;
            float it1, it2;
            CustomVertex.PositionColoredTextured[] verts;
            sbox_vis = false;
            if (surround != null)
                surround.Dispose();
            if (sb_img1 > -1)
            {
                verts = new CustomVertex.PositionColoredTextured[sky_cnt * 2 + 2];
                surround = new VertexBuffer(typeof(CustomVertex.PositionColoredTextured), sky_cnt * 2 + 2, device, Usage.Dynamic | Usage.WriteOnly,
                              CustomVertex.PositionColoredTextured.Format, Pool.Default);

                for (i = 0; i < sky_cnt + 1; i++)
                {
                    // 6.2832 approximates 2π, so the last pair closes the ring at the first
                    // position, with U reaching 1.0 so the texture wraps once.
                    it1 = diameter * (float)Math.Sin(6.2832f / sky_cnt * i);
                    it2 = diameter * (float)Math.Cos(6.2832f / sky_cnt * i);
                    verts[i * 2] = new CustomVertex.PositionColoredTextured(it1, it2, -sz, Color.FromArgb(cr, cg, cb).ToArgb(),
                        1.0f / sky_cnt * i, 0.0f);
                    verts[1 + i * 2] = new CustomVertex.PositionColoredTextured(it1, it2, sz, Color.FromArgb(cr, cg, cb).ToArgb(),
                        1.0f / sky_cnt * i, 1.0f);
                }
                surround.SetData(verts, 0, LockFlags.None);
                sbox_vis = true;
            }
        }

        /// <summary>
        /// Weighted pick: with weights [3,5,2] and csum 10, a draw of 0-2 gives 0, 3-7 gives 1 and
        /// 8-9 gives 2; a draw no range covers returns 0.
        /// </summary>
        public int GetClutter()
        {
            int ret = 0, prob = 0;
            pom = ra1.Next(csum);
            for (int i = 0; i < clutter_prob.Count; i++)
            {
                if (pom >= prob && pom < prob + clutter_prob[i])
                    ret = i;
                prob += clutter_prob[i];
            }
            return ret;
        }

        public void Draw(Device device, List<Texture> gtex, Vector3 ppos, int lighting, int per)
        {
            int ind;
            bool fog_on = device.RenderState.FogEnable;
            if (sbox_vis)
                if (surround != null)
                {
                    // The sky follows the viewer position, raised by height, so it never gets
                    // closer.
                    device.Transform.World = Matrix.Translation(ppos+new Microsoft.DirectX.Vector3(0.0f,0.0f,(float)height));
                    // Fog and, for lighting mode 4, lighting are turned off for the sky only and
                    // restored afterwards.
                    if (fog_on)
                        device.RenderState.FogEnable = false;
                    if (lighting == 4)
                        device.RenderState.Lighting = false;
                    // sb_img2 is preferred, then sb_img1, then sb_img3; per 0 forces sb_img1 and
                    // per 3 forces sb_img3.
                    ind = sb_img2;
                    if (ind == -1)
                        ind = sb_img1;
                    if (ind == -1)
                        ind = sb_img3;
                    if (per == 0)
                        ind = sb_img1;
                    if (per == 3)
                        ind = sb_img3;
                    // An index outside sbtex leaves whatever texture is already bound.
                    if (ind > -1 && ind < sbtex.Count)
                        device.SetTexture(0, sbtex[ind]);
                    device.SetStreamSource(0, surround, 0);
                    device.VertexFormat = CustomVertex.PositionColoredTextured.Format;
                    // A strip of 42 vertices gives 40 triangles.
                    device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, sky_cnt * 2);
                    if (fog_on)
                        device.RenderState.FogEnable = true;
                    if (lighting == 4)
                        device.RenderState.Lighting = true;
                }

            if (ground_vis)
                if (ground != null)
                {
                    device.Transform.World = Matrix.Translation(new Microsoft.DirectX.Vector3(offx, offy, 0.0f));
                    // Reseeding here repeats the same per-tile texture choices every frame; it
                    // also resets the generator GetClutter draws from.
                    ra1 = new Random(seed);

                    device.VertexFormat = CustomVertex.PositionColoredTextured.Format;

                    if (tex_ind.Count == 0)
                        device.SetTexture(0, null);

                    device.SetStreamSource(0, ground, 0);
                    for (int i = 0; i < tile_cnt; i++)
                    {
                        if (tex_ind.Count > 0)
                            device.SetTexture(0, gtex[tex_ind[ra1.Next(tex_ind.Count)]]);
                        device.DrawPrimitives(PrimitiveType.TriangleList, i * 6, 2);
                    }
                }
        }

        
    }

    public class AutoComp
    {
        public int pdef1 = 1;
        public List<ScriptInfo> script = new List<ScriptInfo>();

        public AutoComp()
        {            
        }

        /// <summary>
        /// Writes pdef1, the script count, each script, then a fixed trailer of four zero ints and
        /// false that Load reads back and discards.
        /// </summary>
        public void Save(BinaryWriter w)
        {
            w.Write(pdef1);
            w.Write(script.Count);
            for (int i = 0; i < script.Count; i++)
                script[i].Save(w);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(false);
        }

        public void Load(BinaryReader r)
        {
            int len;
            pdef1 = r.ReadInt32();
            len = r.ReadInt32();
            script.Clear();
            for (int i = 0; i < len; i++)
            {
                script.Add(new ScriptInfo());
                script[i].Load(r);
            }
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadBoolean();
        }
    }
}
