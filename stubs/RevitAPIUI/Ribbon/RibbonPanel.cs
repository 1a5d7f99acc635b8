// Stand-in for Revit's API (RevitAPIUI.dll): Autodesk.Revit.UI.RibbonPanel, plus the layout
// (RibbonSlot) that the host reads to draw it.

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// A panel of a ribbon tab: large buttons, separators and stacks of two or three small buttons,
    /// left to right. Raises PropertyChanged when Title, Enabled or Visible change.
    /// </summary>
    public class RibbonPanel : INotifyPropertyChanged
    {
        private readonly List<RibbonSlot> mSlots = new List<RibbonSlot>();
        private string mTitle;
        private bool mEnabled = true;
        private bool mVisible = true;

        internal RibbonPanel(string name)
        {
            Name = name;
            mTitle = name;
        }

        /// <summary>Raised after Title, Enabled or Visible changed.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The name given at creation.</summary>
        public string Name { get; private set; }

        /// <summary>The title shown under the panel; the name until set.</summary>
        public string Title
        {
            get { return mTitle; }
            set
            {
                if (mTitle != value)
                {
                    mTitle = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        /// <summary>False greys out every item of the panel.</summary>
        public bool Enabled
        {
            get { return mEnabled; }
            set
            {
                if (mEnabled != value)
                {
                    mEnabled = value;
                    OnPropertyChanged("Enabled");
                }
            }
        }

        /// <summary>False hides the panel.</summary>
        public bool Visible
        {
            get { return mVisible; }
            set
            {
                if (mVisible != value)
                {
                    mVisible = value;
                    OnPropertyChanged("Visible");
                }
            }
        }

        /// <summary>
        /// Adds a large item. Throws ArgumentException when its name is already used in the panel.
        /// </summary>
        public RibbonItem AddItem(RibbonItemData itemData)
        {
            if (itemData == null)
            {
                throw new ArgumentNullException("itemData");
            }
            CheckNewNames(itemData);
            RibbonItem item = itemData.CreateItem(this);
            mSlots.Add(new RibbonSlot(RibbonSlotKind.Item, new[] { item }));
            return item;
        }

        /// <summary>Adds a vertical separator after the items already added.</summary>
        public void AddSeparator()
        {
            mSlots.Add(new RibbonSlot(RibbonSlotKind.Separator, new RibbonItem[0]));
        }

        /// <summary>Adds two small items stacked one above the other; returned in argument order.</summary>
        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2)
        {
            return AddStack(new[] { item1, item2 });
        }

        /// <summary>Adds three small items stacked one above the other; returned in argument order.</summary>
        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2, RibbonItemData item3)
        {
            return AddStack(new[] { item1, item2, item3 });
        }

        /// <summary>Every item of the panel, in order (separators excluded).</summary>
        public IList<RibbonItem> GetItems()
        {
            var items = new List<RibbonItem>();
            foreach (RibbonSlot slot in mSlots)
            {
                items.AddRange(slot.Items);
            }
            return items;
        }

        /// <summary>
        /// Stand-in only (the host draws the panel from it): the panel's layout, left to right.
        /// </summary>
        public IList<RibbonSlot> GetSlots()
        {
            return mSlots.AsReadOnly();
        }

        private IList<RibbonItem> AddStack(RibbonItemData[] datas)
        {
            for (int i = 0; i < datas.Length; i++)
            {
                if (datas[i] == null)
                {
                    throw new ArgumentNullException("item" + (i + 1));
                }
            }
            CheckNewNames(datas);
            var items = new List<RibbonItem>();
            foreach (RibbonItemData data in datas)
            {
                items.Add(data.CreateItem(this));
            }
            mSlots.Add(new RibbonSlot(RibbonSlotKind.Stack, items.ToArray()));
            return items;
        }

        private void CheckNewNames(params RibbonItemData[] datas)
        {
            var names = new HashSet<string>();
            foreach (RibbonItem existing in GetItems())
            {
                names.Add(existing.Name);
            }
            foreach (RibbonItemData data in datas)
            {
                if (!names.Add(data.Name))
                {
                    throw new ArgumentException("An item named \"" + data.Name + "\" already exists in the panel \"" + Name + "\".");
                }
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Stand-in only: what one place of a panel holds.
    /// </summary>
    public enum RibbonSlotKind
    {
        /// <summary>One large item.</summary>
        Item,
        /// <summary>A vertical separator.</summary>
        Separator,
        /// <summary>Two or three small items stacked.</summary>
        Stack
    }

    /// <summary>
    /// Stand-in only: one place of a panel's layout (a large item, a separator or a stack).
    /// </summary>
    public sealed class RibbonSlot
    {
        internal RibbonSlot(RibbonSlotKind kind, RibbonItem[] items)
        {
            Kind = kind;
            Items = new ReadOnlyCollection<RibbonItem>(items);
        }

        /// <summary>What the place holds.</summary>
        public RibbonSlotKind Kind { get; private set; }

        /// <summary>The items, top to bottom (none for a separator).</summary>
        public IList<RibbonItem> Items { get; private set; }
    }
}
