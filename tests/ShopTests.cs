using System.Windows.Forms;
using Microsoft.DirectX;
using DirXObjects;
using Xunit;

namespace RPGView.Tests
{
    // Tomas's stall, the player's inventory and the storage, through the game window and its items
    // window (ItemsForm over ItemsInfo), clicked where ItemsInfo draws.
    public class ShopTests : WindowTest
    {
        // the sample game's catalogue (datagen/Shop.cs)
        const int CLOTHES = 0, GOODS = 1, HAT = 0, COAT = 1, ARMOUR = 2, BREAD = 0;
        /// <summary>
        /// Slot index of the body in the clothes category, used to find the worn coat.
        /// </summary>
        const int BODY = 1;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from its own new game
        /// after 20 frames.
        /// </summary>
        public ShopTests()
        {
            NewGameOnTheMenu();
            Frames(20);
        }

        ItemsInfo Item
        {
            get { return w.scene.p.item; }
        }

        ActorInfo Tomas
        {
            get { return Actor("Tomas"); }
        }

        double Money
        {
            // The money is the player stat with cat 5; Find gives null and the getter throws if no
            // such stat exists.
            get { return w.scene.p.si.Find(s => s.cat == 5).Val; }
        }

        static int Held(System.Collections.Generic.List<InventoryItem> inv, int ic, int it)
        {
            InventoryItem i = inv.Find(x => x.ic_nmr == ic && x.it_nmr == it);
            // An item with no entry counts as 0.
            return i == null ? 0 : i.amount;
        }

        // Clicks Tomas on the screen, then his reply.
        void Reply(string text)
        {
            ActorInfo t = Tomas;
            // Joint 0 of Tomas's model is carried through his animation offset, his Z rotation and
            // his position to the world point that is clicked.
            Vector3 j = Vector3.TransformCoordinate(new Vector3(), t.mod.JointPos(0) * Matrix.Translation(t.Act_Anim.off_pos) * Matrix.RotationZ(t.amc.Rot.Z) * Matrix.Translation(t.amc.Trans));
            ClickWorld(j);
            // Waits at most 100 frames for the conversation display before looking for the reply.
            for (int i = 0; i < 100 && !w.scene.com_disp.visible; i++)
                Frames(1);
            // Replies are lines of kind 2, matched on their exact text.
            DisplayLine r = w.scene.com_disp.ld.Find(l => l.kind == 2 && l.text == text);
            Assert.True(r != null, "no reply " + text);
            Frames(10);
            ClickScreen(r.x + 5, r.y + 5);
            Frames(1);
            Assert.True(w.ItemsOpen(), "the items window is closed");
        }

        void OpenShop()
        {
            // The tests treat InternalMessager(0, 0) on the player as opening the shop without the
            // conversation.
            w.scene.p.im.Add(new InternalMessager(0, 0));
            Frames(1);
        }

        // a click (1) or double click (2) in the items window
        void ClickAt(int x, int y, int l_butt = 1)
        {
            // A move with no button reaches the window first, then the press at the same spot.
            w.items.MouseAt(x, y, 0);
            w.items.MouseAt(x, y, l_butt);
        }

        // the grid cell where the shown list draws the item
        void ClickItem(int ic, int it, int l_butt = 1)
        {
            // Only entries whose pos is not -1 are shown in the current list.
            InventoryItem i = Item.inv.Find(x => x.ic_nmr == ic && x.it_nmr == it && x.pos != -1);
            Assert.True(i != null, "item not shown");
            // Six cells of 75 pixels per row from (350, 75), clicked 37 pixels in: pos 7 is column
            // 1, row 1, at (462, 187).
            ClickAt(350 + i.pos % 6 * 75 + 37, 75 + i.pos / 6 * 75 + 37, l_butt);
        }

        void ClickButton()   // BUY, Sell, Move, Take
        {
            ClickAt(100, 160);
        }

        void ClickInventoryTab()
        {
            ClickAt(420, 40);
        }

        void ClickOtherTab()    // the shop or storage
        {
            ClickAt(600, 40);
        }

        void ClickCategory(int ic)
        {
            // Category rows are 30 pixels apart below a first row: category 0 is clicked at y 65,
            // category 1 at y 95.
            ClickAt(270, 20 + (ic + 1) * 30 + 15);
        }

        [Fact]
        public void TomassReplyOpensHisShopAndTheGameWaitsUntilItCloses()
        {
            Reply("Show me your wares.");
            Assert.Equal(1, Item.mode);
            // Mode 1 shows the first shop's inventory as the items list.
            Assert.Equal(Item.shop[0].inv, Item.inv);
            // The clock's minutes and s stay still while the window is open and run again once it
            // closes.
            string clock = w.scene.time.m + ":" + w.scene.time.s;
            Frames(10);
            Assert.Equal(clock, w.scene.time.m + ":" + w.scene.time.s);

            w.items.Close();
            Assert.False(w.ItemsOpen());
            Frames(10);
            Assert.NotEqual(clock, w.scene.time.m + ":" + w.scene.time.s);
        }

        [Fact]
        public void BuyingTakesThePriceFromTheMoneyAndPutsTheItemInTheInventory()
        {
            w.KeyAt(Keys.I);
            ClickCategory(CLOTHES);
            // Double clicking the coat wears it before the shop opens.
            ClickItem(CLOTHES, COAT, 2);
            w.items.Close();
            OpenShop();
            ClickItem(CLOTHES, HAT);
            ClickButton();
            Assert.Equal(100 - 30, Money);
            Assert.Equal(1, Held(w.scene.p.inv, CLOTHES, HAT));

            // the worn coat is not sold twice, and a double click on BUY (over the body slot) leaves it on
            ClickCategory(CLOTHES);
            // Selecting the worn coat and pressing BUY must leave the money and the inventory as
            // they were.
            ClickItem(CLOTHES, COAT);
            ClickButton();
            Assert.Equal(100 - 30, Money);
            Assert.Equal(0, Held(w.scene.p.inv, CLOTHES, COAT));
            // The double click at the button's spot falls over the body slot; the coat must still
            // be worn afterwards.
            ClickAt(100, 160, 2);
            Assert.Equal(COAT, w.scene.p.slot.Find(s => s.ic_ind == CLOTHES && s.slot_ind == BODY).eq_it);
        }

        [Fact]
        public void SellingGivesMoneyBack()
        {
            OpenShop();
            ClickInventoryTab();
            ClickItem(GOODS, BREAD);
            ClickButton();
            // price 10 / batch 1 × sellm 50%
            Assert.Equal(100 + 5, Money);
            // The player starts with three loaves, and one goes.
            Assert.Equal(2, Held(w.scene.p.inv, GOODS, BREAD));

            // the money-back skill (effect 3, here always) does not cut a sale
            w.scene.p.skill.AddEffect(3, 100);
            ClickButton();
            Assert.Equal(100 + 10, Money);
            // the last loaf sold, Sell pays no more
            ClickButton();
            ClickButton();
            Assert.Equal(100 + 15, Money);
        }

        [Fact]
        public void AnItemDearerThanTheMoneyIsNotSold()
        {
            OpenShop();
            ClickItem(CLOTHES, ARMOUR);
            ClickButton();
            Assert.Equal(100, Money);
            Assert.Equal(0, Held(w.scene.p.inv, CLOTHES, ARMOUR));
        }

        [Fact]
        public void AnItemIsUsedEquippedAndUnequippedFromTheInventory()
        {
            w.KeyAt(Keys.I);
            Assert.True(w.ItemsOpen());
            Assert.Equal(0, Item.mode);

            // a loaf is eaten: a point of Vitality
            StatInfo vit = w.scene.p.si.Find(s => s.name == "vitality");
            double v = vit.Val;
            ClickCategory(GOODS);
            // A double click on bread uses it, taking one loaf.
            ClickItem(GOODS, BREAD, 2);
            Assert.Equal(2, Held(w.scene.p.inv, GOODS, BREAD));
            Assert.Equal(v + 1, vit.Val);
            SlotItem body = w.scene.p.slot.Find(s => s.ic_ind == CLOTHES && s.slot_ind == BODY);

            ClickCategory(CLOTHES);
            ClickItem(CLOTHES, COAT, 2);
            Assert.Equal(COAT, body.eq_it);
            Assert.Equal(0, Held(w.scene.p.inv, CLOTHES, COAT));

            SlotData sd = Item.ic[CLOTHES].sd[BODY];
            // A double click on the body slot, at its px and py, takes the coat off into the
            // inventory.
            ClickAt(sd.px + 37, sd.py + 37, 2);
            Assert.Equal(-1, body.eq_it);
            Assert.Equal(1, Held(w.scene.p.inv, CLOTHES, COAT));

            // a script takes the coat off after the Goods view was the last one picked
            ClickItem(CLOTHES, COAT, 2);
            ClickCategory(GOODS);
            w.items.Close();
            w.scene.p.ac_dummy.ApplyScripts(new System.Collections.Generic.List<ScriptInfo> { new ScriptInfo("item", "unequip", -2, CLOTHES, COAT) }, -1);
            Assert.Equal(-1, body.eq_it);
            Assert.Equal(1, Held(w.scene.p.inv, CLOTHES, COAT));
        }

        [Fact]
        public void AnItemMovesToTomassStorageAndBack()
        {
            Reply("Keep something for me.");
            // Mode 2 is storage, with Tomas as the actor holding it.
            Assert.Equal(2, Item.mode);
            Assert.Same(Tomas, Item.aact);

            ClickInventoryTab();
            ClickItem(GOODS, BREAD);
            ClickButton();
            Assert.Equal(2, Held(w.scene.p.inv, GOODS, BREAD));
            // One loaf moves from the player's three to Tomas.
            Assert.Equal(1, Held(Tomas.inv, GOODS, BREAD));

            ClickOtherTab();
            ClickItem(GOODS, BREAD);
            ClickButton();
            // Taking it back returns the player to three and leaves Tomas with nothing.
            Assert.Equal(3, Held(w.scene.p.inv, GOODS, BREAD));
            Assert.Empty(Tomas.inv);
        }
    }
}
