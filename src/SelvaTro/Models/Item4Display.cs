using System;
using System.Collections.Generic;
using System.Drawing;

namespace SelvaTro.Models
{
    internal class Item4Display
    {
        public string name { get; set; }
        public Bitmap image { get; set; }
    }

    /// <summary>
    /// the converted jobs with their thumbnails, shown in the main window
    /// </summary>
    internal static class Items4Display
    {
        public static List<Item4Display> Items { get; } = new List<Item4Display>();
        public static event Action<Item4Display> ItemAdded;

        public static void ItemAdd(Item4Display _item)
        {
            lock (Items)
            {
                Items.Add(_item);
            }
            ItemAdded?.Invoke(_item);
        }
    }
}
