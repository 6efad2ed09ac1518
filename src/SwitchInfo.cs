/*
 * Reads a switch definition from binary: name, description, icon, start visibility and state, and
 * type, then ScriptInfo lists for switching on and off. After loading, the live is_vis and is_on
 * flags are set from the start values.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace RPGView {
	public class SwitchInfo
	{
		public string name = "";
		public string descr = "";
		
		public bool vis_start = false;
		public bool on_start = false;
		
		public string icon = "";
		public int type = 0;
		
		public List<ScriptInfo> on_script = new List<ScriptInfo>();
		public List<ScriptInfo> off_script = new List<ScriptInfo>();
		
		public bool is_vis = false;
		public bool is_on = false;
		
		public SwitchInfo(){}
		public SwitchInfo(BinaryReader r)
		{
			Load(r);
		}
		
		public void Load(BinaryReader r)
		{
			name = r.ReadString();
			descr = r.ReadString();
			icon = r.ReadString();
			
			vis_start = r.ReadBoolean();
			on_start = r.ReadBoolean();
			type = r.ReadInt32();
			// Six ints and three bools in the record are read and dropped to reach the script
			// counts.
			r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
			r.ReadBoolean();
			r.ReadBoolean();
			r.ReadBoolean();
			
			int script_num = r.ReadInt32();
			on_script.Clear();
			for (int i = 0; i < script_num; i++)
			{
				on_script.Add(new ScriptInfo());
				on_script[i].Load(r);
			}

			script_num = r.ReadInt32();
			off_script.Clear();
			for (int i = 0; i < script_num; i++)
			{
				off_script.Add(new ScriptInfo());
				off_script[i].Load(r);
			}
			// Load always resets the live state, so calling it again discards any change made
			// since.
			is_vis = vis_start;
			is_on = on_start;
		}
		
	}
}
