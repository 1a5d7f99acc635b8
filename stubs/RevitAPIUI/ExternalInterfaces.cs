// Stand-in for Revit's API (RevitAPIUI.dll): what an add-in implements (IExternalApplication,
// IExternalCommand, IExternalCommandAvailability) and what Revit hands to it (Result,
// ExternalCommandData).

using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    /// <summary>What an external command or application returns (Revit's own values).</summary>
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1
    }

    /// <summary>An add-in application: OnStartup when Revit starts, OnShutdown when it ends.</summary>
    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);

        Result OnShutdown(UIControlledApplication application);
    }

    /// <summary>A command run from a ribbon button; a new instance for every run.</summary>
    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    /// <summary>Tells Revit whether a command's button is enabled in the current state.</summary>
    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    /// <summary>What Revit hands to a command: the application and the view active when it started.</summary>
    public class ExternalCommandData
    {
        /// <summary>Stand-in only: Revit builds this object itself; here the host does.</summary>
        public ExternalCommandData(UIApplication application, View view)
        {
            Application = application;
            View = view;
        }

        public UIApplication Application { get; private set; }

        public View View { get; private set; }
    }
}
