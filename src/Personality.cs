/*
 * Holds an actor's identity texts, default clothing and body values, and its lists of stats and
 * flags. The stat helpers find stats by name with a full scan, so getters return the last match,
 * or -1 if there is none, and setters change every match. SaveProgress and LoadProgress share one
 * binary layout, in which placeholder fields are written as empty strings, zeros and false and are
 * skipped on load.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RPGView {
	public class Personality {
		public string name = "";
		public string relation = "";
		public string com_title = "";
		public string notes = "";
		public string descr = "";
		public int def_clothes;
		public int uj_ind;
		public int gender;
		public int body_type;
		
		public List<StatInfo> si = new List<StatInfo>();
		public List<ActorFlag> af = new List<ActorFlag>();

		/// <summary>
		/// -1 comes back both for a missing stat and for a stat whose value is -1.
		/// </summary>
		public double StatVal(string name) {
			double retval = -1;
			for (int i = 0;i<si.Count;i++)
				if (si[i].name == name)
					retval = si[i].Val;
			return retval;
		}

		public void StatDispName(string name, string dname) {
			for (int i = 0; i < si.Count; i++)
				if (si[i].name == name)
					si[i].disp_name = dname;
		}

		public void StatVal(string name, int val) {
			for (int i = 0; i < si.Count; i++)
				if (si[i].name == name)
					si[i].Val = val;
		}

		public double StatMax(string name) {
			double retval = -1;
			for (int i = 0; i < si.Count; i++)
				if (si[i].name == name)
					retval = si[i].max_val;
			return retval;
		}

		public void StatMax(string name, int val) {
			for (int i = 0; i < si.Count; i++)
				if (si[i].name == name)
					si[i].max_val = val;
		}

		public void StatAdd(string name, int add_val) {
			for (int i = 0; i < si.Count; i++)
				if (si[i].name == name)
					si[i].Val += add_val;
		}


		public bool IsStat(string name) {
			bool isit = false;
			for (int i=0; i < si.Count; i++)
				if (si[i].name == name)
					isit = true;
			return isit;
		}

		/// <summary>
		/// Stats and flags are rebuilt through their copy constructors, while uj_ind and body_type
		/// keep their current values.
		/// </summary>
		public void Copy(Personality src) {
			name = src.name;
			relation = src.relation;
			com_title = src.com_title;
			notes = src.notes;
			def_clothes = src.def_clothes;
			descr = src.descr;
			gender = src.gender;

			si.Clear();
			for(int i=0; i<src.si.Count; i++) 
				si.Add(new StatInfo(src.si[i]));
			
			af.Clear();
			for (int i = 0; i < src.af.Count; i++)
				af.Add(new ActorFlag(src.af[i]));

		}

		/// <summary>
		/// Stats are written as two counted lists, first the full records and then their dependency
		/// formulas, which LoadProgress reads back in the same order.
		/// </summary>
		public void SaveProgress(BinaryWriter w) {
			w.Write(com_title);
			w.Write(def_clothes);
			w.Write(name);
			w.Write(uj_ind);
			w.Write(relation);
			w.Write("");
			w.Write("");
			w.Write(0); //expiration
			w.Write(0); //alias
			w.Write(0); //stays in map

			w.Write(si.Count);
			for (int i = 0; i < si.Count; i++)
				si[i].Save(w,0);
			
			w.Write(af.Count);
			for (int i = 0; i < af.Count; i++)
				w.Write(af[i].val);
			
			w.Write(si.Count);
			for (int i = 0; i < si.Count; i++)
				w.Write(si[i].depend);
			w.Write(0); //ai type
			w.Write(0); //anim number
			w.Write(false);
			w.Write(false);
			w.Write(false);
		}

		/// <summary>
		/// Saved entries beyond the current stat or flag lists are read and dropped, stats through
		/// the scratch object, so the stream stays aligned. Stats and flags missing from the save
		/// keep their values.
		/// </summary>
		public void LoadProgress(BinaryReader r) {
			StatInfo scratch = new StatInfo("", 0, 0, 100);
			com_title = r.ReadString();
			def_clothes = r.ReadInt32();
			name = r.ReadString();
			uj_ind = r.ReadInt32();
			relation = r.ReadString();
			r.ReadString(); //notes
			r.ReadString(); //descr
			r.ReadInt32(); //expiration
			r.ReadInt32(); //alias
			r.ReadInt32(); //stays in map

			int pom = r.ReadInt32();
			for (int i = 0; i < pom; i++)
				if (i < si.Count)
					si[i].Load(r,(int)StatSource.ALL);
				else
					scratch.Load(r,(int)StatSource.ALL);

			pom = r.ReadInt32();
			for (int i = 0; i < pom; i++)
				if (i < af.Count)
					af[i].val = r.ReadBoolean();
				else
					r.ReadBoolean();
			
			pom = r.ReadInt32();
			for (int i = 0; i < pom; i++)
				if (i < si.Count)
					si[i].depend = r.ReadString();
				else
					r.ReadString();

			r.ReadInt32(); //ai type
			r.ReadInt32(); //anim number
			r.ReadBoolean();
			r.ReadBoolean();
			r.ReadBoolean();

		}
	}
}
