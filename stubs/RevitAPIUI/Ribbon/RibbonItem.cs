// Stand-in for Revit's API (RevitAPIUI.dll): ribbon items (RibbonItem, RibbonButton,
// PushButton). Each item raises PropertyChanged when the add-in changes it, so that the host
// redraws it at once.

using System.ComponentModel;
using System.Windows.Media;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// An item of a ribbon panel. Raises PropertyChanged (with the property name) when one of its
    /// shown properties changes.
    /// </summary>
    public class RibbonItem : INotifyPropertyChanged
    {
        private string mItemText;
        private string mToolTip;
        private bool mEnabled = true;
        private bool mVisible = true;

        internal RibbonItem(RibbonItemData data, RibbonPanel panel)
        {
            Name = data.Name;
            mItemText = data.Text;
            mToolTip = data.ToolTip;
            Panel = panel;
        }

        /// <summary>Raised after ItemText, ToolTip, Enabled, Visible, Image or LargeImage changed.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The internal name given by the item data.</summary>
        public string Name { get; private set; }

        /// <summary>The text shown on the item.</summary>
        public string ItemText
        {
            get { return mItemText; }
            set
            {
                if (mItemText != value)
                {
                    mItemText = value;
                    OnPropertyChanged("ItemText");
                }
            }
        }

        /// <summary>The tooltip.</summary>
        public string ToolTip
        {
            get { return mToolTip; }
            set
            {
                if (mToolTip != value)
                {
                    mToolTip = value;
                    OnPropertyChanged("ToolTip");
                }
            }
        }

        /// <summary>False greys the item out whatever its availability class says.</summary>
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

        /// <summary>False hides the item.</summary>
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

        /// <summary>Stand-in only: the panel holding the item.</summary>
        public RibbonPanel Panel { get; private set; }

        /// <summary>Raises PropertyChanged.</summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// A ribbon button with its small and large images.
    /// </summary>
    public class RibbonButton : RibbonItem
    {
        private ImageSource mImage;
        private ImageSource mLargeImage;

        internal RibbonButton(ButtonData data, RibbonPanel panel)
            : base(data, panel)
        {
            mImage = data.Image;
            mLargeImage = data.LargeImage;
        }

        /// <summary>The 16x16 image (shown when the button is stacked).</summary>
        public ImageSource Image
        {
            get { return mImage; }
            set
            {
                mImage = value;
                OnPropertyChanged("Image");
            }
        }

        /// <summary>The 32x32 image (shown when the button is large).</summary>
        public ImageSource LargeImage
        {
            get { return mLargeImage; }
            set
            {
                mLargeImage = value;
                OnPropertyChanged("LargeImage");
            }
        }
    }

    /// <summary>
    /// A button that runs an external command.
    /// </summary>
    public class PushButton : RibbonButton
    {
        private string mAvailabilityClassName;

        internal PushButton(PushButtonData data, RibbonPanel panel)
            : base(data, panel)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
            mAvailabilityClassName = data.AvailabilityClassName;
        }

        /// <summary>Full path of the assembly holding the command class.</summary>
        public string AssemblyName { get; private set; }

        /// <summary>Full name of the IExternalCommand class.</summary>
        public string ClassName { get; private set; }

        /// <summary>Full name of the availability class (same assembly); empty for none.</summary>
        public string AvailabilityClassName
        {
            get { return mAvailabilityClassName; }
            set
            {
                if (mAvailabilityClassName != value)
                {
                    mAvailabilityClassName = value;
                    OnPropertyChanged("AvailabilityClassName");
                }
            }
        }
    }
}
