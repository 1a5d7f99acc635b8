// Stand-in for Revit's API (RevitAPIUI.dll): the data from which ribbon items are created
// (RibbonItemData, ButtonData, PushButtonData).

using System;
using System.Windows.Media;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// Describes a ribbon item before it is added to a panel; later changes to the data do not
    /// reach the item.
    /// </summary>
    public abstract class RibbonItemData
    {
        internal RibbonItemData(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (name.Trim().Length == 0)
            {
                throw new ArgumentException("The item name is empty.", "name");
            }
            Name = name;
        }

        /// <summary>The internal name, unique in its panel.</summary>
        public string Name { get; private set; }

        /// <summary>The text shown on the item.</summary>
        public string Text { get; set; }

        /// <summary>The tooltip shown when the mouse rests on the item.</summary>
        public string ToolTip { get; set; }

        internal abstract RibbonItem CreateItem(RibbonPanel panel);
    }

    /// <summary>
    /// Data of a button: its images.
    /// </summary>
    public abstract class ButtonData : RibbonItemData
    {
        internal ButtonData(string name, string text)
            : base(name)
        {
            Text = text;
        }

        /// <summary>The 16x16 image shown when the button is small (stacked).</summary>
        public ImageSource Image { get; set; }

        /// <summary>The 32x32 image shown when the button is large.</summary>
        public ImageSource LargeImage { get; set; }
    }

    /// <summary>
    /// Data of a button that runs an external command.
    /// </summary>
    public class PushButtonData : ButtonData
    {
        /// <summary>
        /// A button named <paramref name="name"/> showing <paramref name="text"/> that runs the
        /// class <paramref name="className"/> of the assembly file <paramref name="assemblyName"/>.
        /// </summary>
        public PushButtonData(string name, string text, string assemblyName, string className)
            : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        /// <summary>Full path of the assembly holding the command class.</summary>
        public string AssemblyName { get; set; }

        /// <summary>Full name of the IExternalCommand class.</summary>
        public string ClassName { get; set; }

        /// <summary>
        /// Full name of the IExternalCommandAvailability class (same assembly) deciding when the
        /// button is enabled; empty means "enabled when a document is open".
        /// </summary>
        public string AvailabilityClassName { get; set; }

        internal override RibbonItem CreateItem(RibbonPanel panel)
        {
            return new PushButton(this, panel);
        }
    }
}
