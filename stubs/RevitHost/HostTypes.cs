// Stand-in for the Revit program: what the host tells its caller (the ribbon's buttons, the
// messages reported to the user).

using System;
using Autodesk.Revit.UI;

namespace RevitHost
{
    /// <summary>A push button of the ribbon that the add-in built, with the host's view of it.</summary>
    public class HostButton
    {
        internal HostButton(string tabName, RibbonPanel panel, PushButton item, bool stacked)
        {
            TabName = tabName;
            Panel = panel;
            Item = item;
            Stacked = stacked;
        }

        public string TabName { get; private set; }

        public RibbonPanel Panel { get; private set; }

        /// <summary>The add-in's button.</summary>
        public PushButton Item { get; private set; }

        /// <summary>True for a small button of a stack, false for a large one.</summary>
        public bool Stacked { get; private set; }

        /// <summary>The text currently shown.</summary>
        public string Text
        {
            get { return Item.ItemText; }
        }

        /// <summary>What the availability class said at the last evaluation.</summary>
        public bool IsEnabled { get; internal set; }
    }

    /// <summary>A message the host reports to the user (in a message box titled "Revit").</summary>
    public class HostMessageEventArgs : EventArgs
    {
        internal HostMessageEventArgs(string text, string details)
        {
            Text = text;
            Details = details ?? text;
        }

        /// <summary>The text shown to the user.</summary>
        public string Text { get; private set; }

        /// <summary>The full text for logs (with the exception's stack trace, if any).</summary>
        public string Details { get; private set; }
    }
}
