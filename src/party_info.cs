/*
 * Holds a party's definition and progress: name, schedule flag, dist, reset, id, countdown and a
 * list of PartyTicketInfo with fill slots. Load reads the definition record and rebuilds the
 * tickets, while SaveProgress and LoadProgress use a separate, shorter progress record.
 * LoadProgress applies saved values only when the stored name matches this party's name and only
 * to tickets that already exist, so tickets must be built first, e.g. by Load.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace RPGView {
	public class PartyInfo {
		public string name = "new_party";
		public bool sch_active;
		public int dist;
		public int reset;
		public int id;
		public List<PartyTicketInfo> ticket = new List<PartyTicketInfo>();
		public int countdown;
		
		public PartyInfo(){}
		public PartyInfo(BinaryReader r)
		{
			Load(r);
		}
		public void SaveProgress(BinaryWriter w)
		{
			w.Write(name);
			w.Write(sch_active);
			
			w.Write(ticket.Count);

			for (int i = 0; i < ticket.Count; i++)
			{
				// Each ticket's fill length is written first so LoadProgress can read the right
				// count even when array sizes differ.
				w.Write(ticket[i].fill.Length);
				for (int k = 0; k < ticket[i].fill.Length; k++)
					w.Write(ticket[i].fill[k]);
				w.Write(ticket[i].available);
				w.Write(0);
				w.Write(0);
				w.Write(0);
			}
			w.Write(countdown);
			w.Write(0);
			w.Write(0);
		}
		public void LoadProgress(BinaryReader r)
		{
			string stored_name = r.ReadString();
			if (stored_name == name)
			{		
				sch_active = r.ReadBoolean();
				int fill_num;
				int ticket_num = r.ReadInt32();
				
				for (int i = 0; i < ticket_num; i++)
				{
					// Saved tickets beyond the current list are read and dropped; e.g. 3 stored
					// with 2 present drops the third.
					if (i < ticket.Count)
					{
						fill_num = r.ReadInt32();
						// Fill values past the array end are skipped; a stored length of 30
						// against 24 slots reads and drops the last 6.
						for (int k = 0; k < fill_num; k++)
						if (k < ticket[i].fill.Length)
							ticket[i].fill[k] = r.ReadInt32();
						else r.ReadInt32();
						ticket[i].available = r.ReadBoolean();
						r.ReadInt32();
						r.ReadInt32();
						r.ReadInt32();
					}
					else
					{
						fill_num = r.ReadInt32();
						for (int k = 0; k < fill_num; k++)
							r.ReadInt32();
						r.ReadBoolean();
						r.ReadInt32();
						r.ReadInt32();
						r.ReadInt32();
					}
				}
				countdown = r.ReadInt32();
				r.ReadInt32();
				r.ReadInt32();
			}
			else
			{
				// On a name mismatch the whole record is read in the same shape so the next reader
				// starts in the right place.
				r.ReadBoolean();
				int ticket_num = r.ReadInt32();
				int fill_num;
				
				for (int i = 0; i < ticket_num; i++)
				{
					fill_num = r.ReadInt32();
					for (int k = 0; k < fill_num; k++)
						r.ReadInt32();
					r.ReadBoolean();
					r.ReadInt32();
					r.ReadInt32();
					r.ReadInt32();
				}
				r.ReadInt32();
				r.ReadInt32();
				r.ReadInt32();
			}
		}
		public void Load(BinaryReader r)
		{
			name = r.ReadString();
			sch_active = r.ReadBoolean();
			dist = r.ReadInt32();
			reset = r.ReadInt32();
			id = r.ReadInt32();
			r.ReadBoolean();
			r.ReadInt32();
			r.ReadInt32();
			
			ticket.Clear();
			int ticket_num = r.ReadInt32();
			for (int i = 0; i < ticket_num; i++)
			{
				ticket.Add(new PartyTicketInfo());
				// The ticket definition mixes kept and dropped fields; fill is not read here and
				// keeps its -1 defaults.
				ticket[i].ticket_name = r.ReadString();
				r.ReadString();
				ticket[i].available = r.ReadBoolean();
				r.ReadInt32();
				ticket[i].type = r.ReadInt32();
				ticket[i].order_comp = r.ReadInt32();
				ticket[i].optional = r.ReadBoolean();
				r.ReadInt32();
				r.ReadInt32();
				r.ReadInt32();
				r.ReadBoolean();
				r.ReadBoolean();
				r.ReadBoolean();
			}
			
			r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
			r.ReadBoolean();
			r.ReadBoolean();
			r.ReadBoolean();
		}
	}

	public class PartyTicketInfo {
		public int type;
		public string ticket_name = "new_ticket";
		public int[] fill = new int[24];
		public bool available = true;
		public int order_comp;
		public bool optional = false;
		/// <summary>
		/// All 24 fill slots start at -1.
		/// </summary>
		public PartyTicketInfo()
		{
			for (int i = 0; i < fill.Length; i++)
				fill[i] = -1;
		}
	}
}
