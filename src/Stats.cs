/*
 * Holds one combatant's duel values with a fixed binary save layout, plus a pairing of a delay
 * with a list of scripts.
 */
using System.Collections.Generic;
using System.IO;

namespace RPGView {
	public class DuelingVals {
		public int[] armor = new int[3];
		public int damage = 8;
		public int blocking_eff = 70;
		public int att_delay = 180;
		public int rec_delay = 60;
		public float move_speed = 0.025f;
		public float difficulty = 0.8f;
		public float range = 6.5f;
		public int health = 0;
		public int health_max = 100;
		public int anim = 0;			//current primary animation
		public int eq_cat = -1;
		public int combat_stat = 0; //0=in progress,1=won,2=lost,3=fled
		public bool is_dead = false;

		/// <summary>
		/// The armor count is written first, and twelve zero ints and two false values pad the
		/// layout after combat_stat and is_dead.
		/// </summary>
		public void SaveProgress(BinaryWriter w) {
			w.Write(armor.Length);
			for (int i = 0; i < armor.Length; i++)
				w.Write(armor[i]);
			w.Write(damage);
			w.Write(range);
			w.Write(blocking_eff);
			w.Write(att_delay);
			w.Write(rec_delay);
			w.Write(move_speed);
			w.Write(difficulty);
			w.Write(health);
			w.Write(health_max);
			w.Write(anim);
			w.Write(combat_stat);
			w.Write(0);
			w.Write(0);
			w.Write(0);
			w.Write(0);
			w.Write(0);
			w.Write(0);
			w.Write(0);
			w.Write(0);
			w.Write(0);
			w.Write(0);
			w.Write(0);
			w.Write(0);
			w.Write(is_dead);
			w.Write(false);
			w.Write(false);
		}

		/// <summary>
		/// Saved armor entries beyond the three slots are read and dropped, and if fewer are saved
		/// the rest keep their values.
		/// </summary>
		public void LoadProgress(BinaryReader r) {
			int pom = r.ReadInt32();
			for (int i = 0; i < pom; i++)
				if (i < armor.Length)
					armor[i] = r.ReadInt32();
				else
					r.ReadInt32();
			damage = r.ReadInt32();
			range = r.ReadSingle();
			blocking_eff = r.ReadInt32();
			att_delay = r.ReadInt32();
			rec_delay = r.ReadInt32();
			move_speed = r.ReadSingle();
			difficulty = r.ReadSingle();
			health = r.ReadInt32();
			health_max = r.ReadInt32();
			anim = r.ReadInt32();
			combat_stat = r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
			is_dead = r.ReadBoolean();
			r.ReadBoolean();
			r.ReadBoolean();

		}

	}

	/// <summary>
	/// Pairs a delay value, set by the constructor, with the scripts it applies to.
	/// </summary>
	public class DelayScripts {
		public int delay = 1;
		public List<ScriptInfo> scripts = new List<ScriptInfo>();
		public DelayScripts(int sdelay) {
			delay = sdelay;
		}
	}
}
