using System;

namespace RPGView
{
    // The items window (ItemsForm) over the game: shop, storage and the player's inventory. The game
    // waits while it is open.
    public partial class GameWindow
    {
        public ItemsForm items;

        public bool ItemsOpen()
        {
            return items != null && items.Visible;
        }

        // p.im type 0: shop ind
        public void OpenShop(int ind)
        {
            scene.p.item.InitShop(ind);
            OpenItems();
        }

        // p.im type 6: the inventory of actor ind (trade or storage)
        public void OpenTransfer(int ind)
        {
            scene.p.item.InitTransfer(scene.ac[ind]);
            OpenItems();
        }

        // key I: the player's own inventory
        public void OpenInventory()
        {
            scene.p.item.InitInventory();
            OpenItems();
        }

        void OpenItems()
        {
            if (items != null && items.item != scene.p.item)
            {
                items.Dispose();
                items = null;
            }
            if (items == null)
                items = new ItemsForm(scene.p.item);
            items.Open(this);
        }
    }
}
