/*
 * Stores a tip's name, image, text lines, next index, run_when value and pause flag. Saves and
 * loads them in the same order, ending with a counted list of lines that Load clears before
 * refilling.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace RPGView {
	public class TipInfo
	{
		public string name = "new";
		public string image = "";
		public List<string> line = new List<string>();
		public int next = -1;
		/// <summary>
		/// state is not written by Save or read by Load, so it starts at 0 on each new object.
		/// </summary>
		public int state = 0;//stan wyswietlania 
		public int run_when = 0; // czy uruchamiać na poczatku
		public bool pause_game = false;
		
		public void Save(BinaryWriter w)
		{
			w.Write(name);
			w.Write(image);
			w.Write(next);
			w.Write(run_when);
			w.Write(pause_game);
			
			w.Write(line.Count);
			for (int i = 0; i< line.Count; i++) 
				w.Write(line[i]);
		}		
		public void Load(BinaryReader r)
		{
			name = r.ReadString();
			image = r.ReadString();
			next = r.ReadInt32();
			run_when = r.ReadInt32();
			pause_game = r.ReadBoolean();
			int size = r.ReadInt32();
			line.Clear();
			for (int i = 0; i < size; i++)
			 	line.Add(r.ReadString());
		}		
	}
}
