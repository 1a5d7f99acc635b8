// Stand-in for the Revit program: what the host tells its caller (buttons, command outcomes,
// reported messages).

using System;
using Autodesk.Revit.UI;

namespace RevitHost
{
    /// <summary>
    /// A push button of the ribbon that the add-in built, with the host's view of it.
    /// </summary>
    public class HostButton
    {
        internal HostButton(string tabName, RibbonPanel panel, PushButton item, bool stacked)
        {
            TabName = tabName;
            Panel = panel;
            Item = item;
            Stacked = stacked;
        }

        /// <summary>The tab holding the button.</summary>
        public string TabName { get; private set; }

        /// <summary>The panel holding the button.</summary>
        public RibbonPanel Panel { get; private set; }

        /// <summary>The add-in's button.</summary>
        public PushButton Item { get; private set; }

        /// <summary>True for a small button of a stack, false for a large one.</summary>
        public bool Stacked { get; private set; }

        /// <summary>The button's internal name.</summary>
        public string Name
        {
            get { return Item.Name; }
        }

        /// <summary>The text currently shown.</summary>
        public string Text
        {
            get { return Item.ItemText; }
        }

        /// <summary>What the availability class said at the last evaluation.</summary>
        public bool IsAvailable { get; internal set; }

        /// <summary>True when the user can press it: available, and neither it nor its panel disabled.</summary>
        public bool IsEnabled
        {
            get { return IsAvailable && Item.Enabled && Panel.Enabled; }
        }

        /// <summary>The button's text (for display in lists).</summary>
        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// What pressing a button gave.
    /// </summary>
    public class CommandOutcome
    {
        internal CommandOutcome(HostButton button)
        {
            Button = button;
            Result = Result.Failed;
            Message = "";
        }

        /// <summary>The button pressed.</summary>
        public HostButton Button { get; private set; }

        /// <summary>What Execute returned; Failed when it threw or could not be started.</summary>
        public Result Result { get; internal set; }

        /// <summary>The message the command set (ref message).</summary>
        public string Message { get; internal set; }

        /// <summary>The exception the command threw (or that prevented its start), else null.</summary>
        public Exception Exception { get; internal set; }
    }

    /// <summary>
    /// A message the host reports to the user (in a message box under the window).
    /// </summary>
    public class HostMessageEventArgs : EventArgs
    {
        internal HostMessageEventArgs(string title, string text, string details)
        {
            Title = title;
            Text = text;
            Details = details ?? text;
        }

        /// <summary>The box's title ("Revit").</summary>
        public string Title { get; private set; }

        /// <summary>The text shown to the user.</summary>
        public string Text { get; private set; }

        /// <summary>The full text for logs (with the exception's stack trace, if any).</summary>
        public string Details { get; private set; }

        /// <summary>Title and text.</summary>
        public override string ToString()
        {
            return Title + ": " + Text;
        }
    }
}
