/*
 * Holds one rectangular ground patch: a grid of tiles with per-vertex heights and normals, a
 * texture and atlas cell for each tile, and randomly scattered clutter. Load reads the patch in
 * the same field order that Save writes it and maps its texture files onto a texture list shared
 * with other patches. It then calls GetSize to normalise the corners and CreateMesh to build six
 * vertices per tile. Draw walks the tiles in the same x-then-y order to pick each texture, and
 * CreateClutter and GetGroundHeight read the vertex positions that CreateMesh writes back into
 * hmap. Tick only advances the timer behind Draw's bobbing effect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace RPGView {
	public class GroundData2 {

		public string name = "Ground";
		public float px, py;
		public float sx, sy;
		public float tile_size_x, tile_size_y;
		public float height, hmod;
		public float[] x = new float[4];
		public float[] y = new float[4];
		public Material mat;
		string resp_dir;
		public int seed;
		public int improv;

		// tile count, roughness
		public int tile_cnt;
		public int roughness;

		System.Random ra1;
		public int lx;
		public int ly;
		public List<Texture> gtex = new List<Texture>();
		public List<string> tex_file = new List<string>();
		public List<int> tex_type = new List<int>();
		public List<int> tex_ind = new List<int>();
		public List<int> tex_sx = new List<int>();
		public List<int> tex_sy = new List<int>();
		public int type = 0;
		public int timer = 0;

		// Vertex buffers
		Device device;
		public VertexBuffer vtile = null;

		// Height and normal map
		public List<List<Vector3>> hmap =
			new List<List<Vector3>>();
		public List<List<Vector3>> nmap =
			new List<List<Vector3>>();

		// Texture map
		public List<List<int>> tmap =
			new List<List<int>>();
		public List<List<int>> toffs = 
			new List<List<int>>();

		// Clutter data
		public List<Vector4> clut_pos = new List<Vector4>();
		public List<int> clut_ci = new List<int>();
		public int clut_type;
		public int clut_dense;
		
		// Vizibility on map
		public bool visible = true;

		// Clutter generation
		public int csum;

		#region Construct
		public GroundData2() {}
		/// <summary>
		/// Only this constructor sets device, resp_dir and ra1, which Load, CreateMesh, Draw and
		/// CreateClutter use. gtex keeps the caller's list, so textures added by Load also appear
		/// there.
		/// </summary>
		public GroundData2(
			Device device,
			string resp_dir,
			List<Texture> gtex) {

			tile_size_x = 10;
			tile_size_y = 10;
			height = 0;

			mat.Ambient = System.Drawing.Color.FromArgb(255, 150, 150, 150);
			mat.Diffuse = System.Drawing.Color.FromArgb(180, 180, 180);
			mat.Specular = System.Drawing.Color.FromArgb(20, 20, 20);
			mat.SpecularSharpness = 40;

			// Strips trailing backslashes so GetParent returns the real parent: a path A\B\
			// becomes A\B, whose parent A yields A\files\ground\.
			for(; resp_dir[resp_dir.Length - 1] == '\\';
				resp_dir = resp_dir.Remove(resp_dir.Length-1)) {}
			this.resp_dir = System.IO.Directory.GetParent(resp_dir) + @"\files\ground\";

			// Init sequentlu random number generator
			seed = 10000;
			ra1 = new System.Random(seed);

			this.device = device;
			this.gtex = gtex;
		}
		#endregion
		#region Dispose
		/// <summary>
		/// Requires vtile to exist, which means CreateMesh has run. Inner rows are cleared before
		/// their outer lists.
		/// </summary>
		public void Dispose() {
			tex_file.Clear();
			tex_sx.Clear();
			tex_sy.Clear();
			tex_ind.Clear();

			// Dispose all vertex buffers
			vtile.Dispose();

			// Dispose height and normal 2D maps
			for (int i = 0; i < hmap.Count; i++)
				hmap[i].Clear();
			hmap.Clear();
			for (int i = 0; i < nmap.Count; i++)
				nmap[i].Clear();
			nmap.Clear();

			// Dispose texture and texture offset 2D maps
			for (int i = 0; i < tmap.Count; i++)
				tmap[i].Clear();
			tmap.Clear();
			for (int i = 0; i < toffs.Count; i++)
				toffs[i].Clear();
			toffs.Clear();

			// Dispose clutter data
			clut_pos.Clear();
			clut_ci.Clear();
		}
		#endregion

		#region Tick
		public void Tick(int step) {
			timer += step;
		}
		#endregion
		#region Save
		/// <summary>
		/// Writes the layout Load reads back, in this order: corners padded by three zero ints
		/// each, tile sizes, seed, height, clutter settings, texture entries, flags, height and
		/// normal rows, texture rows, material bytes, and six trailing zero ints. nmap is written
		/// in step with hmap, so both must have the same shape.
		/// </summary>
		public void Save(BinaryWriter w) {
			w.Write(name);
			for (int i = 0; i < 4; i++) {
				w.Write(x[i]);
				w.Write(y[i]);
				w.Write(0);
				w.Write(0);
				w.Write(0);
			}
			w.Write(tile_size_x);
			w.Write(tile_size_y);
			w.Write(seed);
			w.Write(height);
			w.Write(clut_type);
			w.Write(clut_dense);
			w.Write(tex_file.Count);
			for (int i = 0; i < tex_file.Count; i++) {
				w.Write(tex_type[i]);
				w.Write(tex_file[i]);
				w.Write(tex_sx[i]);
				w.Write(tex_sy[i]);
				w.Write(0);
				w.Write(0);
				w.Write(0);
			}
			w.Write(improv);
			w.Write(roughness);
			w.Write(type);
			w.Write(visible);
			w.Write(hmap.Count);
			for (int i = 0; i < hmap.Count; i++) {
				w.Write(hmap[i].Count);
				for (int j = 0; j < hmap[i].Count; j++) {
					w.Write(hmap[i][j].X);
					w.Write(hmap[i][j].Y);
					w.Write(hmap[i][j].Z);
					w.Write(nmap[i][j].X);
					w.Write(nmap[i][j].Y);
					w.Write(nmap[i][j].Z);
					w.Write(0);
					w.Write(0);
					w.Write(0);
				}
			}
			w.Write(tmap.Count);
			for (int i = 0; i < tmap.Count; i++) {
				w.Write(tmap[i].Count);
				for (int j = 0; j < tmap[i].Count; j++) {
					// The patch's own texture slot of the shared index, -1 for an untextured cell.
					w.Write(tex_ind.IndexOf(tmap[i][j]));
					w.Write(toffs[i][j]);
					w.Write(0);
					w.Write(0);
					w.Write(0);
				}
			}
			// Each colour channel is one byte, matching the ReadByte calls in Load. Diffuse and
			// specular drop alpha, and Load rebuilds them as opaque.
			w.Write(mat.Ambient.A);
			w.Write(mat.Ambient.R);
			w.Write(mat.Ambient.G);
			w.Write(mat.Ambient.B);
			w.Write(mat.Diffuse.R);
			w.Write(mat.Diffuse.G);
			w.Write(mat.Diffuse.B);
			w.Write(mat.Specular.R);
			w.Write(mat.Specular.G);
			w.Write(mat.Specular.B);
			w.Write(mat.SpecularSharpness);

			w.Write(0); // Free int
			w.Write(0); // Free int
			w.Write(0); // Free int
			w.Write(0); // Free int
			w.Write(0); // Free int
			w.Write(0); // Free int
		}
		#endregion
		#region Load
		/// <summary>
		/// gtex_name must hold the file names of gtex in the same order, because a new file is
		/// appended to both and its index is taken as gtex.Count - 1.
		/// </summary>
		public void Load(
			BinaryReader r,
			List<string> gtex_name) {

			name = r.ReadString();
			for (int i = 0; i < 4; i++) {
				x[i] = r.ReadSingle();
				y[i] = r.ReadSingle();
				r.ReadInt32();
				r.ReadInt32();
				r.ReadInt32();
			}
			tile_size_x = r.ReadSingle();
			tile_size_y = r.ReadSingle();
			seed = r.ReadInt32();
			height = r.ReadSingle();
			clut_type = r.ReadInt32();
			clut_dense = r.ReadInt32();
			int txc = r.ReadInt32();
			tex_file.Clear(); tex_type.Clear(); tex_sx.Clear(); tex_sy.Clear(); tex_ind.Clear();
			for (int i = 0; i < txc; i++) {
				tex_type.Add(r.ReadInt32());
				tex_file.Add(r.ReadString());
				tex_sx.Add(r.ReadInt32());
				tex_sy.Add(r.ReadInt32());
				r.ReadInt32();
				r.ReadInt32();
				r.ReadInt32();

				// Reuses an already loaded texture with the same file name, so patches that share
				// a file share one Texture. Otherwise the file is loaded from resp_dir at the
				// stored size with one mip level.
				int ind = -1;
				for (int j = 0; j < gtex_name.Count; j++)
					if (gtex_name[j] == tex_file[i])
						ind = j;

				if (ind == -1) {
					gtex_name.Add(tex_file[i]);
					gtex.Add(TextureLoader.FromFile(
						device,
						resp_dir + tex_file[i],
						tex_sx[i], tex_sy[i],
						1, 0, Format.A8B8G8R8,
						Pool.Managed, Filter.None, Filter.None,
						0));
					ind = gtex.Count - 1;
				}

				tex_ind.Add(ind);
			}
			improv = r.ReadInt32();
			roughness = r.ReadInt32();
			type = r.ReadInt32();
			visible = r.ReadBoolean();

			txc = r.ReadInt32();
			for (int i = 0; i < hmap.Count; i++)
				hmap[i].Clear();
			for (int i = 0; i < nmap.Count; i++)
				nmap[i].Clear();
			hmap.Clear(); nmap.Clear();
			for (int i = 0; i < txc; i++) {
				int rt = r.ReadInt32();
				hmap.Add(new List<Vector3>());
				nmap.Add(new List<Vector3>());
				for (int j = 0; j < rt; j++) {
					hmap[i].Add(new Vector3(
						r.ReadSingle(),
						r.ReadSingle(),
						r.ReadSingle()));
					nmap[i].Add(new Vector3(
						r.ReadSingle(),
						r.ReadSingle(),
						r.ReadSingle()));
					r.ReadInt32();
					r.ReadInt32();
					r.ReadInt32();
				}
			}
			txc = r.ReadInt32();
			for (int i = 0; i < tmap.Count; i++)
				tmap[i].Clear();
			for (int i = 0; i < toffs.Count; i++) 
				toffs[i].Clear();
			tmap.Clear(); 
			toffs.Clear();
			for (int i = 0; i < txc; i++) {
				int rt = r.ReadInt32();
				tmap.Add(new List<int>());
				toffs.Add(new List<int>());
				for (int j = 0; j < rt; j++) {
					int indx = r.ReadInt32();
					// Stored values are local texture slots and are turned into indices into the
					// shared gtex list here; -1 marks an untextured cell.
					tmap[i].Add(indx == -1 ? -1 : tex_ind[indx]);
					toffs[i].Add(r.ReadInt32());
					r.ReadInt32();
					r.ReadInt32();
					r.ReadInt32();
				}
			}
			mat.Ambient = System.Drawing.Color.FromArgb(r.ReadByte(), r.ReadByte(), r.ReadByte(), r.ReadByte());
			mat.Diffuse = System.Drawing.Color.FromArgb(r.ReadByte(), r.ReadByte(), r.ReadByte());
			mat.Specular = System.Drawing.Color.FromArgb(r.ReadByte(), r.ReadByte(), r.ReadByte());
			mat.SpecularSharpness = r.ReadSingle();

			r.ReadInt32(); // Free int
			r.ReadInt32(); // Free int
			r.ReadInt32(); // Free int
			r.ReadInt32(); // Free int
			r.ReadInt32(); // Free int
			r.ReadInt32(); // Free int

			GetSize();
			CreateMesh();
		}
		#endregion

		#region GetSize
		/// <summary>
		/// Treats the corners as an axis-aligned rectangle in the order (min x, min y), (min x, max
		/// y), (max x, max y), (max x, min y), and rebuilds all four from corners 0 and 2 when
		/// those are reversed. For example, x = {30, 30, 10, 10} becomes {10, 10, 30, 30}, giving
		/// px = 10 and sx = 20. The ±10000 starting values assume coordinates within that range.
		/// </summary>
		public void GetSize() {
			float maxx = -10000, maxy = -10000;
			px = 10000; py = 10000;
			float xmax;

			// Flip coordinates so that x[0] is minimal x, and y[0] is minimal y
			if (x[0] > x[2]) {
				xmax = x[0];
				x[0] = x[2];
				x[1] = x[2];
				x[2] = xmax;
				x[3] = xmax;
			}
			if (y[0] > y[2]) {
				xmax = y[0];
				y[0] = y[2];
				y[3] = y[2];
				y[2] = xmax;
				y[1] = xmax;
			}

			// Get maxima
			for (int i = 0; i < 4; i++) {
				if (x[i] < px) px = x[i];
				if (y[i] < py) py = y[i];
				if (x[i] > maxx) maxx = x[i];
				if (y[i] > maxy) maxy = y[i];
			}

			sx = maxx - px;
			sy = maxy - py;
		}
		#endregion
		#region CreateMesh
		public void CreateMesh() {
			int ind;

			// Create vertex buffers of appropriate size
			lx = (int)Math.Ceiling(sx / tile_size_x);
			// Both counts round up so a partial tile covers the remainder. For example, sx = 25
			// with 10-unit tiles gives lx = 3, and the third tile's far edge is clamped to px + sx
			// below. hmap and nmap need at least lx + 1 rows of ly + 1 entries.
			ly = (int)Math.Ceiling(sy / tile_size_y);
			tile_cnt = lx * ly;
			if (vtile != null) vtile.Dispose();
			device.VertexFormat =
				CustomVertex.PositionNormalTextured.Format;
			vtile = new VertexBuffer(
				typeof(CustomVertex.PositionNormalTextured),
				6 * tile_cnt,
				device,
				Usage.Dynamic | Usage.WriteOnly,
				CustomVertex.PositionNormalTextured.Format,
				Pool.Default);

			// Lock vertex buffers and position vertices
			CustomVertex.PositionNormalTextured[] tvert =
				new CustomVertex.PositionNormalTextured[6 * tile_cnt];
			ind = 0;
			for (int x = 0; x < lx;x++ ) {
				for (int y = 0; y < ly; y++) {

					int[] xn = new int[6];
					int[] yn = new int[6];
					xn[0] = 0; yn[0] = 0;
					xn[1] = 1; yn[1] = 0;
					xn[2] = 1; yn[2] = 1;
					xn[3] = 1; yn[3] = 1;
					xn[4] = 0; yn[4] = 1;
					xn[5] = 0; yn[5] = 0;

					// Odd-numbered tiles order their vertices so the two triangles split along the
					// other diagonal, (1,0)-(0,1) instead of (0,0)-(1,1).
					if (((ind / 6)%2) == 1) {
						xn[0] = 1; yn[0] = 0;
						xn[1] = 1; yn[1] = 1;
						xn[2] = 0; yn[2] = 1;
						xn[3] = 0; yn[3] = 1;
						xn[4] = 0; yn[4] = 0;
						xn[5] = 1; yn[5] = 0;
					}

					float rx, ry;
					for (int i = 0; i < 6; i++) { 
						rx = px + ((x + xn[i]) * tile_size_x);
						ry = py + ((y + yn[i]) * tile_size_y);
						if (rx > px + sx) rx = px + sx;
						if (ry > py + sy) ry = py + sy;

						// Set texture coordinates
						float txc, tyc;
						txc = (rx - px) / tile_size_x - x * tile_size_x;
						tyc = (ry - py) / tile_size_y - y * tile_size_y;

						// Texture overlay animation
						if (x < toffs.Count && y < toffs[x].Count &&
							toffs[x][y] > -1) {
							// A non-negative offset picks a cell in a 4 by 4 atlas: u cell offset
							// / 4 and v cell offset % 4, each a quarter of the texture, inset by
							// 4/400 in u and 2/400 in v. For example, offset 6 spans u 0.26 to
							// 0.49 and v 0.505 to 0.745.
							float mv = 4;
							if (xn[i] == 1) mv = -4;
							txc = (100 * (toffs[x][y] / 4) + xn[i] * 100 + mv) / 400f;
							mv = 2;
							if (yn[i] == 1) mv = -2;
							tyc = (100 * (toffs[x][y] % 4) + yn[i] * 100 + mv) / 400f;
						}

						tvert[ind + i] = new CustomVertex.PositionNormalTextured(
							rx,
							ry,
							hmap[x + xn[i]][y + yn[i]].Z,
							nmap[x + xn[i]][y + yn[i]].X,
							nmap[x + xn[i]][y + yn[i]].Y,
							nmap[x + xn[i]][y + yn[i]].Z,
							txc,
							tyc);
						// Writes the clamped grid position back into hmap, keeping only the loaded
						// Z, so GetGroundHeight can find the cell that contains a point.
						hmap[x + xn[i]][y + yn[i]] = new Vector3(rx, ry, hmap[x + xn[i]][y + yn[i]].Z);
					}
					ind += 6;
				}
			}
			vtile.SetData(tvert, 0, LockFlags.None);
		}
		#endregion
		#region Draw diamond
		public void Draw() {
			device.Material = mat;
			device.Transform.World = Matrix.Identity;

			// Open tab ripple effect
			if (type == 2) {
				// Type 2 bobs the whole patch up and down by up to 0.5, completing one cycle about
				// every 1885 timer units (2π × 300).
				hmod = (float)Math.Cos(timer / 300d) * 0.5f;
				device.Transform.World =
					Matrix.Translation(new Vector3(0, 0, hmod));
			}
			
			device.VertexFormat =
				CustomVertex.PositionNormalTextured.Format;
			device.SetStreamSource(0, vtile, 0);
			
			// ind counts tiles in CreateMesh's x-then-y order, so ind*6 is the first vertex of
			// each tile's two triangles. A -1 in tmap draws that tile untextured.
			int ind = 0;
			for (int x = 0; x < lx; x++) {
				for (int y = 0; y < ly; y++) {

					if (tmap[x][y] != -1)
						device.SetTexture(0, gtex[tmap[x][y]]);
					else device.SetTexture(0, null);

					device.DrawPrimitives(
						PrimitiveType.TriangleList,
						ind*6,
						2);
					ind++;
				}
			}

			// Restores the identity world so the bob offset does not carry into later draws.
			device.Transform.World = Matrix.Identity;
		}
		#endregion

		#region CreateClutter
		public void CreateClutter(List<ComponentInfo> ci) {

			// Get clutter pack and pack count
			float rx, ry, mrz;
			int cl_cnt, k, roll;
			List<int> cset = new List<int>();
			List<int> cprob = new List<int>();
			clut_pos.Clear();
			clut_ci.Clear();
			csum = 0;

			// Collects every component that has an entry for set clut_type - 1, together with its
			// weight. A component listed twice under that set is added twice, which doubles its
			// chance.
			for (int i = 0; i < ci.Count; i++) {
				for (int j = 0; j < ci[i].cset.Count; j++)
					if (ci[i].cset[j] == (clut_type - 1)) {
						cset.Add(i);
						cprob.Add(ci[i].cprob[j]);
						csum += ci[i].cprob[j];
					}
			}
			// About clut_dense items per 100 by 100 area. Example: 200 by 50 at density 3 gives 3.
			// None when no component is of the clutter set.
			cl_cnt = (int)((sx * sy / 10000d) * clut_dense);
			if (cset.Count == 0) cl_cnt = 0;

			for (int i = 0; i < cl_cnt; i++) {
				rx = px + ra1.Next((int)sx);
				ry = py + ra1.Next((int)sy);
				mrz = (ra1.Next(360) / 180f) * (float)Math.PI;

				// Get ground height
				float grh;
				// Only heights strictly between -20 and 20 keep the spot. A rejected spot is not
				// retried, so fewer than cl_cnt items may be placed.
				grh = GetGroundHeight(new Vector3(rx, ry, 0));

				// Spawn if not too deep under water, or high above ground
				if (grh > -20f && grh < 20f) {

					// Makes a weighted pick over cumulative ranges. With weights [3, 1], rolls 0
					// to 2 pick the first entry and roll 3 picks the second. clut_pos stores x, y,
					// height and a whole-degree angle in radians, and clut_ci holds the matching
					// index into ci.
					roll = ra1.Next(csum);
					int prob = 0, pick = 0;

					for (k = 0; k < cprob.Count; k++) {
						if (roll >= prob && roll < prob + cprob[k]) {
							pick = k;
						}
						prob += cprob[k];
					}

					clut_pos.Add(new Vector4(
						rx,
						ry,
						grh,
						mrz));
					clut_ci.Add(cset[pick]);
				}
			}

			cset.Clear(); cprob.Clear();
		}
		#endregion

		#region InGround
		/// <summary>
		/// True inside the patch rectangle grown by 15 on each side, with the border itself
		/// excluded.
		/// </summary>
		public bool InGround(Vector3 pos) {
			if (pos.X > px - 15 && pos.Y > py - 15 &&
				pos.X < px + sx + 15 && pos.Y < py + sy + 15)
				return true;
			return false;
		}
		#endregion
		// Shared methods
		#region GetGroundHeight - Determine ground height
		public float GetGroundHeight(Vector3 Trans) {
			// 200 marks that no cell was found, so a point outside every cell, or one whose height
			// comes out at 200 or more, returns 0. The cell test relies on CreateMesh having
			// written grid positions into hmap.
			float gr = 200;
			double l1, l2, l3, l4, sl;
			for (int i = 0; i < hmap.Count - 1; i++)
				for (int j = 0; j < hmap[i].Count - 1; j++)
					if (
						(Trans.X >= hmap[i][j].X) &&
						(Trans.Y >= hmap[i][j].Y) &&
						(Trans.X <
							hmap[i+1][j+1].X) &&
						(Trans.Y <
							hmap[i+1][j+1].Y)) {
						
						l1 = Math.Sqrt(
							Math.Pow(Trans.X - hmap[i][j].X, 2) +
							Math.Pow(Trans.Y - hmap[i][j].Y, 2));
						l2 = Math.Sqrt(
							Math.Pow(Trans.X - hmap[i+1][j].X, 2) +
							Math.Pow(Trans.Y - hmap[i+1][j].Y, 2));
						l3 = Math.Sqrt(
							Math.Pow(Trans.X - hmap[i][j+1].X, 2) +
							Math.Pow(Trans.Y - hmap[i][j+1].Y, 2));
						l4 = Math.Sqrt(
							Math.Pow(Trans.X - hmap[i+1][j+1].X, 2) +
							Math.Pow(Trans.Y - hmap[i+1][j+1].Y, 2));

						// Dividing by a third of the total makes the four weights 1 - l/sl sum to
						// exactly 1, with nearer corners weighted more. At a cell centre every
						// l/sl is 3/4, so each corner gets 0.25 and the result is the mean height.
						sl = (l1 + l2 + l3 + l4) / 3;
						l1 = l1 / sl;
						l2 = l2 / sl;
						l3 = l3 / sl;
						l4 = l4 / sl;
						l1 = 1 - l1;
						l2 = 1 - l2;
						l3 = 1 - l3;
						l4 = 1 - l4;

						double zn = l1 * hmap[i][j].Z +
							l2 * hmap[i+1][j].Z +
							l3 * hmap[i][j+1].Z +
							l4 * hmap[i+1][j+1].Z;

						// If several cells contain the point, the lowest estimate wins.
						if (zn < gr) gr = (float)zn;

					}
			if (gr == 200) gr = 0;
			return gr;
		}
		#endregion
	}
}
