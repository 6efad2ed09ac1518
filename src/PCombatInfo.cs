/*
 * Holds a character's combat stats and state: damage range, armor, health and mana with
 * regeneration, combat points, clothing indices, timers and three spell slots with icons and
 * cooldowns. Health and mana are private and reached through HP and MP, which clamp their values,
 * while Regenerate adds the regeneration rates and caps at the maxima. SaveProgress and
 * LoadProgress write and read every persisted field in one fixed order, including reserved zero
 * and false values, so the two must be changed together.
 */
using System.Collections.Generic;
using System.IO;

namespace RPGView
{
    public class PCombatInfo
    {
        public int hp_max = 300; //only used in combat with enemies
        public int mp_max = 150; //only used in combat with enemies
        public int hp_base = 300; //only used in combat with enemies
        public int mp_base = 150; //only used in combat with enemies
        public int com_p = 10;
        public int com_max;
        public int com_base = 10;
        public int damage1 = 5;
        public int damage2 = 15;
        public int damage_type = 0;
        public int dmg_phys_perc = 0;
        public int armor = 1;
        public int resist = 1;
        public int range = 30;
        public int engage_dist = 40;
        public float hp_reg = 0.1f;
        public float mp_reg = 0.18f;
        public int armor_type;
        public int combat_clothes = 3;
        public int civil_clothes = 0;
        public int slave_cnt;
        public int anim_scn_spot; //index of scene spot that is used for combat animation if empty (from couple)
        public int casting = -1; //when casting a spell and other actions are not possible
        public int attacked_timer = -1;
        public int combat_timer = -1;
        public int combat_anim = 3;
        public int state;
        public int focus; //the state where the focus lies
        public List<SpellInfo> spell = new List<SpellInfo>();
        public SpellInfo aspell = new SpellInfo(0); //currently active spell
        public int[] spell_slot = new int[3]; //index for active (<0 is not active)
        public string[] spell_icon = new string[3]; //icon for active spell
        public int[] spell_cooldown = new int[3]; //time until spell can be used again

        /// <summary>
        /// These start at the default maxima, and code outside this class changes them only through
        /// HP and MP.
        /// </summary>
        private float hp = 300;
        private float mp = 150;

        /// <summary>
        /// Marks every slot as inactive with an empty icon, so that ActiveEffect and SaveProgress
        /// see defined values; BinaryWriter cannot write a null string.
        /// </summary>
        public PCombatInfo() {
            for (int i = 0; i < spell_slot.Length; i++) {
                spell_slot[i] = -1;
                spell_icon[i] = "";
            }
        }

        /// <summary>
        /// Returns true when any slot holds the given value, so passing -1 reports whether any slot
        /// is empty.
        /// </summary>
        public bool ActiveEffect(int effect) {
            bool ret = false;
            for (int i = 0; i < spell_slot.Length; i++)
                if (spell_slot[i] == effect)
                    ret = true;
            return ret;
        }

        public void SaveProgress(BinaryWriter w) {
            w.Write(damage1);
            w.Write(damage2);
            w.Write(damage_type);
            w.Write(range);
            w.Write(armor);
            w.Write(armor_type);
            w.Write(hp);
            w.Write(mp);
            w.Write(hp_reg);
            w.Write(mp_reg);
            w.Write(hp_max);
            w.Write(mp_max);
            w.Write(hp_base);
            w.Write(mp_base);
            w.Write(com_p);
            w.Write(com_max);
            w.Write(com_base);
            w.Write(slave_cnt);
            w.Write(combat_clothes);
            w.Write(civil_clothes);
            w.Write(casting);
            w.Write(state);
            w.Write(focus);
            w.Write(attacked_timer);
            w.Write(combat_timer);
            w.Write(combat_anim);
            // The slot count is written first so that LoadProgress can handle a saved count that
            // differs from the array size.
            w.Write(spell_slot.Length);
            for (int i = 0; i < spell_slot.Length; i++) {
                w.Write(spell_slot[i]);
                w.Write(spell_icon[i]);
                w.Write(spell_cooldown[i]);
                w.Write(0);
                w.Write(0);
            }
            // After the slot block come dmg_phys_perc and resist, then four zero integers and
            // three false booleans that LoadProgress reads and discards.
            w.Write(dmg_phys_perc);
            w.Write(resist);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(false);
            w.Write(false);
            w.Write(false);
        }

        public void LoadProgress(BinaryReader r) {
            damage1 = r.ReadInt32();
            damage2 = r.ReadInt32();
            damage_type = r.ReadInt32();
            range = r.ReadInt32();
            armor = r.ReadInt32();
            armor_type = r.ReadInt32();
            hp = r.ReadSingle();
            mp = r.ReadSingle();
            hp_reg = r.ReadSingle();
            mp_reg = r.ReadSingle();
            hp_max = r.ReadInt32();
            mp_max = r.ReadInt32();
            hp_base = r.ReadInt32();
            mp_base = r.ReadInt32();
            com_p = r.ReadInt32();
            com_max = r.ReadInt32();
            com_base = r.ReadInt32();
            slave_cnt = r.ReadInt32();
            combat_clothes = r.ReadInt32();
            civil_clothes = r.ReadInt32();
            casting = r.ReadInt32();
            state = r.ReadInt32();
            focus = r.ReadInt32();
            attacked_timer = r.ReadInt32();
            combat_timer = r.ReadInt32();
            combat_anim = r.ReadInt32();
            int len = r.ReadInt32();
            // Saved slots beyond the three array entries are read and discarded to keep the stream
            // aligned. If fewer slots were saved, the remaining slots keep their current values.
            for (int i = 0; i < len; i++) {
                if (i < spell_slot.Length) {
                    spell_slot[i] = r.ReadInt32();
                    spell_icon[i] = r.ReadString();
                    spell_cooldown[i] = r.ReadInt32();
                    r.ReadInt32();
                    r.ReadInt32();
                } else {
                    r.ReadInt32();
                    r.ReadString();
                    r.ReadInt32();
                    r.ReadInt32();
                    r.ReadInt32();
                }
            }
            dmg_phys_perc = r.ReadInt32();
            resist = r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadBoolean();
            r.ReadBoolean();
            r.ReadBoolean();
        }

        /// <summary>
        /// Adds one step of hp_reg and mp_reg on each call. Example: hp 299.95 with hp_reg 0.1 and
        /// hp_max 300 becomes 300.05 and is then capped to 300.
        /// </summary>
        public void Regenerate() {
            hp += hp_reg;
            mp += mp_reg;
            if (hp > hp_max)
                hp = hp_max;
            if (mp > mp_max)
                mp = mp_max ;
        }

        /// <summary>
        /// Clamped to at most hp_max and, unlike MP, to a lower bound of -1 rather than 0. Example:
        /// with hp_max 300, setting 350 stores 300 and setting -50 stores -1.
        /// </summary>
        public float HP {
            get {
                return hp;
            }
            set {
                hp = value;
                if (hp > hp_max) hp = hp_max;
                if (hp < -1) hp = -1;
            }
        }

        /// <summary>
        /// Clamped to the range 0 to mp_max, so setting -5 stores 0.
        /// </summary>
        public float MP {
            get {
                return mp;
            }
            set {
                mp = value;
                if (mp > mp_max) mp = mp_max;
                if (mp < 0) mp = 0;
            }
        }
    }
}
