// Stand-in for Revit's API (RevitAPIUI.dll): Autodesk.Revit.UI.UIApplication and the per-session
// user-interface state (active document, ribbon) that Revit keeps for one running program.

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// The running program seen from the user interface: the application and its active document.
    /// Every UIApplication built on the same Application shares the same active document and
    /// ribbon, as in Revit where there is one session.
    /// </summary>
    public class UIApplication
    {
        private readonly UISession mSession;

        /// <summary>
        /// Wraps an application (Revit's own constructor).
        /// </summary>
        public UIApplication(Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }
            mSession = UISession.For(application);
        }

        /// <summary>The database-level application.</summary>
        public Application Application
        {
            get { return mSession.Application; }
        }

        /// <summary>The document active in the user interface; null when none is open.</summary>
        public UIDocument ActiveUIDocument
        {
            get { return mSession.ActiveUIDocument; }
        }

        /// <summary>
        /// Opens a model file and makes it the active document, as File > Open does.
        /// </summary>
        public UIDocument OpenAndActivateDocument(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }
            Document document = mSession.Application.OpenDocumentFile(fileName);
            mSession.Activate(document);
            return mSession.ActiveUIDocument;
        }
    }

    /// <summary>
    /// Stand-in internals: the user-interface state of one Application (active document, ribbon
    /// tabs and panels).
    /// </summary>
    internal sealed class UISession
    {
        private static readonly ConditionalWeakTable<Application, UISession> sSessions = new ConditionalWeakTable<Application, UISession>();

        private readonly List<string> mTabNames = new List<string>();
        private readonly Dictionary<string, List<RibbonPanel>> mPanels = new Dictionary<string, List<RibbonPanel>>();
        private UIDocument mActiveUIDocument;

        private UISession(Application application)
        {
            Application = application;
        }

        public Application Application { get; private set; }

        public UIDocument ActiveUIDocument
        {
            get { return mActiveUIDocument; }
        }

        public static UISession For(Application application)
        {
            lock (sSessions)
            {
                return sSessions.GetValue(application, a => new UISession(a));
            }
        }

        public void Activate(Document document)
        {
            if (mActiveUIDocument == null || !ReferenceEquals(mActiveUIDocument.Document, document))
            {
                mActiveUIDocument = new UIDocument(document);
            }
        }

        public IList<string> TabNames
        {
            get { return mTabNames.AsReadOnly(); }
        }

        public void CreateTab(string tabName)
        {
            if (tabName == null)
            {
                throw new ArgumentNullException("tabName");
            }
            if (tabName.Trim().Length == 0)
            {
                throw new ArgumentException("The tab name is empty.", "tabName");
            }
            if (mPanels.ContainsKey(tabName) || Array.IndexOf(sBuiltInTabs, tabName) >= 0)
            {
                throw new ArgumentException("A tab named \"" + tabName + "\" already exists.", "tabName");
            }
            if (mTabNames.Count >= MaxCustomTabs)
            {
                throw new InvalidOperationException("The number of custom tabs exceeds the maximum of " + MaxCustomTabs + ".");
            }
            mTabNames.Add(tabName);
            mPanels.Add(tabName, new List<RibbonPanel>());
        }

        public RibbonPanel CreatePanel(string tabName, string panelName)
        {
            if (tabName == null)
            {
                throw new ArgumentNullException("tabName");
            }
            if (panelName == null)
            {
                throw new ArgumentNullException("panelName");
            }
            List<RibbonPanel> panels;
            if (!mPanels.TryGetValue(tabName, out panels))
            {
                throw new ArgumentException("No tab named \"" + tabName + "\" exists.", "tabName");
            }
            if (panelName.Trim().Length == 0)
            {
                throw new ArgumentException("The panel name is empty.", "panelName");
            }
            foreach (RibbonPanel existing in panels)
            {
                if (existing.Name == panelName)
                {
                    throw new ArgumentException("A panel named \"" + panelName + "\" already exists in the tab \"" + tabName + "\".", "panelName");
                }
            }
            if (panels.Count >= MaxPanelsPerTab)
            {
                throw new InvalidOperationException("The number of panels in the tab \"" + tabName + "\" exceeds the maximum of " + MaxPanelsPerTab + ".");
            }
            var panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetPanels(string tabName)
        {
            if (tabName == null)
            {
                throw new ArgumentNullException("tabName");
            }
            List<RibbonPanel> panels;
            if (!mPanels.TryGetValue(tabName, out panels))
            {
                throw new ArgumentException("No tab named \"" + tabName + "\" exists.", "tabName");
            }
            return new List<RibbonPanel>(panels);
        }

        private const int MaxCustomTabs = 20;
        private const int MaxPanelsPerTab = 100;

        // Revit's own tabs, whose names an add-in may not take.
        private static readonly string[] sBuiltInTabs =
        {
            "Architecture", "Structure", "Steel", "Systems", "Insert", "Annotate", "Analyze",
            "Massing & Site", "Collaborate", "View", "Manage", "Add-Ins", "Modify"
        };
    }
}
