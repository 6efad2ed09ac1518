/*
 * MapInfo names a map file and holds a music list of MapMusic entries, each with fname, prob, from
 * and to values, and both classes write and read a matching binary layout. MapInfo's record starts
 * with an int that Load reads into ver but does not use, and ends with three ints and two strings
 * that Load reads and drops.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace RPGView {
	public class MapInfo
	{
		public string fname = "";
		public List<MapMusic> music = new List<MapMusic>();
		/// <summary>
		/// room is not part of the saved record.
		/// </summary>
		public List<String> room = new List<String>();
		public string mname = "";
	
		public MapInfo()
		{
		}
		public MapInfo(BinaryReader r)
		{
			Load(r);
		}	
		public MapInfo(string fname)
		{
			this.fname = fname;
		}	
		
		public void Save(BinaryWriter w)
		{
			w.Write(0);
			w.Write(fname);
			w.Write(mname);
			w.Write(music.Count);
			for (int i = 0; i < music.Count; i++)
				music[i].Save(w);
			w.Write(0);
			w.Write(0);
			w.Write(0);
			w.Write("");
			w.Write("");
		}
		public void Load(BinaryReader r)
		{
			int ver = r.ReadInt32();
			fname = r.ReadString();
			
			mname = r.ReadString();
			
			int cnt = r.ReadInt32();
			// music is not cleared first, so loading into a MapInfo that already has entries
			// appends to them.
			for (int i = 0; i < cnt; i++)
				music.Add(new MapMusic(r));
			r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
			r.ReadString();
			r.ReadString();
		}		
	}
	
	public class MapMusic
	{
		public string fname = "";
		public int prob = 100;
		public int from = 0;
		public int to = 24;
		
		public MapMusic()
		{
		}
		public MapMusic(BinaryReader r)
		{
			Load(r);
		}
		
		public void Save(BinaryWriter w)
		{
			w.Write(fname);
			w.Write(prob);
			w.Write(from);
			w.Write(to);
		}
		public void Load(BinaryReader r)
		{
			fname = r.ReadString();
			prob = r.ReadInt32();
			from = r.ReadInt32();
			to = r.ReadInt32();
		}
	}
}
