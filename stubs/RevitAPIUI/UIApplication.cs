// Stand-in for Revit's API (RevitAPIUI.dll): UIApplication, UIDocument and
// UIControlledApplication (the ribbon's tabs and panels).

using System;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    /// <summary>The running program seen from the user interface: its active document.</summary>
    public class UIApplication
    {
        private readonly Application mApplication;

        public UIApplication(Application application)
        {
            mApplication = application;
        }

        /// <summary>The document active in the user interface; null when none is open.</summary>
        public UIDocument ActiveUIDocument { get; private set; }

        /// <summary>Opens a model file and makes it the active document, as File > Open does.</summary>
        public UIDocument OpenAndActivateDocument(string fileName)
        {
            ActiveUIDocument = new UIDocument(mApplication.OpenDocumentFile(fileName));
            return ActiveUIDocument;
        }
    }

    /// <summary>A document as the user interface sees it.</summary>
    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
        }

        public Document Document { get; private set; }

        /// <summary>The view shown to the user.</summary>
        public View ActiveView
        {
            get { return Document.ActiveView; }
        }
    }

    /// <summary>What Revit hands to an add-in application: the place to build ribbon tabs and panels.</summary>
    public class UIControlledApplication
    {
        private readonly List<string> mTabNames = new List<string>();
        private readonly Dictionary<string, List<RibbonPanel>> mPanels = new Dictionary<string, List<RibbonPanel>>();

        /// <summary>Stand-in only: Revit builds this object itself; here the host does.</summary>
        public UIControlledApplication(Application application)
        {
        }

        /// <summary>Adds a custom tab; throws ArgumentException when a tab of that name exists.</summary>
        public void CreateRibbonTab(string tabName)
        {
            if (mPanels.ContainsKey(tabName))
            {
                throw new ArgumentException("A tab named \"" + tabName + "\" already exists.", "tabName");
            }
            mTabNames.Add(tabName);
            mPanels.Add(tabName, new List<RibbonPanel>());
        }

        /// <summary>Adds a panel to a custom tab (which must exist).</summary>
        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            var panel = new RibbonPanel(panelName);
            mPanels[tabName].Add(panel);
            return panel;
        }

        /// <summary>The panels of a custom tab, in creation order.</summary>
        public List<RibbonPanel> GetRibbonPanels(string tabName)
        {
            return new List<RibbonPanel>(mPanels[tabName]);
        }

        /// <summary>Stand-in only (the host draws the ribbon from it): the custom tabs, in creation order.</summary>
        public IList<string> GetRibbonTabNames()
        {
            return mTabNames.AsReadOnly();
        }
    }
}
