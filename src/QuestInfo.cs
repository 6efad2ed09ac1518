/*
 * Holds a quest's name, title, start and end times, type, texts, phase values and two ScriptInfo
 * lists, and reads them from a binary record. The class has Load but no Save. Both script lists
 * are cleared before refilling, and values the record carries but the class does not keep are read
 * and dropped so the reader stays aligned.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using RPGView;

namespace RPGView {
	public class QuestInfo {
		public string name = "";		
		public string title = "";		
		public int start_day;		
		public int start_hour;		
		public int start_min;			
		public int end_day = 500;		
		public int end_hour;			
		public int end_min;				
		public int type;					
		public int start_with;
		public int end_with;
		
		public string start_text = "";		public string end_text = "";	
		
		public int phase_change;		
		public int phase;
		
		public List<ScriptInfo> sscript = new List<ScriptInfo>();
		public List<ScriptInfo> escript = new List<ScriptInfo>();
		
		public QuestInfo(string name)
		{
			this.name = name;
		}
		/// <summary>
		/// Returns phase_change when it is positive, else phase; e.g. phase 2 with phase_change 0
		/// gives 2, and with phase_change 3 gives 3.
		/// </summary>
		public int GetPhase()
		{
			int res = phase;
			if (phase_change > 0) res = phase_change;
		
			return res;
		}
		public void Load(BinaryReader r)
		{
			name = r.ReadString();
			title = r.ReadString();
			start_day = r.ReadInt32();
			start_hour = r.ReadInt32();
			start_min = r.ReadInt32();
			start_with = r.ReadInt32();
			end_day = r.ReadInt32();
			end_hour = r.ReadInt32();
			end_min = r.ReadInt32();
			end_with = r.ReadInt32();
			type = r.ReadInt32();
			
			// A string stored between type and the start scripts, read and dropped.
			r.ReadString();
			
			int script_num = r.ReadInt32();
			sscript.Clear();
			for (int i = 0; i < script_num; i++)
			{
				sscript.Add(new ScriptInfo());
				sscript[i].Load(r);
			}
			
			start_text = r.ReadString();
			end_text = r.ReadString();
			
			script_num = r.ReadInt32();
			escript.Clear();
			for (int i = 0; i < script_num; i++)
			{
				escript.Add(new ScriptInfo());
				escript[i].Load(r);
			}			
			// Five trailing ints close the record and are discarded.
			r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
		}
		
	}
}
