// Stand-in for Revit's API (RevitAPIUI.dll): Autodesk.Revit.UI.ExternalCommandData.

using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// What Revit hands to a command: the application and the view active when it was started.
    /// </summary>
    public class ExternalCommandData
    {
        /// <summary>
        /// Stand-in only: Revit builds this object itself; here the host (or a test) does.
        /// </summary>
        public ExternalCommandData(UIApplication application, View view)
        {
            Application = application;
            View = view;
            JournalData = new Dictionary<string, string>();
        }

        /// <summary>The running application, giving the active document.</summary>
        public UIApplication Application { get; set; }

        /// <summary>The view that was active when the command started.</summary>
        public View View { get; set; }

        /// <summary>Key/value pairs the command may record in the journal.</summary>
        public IDictionary<string, string> JournalData { get; set; }
    }
}
