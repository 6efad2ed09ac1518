using System.Collections.Generic;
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
                // type 1: used up by a double click in the inventory; its script (Combat.cs) gives a point of Vitality
                new ItemData { name = "Bread", desc = "A loaf of bread.", img = "bread.png", price = 10, type = 1, sellm = 50 },
            };
            ShopInventory stall = new ShopInventory { name = "Tomas's stall" };
            stall.inv.Add(new InventoryItem(IC_CLOTHES, IT_HAT, 1));
            stall.inv.Add(new InventoryItem(IC_CLOTHES, IT_COAT, 1));
            stall.inv.Add(new InventoryItem(IC_CLOTHES, IT_ARMOUR, 1));
            stall.inv.Add(new InventoryItem(IC_GOODS, IT_BREAD, 1));

            // Shop() adds the first categories, so IC_CLOTHES and IC_GOODS are their indices.
            item_cats.Add(Category("Clothes", "Things to wear.", clothes_slots, clothes));
            item_cats.Add(Category("Goods", "Things to eat and use.", new List<SlotData>(), goods));
            shops.Add(stall);
            foreach (ItemData it in clothes)
                Blank(@"univ\scen\images\items\" + it.img);
            foreach (ItemData it in goods)
                Blank(@"univ\scen\images\items\" + it.img);

            // money: the player stat of cat 5; "dollar" is shown as $
            player_stats.Add(new StatInfo("Money", 100, 0, 100000) { name = "dollar", cat = 5, start_val = 100 });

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

        static ItemCathegory Category(string name, string descr, List<SlotData> sd, List<ItemData> it)
        {
            ItemCathegory c = new ItemCathegory { name = name, descr = descr };
            c.sd.AddRange(sd);
            foreach (ItemData i in it)
            {
                i.icat = item_cats.Count;
                c.it.Add(i);
            }
            return c;
        }
    }
}
