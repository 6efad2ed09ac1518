/*
 * Defines three data holders. Variant is a set of strings, two ints and a flag that are serialized
 * in one fixed order with placeholder slots. LTransitions and ProbListItem are plain integer
 * containers with no serialization of their own.
 */
namespace RPGView
{
    public class Variant
    {
        public string relation = "", model_file = "", com_title = "", descr = "";
        public int copies_nmr = 0;
        public string port_name = "", port_image = "", port_text = "";
        public bool port_show = false;

        public int name_file = 0;
        public void Save(System.IO.BinaryWriter w)
        {
			w.Write(relation);
			w.Write(model_file);
			w.Write(com_title);
            w.Write(copies_nmr);
            // name_file is written after copies_nmr, and Load reads it at that same position.
            w.Write(name_file);
            w.Write(port_name);
            w.Write(port_image);
            w.Write(port_text);
            w.Write(port_show);
			// The three zero ints after port_show and the false bool after descr are placeholders.
			// Load reads and discards them at the same positions, so a new field must be added to
			// both methods at matching spots.
			w.Write(0);
			w.Write(0);
			w.Write(0);
			w.Write(descr);
			w.Write(false);
        }

        public void Load(System.IO.BinaryReader r)
        {
            relation = r.ReadString();
            model_file = r.ReadString();
            com_title = r.ReadString();
            copies_nmr = r.ReadInt32();
            name_file = r.ReadInt32();
            port_name = r.ReadString();
            port_image = r.ReadString();
            port_text = r.ReadString();
            port_show = r.ReadBoolean();
			r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
			descr = r.ReadString();
			r.ReadBoolean();
        }
    }

    public class LTransitions
    {
        public int val1, val2;
        public LTransitions()
        {
        }
        public LTransitions(int v1, int v2)
        {
            val1 = v1;
            val2 = v2;
        }
    }

	public class ProbListItem {
		public int ind;
		/// <summary>
		/// prob starts at 100 unless the copy constructor takes src.prob.
		/// </summary>
		public int prob = 100;
		public ProbListItem() {
		}
		public ProbListItem(int v1) {
			ind = v1;
		}
		public ProbListItem(ProbListItem src) {
			ind = src.ind;
			prob = src.prob;
		}
	}
}
