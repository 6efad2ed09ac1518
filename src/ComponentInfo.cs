/*
 * Describes one kind of placeable component, read field by field from a binary stream in a fixed
 * order: name and model file name, class and visibility values, weighted clutter-set entries,
 * animation entries, scale and accuracy points. cset and cprob are kept as parallel lists, so a
 * ground patch can total the weights of every component in a clutter set and pick one at random.
 */
using System.Collections.Generic;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using DirXObjects;

namespace RPGView {
	public class ComponentInfo {

		public string name;
		public int ctype; // component class (0 = floor, 1 = clutter,..)
		public int pass; // default signal pass through (0 = no, 1 = yes)
		public int vis;
		public string mod_f;
		public DirXModel mod = null;
		public int var_max = 0;
		public float sx;
		public float sy;
		public float sz;
		public bool is_wall = false;
		
		// clutter procedural generator
		public List<int> cset = new List<int>();
		public List<int> cprob = new List<int>();

		// component animations
		public List<ComponentInfoAnim> anim = new List<ComponentInfoAnim>();

		// floor/clutter spot1 accuracy lines
		public List<Vector3> acc_point = new List<Vector3>();

		// spot 2 data
		public List<Spot2Info> spot2 = new List<Spot2Info>();

		// group decoy
		public int group;

		// Texture animation
		public int variation = -1;

		#region Construct
		public ComponentInfo() {

			mod = new DirXModel();

			acc_point = new List<Vector3>();
			acc_point.Add(new Vector3(0, 0, 0));
			acc_point.Add(new Vector3(0, 0, 0));
			acc_point.Add(new Vector3(0, 0, 0));
		}
		#endregion
		/// <summary>
		/// Creates the empty model before Load, because Load stores only the model's file name in
		/// mod_f and never builds mod.
		/// </summary>
		public ComponentInfo(System.IO.BinaryReader r) {
			mod = new DirXModel();
			Load(r);
		}
		
		#region Load
		public void Load(System.IO.BinaryReader r) {
			name = r.ReadString();
			mod_f = r.ReadString();
			ctype = r.ReadInt32();
			pass = r.ReadInt32();
			group = r.ReadInt32();
			vis = r.ReadInt32();

			// clutter settings
			int cs_cnt = r.ReadInt32();
			cset.Clear(); cprob.Clear();
			for (int i = 0; i < cs_cnt; i++) {
				cset.Add(r.ReadInt32());
				cprob.Add(r.ReadInt32());
			}

			// OLD WRITE PROCEDURE USED TO ALLOW SPURIOUS -1's
			for (int i = 0; i < cset.Count; i++) {
				// Removes a -1 entry together with its weight so cset and cprob stay paired.
				// Stepping i back rechecks the entry that slid into slot i, so [-1, -1, 3] ends as
				// [3].
				if (cset[i] == -1) { cset.RemoveAt(i); cprob.RemoveAt(i); i--; }
			}

			int aa_cnt = r.ReadInt32();
			anim.Clear();
			for (int i = 0; i < aa_cnt; i++) {
				anim.Add(new ComponentInfoAnim());
				anim[i].file = r.ReadString();
				anim[i].phase = r.ReadInt32();
				anim[i].type = r.ReadInt32();
				anim[i].val1 = r.ReadInt32();
			}

			sx = r.ReadSingle();
			sy = r.ReadSingle();
			sz = r.ReadSingle();

			// floor/clutter spot1 accuracy data
			int ac_cnt = r.ReadInt32();
			acc_point.Clear();
			for (int i = 0; i < ac_cnt; i++) {
				acc_point.Add(new
					Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()));
			}

			// Read and discarded so the reader ends past this record; spot2 keeps whatever it
			// held.
			r.ReadInt32(); // spot 2 target count
		}
		#endregion
    }
}
