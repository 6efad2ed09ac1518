/*
 * Holds one floating message's text, ac_ind and type, and saves or loads them as a fixed binary
 * record of those three values followed by two zero ints.
 */
using System.Windows.Forms;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace RPGView {
	public class FloatingMsg {
		public string text;
		public int ac_ind;
		public int type = 0;
		
		public FloatingMsg(string text, int ac_ind, int type)
		{
			this.text = text;
			this.ac_ind = ac_ind;
			this.type = type;
		}
		
		public void Save(BinaryWriter w)
		{
			w.Write(text);
			w.Write(type);
			w.Write(ac_ind);
			// Load reads these two zeros and drops them, so Save and Load must keep the same field
			// order.
			w.Write(0);
			w.Write(0);	
		}
		public void Load(BinaryReader r)
		{
			text = r.ReadString();
			type = r.ReadInt32();
			ac_ind = r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();	
		}		
	}
}
