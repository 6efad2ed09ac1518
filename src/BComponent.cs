using System.Collections.Generic;
using DirXObjects;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace RPGView {
	/// <summary>
	/// Component placed on the map; ci_ind indexes the component info list.
	/// </summary>
	public class BComponent {
		
		public int ci_ind; // Component info index
		public Vector3 trans;
		public Vector3 rot;

		public int act_anim;
		public int anim_time;

		public bool sel = false;
		public bool free = true;

		public int reserved = -1;
		public int ac_res = -1;
		public int ac_pers = -1;

		// corner accurary data
		public List<Vector3> acc_point;

		// construction procedure
		public int pdef1;
		public int pdef2;
		public int pdef3;

		// texture animation variation
		public int variation;

		// procedural sfx attenuation
		public int improv;

		// assigned build building index
		public int build_ind;

		// component clipping plane offset
		public int pom;

		// structure vizibility at game start
		public bool visible = true;

		// remove wall with this component
		public bool rem_wall = false;

		// animations
		public bool has_anim = false;
		public Animation anim = new Animation(1000);

		// object visible at first frame
		public bool vis_start;

		#region Construct
		public BComponent() {
			acc_point = new List<Vector3>();
		}
		#endregion
		#region Tick
		public void Tick(int step) {
			if (has_anim)
				anim.Tick(step);
		}
		#endregion
		#region Construct plus params
		public BComponent(
			int ind,
			Vector3 trans,
			Vector3 rot) {
			ci_ind = ind;
			this.trans = trans;
			this.rot = rot;
			acc_point = new List<Vector3>();
			reserved = -1;
		}
		public BComponent(int ind, float x, float y, float rz) {
			ci_ind = ind;
			trans = new Vector3(x, y, 0);
			rot = new Vector3(0, 0, rz);
			acc_point = new List<Vector3>();
		}
		#endregion
		#region Move
		/// <summary>
		/// The offset is given in the component's own frame and rotated by Z, then Y, then X before
		/// being added, so a move along X follows the component's facing.
		/// </summary>
		public void Move(Vector3 offs) {
			offs.TransformCoordinate(
				Matrix.RotationZ(rot.Z) *
				Matrix.RotationY(rot.Y) *
				Matrix.RotationX(rot.X));
			trans += offs;
		}
		#endregion
		#region Load
		/// <summary>
		/// Reads a fixed record layout; every ignored read keeps the stream aligned for the next
		/// record, so none may be dropped.
		/// </summary>
		public void Load(System.IO.BinaryReader r) {
			r.ReadString(); // Ignore


			ci_ind = r.ReadInt32();
			trans = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
			rot = new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());

			r.ReadInt32(); // Free storage integer (ignored)

			pdef1 = r.ReadInt32();
			pdef2 = r.ReadInt32();
			pdef3 = r.ReadInt32();
			variation = r.ReadInt32();
			// The Boolean is a single byte, so it must stay between the int32 fields exactly as
			// written here.
			vis_start = r.ReadBoolean();

			improv = r.ReadInt32();
			rem_wall = r.ReadBoolean();

			int nacc = r.ReadInt32();
			acc_point.Clear();
			for (int i = 0; i < nacc; i++) {
				acc_point.Add(
					new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()));
			}

			// Three one-byte and three int32 spare fields close every record.
			r.ReadBoolean(); // Free byte
			r.ReadBoolean(); // Free byte
			r.ReadBoolean(); // Free byte

			r.ReadInt32(); // Free int
			r.ReadInt32(); // Free int
			r.ReadInt32(); // Free int
		}
		#endregion
	}
}
