/*
 * Drives an item screen drawn into a PictureBox bitmap. It has four modes: the player's inventory
 * with equipment slots (mode 0), a shop's stock (mode 1), another actor's stock (mode 2), and the
 * player's own list while trading with either of them (mode 3, where old_mode says which). Load
 * fills the item categories and shops, and SetImage binds the drawing surface. Before any Redraw,
 * one of InitInventory, InitShop or InitTransfer points the shared inv, bck_inv and slot lists at
 * the right owner. MouseControl turns pointer events into selection, hover, buy, sell, move, take,
 * equip and unequip actions, then calls Redraw. Redraw repaints everything from the fields and
 * also recomputes price, item_avail and the grid positions that later clicks read back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using DirXObjects;

namespace RPGView {

    /// <summary>
    /// Screen layout used by the drawing and hit tests: the left panel is x 0-200, the category
    /// list x 200-350, and a 6x7 grid of 75px cells starts at x 350, y 75. The info panel starts at
    /// x 800 and the tab headers sit above y 75.
    /// </summary>
    public class ItemsInfo {
        public PictureBox img;
        public Graphics g;
        public string resp_dir;

        /// <summary>
        /// Item categories; each holds the item definitions (it) and slot definitions (sd) indexed
        /// by the ic_nmr/it_nmr and ic_ind/slot_ind values used everywhere below.
        /// </summary>
        public List<ItemCathegory> ic = new List<ItemCathegory>();
        /// <summary>
        /// The list shown in the grid. It is not a copy: it points at the player's, a shop's or an
        /// actor's own list, so edits through it change that owner's stock.
        /// </summary>
        public List<InventoryItem> inv = new List<InventoryItem>();
        /// <summary>
        /// The shop's or actor's list, kept so the header tab can switch back to it after mode 3
        /// has pointed inv at the player's list.
        /// </summary>
        public List<InventoryItem> bck_inv = new List<InventoryItem>();
        public List<ShopInventory> shop = new List<ShopInventory>();
        /// <summary>
        /// Equipment slot entries of whoever is being equipped: the player's after InitInventory,
        /// the actor's after InitTransfer. EquipedItem, SlotInfo and the equip methods all read
        /// this list.
        /// </summary>
        public List<SlotItem> slot = new List<SlotItem>();

        /// <summary>
        /// money_si is the index into p.si of the money stat. ic_sel/it_sel name the selected item
        /// by category and item index, and inv_sel is its index in inv. icat_sel is the category
        /// filter, where -1 means "All". price is set by Redraw, and stays -1 when no price
        /// applies.
        /// </summary>
        public int money_si=0, inv_sel, price, ic_sel = 0, icat_sel = -1, it_sel = -1;
        /// <summary>
        /// Hover indexes used only to choose what DrawInfo shows. cat_hover counts the "All" row as
        /// 0, so category k is stored as k+1.
        /// </summary>
        public int inv_hover = -1, shop_ind = 0, slot_hover=-1, cat_hover = -1;
        /// <summary>
        /// The mode to return to from mode 3: 1 for a shop, 2 for an actor, 0 when no trade is
        /// open, in which case the right header tab is ignored.
        /// </summary>
        public int old_mode;

        /// <summary>
        /// 0 player inventory, 1 shop, 2 other actor, 3 player list while trading; Redraw and
        /// MouseControl branch on this value.
        /// </summary>
        public int mode=0;
        /// <summary>
        /// Both are written by Redraw and read by the next MouseControl. item_avail gates the buy,
        /// sell, move and take buttons. slots_present means the selected category has slots for
        /// this actor, which hides the take panel and the grid selection.
        /// </summary>
        public bool item_avail = false, slots_present;

        public Pen pBlack2 = new Pen(Color.Black, 2);
        public Pen pBlack1 = new Pen(Color.Black, 1);

        /// <summary>
        /// Player state: inventory, slots, stats (si), skills, combat spell slots and model; it
        /// must be set before any Init or Redraw call.
        /// </summary>
        public PlayerInfo p;
        private Random ra1 = new Random();
        public Font fCalibry10 = new Font("Calibri", 10);
        public Font fCalibry13 = new Font("Calibri", 13, FontStyle.Bold);
        public Font fCalibry13r = new Font("Calibri", 13, FontStyle.Regular);
        public Font fCalibry12 = new Font("Calibri", 12, FontStyle.Regular);
        public Font fCalibry14b = new Font("Calibri", 14, FontStyle.Bold);
        public Font fCalibry12b = new Font("Calibri", 12, FontStyle.Bold);
        public Font fCalibry18b = new Font("Calibri", 18, FontStyle.Bold);

        public SolidBrush sbLight = new SolidBrush(Color.FromArgb(240, 220, 200));
        public SolidBrush sbRed = new SolidBrush(Color.FromArgb(255, 160, 140));
        public SolidBrush sbGrey = new SolidBrush(Color.FromArgb(160, 150, 145));
        public SolidBrush sbDark = new SolidBrush(Color.FromArgb(75, 70, 70));
        public SolidBrush sbBlack = new SolidBrush(Color.FromArgb(35, 35, 35));
        /// <summary>
        /// Used only for ParseLongStr when DrawInfo wraps description text.
        /// </summary>
        ServiceCollection sc=new ServiceCollection();
        private Bitmap body_bmp;
        /// <summary>
        /// The actor whose stock is open in mode 2. Its inventory is also what ItemCheck reads when
        /// player is false.
        /// </summary>
        public ActorInfo aact;
        public Image timg;
        string shop_name = "General store";

        /// <summary>
        /// Scratch list for RecomputeMS, holding the model indices to restore; it is cleared at the
        /// start of each call.
        /// </summary>
        private List<int> plist = new List<int>();
 
        /// <summary>
        /// Loads the body picture drawn behind the stat bars in mode 0. If the file is missing, a
        /// blank 196x418 bitmap is used, so Redraw can always draw it.
        /// </summary>
        public ItemsInfo(string uresp_dir) {
            resp_dir = uresp_dir;
            if (body_bmp != null) body_bmp.Dispose();
            if (File.Exists(resp_dir + "images\\items\\body01.jpg")) body_bmp = new Bitmap(resp_dir + "images\\items\\body01.jpg");
            else body_bmp = new Bitmap(196, 418);
        }

        /// <summary>
        /// Must be called before Redraw. Drawing goes into the PictureBox's current Image through a
        /// Graphics made from it, so img.Image must already hold a bitmap. The previous Graphics is
        /// disposed because it would otherwise stay tied to the old image.
        /// </summary>
        public void SetImage(PictureBox simg) {
            if (g != null) g.Dispose();
            img = simg;
            g = Graphics.FromImage(img.Image);
        }

        /// <summary>
        /// Clears selection and hover so that no index from the previous list is reused against the
        /// newly bound inv. old_mode is zeroed here, so callers that open a trade set it again
        /// afterwards.
        /// </summary>
        public void ResetInv() {
            it_sel = -1;
            inv_hover = -1;
            slot_hover = -1;
            old_mode = 0;
        }

        /// <summary>
        /// Opens the player's own inventory: binds inv and slot to the player's lists and leaves no
        /// trade to return to.
        /// </summary>
        public void InitInventory() {
            mode = 0;
            inv = p.inv;
            old_mode = 0;
            ResetInv();
            slot = p.slot;

            // Hides every slot definition first, so that only slots the player actually has end up
            // visible.
            for (int i = 0; i < ic.Count; i++) {
                for (int j = 0; j < ic[i].sd.Count; j++) ic[i].sd[j].visible = false;
            }

            // Each slot entry's ic_ind and slot_ind must index into ic and its sd list, or this
            // throws.
            for (int i = 0; i < slot.Count; i++) {
                ic[slot[i].ic_ind].sd[slot[i].slot_ind].visible = true;
            }
        }

        /// <summary>
        /// Opens shop number nmr; an index outside the shop list is ignored and nothing changes.
        /// The slot list is not rebound here, so it keeps whatever the previous Init set.
        /// </summary>
        public void InitShop(int nmr) {
            if (nmr < 0 || nmr >= shop.Count) return;

            ResetInv();
            shop_ind = nmr;
            // inv and bck_inv are the same list object here, so buying and selling edit the shop's
            // stored stock.
            inv = shop[nmr].inv;
            bck_inv = shop[nmr].inv;
            old_mode = 1;


            if ((shop_ind != -1) && (shop_ind < shop.Count)) shop_name = shop[shop_ind].name;
            else shop_name = "General store";
            // Clearing the filter shows the whole shop stock under "All".
            ic_sel = -1;
            icat_sel = -1;

            mode = 1;
        }

        /// <summary>
        /// Opens another actor's stock: the grid shows its list, and equip actions in mode 2 work
        /// on its slots and apply scripts to it. An empty title falls back to "Storage" as the
        /// panel caption.
        /// </summary>
        public void InitTransfer(ActorInfo ac) {
            ResetInv();
            mode = 2;
            inv = ac.inv;
            bck_inv = ac.inv;
            old_mode = 2;
            shop_name = ac.pers.com_title;
            if(shop_name=="") shop_name="Storage";

            ic_sel = -1;
            icat_sel = -1;

            aact = ac;
            slot = aact.slot;
        }
       
        /// <summary>
        /// With amount &gt; 0, true when the chosen inventory (player's or aact's) has an entry
        /// with at least that many units, or, when count_equip is set, when the item sits in a
        /// slot. With amount &lt;= 0 it asks the opposite question: true only when no entry has a
        /// positive amount and the item is not equipped, whatever count_equip is. For example,
        /// ItemCheck(c, i, 0, false, true) after the last unit is sold returns true.
        /// </summary>
        public bool ItemCheck(int ic_ind, int it_ind, int amount, bool count_equip,bool player) {
            bool found=false;
            if (amount > 0) {
                if (player) { 
                    for (int i = 0; i < p.inv.Count; i++) {
                        if ((p.inv[i].ic_nmr == ic_ind) && (p.inv[i].it_nmr == it_ind) && (p.inv[i].amount >= amount)) found = true;
                    }
                }
                if (!player) {
                    for (int i = 0; i < aact.inv.Count; i++) {
                        if ((aact.inv[i].ic_nmr == ic_ind) && (aact.inv[i].it_nmr == it_ind) && (aact.inv[i].amount >= amount)) found = true;
                    }
                }
            
            // EquipedItem reads the currently bound slot list, which is the actor's after
            // InitTransfer even when player is true.
            if (count_equip && EquipedItem(ic_ind,it_ind)) found = true;
            }
            else {
                // Starts true and is cleared by any positive stack or by an equipped copy.
                found = true;
                if (player) {
                    for (int i = 0; i < p.inv.Count; i++) {
                        if ((p.inv[i].ic_nmr == ic_ind) && (p.inv[i].it_nmr == it_ind) && (p.inv[i].amount > 0)) found = false;
                    }
                }
                if (!player) {
                    for (int i = 0; i < aact.inv.Count; i++) {
                        if ((aact.inv[i].ic_nmr == ic_ind) && (aact.inv[i].it_nmr == it_ind) && (aact.inv[i].amount > 0)) found = false;
                    }
                }
                if (found && EquipedItem(ic_ind, it_ind)) found = false;
            }
            return found;
        }

        /// <summary>
        /// Consumes up to amount units one at a time. Each unit present is removed and its escript
        /// applied to the player. Once the stack runs out, the remaining iterations do nothing, so
        /// asking for 3 with 2 held uses 2.
        /// </summary>
        public void ItemUse(int ic_ind, int it_ind, int amount) {
            for (int i = 0; i < amount; i++) {
                if (ItemCheck(ic_ind, it_ind, 1, false, true)) {
                    AddToInventory(ic_ind, it_ind, p.inv, 0, -1, true);
                    p.ac_dummy.ApplyScripts(ic[ic_ind].it[it_ind].escript, -1);
                }
            }
        }

        /// <summary>
        /// Full repaint from the current fields, in the order header tabs, left panel for the mode,
        /// category list, grid, slots, items, info panel. Besides drawing it sets price,
        /// item_avail, slots_present, each category's set_ok and each inv entry's pos, which
        /// MouseControl and GetItem depend on afterwards.
        /// </summary>
        public void Redraw() {
            money_si = 0;
            // The last stat with cat 5 is taken as money. If none has cat 5, money_si stays 0, so
            // the first stat is used.
            for (int i = 0; i < p.si.Count; i++) if (p.si[i].cat == 5) money_si = i;
            g.Clear(Color.FromArgb(75, 70, 70));
            g.DrawRectangle(pBlack2, 1, 1, img.Width - 1, img.Height - 1);
            g.DrawRectangle(pBlack2, 1, 1, 200, img.Height - 1);
            g.DrawRectangle(pBlack2, 200, 1, 150, img.Height - 1);

            // The active tab is drawn with the black fill and light text, the inactive one dark
            // and grey. The trade tab appears in modes 0/3 only while a trade is open (old_mode 1
            // or 2).
            if (mode == 0 || mode==3) {
                g.FillRectangle(sbBlack, 355, 15, 140, 45);
                g.DrawRectangle(pBlack1, 355, 15, 140, 45);
                g.DrawString("Inventory", fCalibry18b, sbLight, 375, 22);

                if (old_mode==1 || old_mode==2) {
                    g.FillRectangle(sbDark, 535, 15, TextRenderer.MeasureText(shop_name, fCalibry18b).Width + 30, 45);
                    g.DrawRectangle(pBlack1, 535, 15, TextRenderer.MeasureText(shop_name, fCalibry18b).Width + 30, 45);
                    g.DrawString("→", fCalibry18b, sbLight, 500, 22);
                    g.DrawString(shop_name, fCalibry18b, sbGrey, 550, 22);
                }
            }

            if (mode == 1 || mode==2) {
                g.FillRectangle(sbDark, 355, 15, 140, 45);
                g.DrawRectangle(pBlack1, 355, 15, 140, 45);
                g.DrawString("Inventory", fCalibry18b, sbGrey, 375, 22);
              
                g.FillRectangle(sbBlack, 535, 15, TextRenderer.MeasureText(shop_name, fCalibry18b).Width + 30, 45);
                g.DrawRectangle(pBlack1, 535, 15, TextRenderer.MeasureText(shop_name, fCalibry18b).Width + 30, 45);
                
                g.DrawString("←", fCalibry18b, sbLight, 500, 22);
                g.DrawString(shop_name, fCalibry18b, sbLight, 550, 22);
            }

            // Reset so that the buy click in MouseControl is refused unless this repaint computes
            // a price.
            price = -1;
            if (mode == 0) {
                // Mode 0 panel: the body picture with one bar per stat of cat 1, then a separator
                // and one grey bar per stat of cat 4. Each row is 15px, so the third cat 1 stat
                // gets its label at y 455.
                g.DrawImage(body_bmp, 2, 2);
                int ind=0;
                for (int i = 0; i < p.si.Count; i++) {
                    if (p.si[i].cat == 1) {
                        g.DrawString(p.si[i].disp_name, fCalibry10, sbLight, 10, 425 + ind * 15);

                        DrawBar(80, 430+ind * 15, 110, 3, p.si[i].Val,p.si[i].max_val,Color.FromArgb(p.si[i].bar_r,p.si[i].bar_g,p.si[i].bar_b));

                        ind++;
                    }
                }
                // Drawn after the first group, so its height moves with how many cat 1 stats there
                // are.
                g.DrawLine(pBlack1, 0, 427 + ind * 15, 200, 427 + ind * 15);
                for (int i = 0; i < p.si.Count; i++) {
                    if (p.si[i].cat == 4) {
                        g.DrawString(p.si[i].disp_name, fCalibry10, sbLight, 10, 426 + ind * 15);

                        DrawBar(80, 435 + ind * 15, 110, 3, p.si[i].Val, p.si[i].max_val, Color.FromArgb(200, 200, 200));

                        ind++;
                    }
                }
            }

            // Shop panel: the item picture box at 63,70 and the BUY button at 63,150 (75x25),
            // whose rectangle MouseControl tests for clicks. BUY is drawn grey first and redrawn
            // light only when affordable.
            if (mode == 1) {
                g.DrawString(shop_name, fCalibry14b, sbLight, 100 - TextRenderer.MeasureText(shop_name, fCalibry14b).Width / 2, 27);

                g.DrawRectangle(pBlack2, 63, 70, 75, 75);
                g.DrawRectangle(pBlack2, 63, 150, 75, 25);

                g.DrawString("BUY", fCalibry13, sbGrey, 83, 151);

                if (it_sel != -1) {
                    ItemData it = ic[ic_sel].it[it_sel];
                    timg = Image.FromFile((resp_dir + "images\\items\\" + it.img).Replace('\\', Path.DirectorySeparatorChar));
                    g.DrawImage(timg, new Rectangle(64, 71, 73, 73)); timg.Dispose();
                    g.DrawString(it.name, fCalibry13, sbLight, 10, 200);

                    // Every shop entry for this item scales the price by its price_mod percent and
                    // by the shop's pm percent, truncated to int. For example, price 200 with
                    // price_mod 150 and pm 80 gives 200*1.5*0.8 = 240.
                    price = it.price;
                    if ((shop_ind != -1) && (shop_ind < shop.Count)) {
                        for (int i = 0; i < shop[shop_ind].inv.Count; i++) {
                            if ((shop[shop_ind].inv[i].ic_nmr == ic_sel) && (shop[shop_ind].inv[i].it_nmr == it_sel)) price = (int)(price * (shop[shop_ind].inv[i].price_mod/100.0) *  (shop[shop_ind].pm/100.0));
                        }
                    }

                    if (price <= p.si[money_si].Val) g.DrawString("BUY", fCalibry13, sbLight, 83, 151);
                    g.DrawString("Price:   " + FormatPrice(price), fCalibry13r, sbLight, 15, 220);

                    // The money line turns red when the player cannot afford the price.
                    if (p.si[money_si].Val >= price) g.DrawString("Your " + p.si[money_si].disp_name.ToLower() + ":   " + FormatPrice((int)p.si[money_si].Val), fCalibry13r, sbLight, 15, 240);
                    else g.DrawString("Your " + p.si[money_si].disp_name.ToLower() + ":   " + FormatPrice((int)p.si[money_si].Val), fCalibry13r, sbRed, 15, 240);

                    // Count of this item the player already holds; it is shown only for types 0
                    // and 1 below.
                    int amount = 0;
                    for (int i = 0; i < p.inv.Count; i++) {
                        if ((p.inv[i].ic_nmr == ic_sel) && (p.inv[i].it_nmr == it_sel)) amount = p.inv[i].amount;
                    }
                    // Types above 1 are single-copy: a held or equipped copy greys out BUY.
                    if (ItemCheck(ic_sel, it_sel, 1, true,true) && (it.type>1)) {
                        g.DrawString("Already in inventory:", fCalibry13r, sbRed, 10, 260);
                        g.DrawString("BUY", fCalibry13, sbGrey, 83, 151);
                    }

                    if (it.type <= 0) g.DrawString("In inventory: " + amount, fCalibry13r, sbLight, 15, 260);
                    // The escript requirement check decides whether the item can be bought at all;
                    // the single-copy check below can only turn it off.
                    item_avail = p.ac_dummy.CheckScripts(it.escript, false, 12);

                    // item_avail gates the BUY click. It needs the escript requirement check to
                    // pass, and no existing copy, held or worn, for single-copy types.
                    if (ItemCheck(ic_sel, it_sel, 1, true, true) && (it.type > 1)) item_avail = false;

                    // Lists each unmet requirement on its own 20px line from y 310, checking in
                    // turn unlocked skills, required items, excluded items and minimum stat
                    // values.
                    if (!item_avail) {
                        g.FillRectangle(sbDark, 60, 147, 80, 30);
                        g.DrawString("Cannot buy", fCalibry13r, sbRed, 50, 165);

                        g.DrawString("Requirements", fCalibry13r, sbRed, 15, 290);
                        int req_line = 0;
                        for (int i = 0; i < it.escript.Count; i++) {
                            if ((it.escript[i].str == "skill") &&
                            (it.escript[i].op == "unlocked") && (!p.skill.sk[it.escript[i].ind].unlocked)) {
                                g.DrawString("Skill: " + p.skill.sk[it.escript[i].ind].disp_name, fCalibry13r, sbRed, 20, 310 + req_line * 20);
                                req_line++;
                            }
                        }
                        for (int i = 0; i < it.escript.Count; i++) {
                            // An item/have entry with val2 > 0 is a requirement to hold that item
                            // (ind = category, val = item); with val2 == 0 it is an exclusion,
                            // listed below when the item is held.
                            if ((it.escript[i].str == "item") && (it.escript[i].op == "have") && (it.escript[i].val2 > 0) && (p.HasItem(it.escript[i].ind, it.escript[i].val) == 0)) {
                                g.DrawString("Item: " + p.item.ic[it.escript[i].ind].it[it.escript[i].val].name, fCalibry13r, sbRed, 20, 310 + req_line * 20);
                                req_line++;
                            }
                        }
                        for (int i = 0; i < it.escript.Count; i++) {
                            if ((it.escript[i].str == "item") && (it.escript[i].op == "have") && (it.escript[i].val2 == 0) && (p.HasItem(it.escript[i].ind, it.escript[i].val) > 0)) {
                                g.DrawString("Excl. item: " + p.item.ic[it.escript[i].ind].it[it.escript[i].val].name, fCalibry13r, sbRed, 20, 310 + req_line * 20);
                                req_line++;
                            }
                        }
                        for (int i = 0; i < it.escript.Count; i++) {
                            // A pstat ">=" entry fails when the stat's current Val is below val,
                            // e.g. a requirement of 10 against Val 7 is listed.
                            if ((it.escript[i].str == "pstat") && (it.escript[i].op == ">=") &&
                                (p.si[it.escript[i].ind].Val < it.escript[i].val)) {
                                g.DrawString(p.si[it.escript[i].ind].disp_name + " >= " + it.escript[i].val,
                                fCalibry13r, sbRed, 20, 310 + req_line * 20);
                                req_line++;
                            }
                        }
                    }
                }
            }
            // Actor panel: the actor's own picture is drawn when it has one. The Take panel
            // appears only when the selected category has no slots for this actor; otherwise the
            // slot boxes are drawn further down instead.
            if (mode == 2) {            
                if (aact.inv_img!="") {
                    timg = Image.FromFile((resp_dir + "images\\" + aact.inv_img).Replace('\\', Path.DirectorySeparatorChar));
                    g.DrawImage(timg, 2, 2); timg.Dispose();
                }
                
                // slots_present is recomputed each repaint in this mode; MouseControl reads it to
                // block grid selection and to allow equipping.
                slots_present = false;
                for (int i=0;i<slot.Count;i++) if (slot[i].ic_ind == icat_sel) slots_present = true;

                if (!slots_present) { 
                    g.DrawString(shop_name, fCalibry14b, sbLight, 100 - TextRenderer.MeasureText(shop_name, fCalibry14b).Width / 2, 27);
                    g.DrawRectangle(pBlack2, 63, 70, 75, 75);
                    g.DrawRectangle(pBlack2, 63, 150, 75, 25);
                    g.DrawString("Take", fCalibry13, sbGrey, 80, 151);

                    if (it_sel != -1) {
                        g.DrawString("Take", fCalibry13, sbLight, 80, 151);
                        ItemData it = ic[ic_sel].it[it_sel];
                        timg = Image.FromFile((resp_dir + "images\\items\\" + it.img).Replace('\\', Path.DirectorySeparatorChar));
                        g.DrawImage(timg, new Rectangle(64, 71, 73, 73)); timg.Dispose();

                        g.DrawString(it.name, fCalibry13, sbLight, 10, 200);
                        item_avail = true;
                        // Taking a single-copy item (type above 1) is refused when the player
                        // already holds or wears one.
                        if (ItemCheck(ic_sel, it_sel, 1, true, true) && (it.type > 1)) {
                            g.DrawString("Already have one", fCalibry13r, sbRed, 15, 240);
                            g.DrawString("Take", fCalibry13, sbRed, 80, 151);
                            item_avail = false;
                        }
                    }
                }
            }

            // Player list during a trade. The button says Sell for a shop and Move for an actor,
            // with the same rectangle in both cases.
            if (mode == 3) {
                slots_present = false;

                g.DrawRectangle(pBlack2, 63, 70, 75, 75);
                g.DrawRectangle(pBlack2, 63, 150, 75, 25);
                if (old_mode==1) g.DrawString("Sell", fCalibry13, sbGrey, 83, 151);
                if (old_mode==2) g.DrawString("Move", fCalibry13, sbGrey, 77, 151);

                if (it_sel != -1) {
                    ItemData it = ic[ic_sel].it[it_sel];
                    timg = Image.FromFile((resp_dir + "images\\items\\" + it.img).Replace('\\', Path.DirectorySeparatorChar));
                    g.DrawImage(timg, new Rectangle(64, 71, 73, 73)); timg.Dispose();

                    g.DrawString(it.name, fCalibry13, sbLight, 10, 200);

                    // Sell is allowed only for a positive price and an item not currently
                    // equipped.
                    if (old_mode == 1) {
                        item_avail = true;

                        g.DrawString("Your " + p.si[money_si].disp_name.ToLower() + ":   " + FormatPrice((int)p.si[money_si].Val), fCalibry13r, sbLight, 15, 240);
                        // Unit sale price from the item's price, batch size and sell percent. For
                        // example, price 100, batch_size 10, sellm 50 gives 100 / 10 / 100 * 50 =
                        // 5 per unit. A result of 0 means the shop will not buy.
                        price = (int)(it.price / it.batch_size / 100.0 * it.sellm);
                        
                        if (price > 0) { 
                            g.DrawString("Price:   " + FormatPrice(price) + "/item", fCalibry13r, sbLight, 15, 220);
                            g.DrawString("Sell", fCalibry13, sbLight, 83, 151);
                        }
                        else {
                            g.DrawString("Shop will not buy this", fCalibry13r, sbRed, 15, 220);
                            g.DrawString("Sell", fCalibry13, sbRed, 83, 151);
                            item_avail = false;
                        }

                        if (EquipedItem(ic_sel,it_sel)) {
                            g.DrawString("Item equipped", fCalibry13r, sbRed, 15, 260);
                            g.DrawString("Sell", fCalibry13, sbRed, 83, 151);
                            item_avail = false;
                        }
                    }
                    // Moving is blocked for an equipped item, or for a single-copy item the actor
                    // already has (ItemCheck with player false reads aact.inv).
                    if (old_mode == 2) {
                        item_avail = true;
                        g.DrawString("Move", fCalibry13, sbLight, 77, 151);
                        if (EquipedItem(ic_sel, it_sel)) {
                            g.DrawString("Item equipped", fCalibry13r, sbRed, 15, 260);
                            g.DrawString("Move", fCalibry13, sbRed, 77, 151);
                            item_avail = false;
                        }

                        if (ItemCheck(ic_sel, it_sel, 1, true,false) && (it.type>1)) {
                            g.DrawString("Already have one", fCalibry13r, sbRed, 15, 240);
                            g.DrawString("Move", fCalibry13, sbRed, 77, 151);
                            item_avail = false;
                        }
                    }

                }
            }

            // "All" is row 0 of the category list, at y 20; category i is drawn at y 50 + i*30,
            // matching the row maths in MouseControl.
            if (icat_sel == -1) g.DrawString("All", fCalibry14b, sbLight, 210, 20);
            else g.DrawString("All", fCalibry14b, sbGrey, 210, 20);

            for (int i = 0; i < ic.Count; i++) {
                Color clr = Color.FromArgb(180, 165, 150);
                if (icat_sel == i) clr = Color.FromArgb(240, 220, 200);

                // A category whose mandatory slot (sd type 0) has no item equipped is drawn
                // reddish and marked not set_ok. This repaint is what keeps set_ok current while
                // the screen is open.
                ic[i].set_ok = true;
                bool missing = false;
                for(int j=0;j<slot.Count;j++) if (slot[j].ic_ind==i) {
                    if (ic[i].sd[slot[j].slot_ind].type==0 && slot[j].eq_it==-1) missing = true;
                }

                if (missing) {
                    clr = Color.FromArgb(190, 125, 110);
                    if (ic_sel == i) clr = Color.FromArgb(255, 160, 140);
                    ic[i].set_ok = false;
                }

                using (SolidBrush sb = new SolidBrush(clr)) g.DrawString(ic[i].name, fCalibry14b, sb, 210, 50 + i * 30);
            }

            // Grid frame of 6 columns by 7 rows of 75px cells starting at x 350, y 75.
            for (int i = 0; i < 6; i++) {
                for (int j = 0; j < 7; j++)
                    g.DrawRectangle(pBlack2, 350 + i * 75, 75 + j * 75, 75, 75);
            }

            // In modes 0 and 2, once a category is chosen, its slot boxes are drawn at the
            // positions stored in the slot definitions (px, py), with the equipped item's picture
            // inside.
            if (((mode == 0) || (mode == 2)) && (icat_sel > -1)) {
                for (int i = 0; i < slot.Count; i++) {
                    if (slot[i].ic_ind == icat_sel) {
                        // inv_sel is reused here to hold the slot definition index while the box
                        // is drawn.
                        inv_sel = slot[i].slot_ind;
                        g.DrawRectangle(pBlack2, ic[icat_sel].sd[inv_sel].px, ic[icat_sel].sd[inv_sel].py, 75, 75);

                        if (slot[i].eq_it != -1) {
                            timg = Image.FromFile((resp_dir + "images\\items\\" + ic[icat_sel].it[slot[i].eq_it].img).Replace('\\', Path.DirectorySeparatorChar));
                            g.DrawImage(timg, new Rectangle(ic[icat_sel].sd[inv_sel].px + 1, ic[icat_sel].sd[inv_sel].py + 1, 73, 73)); timg.Dispose();
                        }
                    }
                }
            }
            
            // Assigns grid positions in list order; entries not shown keep pos -1, so GetItem
            // never maps a cell to them.
            int pos = -1;
            for (int i = 0; i < inv.Count; i++) {
                inv[i].pos = -1;
                bool ok=false;
                // Under "All", only the first entry of each item name is shown, so items sharing a
                // name (such as type 3 variants) take one cell.
                if (icat_sel == -1) {
                    ok = true;
                    for (int j = 0; j < i; j++)
                        if (ic[inv[i].ic_nmr].it[inv[i].it_nmr].name == ic[inv[j].ic_nmr].it[inv[j].it_nmr].name) ok = false;
                }

                if ((inv[i].ic_nmr == icat_sel) || ok) {
                    pos++;
                    inv[i].pos = pos;
                    // Position to cell: pos 8 is column 8 % 6 = 2, row 8 / 6 = 1, so it is drawn
                    // at x 351 + 150, y 76 + 75.
                    int xp = pos % 6;
                    int yp = pos / 6;
                    if (ic[inv[i].ic_nmr].it[inv[i].it_nmr].img != "") {
                        timg = Image.FromFile((resp_dir + "images\\items\\" + ic[inv[i].ic_nmr].it[inv[i].it_nmr].img).Replace('\\', Path.DirectorySeparatorChar));
                        g.DrawImage(timg, new Rectangle(351 + xp * 75, 76 + yp * 75, 73, 73)); timg.Dispose();
                    }

                    // Only types 0 and 1 get a number. Modes 0, 2 and 3 show the held amount,
                    // while the shop (mode 1) shows batch_size, the units one purchase adds.
                    if (mode == 0 && ((ic[inv[i].ic_nmr].it[inv[i].it_nmr].type == 0) || (ic[inv[i].ic_nmr].it[inv[i].it_nmr].type == 1)))
                        g.DrawString(inv[i].amount.ToString(), fCalibry12b, sbLight, 400 + xp * 75, 130 + yp * 75);

                    if (mode == 1 && ((ic[inv[i].ic_nmr].it[inv[i].it_nmr].type == 0) || (ic[inv[i].ic_nmr].it[inv[i].it_nmr].type == 1)))
                        g.DrawString(ic[inv[i].ic_nmr].it[inv[i].it_nmr].batch_size.ToString(), fCalibry12b, sbLight, 400 + xp * 75, 130 + yp * 75);

                    if (mode == 2 && ((ic[inv[i].ic_nmr].it[inv[i].it_nmr].type == 0) || (ic[inv[i].ic_nmr].it[inv[i].it_nmr].type == 1)))
                        g.DrawString(inv[i].amount.ToString(), fCalibry12b, sbLight, 400 + xp * 75, 130 + yp * 75);

                    if (mode == 3 && ((ic[inv[i].ic_nmr].it[inv[i].it_nmr].type == 0) || (ic[inv[i].ic_nmr].it[inv[i].it_nmr].type == 1)))
                        g.DrawString(inv[i].amount.ToString(), fCalibry12b, sbLight, 400 + xp * 75, 130 + yp * 75);
                }
            }

            // Refresh is needed because drawing went into the bitmap, not straight onto the
            // control.
            DrawInfo();
            img.Refresh();
        }

        /// <summary>
        /// Handles one pointer event. l_butt 0 is a move, 1 a left click, and 2 the activation
        /// press (which DrawInfo describes to the player as a double click). Several of the blocks
        /// below can run for one event, and most call Redraw so the next event sees up-to-date
        /// price, item_avail and pos values.
        /// </summary>
        public void MouseControl(int x, int y, int l_butt) {
            int mpos;
            // Category column. Row = (y - 20) / 30, so y 85 gives row 2 and selects category 1;
            // row 0 selects "All" (icat_sel -1).
            if((x>200) && (x<350)) {
                mpos=(y-20)/30;
                if ((mpos>=0)&&(mpos<ic.Count+1)) {
                    cat_hover = mpos;
                    if (l_butt == 1) {
                        // A category click also clears the item selection and slot hover, because
                        // the old indices may not exist under the new filter.
                        ic_sel = mpos - 1;
                        icat_sel = mpos - 1;
                        it_sel = -1;
                        slots_present = false;
                        slot_hover = -1;
                    }
                }
                Redraw();
            }
            else cat_hover = -1;

            // Grid selection works only in modes 1-3, and not while slots_present from the last
            // repaint hides the item panel.
            if(((mode==1)||(mode==2)||(mode==3)) && (l_butt==1) && (x > 350) && (y > 75) && (!slots_present)) {
                SelectItem(GetItem(x, y));
                Redraw();
            }

            // Any event other than a plain move over the grid clears the hover, so the info panel
            // empties on clicks.
            if ((l_butt == 0) && (x > 350) && (y > 75)) {
                inv_hover = GetItem(x, y);
                Redraw();
            }
            else inv_hover = -1;

            // Left panel: slot hover is updated for any event here, and button 2 on an unlocked
            // slot unequips it.
            if (x < 200 && y < 400) {
                SlotInfo(x, y);
                Redraw();
                // UnequipSlot is called after Redraw. SlotInfo has just updated slot_hover for
                // this point. Only the views that draw the slots (modes 0 and 2) unequip.
                if (slot_hover != -1 && l_butt == 2 && (mode == 0 || mode == 2) && !slot[slot_hover].locked) UnequipSlot(slot[slot_hover].ic_ind, slot[slot_hover].slot_ind);
            }
            
            // && binds tighter than ||, so this runs in mode 0 always and in mode 2 only when the
            // category shows slots; button 2 on a grid cell then uses or equips the item.
            if (mode == 0 || mode == 2 && slots_present) { 
                if (l_butt == 2 && (x > 350) && (y > 75)) {
                    mpos = GetItem(x, y);
                    if (mpos != -1) ActivateItem(mpos);
                    Redraw();
                }
            }
            if (mode == 1) { // shop
                // Buying needs the price computed by the last Redraw, enough money and item_avail.
                // One purchase charges price and adds batch_size units.
                if (l_butt == 1 && x > 63 && y > 150 && x < 138 && y < 175 && it_sel!=-1 && price!=-1 && price<=p.si[money_si].Val && item_avail) {
                    AddToInventory(ic_sel,it_sel,p.inv,price,ic[ic_sel].it[it_sel].batch_size,true);
                    Redraw();
                }
            }
            if (mode == 3 && old_mode == 1) { // sell
                if (l_butt == 1 && x > 63 && y > 150 && x < 138 && y < 175 && it_sel != -1 && item_avail) {
                    // A negative price credits the player: money -= -price. Amount -1 removes one
                    // unit.
                    AddToInventory(ic_sel, it_sel, p.inv, -price, -1, true);
                    // The selection is cleared once the last unit is sold, so Sell pays no more.
                    if (ItemCheck(ic_sel, it_sel, 0, false, true)) it_sel = -1;
                    Redraw();
                }
            }

            if (mode == 3 && old_mode == 2) { // move to another actor
                if (l_butt == 1 && x > 63 && y > 150 && x < 138 && y < 175 && it_sel != -1 && item_avail) {
                    // One unit leaves the player's list, and the second call adds one to the
                    // actor's list, held in bck_inv, with player false so type 2 scripts go to the
                    // actor.
                    AddToInventory(ic_sel, it_sel, p.inv, 0, -1, true);
                    AddToInventory(ic_sel, it_sel, bck_inv, 0, 1, false);
                    if (ItemCheck(ic_sel, it_sel, 0, false, true)) {
                        it_sel = -1;
                    }
                    Redraw();
                }
            }

            if (mode == 2) { // transfer from another actor
                // Taking moves the whole stack: its full amount is added to the player, then the
                // entry is removed from the actor's list by index, and the selection indexes are
                // cleared because they no longer match.
                if (l_butt == 1 && x > 63 && y > 150 && x < 138 && y < 175 && it_sel != -1 && inv_sel!=-1 && item_avail) {
                    AddToInventory(ic_sel, it_sel, p.inv, 0, inv[inv_sel].amount, true);
                    inv.RemoveAt(inv_sel); inv_sel = -1; it_sel = -1; 
                    Redraw();
                }
            }
        
            // Left header tab while trading: switches to mode 3 showing the player's list and
            // remembers the trade mode in old_mode.
            if ((x > 350) &&(x<500) && (y < 75) && ((mode == 1)||(mode==2)) && (l_butt == 1)) {
                old_mode = mode;
                mode = 3;
                inv = p.inv;
                ic_sel = -1;
                it_sel = -1;
                inv_sel = -1;
                Redraw();
            }
            // Right header tab: returns to the remembered trade mode and its list. In mode 0 it
            // does nothing because old_mode is 0.
            if ((x > 500) && (x < 750) && (y < 75) && (old_mode>0) && (l_butt == 1)) {
                mode = old_mode;
                inv = bck_inv;

                ic_sel = -1;
                it_sel = -1;
                inv_sel = -1;
                Redraw();
            }

        }

        /// <summary>
        /// Adds amount units of one item to tinv and charges iprice from the money stat. A negative
        /// amount removes units and a negative iprice pays the player. player chooses whether type
        /// 2 scripts go to the player or to aact.
        /// </summary>
        public void AddToInventory(int ic_ind, int it_ind, List<InventoryItem> tinv, int iprice, int amount, bool player) {
            int ind = -1;
            // The last matching entry is used if the list holds duplicates.
            for (int i = 0; i < tinv.Count; i++) {
                if (tinv[i].ic_nmr == ic_ind && tinv[i].it_nmr == it_ind) ind = i;
            }

            // Changes happen when the item is new to the list, stackable (type 0 or 1), or being
            // removed. Adding another copy of a held single-copy item (type 2 or 3) is ignored
            // entirely, money included.
            if (ind == -1 || ic[ic_ind].it[it_ind].type<2 || amount<0) {

                p.si[money_si].Val -= iprice;
                // Skill effect 3 is a percent chance to get half of a paid iprice back; a sale
                // (negative iprice) is left as it is.
                if (iprice > 0 && p.skill.GetEffectVal(3) != -1 && ra1.Next(100) < p.skill.GetEffectVal(3)) p.si[money_si].Val += (int)(iprice * 0.5);

                // A new entry is created only for a positive amount. With amount 0 and no entry,
                // only the money changes.
                if (ind == -1) { 
                    if (amount>0) tinv.Add(new InventoryItem(ic_ind, it_ind, amount));
                   
                }
                else {
                    // Removing past zero deletes the entry, so no entry ever keeps a zero or
                    // negative amount.
                    tinv[ind].amount += amount;
                    if (tinv[ind].amount <= 0) tinv.RemoveAt(ind);
                }
                // Type 2 items apply their equip script the moment they are gained, to the
                // player's dummy or to the open actor.
                if ((ic[ic_ind].it[it_ind].type == 2) && amount>0) {
                    if (player) p.ac_dummy.ApplyScripts(ic[ic_ind].it[it_ind].escript, -1);
                    if (!player) aact.ApplyScripts(ic[ic_ind].it[it_ind].escript, -1);
                }
                // For type 3, every other catalogue item with the same name is also added if it is
                // not already held or equipped. Only the item itself is skipped.
                if ((ic[ic_ind].it[it_ind].type == 3) && amount > 0 && player) { // add in all existing variants
                    for(int i=0;i<ic.Count;i++)
                    for (int j = 0; j < ic[i].it.Count; j++) {
                        if ((i!=ic_ind || j!=it_ind) && ic[i].it[j].name == ic[ic_ind].it[it_ind].name && !ItemCheck(i,j,1,true,true)) tinv.Add(new InventoryItem(i,j,amount));
                    }
                }
                // Removing a type 3 item also takes the same amount from every other entry with
                // the same name. i-- keeps the loop on the element that moved into the removed
                // slot.
                if ((ic[ic_ind].it[it_ind].type == 3) && amount < 0 && player) { // remove in all existing variants
                    for (int i = 0; i < tinv.Count; i++) {
                        if (ic[tinv[i].ic_nmr].it[tinv[i].it_nmr].name == ic[ic_ind].it[it_ind].name && (tinv[i].ic_nmr != ic_ind || tinv[i].it_nmr!=it_ind)) { 
                             tinv[i].amount +=amount;
                             if (tinv[i].amount <= 0) {  tinv.RemoveAt(i); i--; }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a grid entry index to the selected item. With -1, it clears it_sel and sets inv_sel
        /// to 0.
        /// </summary>
        public void SelectItem(int inv_ind) {
            it_sel = -1; inv_sel = 0;
            if (inv_ind != -1) {
                it_sel = inv[inv_ind].it_nmr;
                ic_sel = inv[inv_ind].ic_nmr;
                inv_sel = inv_ind;
            }
            Redraw();
        }

        /// <summary>
        /// Type 1 is used up (one unit) only in the player view. Type 3 is equipped when its
        /// escript requirements pass: every slot it needs is freed first, then it is put on.
        /// </summary>
        public void ActivateItem(int iind) {
            ItemData it = ic[inv[iind].ic_nmr].it[inv[iind].it_nmr];
            if (it.type == 1 && mode == 0) {
                ItemUse(inv[iind].ic_nmr, inv[iind].it_nmr, 1);
            }
            if (it.type == 3 && p.ac_dummy.CheckScripts(it.escript, false, 12)) {
                for (int i = 0; i < it.slot.Count; i++) UnequipSlot(inv[iind].ic_nmr, it.slot[i]);
                EquipItem(inv[iind].ic_nmr, inv[iind].it_nmr);
            }
        }

        /// <summary>
        /// Marks the item in every slot of its category that it lists. Only if at least one slot
        /// matched does it leave the inventory and apply its effects: in mode 0 to the player, in
        /// mode 2 to the open actor. In other modes only the slot marks change.
        /// </summary>
        public void EquipItem(int ic_ind, int it_ind) {
            bool ok = false;
            ItemData it = ic[ic_ind].it[it_ind];
            for (int i = 0; i < it.slot.Count; i++) {
                for (int j = 0; j < slot.Count; j++) if (slot[j].ic_ind == ic_ind && slot[j].slot_ind == it.slot[i]) {
                    slot[j].eq_it = it_ind;
                        ok = true;
                }
            }
            if (ok && ic_ind != -1) {
                if (mode == 0) {
                    AddToInventory(ic_ind,it_ind,p.inv,0,-1,true);
                    p.ac_dummy.ApplyScripts(it.escript, -1);

                    // A combat equip_spell entry puts spell val into the player's spell slot ind
                    // and uses the item's image as that slot's icon.
                    int sp_ind=it.IsScript("combat","equip_spell");
                    if (sp_ind!=-1) {
                        p.cai.spell_slot[it.escript[sp_ind].ind]=it.escript[sp_ind].val;
                        p.cai.spell_icon[it.escript[sp_ind].ind]=it.img;
                    }

                    // Runs after the slot marks are set, so the new item's model changes are
                    // included in the recompute.
                    RecomputeMS(ic_ind,true,-1);
                }
                if (mode == 2) {
                    AddToInventory(ic_ind, it_ind, aact.inv, 0, -1, false);
                    aact.ApplyScripts(it.escript, -1);

                    RecomputeMS(ic_ind,false,-1);
                    // The actor's animation is restarted so the changed model shows at once.
                    aact.StartAnim(aact.anim_ac, aact.anim_ind, aact.mod.act_ms, aact.Act_Anim.act_phase,55);
                }
            }
        }

        /// <summary>
        /// Frees the slot with this category and slot index, clearing every slot in the category
        /// that holds the same item so multi-slot items come off whole. Then it applies the unequip
        /// script, recomputes models, clears any spell it granted, and puts one unit back in the
        /// owner's list.
        /// </summary>
        public void UnequipSlot(int ic_ind, int slot_ind) {
            int unequip_slot = -1;
            for (int j = 0; j < slot.Count; j++) if (slot[j].ic_ind == ic_ind && slot[j].slot_ind == slot_ind) unequip_slot = j;

            if (unequip_slot != -1 && slot[unequip_slot].eq_it != -1 && ic_ind!=-1) {
               int eind=slot[unequip_slot].eq_it;
               for (int j = 0; j < slot.Count; j++) { if (slot[j].ic_ind == slot[unequip_slot].ic_ind && slot[j].eq_it == eind) slot[j].eq_it = -1;  }

                ItemData _it = ic[ic_ind].it[eind];
                if (mode == 0) {
                    p.ac_dummy.ApplyScripts(_it.uscript,-1);
                    // The slots are already cleared, so the recompute no longer applies this item.
                    // Passing eind still restores the models it had changed.
                    RecomputeMS(ic_ind, true, eind);

                    int sp_ind = _it.IsScript("combat", "equip_spell");
                    if (sp_ind != -1) {
                        p.cai.spell_slot[_it.escript[sp_ind].ind] = -1;
                    }

                    AddToInventory(ic_ind,eind,p.inv,0,1,true);
                }
                if (mode == 2) {
                    aact.ApplyScripts(_it.uscript, -1);
                    RecomputeMS(ic_ind, false, eind);
                    AddToInventory(ic_ind, eind, aact.inv, 0, 1, false);
                }
            }
        }

        /// <summary>
        /// Same steps as UnequipSlot, but finds the slot by the item equipped in it instead of by
        /// slot index.
        /// </summary>
        public void UnequipItem(int ic_ind, int it_ind) {
            int unequip_slot = -1;
            for (int j = 0; j < slot.Count; j++) if (slot[j].ic_ind == ic_ind && slot[j].eq_it == it_ind) unequip_slot = j;

            if (unequip_slot != -1 && slot[unequip_slot].eq_it != -1 && ic_ind != -1) {
                int eind = slot[unequip_slot].eq_it;
                for (int j = 0; j < slot.Count; j++) { if (slot[j].ic_ind == slot[unequip_slot].ic_ind && slot[j].eq_it == eind) slot[j].eq_it = -1; }

                ItemData _it = ic[ic_ind].it[eind];
                if (mode == 0) {
                    p.ac_dummy.ApplyScripts(_it.uscript, -1);
                    RecomputeMS(ic_ind, true, eind);

                    int sp_ind = _it.IsScript("combat", "equip_spell");
                    if (sp_ind != -1) {
                        p.cai.spell_slot[_it.escript[sp_ind].ind] = -1;
                    }

                    AddToInventory(ic_ind, eind, p.inv, 0, 1, true);
                }
                if (mode == 2) {
                    aact.ApplyScripts(_it.uscript, -1);
                    RecomputeMS(ic_ind, false, eind);
                    AddToInventory(ic_ind, eind, aact.inv, 0, 1, false);
                }
            }
        }

        /// <summary>
        /// Every slot is freed through UnequipSlot, so each item gets the same script, model and
        /// inventory handling.
        /// </summary>
        public void UnequipAll() {
            for (int i = 0; i < slot.Count; i++) {
                if (slot[i].eq_it != -1) UnequipSlot(slot[i].ic_ind, slot[i].slot_ind);
            }
        }

        /// <summary>
        /// Rebuilds model changes for one category. It restores every model that an equipped item,
        /// or the item being removed (unequip_it, -1 for none), changes through a
        /// "change"/"clo_perm" script, then reapplies the changes of the items still equipped. The
        /// animation is restarted only when the model currently in use was among those restored.
        /// </summary>
        public void RecomputeMS(int ic_ind,bool player,int unequip_it) {
            if (ic_ind != -1) { 

              // first mark all clothing models, which will need recomputing 
                plist.Clear();
                // Collects the target model indices (val) of the clothing scripts of each item
                // equipped in this category.
                for (int j = 0; j < slot.Count; j++) if (slot[j].ic_ind == ic_ind && slot[j].eq_it != -1) { 
                    for (int i = 0; i < ic[ic_ind].it[slot[j].eq_it].escript.Count; i++)
                        if (ic[ic_ind].it[slot[j].eq_it].escript[i].str == "change" && ic[ic_ind].it[slot[j].eq_it].escript[i].op == "clo_perm")
                            plist.Add(ic[ic_ind].it[slot[j].eq_it].escript[i].val);
                }

                if (unequip_it != -1) {
                    for (int i = 0; i < ic[ic_ind].it[unequip_it].escript.Count; i++)
                        if (ic[ic_ind].it[unequip_it].escript[i].str == "change" && ic[ic_ind].it[unequip_it].escript[i].op == "clo_perm")
                            
                            plist.Add(ic[ic_ind].it[unequip_it].escript[i].val);
                }

                // Restore runs on the actor's or player's model set, depending on who is being
                // equipped.
                if (!player) { for (int i = 0; i < plist.Count; i++) aact.mod.ms[plist[i]].Restore(); }
                if (player) {for (int i = 0; i < plist.Count; i++) p.mod.ms[plist[i]].Restore();}

                // then loop through all items (including equipped piece) and compute

                for (int j = 0; j < slot.Count; j++) if (slot[j].ic_ind == ic_ind && slot[j].eq_it != -1) {
                    List<ScriptInfo> anim_scr=ic[ic_ind].it[slot[j].eq_it].escript;
                    for (int i = 0; i < anim_scr.Count; i++) {
                        // Only entries with ind -2 are applied to the player, and only entries
                        // with ind -1 to an actor, so one item can carry separate changes for
                        // each.
                        if (player && anim_scr[i].str == "change" && anim_scr[i].op == "clo_perm" && anim_scr[i].ind==-2)
                            p.mod.PermanentMSChange(anim_scr[i].val, anim_scr[i].val2, false);

                        if (!player && anim_scr[i].str == "change" && anim_scr[i].op == "clo_perm" && anim_scr[i].ind==-1)
                            aact.mod.PermanentMSChange(anim_scr[i].val,anim_scr[i].val2,false);
                    }
                }

                // then recompute only those which have changed

                if(!player && plist.Contains(aact.mod.act_ms)) aact.StartAnim(aact.anim_ac, aact.anim_ind, aact.mod.act_ms, aact.Act_Anim.act_phase,55);
                if(player && plist.Contains(p.mod.act_ms))  p.StartAnim(p.anim_ac, p.anim_ind, p.mod.act_ms, p.Act_Anim.act_phase,16);

                
            }
        }

        /// <summary>
        /// True when every mandatory slot (sd type 0) of the category has something equipped; the
        /// same test Redraw and FillCausal use for set_ok.
        /// </summary>
        public bool CheckSetOk(int ic_ind) {
            bool ok = true;
            for (int j = 0; j < slot.Count; j++) if (slot[j].ic_ind == ic_ind && ic[ic_ind].sd[slot[j].slot_ind].type == 0 && slot[j].eq_it == -1) ok = false;
            return ok;
        }

        /// <summary>
        /// Info panel from x 800. It shows the hovered item's name, description and effects, the
        /// hovered category's description, or the hovered slot's details. Text goes down in 20px
        /// lines counted by cnt.
        /// </summary>
        public void DrawInfo() { 
          g.FillRectangle(sbDark,800,75,img.Width-800,img.Height-75);
          g.DrawRectangle(pBlack2, 800, 75, img.Width - 800, img.Height - 75);

          string ls = "";
          string ls1 = "";
          // bl_size is the wrap width in characters passed to ParseLongStr.
          int cnt=0, bl_size=30;
          int loc;
          if (inv_hover!=-1) {
              g.DrawString(ic[inv[inv_hover].ic_nmr].it[inv[inv_hover].it_nmr].name, fCalibry12b, sbLight, 805, 85);
              ls=ic[inv[inv_hover].ic_nmr].it[inv[inv_hover].it_nmr].desc;
              // Repeats while the remaining text is longer than the wrap width, drawing one
              // wrapped line per pass.
              while (ls.Length>bl_size) { 
                  sc.ParseLongStr(ls,ref ls1,ref ls,bl_size);
                  // A newline inside the wrapped piece ends the line there; the text after it goes
                  // back to the front of the remainder for the next pass.
                  while (ls1.Contains('\n')) { loc = ls1.IndexOf('\n'); ls=ls1.Substring(loc+1)+ls; ls1=ls1.Substring(0,loc); }
                  g.DrawString(ls1, fCalibry10, sbLight, 805, 110 + cnt*20);cnt++;
              }
              g.DrawString(ls, fCalibry10, sbLight, 805, 110+cnt*20); cnt++;
              if (ls.Contains('\n')) cnt++;
              
              ItemData it=ic[inv[inv_hover].ic_nmr].it[inv[inv_hover].it_nmr];
              // Effects and the usage hint appear only for types 1 and 3. The hint turns red, with
              // the locked skills listed, when the requirement check fails.
              if((it.type==1)||(it.type==3)) { 
                  for (int i=0;i<it.escript.Count;i++) {
                      if (it.escript[i].str=="pstat" && it.escript[i].op=="+") { 
                          g.DrawString(p.si[it.escript[i].ind].disp_name+" +"+it.escript[i].val,fCalibry10,sbLight,805, 110 + cnt*20);cnt++;
                      }
                      if (it.escript[i].str=="pstat" && it.escript[i].op=="-") { 
                          g.DrawString(p.si[it.escript[i].ind].disp_name+" -"+it.escript[i].val,fCalibry10,sbLight,805, 110 + cnt*20);cnt++;
                      }
                  }
                  cnt++;
                  if (p.ac_dummy.CheckScripts(it.escript,false,12)) {
                      if(it.type==1) {g.DrawString("Double click to use instantly",fCalibry10,sbLight, 805, 110 + cnt*20); cnt++;}
                      if(it.type==3) {g.DrawString("Double click to equip",fCalibry10,sbLight, 805, 110 + cnt*20); cnt++;}
                  }
                  else {
                      if(it.type==1) {g.DrawString("Double click to use instantly",fCalibry10,sbRed, 805, 110 + cnt*20);cnt++;}
                      if(it.type==3) {g.DrawString("Double click to equip",fCalibry10,sbRed, 805, 110 + cnt*20);cnt++;}
                      for (int i=0;i<it.escript.Count;i++) {
                        if (it.escript[i].str=="skill" && it.escript[i].op=="unlocked" && (!p.skill.sk[it.escript[i].ind].unlocked)) {
                              g.DrawString("Skill req.: "+p.skill.sk[it.escript[i].ind].disp_name,fCalibry10,sbRed, 805, 110 + cnt*20);cnt++;
                        }
                      }
                  }

              }
          }

          // Row 0 is "All", which has no description, so only values above 0 show a category, at
          // index cat_hover - 1.
          if (cat_hover>0) {
              g.DrawString(ic[cat_hover-1].name, fCalibry12b, sbLight, 805, 85);
              ls=ic[cat_hover-1].descr;
              while (ls.Length>bl_size) { 
                  sc.ParseLongStr(ls,ref ls1,ref ls,bl_size);
                  while (ls1.Contains('\n')) { loc = ls1.IndexOf('\n'); ls=ls1.Substring(loc+1)+ls; ls1=ls1.Substring(0,loc); }                  
                  g.DrawString(ls1, fCalibry10, sbLight, 805, 110 + cnt*20);cnt++;
              }
              g.DrawString(ls, fCalibry10, sbLight, 805, 110+cnt*20);
          }

          // The slot details read the category from ic_sel and the definition from the hovered
          // slot entry. Type 0 is mandatory and type 1 optional.
          if (slot_hover != -1 && ic_sel!=-1) {
              loc=slot[slot_hover].slot_ind;
              g.DrawString("Slot:    "+ic[ic_sel].sd[loc].name, fCalibry12, sbLight, 805, 85);
              g.DrawString("Type:  ", fCalibry12, sbLight, 805, 110);
              if (ic[ic_sel].sd[loc].type==0) g.DrawString("Mandatory (Must be filled) ", fCalibry10, sbLight, 805, 130);
              if (ic[ic_sel].sd[loc].type==1) g.DrawString("Optional (Can be left empty) ", fCalibry10, sbLight, 805, 130);

              g.DrawString("Equiped: ", fCalibry12, sbLight, 805, 150);
              loc=slot[slot_hover].eq_it;
              if (loc==-1) g.DrawString("-empty-", fCalibry10, sbLight, 805, 170);
              if (loc!=-1) g.DrawString(ic[ic_sel].it[loc].name, fCalibry12b, sbLight, 805, 170);
          }

        }

        /// <summary>
        /// Auto-equips: for each empty mandatory slot it activates the first entry in inv of that
        /// category whose first listed slot is that slot. Then it recomputes set_ok for every
        /// category.
        /// </summary>
        public void FillCausal() {
          for(int i=0;i<ic.Count;i++) {
              for (int j = 0; j < slot.Count; j++) {
                  // k = inv.Count stops the search after one activation, which also matters
                  // because activation can remove the entry from inv.
                  if (slot[j].ic_ind == i && ic[i].sd[slot[j].slot_ind].type == 0 && slot[j].eq_it == -1) { 
                    for (int k = 0; k < inv.Count; k++) { 
                        // testing the first slot is enough
                        if (inv[k].ic_nmr == i && ic[i].it[inv[k].it_nmr].slot.Count>=1 && ic[i].it[inv[k].it_nmr].slot[0]==slot[j].slot_ind) { ActivateItem(k); k=inv.Count;}
                     }
                 }
             }
          }

          // Done after the equipping pass so that set_ok reflects the slots it filled.
          for (int i=0;i<ic.Count;i++) {
              ic[i].set_ok=true;
             for (int j = 0; j < slot.Count; j++) 
                  if ((slot[j].ic_ind == i) && (ic[i].sd[slot[j].slot_ind].type==0) && (slot[j].eq_it== -1)) ic[i].set_ok=false;
          }
        }

        /// <summary>
        /// Sets slot_hover to the last slot entry of the selected category whose 75px box strictly
        /// contains the point, or -1 when none does.
        /// </summary>
        public void SlotInfo(int x, int y) {
            slot_hover = -1;
            for (int i = 0; i < slot.Count; i++) 
                if (slot[i].ic_ind == icat_sel && 
                     x > ic[icat_sel].sd[slot[i].slot_ind].px && y > ic[icat_sel].sd[slot[i].slot_ind].py 
                    && x < ic[icat_sel].sd[slot[i].slot_ind].px  + 75 && y < ic[icat_sel].sd[slot[i].slot_ind].py + 75
                ) slot_hover = i;             
        }

        /// <summary>
        /// True when any slot in the bound slot list holds this item of this category.
        /// </summary>
        public bool EquipedItem(int ic_ind, int it_ind) {
            bool found=false;
            for (int j = 0; j < slot.Count; j++)
                if (slot[j].ic_ind == ic_ind && slot[j].eq_it == it_ind) found = true;
            return found;
        }

        /// <summary>
        /// Shows a known currency with its symbol (dollar and pound before the number, euro after).
        /// Any other money stat name is appended directly, so 25 with name "gold" becomes "25gold".
        /// </summary>
        public string FormatPrice(int price) {
            string s = price.ToString();
            if (money_si!=-1) {
               if (p.si[money_si].name == "dollar") s = "$" + s;
               else if (p.si[money_si].name == "euro") s += "€";
               else if (p.si[money_si].name == "pound") s = "£" + s;
               else s += p.si[money_si].name;
            }
            return s;
        }
 
        /// <summary>
        /// Reads item categories and then shops from the data file. Each count is followed by that
        /// many records, and three trailing ints are read and not used. If the file is missing, the
        /// lists stay as they were.
        /// </summary>
        public void Load() {
            if (File.Exists(resp_dir+"files\\itemsinfo.dat")) {
            using (FileStream fr = new FileStream(resp_dir+@"files\itemsinfo.dat", FileMode.Open, FileAccess.Read)) {
               using (BinaryReader br = new BinaryReader(fr)) {

                    ic.Clear();
                    int cnt=br.ReadInt32();
                    for (int i = 0; i < cnt; i++) {
                        ic.Add(new ItemCathegory());
                        ic[i].Load(br, i);
                    }

                    shop.Clear();
                    cnt = br.ReadInt32();
                    for (int i = 0; i < cnt; i++) {
                        shop.Add(new ShopInventory());
                        shop[i].Load(br, i);
                    }

                    br.ReadInt32(); br.ReadInt32(); br.ReadInt32();
                }
                fr.Close();
            }
            }
        }

        /// <summary>
        /// Writes progress in the layout LoadProgress reads. Per category: set_ok plus four zero
        /// ints. Per shop: pm, the entry count and each entry's price_mod, then three zero ints.
        /// Three zero ints end the block.
        /// </summary>
        public void SaveProgress(BinaryWriter w) {
          w.Write(ic.Count);  
                for (int i = 0; i < ic.Count; i++) {
                    w.Write(ic[i].set_ok);
                    w.Write(0); w.Write(0); w.Write(0); w.Write(0);
                }
                w.Write(shop.Count);  
                for (int i = 0; i < shop.Count; i++) {
                    w.Write(shop[i].pm);
                    w.Write(shop[i].inv.Count);
                    for (int j = 0; j < shop[i].inv.Count; j++) w.Write(shop[i].inv[j].price_mod);
                    w.Write(0); w.Write(0); w.Write(0);
                }
                w.Write(0); w.Write(0); w.Write(0);
                
      }
 
      /// <summary>
      /// Reads the SaveProgress layout. Any category, shop or shop entry beyond what is loaded now
      /// is read and discarded, so a save from a larger list still leaves the reader at the right
      /// position. Load must run first, or nothing read is kept.
      /// </summary>
      public void LoadProgress(BinaryReader r) {
                int cnt = r.ReadInt32();
                int cnt1;
                for (int i = 0; i < cnt; i++) {
                    if (i < ic.Count) {
                        ic[i].set_ok = r.ReadBoolean();
                        r.ReadInt32(); r.ReadInt32(); r.ReadInt32(); r.ReadInt32();
                    }
                    else {
                        r.ReadBoolean();
                        r.ReadInt32(); r.ReadInt32(); r.ReadInt32(); r.ReadInt32();
                    }
                }
                cnt = r.ReadInt32();
                for (int i = 0; i < cnt; i++) {
                    if (i < shop.Count) {
                        shop[i].pm = r.ReadInt32();
                        cnt1 = r.ReadInt32();
                        // Price modifiers are matched to shop entries by position, not by item.
                        for (int j = 0; j < cnt1; j++) if(j<shop[i].inv.Count) shop[i].inv[j].price_mod = r.ReadInt32(); else r.ReadInt32();
                    }else {
                        r.ReadInt32();
                        cnt1 = r.ReadInt32();
                        for (int j = 0; j < cnt1; j++) r.ReadInt32();
                    }
                    // These three reads consume the three zero ints written after each shop.
                    r.ReadInt32();
                    r.ReadInt32(); r.ReadInt32();
                }
                r.ReadInt32(); r.ReadInt32(); r.ReadInt32();

       }

        /// <summary>
        /// Draws a horizontal bar thick rows high. The filled part runs from x to brend and the
        /// rest up to x + width in dark grey, with each row drawn one shade darker or lighter for a
        /// gradient.
        /// </summary>
        public void DrawBar(int x, int y,int width,int thick,double val,double max_val,Color c) {
            int brend = 0;
            // Fill end = x + width * val / max_val. For example, x 80, width 110, Val 50 of 100
            // gives brend 135. When max_val is 0, brend stays 0.
            if (max_val!=0) brend=(int)(width * (val / max_val) + x);
            int br, bg, bb;
            for (int h = 0; h < thick; h++) {
                // Background grey rises by 8 per row: 10, 18, 26 for a 3-row bar.
                using (Pen pn = new Pen(Color.FromArgb(10 + h * 8, 10 + h * 8, 10 + h * 8), 1)) g.DrawLine(pn, brend, y + h, x + width, y + h); // fill background grey

                br = c.R; bg = c.G; bb = c.B;
                // The bar colour drops by 5 per channel per row and is clamped at 0, so
                // Color.FromArgb never gets a negative value.
                br -= h * 5; bg -= h * 5; bb -= h * 5;
                if (br < 0) br = 0; if (bg < 0) bg = 0; if (bb < 0) bb = 0; // create smooth colour gradient
                using (Pen pn = new Pen(Color.FromArgb(br, bg, bb), 1)) g.DrawLine(pn, x, y + h, brend, y + h); // fill bar
            }
        }

        /// <summary>
        /// Returns the index of the last inv entry that Redraw placed at grid position pos, or -1
        /// when no entry has it.
        /// </summary>
        public int GetItem(int pos) {
            int invfnd = -1;
            for (int i = 0; i < inv.Count; i++) if (inv[i].pos == pos) invfnd = i;
            return invfnd;
        }

        /// <summary>
        /// Maps a point to the index of the inv entry drawn in that cell, or -1 for an empty cell.
        /// It relies on the pos values from the last Redraw.
        /// </summary>
        public int GetItem(int x, int y) {
            int invf = -1,pos=-1;
            // Row * 6 + column. For example, x 520, y 160 gives (85 / 75) * 6 + 170 / 75 = 1 * 6 +
            // 2 = 8.
            if (y > 75 && x < 800) pos = ((y - 75) / 75) * 6 + (x - 350) / 75;

            for (int i = 0; i < inv.Count; i++)  if (inv[i].pos == pos) invf = i;
            return invf;
        }
    
    }
}
