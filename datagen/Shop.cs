using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using RPGView;

namespace DataGen
{
    // Items, Tomas's stall and the player's money: <scen>\files\itemsinfo.dat as ItemsInfo.Load reads it,
    // <scen>\files\playerstats.dat, blank item pictures, and Tomas (act010) at his stall in the town, who
    // sells (reply "show shop") and keeps things for the player (reply "item ac_inv").
    static partial class Program
    {
        // item categories and their items, by index
        public const int IC_CLOTHES = 0, IC_GOODS = 1;
        public const int IT_HAT = 0, IT_COAT = 1, IT_ARMOUR = 2;
        public const int IT_BREAD = 0;

        static void Shop()
        {
            List<SlotData> clothes_slots = new List<SlotData>
            {
                // type 1: may stay empty; cat 0: a slot of the player; px, py inside the body picture
                new SlotData { name = "Head", type = 1, px = 60, py = 20, cat = 0 },
                new SlotData { name = "Body", type = 1, px = 60, py = 140, cat = 0 },
            };
            List<ItemData> clothes = new List<ItemData>
            {
                new ItemData { name = "Hat", desc = "A felt hat.", img = "hat.png", price = 30, type = 3, sellm = 50, slot = { 0 } },
                new ItemData { name = "Coat", desc = "A warm woollen coat.", img = "coat.png", price = 60, type = 3, sellm = 50, slot = { 1 } },
                new ItemData { name = "Plate armour", desc = "Shining and heavy.", img = "armour.png", price = 500, type = 3, sellm = 50, slot = { 1 } },
            };
            List<ItemData> goods = new List<ItemData>
            {
                new ItemData { name = "Bread", desc = "A loaf of bread.", img = "bread.png", price = 10, type = 0, sellm = 50 },
            };
            ShopInventory stall = new ShopInventory { name = "Tomas's stall" };
            stall.inv.Add(new InventoryItem(IC_CLOTHES, IT_HAT, 1));
            stall.inv.Add(new InventoryItem(IC_CLOTHES, IT_COAT, 1));
            stall.inv.Add(new InventoryItem(IC_CLOTHES, IT_ARMOUR, 1));
            stall.inv.Add(new InventoryItem(IC_GOODS, IT_BREAD, 1));

            using (BinaryWriter w = Bin(@"univ\scen\files\itemsinfo.dat"))
            {
                w.Write(2);
                WriteCategory(w, "Clothes", "Things to wear.", IC_CLOTHES, clothes_slots, clothes);
                WriteCategory(w, "Goods", "Things to eat and use.", IC_GOODS, new List<SlotData>(), goods);
                w.Write(1);
                stall.Save(w);
                Ints(w, 0, 0, 0);
            }
            foreach (ItemData it in clothes)
                BlankImage(@"univ\scen\images\items\" + it.img);
            foreach (ItemData it in goods)
                BlankImage(@"univ\scen\images\items\" + it.img);

            // money: the player stat of cat 5; "dollar" is shown as $
            using (BinaryWriter w = Bin(@"univ\scen\files\playerstats.dat"))
            {
                w.Write(1);
                WriteStat(w, new StatInfo("Money", 100, 0, 100000) { name = "dollar", cat = 5, start_val = 100 });
            }

            ActorSpec tomas = new ActorSpec { name = "Tomas", model = "person.vel", com_title = "Tomas", descr = "A trader." };
            int stand = tomas.Spot("stand.spot", 0, SELF);
            tomas.Spot("walk.spot", 0, SELF);
            int wares = tomas.Reply("Show me your wares.", -1, ActorSpec.Script("show", "shop", 0));
            int keep = tomas.Reply("Keep something for me.", -1, ActorSpec.Script("item", "ac_inv", -1));
            int bye = tomas.Reply("Goodbye.");
            int hello = tomas.Conversation("Hello", "Welcome to my stall. Bread, hats, coats, and that fine armour if you have the money.", wares, keep, bye);
            tomas.Schedule("At the stall", 0, 0, 10, stand, 0, hello);
            // the player's first things, given once at the start of a new game
            tomas.start_script.Add(ActorSpec.Script("item", "add", IC_CLOTHES, IT_COAT, 1));
            tomas.start_script.Add(ActorSpec.Script("item", "add", IC_GOODS, IT_BREAD, 3));
            AddActor(@"univ\scen\actors\act010.dat", tomas);
        }

        // ItemCathegory.Load, SlotData.Load and ItemData.Load.
        static void WriteCategory(BinaryWriter w, string name, string descr, int icat, List<SlotData> sd, List<ItemData> it)
        {
            Strs(w, name, descr);
            w.Write(sd.Count);
            foreach (SlotData s in sd)
            {
                w.Write(s.name);
                Ints(w, s.type, s.px, s.py, s.cat, 0, 0, 0);
            }
            w.Write(it.Count);
            foreach (ItemData i in it)
            {
                Strs(w, i.name, i.desc, i.img);
                w.Write(icat);
                w.Write("");                                // used category
                Ints(w, i.price, i.type, i.max_nmr, i.batch_size);
                WriteScripts(w, i.escript);
                w.Write(i.rank);
                w.Write(i.slot.Count);
                foreach (int s in i.slot)
                    w.Write(s);
                WriteScripts(w, i.uscript);
                Ints(w, i.loot, i.sellm, i.duel_role, i.duel_cat, i.duel_diff);
                Ints(w, 0, 0, 0, 0, 0, 0);
                w.Write(false);
                w.Write(false);
                w.Write(false);
            }
        }

        // a small grey picture
        static void BlankImage(string path)
        {
            string full = Path.Combine(root, path.Replace('\\', '/'));
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            using (Bitmap b = new Bitmap(8, 8))
            {
                using (Graphics g = Graphics.FromImage(b))
                    g.Clear(Color.Gray);
                b.Save(full, ImageFormat.Png);
            }
        }
    }
}
