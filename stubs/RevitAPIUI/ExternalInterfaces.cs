// Stand-in for Revit's API (RevitAPIUI.dll): the interfaces an add-in implements.

using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// An add-in application: Revit calls OnStartup when it starts and OnShutdown when it ends.
    /// </summary>
    public interface IExternalApplication
    {
        /// <summary>Called once when the program starts, before any document is opened.</summary>
        Result OnStartup(UIControlledApplication application);

        /// <summary>Called once when the program ends.</summary>
        Result OnShutdown(UIControlledApplication application);
    }

    /// <summary>
    /// A command run from a ribbon button; Revit creates a new instance for every run.
    /// </summary>
    public interface IExternalCommand
    {
        /// <summary>
        /// Runs the command. On Result.Failed Revit shows <paramref name="message"/> and the
        /// elements put in <paramref name="elements"/>.
        /// </summary>
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    /// <summary>
    /// Tells Revit whether a command's button is enabled in the current state.
    /// </summary>
    public interface IExternalCommandAvailability
    {
        /// <summary>True when the command may run now.</summary>
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }
}
