/*
 * Stores a named idea with a priority, text lines and a list of ScriptInfo entries. Saves and
 * loads them in one layout: name, priority, the counted text lines, then the counted scripts.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace RPGView {
	public class IdeasInfo
	{
		public string name = "";
		public int priority = 0;
		public List<string> text = new List<string>();
		public List<ScriptInfo> script = new List<ScriptInfo>();
		
		public void Save(BinaryWriter w)
		{
			w.Write(name);
			w.Write(priority);
			
			w.Write(text.Count);
			for (int i = 0; i< text.Count; i++)
				w.Write(text[i]);
				
			w.Write(script.Count);
			for (int i = 0; i< script.Count; i++)
				script[i].Save(w);
		}
		public void Load(BinaryReader r)
		{
			name = r.ReadString();
			priority = r.ReadInt32();
			
			// Each list is cleared before reading, so Load replaces rather than appends, and each
			// count prefix gives the number of items that follow.
			int size = r.ReadInt32();
			text.Clear();
			for (int i = 0; i < size; i++)
				text.Add(r.ReadString());
			
			size = r.ReadInt32();
			script.Clear();
			for (int i = 0; i < size; i++)
			{
				script.Add(new ScriptInfo());
				script[i].Load(r);
			}
		}
	}
}
