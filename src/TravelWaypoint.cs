/*
 * Describes a travel point with a map index, two positions, an opening range, a restriction and
 * assigned and closed flags, and saves, loads or copies that progress state. The reader
 * constructor loads directly, and the copy constructor goes through Copy.
 */
using System.Windows.Forms;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace RPGView {
	public class TravelWaypoint
	{
		public string name = "Not assigned";
		public int map = -1;
		public Vector3 mp;
		public Vector3 gp;
		
		public int open_from;
		public int open_to;
		public int restriction;
		
		public bool assigned = false;
		public bool closed = false;
		
		public TravelWaypoint()
		{
		}
		public TravelWaypoint(BinaryReader r)
		{
			LoadProgress(r);
		}
		public TravelWaypoint(TravelWaypoint src)
		{
			Copy(src);
		}

		public void SaveProgress(BinaryWriter w)
		{
			w.Write(name);
			w.Write(map);
			// Only X and Y of each vector are stored, so after loading, Z keeps whatever value the
			// object already had.
			w.Write(mp.X);
			w.Write(mp.Y);
			w.Write(gp.X);
			w.Write(gp.Y);
			w.Write(open_from);
			w.Write(open_to);
			w.Write(assigned);
			w.Write(restriction);
			// Three zero ints close the record, and LoadProgress reads and drops them.
			w.Write(0);
			w.Write(0);
			w.Write(0);
		}
		public void LoadProgress(BinaryReader r)
		{
			name = r.ReadString();
			map = r.ReadInt32();
			mp.X = r.ReadSingle();
			mp.Y = r.ReadSingle();
			gp.X = r.ReadSingle();
			gp.Y = r.ReadSingle();
			open_from = r.ReadInt32();
			open_to = r.ReadInt32();
			assigned = r.ReadBoolean();
			restriction = r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
		}

		public void Copy(TravelWaypoint src)
		{
			// closed is neither copied here nor saved.
			name = src.name;
			map = src.map;
			mp = src.mp;
			gp = src.gp;
			open_from = src.open_from;
			open_to = src.open_to;
			assigned = src.assigned;
			restriction = src.restriction;
		}

	}
}
