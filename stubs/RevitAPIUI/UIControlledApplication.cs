// Stand-in for Revit's API (RevitAPIUI.dll): Autodesk.Revit.UI.UIControlledApplication.

using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// What Revit hands to an external application at startup and shutdown: the place to build
    /// ribbon tabs and panels.
    /// </summary>
    public class UIControlledApplication
    {
        private readonly UISession mSession;

        /// <summary>
        /// Stand-in only: Revit builds this object itself; here the host does, on its application.
        /// </summary>
        public UIControlledApplication(Application application)
        {
            if (application == null)
            {
                throw new System.ArgumentNullException("application");
            }
            mSession = UISession.For(application);
        }

        /// <summary>
        /// Adds a custom tab to the ribbon. Throws ArgumentException when a tab of that name exists
        /// (Revit's own tabs included) and InvalidOperationException beyond 20 custom tabs.
        /// </summary>
        public void CreateRibbonTab(string tabName)
        {
            mSession.CreateTab(tabName);
        }

        /// <summary>
        /// Adds a panel to a custom tab. Throws ArgumentException when the tab does not exist or
        /// already holds a panel of that name.
        /// </summary>
        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            return mSession.CreatePanel(tabName, panelName);
        }

        /// <summary>The panels of a custom tab, in creation order.</summary>
        public List<RibbonPanel> GetRibbonPanels(string tabName)
        {
            return mSession.GetPanels(tabName);
        }

        /// <summary>
        /// Stand-in only (the host draws the ribbon from it): the custom tabs, in creation order.
        /// </summary>
        public IList<string> GetRibbonTabNames()
        {
            return mSession.TabNames;
        }
    }
}
