using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using RPGView;

namespace DataGen
{
    // Combat: a bandit (act020) on the Outskirts combat map, a wisp the player can summon (act021), the spell
    // Spark (spells.dat) and the charm that equips it, the player's Vitality, the combat HUD and the arrow the
    // player shoots.
    static partial class Program
    {
        // Item categories and shops of itemsinfo.dat and the player's stats, filled by every part that has them.
        static List<ItemCathegory> item_cats = new List<ItemCathegory>();
        static List<ShopInventory> shops = new List<ShopInventory>();
        static List<StatInfo> player_stats = new List<StatInfo>();

        static void Combat()
        {
            CombatArt();

            // Spark: on an enemy (target 0 = cmode 0) it takes 15 hp; two casts need more mana than the 150 at
            // the start of combat.
            SpellInfo spark = new SpellInfo(0) { name = "Spark", target = 0, mana_cost = 80, range = 30 };
            spark.script.Add(new ScriptInfo("combat", "hp+", 0, -15, 0));
            using (BinaryWriter w = Bin(@"univ\scen\files\spells.dat"))
            {
                w.Write(1);
                spark.Save(w);
            }

            int ic = CombatItems();

            // Vitality (a RUN stat with HP_MOD) adds twice its value to the player's health in combat. (Items need
            // a player stat too: ItemsInfo.AddToInventory charges p.si[money_si], index 0 without a money stat.)
            StatInfo vit = new StatInfo("vitality", 10, 0, 50) { disp_name = "Vitality", cat = (int)StatType.RUN };
            vit.si_effect.Add((int)StatWhich.HP_MOD);
            vit.si_eff_descr.Add("Health +2 a point in combat");
            item_cats[IC_GOODS].it[IT_BREAD].escript.Add(new ScriptInfo("pstat", "+", player_stats.Count, 1, 0));
            player_stats.Add(vit);

            // The bandit waits at the post (pdef1 20) of the Outskirts and attacks once the player is within 10,
            // or 13 when the player attacks (CombatAI.CombatStart). Below 20 hp its mind can be broken.
            ActorSpec bandit = new ActorSpec { name = "Bandit", model = "person.vel", com_title = "Bandit", descr = "A robber of travellers." };
            int stand = bandit.Spot("stand.spot", 0, SELF);
            bandit.Spot("walk.spot", 0, SELF);
            int attack = bandit.Spot("attack.spot", 0, SELF);
            int dead = bandit.Spot("dead.spot", 0, SELF);
            int broken = bandit.Spot("broken.spot", 0, SELF);
            bandit.Schedule("ambush", 0, 0, 20, stand, 0, -1, ActorSpec.Script("combat", "enemy", -1));
            // After death (CombatAI: desch), hidden till the next day.
            int fallen = bandit.Schedule("fallen", 0, 0, -2, dead, 0, -1, ActorSpec.Script("actor", "hidden", -1));
            bandit.schedules[fallen].trigger = 1;
            bandit.Stat("wealth", "Wealth", 15);
            bandit.stats[bandit.Stat("cruelty", "Cruelty", 8, 0, 10)].cat = 4;
            bandit.combat = new CombatSpec
            {
                hp = 100, damage1 = 10, damage2 = 20, range = 2, engage_dist = 10, can_break = 1,
                anim_attack = attack, anim_dead = dead, anim_broken = broken, anim_spent = dead, anim_stun = stand,
                death_delay = 100, desch = "fallen"
            };
            AddActor(@"univ\scen\actors\act020.dat", bandit);

            // The wisp: a clone group of one (Summoning looks clones up by clone_of), with no day of its own. Its
            // "summon" schedule makes it follow and fight for the player (combat allyf). Its start script unlocks
            // it in summon slot 0 and gives the player the Spark charm, equipped.
            ActorSpec wisp = new ActorSpec { name = "Wisp", model = "person.vel", com_title = "Wisp", descr = "A spirit bound to you.", copies = 1 };
            stand = wisp.Spot("stand.spot", 0, SELF);
            wisp.Spot("walk.spot", 0, SELF);
            attack = wisp.Spot("attack.spot", 0, SELF);
            dead = wisp.Spot("dead.spot", 0, SELF);
            wisp.Schedule("summon", 0, 0, -2, stand, 0, -1, ActorSpec.Script("combat", "allyf", -1));
            wisp.combat = new CombatSpec
            {
                hp = 60, damage1 = 8, damage2 = 14, range = 2, engage_dist = 15, mp_cost = 30, com_p = 5, hud_pos = 0,
                anim_attack = attack, anim_dead = dead, anim_broken = dead, anim_spent = dead,
                anim_stun = stand, death_delay = 100, desch = "none"     // no such schedule: gone till summoned again
            };
            wisp.start_script.Add(RefVal(ActorSpec.Script("combat", "unlock_summon"), wisp));
            wisp.start_script.Add(ActorSpec.Script("item", "add", ic, 0, 1));
            wisp.start_script.Add(ActorSpec.Script("item", "equip", -2, ic, 0));
            AddActor(@"univ\scen\actors\act021.dat", wisp);
        }

        // The Charms category with one slot and the Spark charm, which puts spell 0 into HUD spell slot 0 when
        // equipped. Returns the category's index.
        static int CombatItems()
        {
            ItemCathegory c = new ItemCathegory { name = "Charms", descr = "Charms bind spells to you." };
            c.sd.Add(new SlotData { name = "Charm", type = 1, px = 20, py = 20, cat = 0 });
            ItemData charm = new ItemData { name = "Spark charm", desc = "Casts Spark (80 mana).", img = "spark.jpg", type = 3, batch_size = 1 };
            charm.slot.Add(0);
            charm.escript.Add(new ScriptInfo("combat", "equip_spell", 0, 0, 0));
            c.it.Add(charm);
            item_cats.Add(c);
            charm.icat = item_cats.Count - 1;
            return item_cats.Count - 1;
        }

        // Placeholder art: the HUD model and its textures, the arrow the player shoots, combat spots, icons.
        static void CombatArt()
        {
            // The HUD as PlayerInfo reads it: meshes 6 (summon button), 7..16 (summon slots) and 17..19 (spell
            // slots), joints HP_LIGHT and MP_LIGHT, textures 0..14 and two mesh sets covering every mesh.
            string hud = "# combat HUD: PlayerInfo.InitHUD, UpdateHUD, DrawHUD, Summoning.SummonMode\n";
            foreach (string m in new[] { "frame", "hp_bar", "mp_bar", "mindbreak", "com_power", "sum_options", "summon" })
                hud += "mesh " + m + "\n";
            for (int i = 0; i < 10; i++)
                hud += "mesh summon_slot" + i + "\n";
            for (int i = 0; i < 3; i++)
                hud += "mesh spell" + i + "\n";
            hud += "joint 0 0 0\njoint 0 0 0\n";
            List<string> tex = new List<string> { "summon01.jpg", "mindbreak01.jpg", "sum_opt01.jpg", "sum_opt02.jpg", "sum_opt03.jpg" };
            for (int i = 0; i < 3; i++)
                tex.Add("spell" + i + ".jpg");
            for (int i = 4; i <= 10; i++)
                tex.Add(string.Format("sum_opt{0:00}.jpg", i));
            foreach (string t in tex)
            {
                hud += "texture " + t + "\n";
                if (!t.StartsWith("spell"))
                    Blank(@"univ\textures\other\" + t);
            }
            hud += "meshset hud 20\nmeshset combat 20\n";
            Text(@"univ\models\other\hud01.vel", hud);

            Text(@"univ\models\other\firearrow01.vel", "mesh arrow 0 0 0 0.3\njoint 0 0 0\n");
            Text(@"univ\anims\attack.spot", "actor 3 10\n");
            Text(@"univ\anims\dead.spot", "actor 1 40\n");
            Text(@"univ\anims\broken.spot", "actor 1 40\n");
            Blank(@"univ\scen\images\items\spark.jpg");
        }

        // A small blank picture, PNG or JPEG by its name.
        static void Blank(string path)
        {
            using (Bitmap b = new Bitmap(8, 8))
            {
                using (Graphics g = Graphics.FromImage(b))
                    g.Clear(Color.Gray);
                b.Save(Full(path), path.EndsWith(".png") ? ImageFormat.Png : ImageFormat.Jpeg);
            }
        }

        // ItemsInfo.Load: the categories in the order of ItemCathegory.Load, then the shops; and the player's stats.
        static void WriteItems()
        {
            using (BinaryWriter w = Bin(@"univ\scen\files\itemsinfo.dat"))
            {
                w.Write(item_cats.Count);
                foreach (ItemCathegory c in item_cats)
                {
                    Strs(w, c.name, c.descr);
                    w.Write(c.sd.Count);
                    foreach (SlotData s in c.sd)
                    {
                        w.Write(s.name);
                        Ints(w, s.type, s.px, s.py, s.cat, 0, 0, 0);
                    }
                    w.Write(c.it.Count);
                    foreach (ItemData it in c.it)
                    {
                        Strs(w, it.name, it.desc, it.img);
                        w.Write(it.icat);
                        w.Write("");                                // used category
                        Ints(w, it.price, it.type, it.max_nmr, it.batch_size);
                        WriteScripts(w, it.escript);
                        w.Write(it.rank);
                        w.Write(it.slot.Count);
                        foreach (int s in it.slot)
                            w.Write(s);
                        WriteScripts(w, it.uscript);
                        Ints(w, it.loot, it.sellm, it.duel_role, it.duel_cat, it.duel_diff, 0, 0, 0, 0, 0, 0);
                        w.Write(false);
                        w.Write(false);
                        w.Write(false);
                    }
                }
                w.Write(shops.Count);
                foreach (ShopInventory sh in shops)
                    sh.Save(w);
                Ints(w, 0, 0, 0);
            }
            using (BinaryWriter w = Bin(@"univ\scen\files\playerstats.dat"))
            {
                w.Write(player_stats.Count);
                foreach (StatInfo st in player_stats)
                    WriteStat(w, st);
            }
        }
    }
}
