// Stand-in for Revit's API (RevitAPIUI.dll): the ribbon: RibbonPanel, the item data
// (RibbonItemData, ButtonData, PushButtonData) and the items (RibbonItem, RibbonButton,
// PushButton). Items raise PropertyChanged when the add-in changes them, so that the host redraws
// them at once.

using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace Autodesk.Revit.UI
{
    /// <summary>A panel of a ribbon tab: large buttons, separators and stacks of small buttons.</summary>
    public class RibbonPanel
    {
        private readonly List<RibbonItem[]> mSlots = new List<RibbonItem[]>();

        internal RibbonPanel(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            RibbonItem item = new PushButton((PushButtonData)itemData);
            mSlots.Add(new[] { item });
            return item;
        }

        public void AddSeparator()
        {
            mSlots.Add(new RibbonItem[0]);
        }

        /// <summary>Adds two small items stacked one above the other; returned in argument order.</summary>
        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2)
        {
            RibbonItem[] items = { new PushButton((PushButtonData)item1), new PushButton((PushButtonData)item2) };
            mSlots.Add(items);
            return new List<RibbonItem>(items);
        }

        /// <summary>
        /// Stand-in only (the host draws the panel from it): the layout, left to right: no item for a
        /// separator, one for a large item, more for a stack (top to bottom).
        /// </summary>
        public IList<RibbonItem[]> GetSlots()
        {
            return mSlots.AsReadOnly();
        }
    }

    /// <summary>Describes a ribbon item before it is added to a panel.</summary>
    public abstract class RibbonItemData
    {
        internal RibbonItemData(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public string Text { get; set; }

        public string ToolTip { get; set; }
    }

    /// <summary>Data of a button: its small (16x16, stacked) and large (32x32) images.</summary>
    public abstract class ButtonData : RibbonItemData
    {
        internal ButtonData(string name, string text)
            : base(name)
        {
            Text = text;
        }

        public ImageSource Image { get; set; }

        public ImageSource LargeImage { get; set; }
    }

    /// <summary>Data of a button running the IExternalCommand class <c>className</c> of the assembly file <c>assemblyName</c>.</summary>
    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className)
            : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; set; }

        public string ClassName { get; set; }

        /// <summary>The IExternalCommandAvailability class (same assembly); empty: enabled when a document is open.</summary>
        public string AvailabilityClassName { get; set; }
    }

    /// <summary>An item of a ribbon panel; raises PropertyChanged when a shown property changes.</summary>
    public class RibbonItem : INotifyPropertyChanged
    {
        private string mItemText;
        private string mToolTip;

        internal RibbonItem(RibbonItemData data)
        {
            Name = data.Name;
            mItemText = data.Text;
            mToolTip = data.ToolTip;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; private set; }

        public string ItemText
        {
            get { return mItemText; }
            set { Set(ref mItemText, value); }
        }

        public string ToolTip
        {
            get { return mToolTip; }
            set { Set(ref mToolTip, value); }
        }

        /// <summary>Sets the field and raises PropertyChanged.</summary>
        protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>A ribbon button with its small and large images.</summary>
    public class RibbonButton : RibbonItem
    {
        private ImageSource mImage;
        private ImageSource mLargeImage;

        internal RibbonButton(ButtonData data)
            : base(data)
        {
            mImage = data.Image;
            mLargeImage = data.LargeImage;
        }

        public ImageSource Image
        {
            get { return mImage; }
            set { Set(ref mImage, value); }
        }

        public ImageSource LargeImage
        {
            get { return mLargeImage; }
            set { Set(ref mLargeImage, value); }
        }
    }

    /// <summary>A button that runs an external command.</summary>
    public class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data)
            : base(data)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
            AvailabilityClassName = data.AvailabilityClassName;
        }

        public string AssemblyName { get; private set; }

        public string ClassName { get; private set; }

        public string AvailabilityClassName { get; set; }
    }
}
