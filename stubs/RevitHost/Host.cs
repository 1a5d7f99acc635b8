// Stand-in for the Revit program: loads the add-ins of a manifest, opens the model, keeps the
// ribbon's buttons and runs their commands. No window here (see MainForm), so tests can drive it.

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    /// <summary>
    /// The Revit program without its window: Start loads the manifest's applications (OnStartup)
    /// and opens the model; Press runs a button's command as Revit does; Shutdown calls
    /// OnShutdown and saves the model. Methods are to be called from one (UI) thread.
    /// </summary>
    public class Host
    {
        /// <summary>Title of every message box the host shows, as Revit's.</summary>
        public const string MessageTitle = "Revit";

        private static readonly object sResolveLock = new object();
        private static readonly List<string> sAddInFolders = new List<string>();
        private static bool sResolverInstalled;

        private readonly List<AddInManifestEntry> mAddIns = new List<AddInManifestEntry>();
        private readonly List<IExternalApplication> mApplications = new List<IExternalApplication>();
        private readonly List<HostButton> mButtons = new List<HostButton>();
        private readonly List<HostMessageEventArgs> mMessages = new List<HostMessageEventArgs>();
        private readonly Dictionary<string, IExternalCommandAvailability> mAvailabilities = new Dictionary<string, IExternalCommandAvailability>();
        private bool mStarted;

        /// <summary>Raised for every message reported to the user (failed command, exception, load error).</summary>
        public event EventHandler<HostMessageEventArgs> MessageReported;

        /// <summary>Raised after the buttons' availability has been evaluated again.</summary>
        public event EventHandler AvailabilityChanged;

        /// <summary>The database application (null before Start).</summary>
        public Application Application { get; private set; }

        /// <summary>The user-interface application handed to commands and availability classes.</summary>
        public UIApplication UIApplication { get; private set; }

        /// <summary>What the add-ins got in OnStartup and OnShutdown.</summary>
        public UIControlledApplication UIControlledApplication { get; private set; }

        /// <summary>The model opened by Start (null when it could not be opened).</summary>
        public Document Document { get; private set; }

        /// <summary>Full path of the model file given to Start.</summary>
        public string ModelPath { get; private set; }

        /// <summary>The manifest entries whose application started.</summary>
        public IList<AddInManifestEntry> AddIns
        {
            get { return mAddIns.AsReadOnly(); }
        }

        /// <summary>The started applications, in manifest order.</summary>
        public IList<IExternalApplication> Applications
        {
            get { return mApplications.AsReadOnly(); }
        }

        /// <summary>The push buttons of the ribbon, tab by tab, panel by panel, left to right.</summary>
        public IList<HostButton> Buttons
        {
            get { return mButtons.AsReadOnly(); }
        }

        /// <summary>Every message reported so far.</summary>
        public IList<HostMessageEventArgs> Messages
        {
            get { return mMessages.AsReadOnly(); }
        }

        /// <summary>True once Shutdown has run.</summary>
        public bool IsShutDown { get; private set; }

        #region Start

        /// <summary>
        /// Starts the add-in applications of the manifest (type Application) and opens the model,
        /// in Revit's order. Manifest entries in error and failing applications are reported and
        /// skipped; a missing or unreadable manifest or model throws.
        /// </summary>
        public void Start(string manifestPath, string modelPath)
        {
            if (manifestPath == null)
            {
                throw new ArgumentNullException("manifestPath");
            }
            if (modelPath == null)
            {
                throw new ArgumentNullException("modelPath");
            }
            if (mStarted)
            {
                throw new InvalidOperationException("The host has already been started.");
            }
            mStarted = true;

            string fullManifest = Path.GetFullPath(manifestPath);
            if (!File.Exists(fullManifest))
            {
                throw new FileNotFoundException("The add-in manifest does not exist.", fullManifest);
            }
            ModelPath = Path.GetFullPath(modelPath);
            if (!File.Exists(ModelPath))
            {
                throw new FileNotFoundException("The model file does not exist.", ModelPath);
            }
            InstallAssemblyResolver();

            Application = new Application();
            UIApplication = new UIApplication(Application);
            UIControlledApplication = new UIControlledApplication(Application);

            var errors = new List<string>();
            IList<AddInManifestEntry> entries = AddInManifest.Read(fullManifest, errors);
            foreach (string error in errors)
            {
                Report("Add-in manifest error. " + error, null);
            }
            var ids = new HashSet<Guid>();
            foreach (AddInManifestEntry entry in entries)
            {
                if (entry.Type != "Application")
                {
                    // External commands listed under Add-Ins > External Tools are not offered.
                    continue;
                }
                if (!ids.Add(entry.AddInId))
                {
                    Report("Add-in manifest error. The AddInId " + entry.AddInId.ToString().ToUpperInvariant() + " of \"" + entry.Name + "\" is already used; the add-in is not loaded.", null);
                    continue;
                }
                StartApplication(entry);
            }

            Document = UIApplication.OpenAndActivateDocument(ModelPath).Document;

            BuildButtons();
            RefreshAvailability();
        }

        private void StartApplication(AddInManifestEntry entry)
        {
            IExternalApplication application;
            try
            {
                Assembly assembly = LoadAddInAssembly(entry.AssemblyPath);
                Type type = assembly.GetType(entry.FullClassName, false);
                if (type == null)
                {
                    Report("Failed to initialize the add-in \"" + entry.Name + "\": the class \"" + entry.FullClassName + "\" is not found in \"" + entry.AssemblyPath + "\".", null);
                    return;
                }
                if (!typeof(IExternalApplication).IsAssignableFrom(type))
                {
                    Report("Failed to initialize the add-in \"" + entry.Name + "\": the class \"" + entry.FullClassName + "\" does not implement IExternalApplication.", null);
                    return;
                }
                application = (IExternalApplication)Activator.CreateInstance(type);
            }
            catch (Exception e)
            {
                ReportException("Failed to initialize the add-in \"" + entry.Name + "\".", e);
                return;
            }

            Result result;
            try
            {
                result = application.OnStartup(UIControlledApplication);
            }
            catch (Exception e)
            {
                ReportException("Failed to initialize the add-in \"" + entry.Name + "\": OnStartup threw an exception.", e);
                return;
            }
            if (result != Result.Succeeded)
            {
                Report("Failed to initialize the add-in \"" + entry.Name + "\" because the add-in returned \"" + result + "\".", null);
                return;
            }
            mAddIns.Add(entry);
            mApplications.Add(application);
        }

        private void BuildButtons()
        {
            foreach (string tabName in UIControlledApplication.GetRibbonTabNames())
            {
                foreach (RibbonPanel panel in UIControlledApplication.GetRibbonPanels(tabName))
                {
                    foreach (RibbonSlot slot in panel.GetSlots())
                    {
                        foreach (RibbonItem item in slot.Items)
                        {
                            var button = item as PushButton;
                            if (button != null)
                            {
                                mButtons.Add(new HostButton(tabName, panel, button, slot.Kind == RibbonSlotKind.Stack));
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Buttons

        /// <summary>
        /// The button whose name or current text is <paramref name="nameOrText"/> (exact match
        /// first, then ignoring case); null when none.
        /// </summary>
        public HostButton FindButton(string nameOrText)
        {
            foreach (HostButton button in mButtons)
            {
                if (button.Name == nameOrText || button.Text == nameOrText)
                {
                    return button;
                }
            }
            foreach (HostButton button in mButtons)
            {
                if (string.Equals(button.Name, nameOrText, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(button.Text, nameOrText, StringComparison.OrdinalIgnoreCase))
                {
                    return button;
                }
            }
            return null;
        }

        /// <summary>
        /// Asks every button's availability class again (Revit does it when the state changes;
        /// the host does it at start and after each command). Without an availability class a
        /// button is available when a document is open; a class that throws makes it unavailable.
        /// </summary>
        public void RefreshAvailability()
        {
            foreach (HostButton button in mButtons)
            {
                button.IsAvailable = EvaluateAvailability(button);
            }
            EventHandler handler = AvailabilityChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private bool EvaluateAvailability(HostButton button)
        {
            string className = button.Item.AvailabilityClassName;
            if (string.IsNullOrEmpty(className))
            {
                return UIApplication.ActiveUIDocument != null;
            }
            try
            {
                string key = button.Item.AssemblyName + "|" + className;
                IExternalCommandAvailability availability;
                if (!mAvailabilities.TryGetValue(key, out availability))
                {
                    Type type = LoadAddInAssembly(button.Item.AssemblyName).GetType(className, true);
                    availability = (IExternalCommandAvailability)Activator.CreateInstance(type);
                    mAvailabilities.Add(key, availability);
                }
                return availability.IsCommandAvailable(UIApplication, SelectedCategories());
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("RevitHost: availability class \"" + className + "\" of \"" + button.Name + "\" failed: " + Unwrap(e));
                return false;
            }
        }

        // The categories of the elements selected in the active document, as Revit gives them to
        // availability classes.
        private CategorySet SelectedCategories()
        {
            var categories = new CategorySet();
            UIDocument active = UIApplication.ActiveUIDocument;
            if (active != null)
            {
                foreach (ElementId id in active.Selection.GetElementIds())
                {
                    Element element = active.Document.GetElement(id);
                    if (element != null && element.Category != null)
                    {
                        categories.Insert(element.Category);
                    }
                }
            }
            return categories;
        }

        /// <summary>
        /// Presses the button named (or showing) <paramref name="nameOrText"/>. Throws
        /// ArgumentException when there is no such button.
        /// </summary>
        public CommandOutcome Press(string nameOrText)
        {
            HostButton button = FindButton(nameOrText);
            if (button == null)
            {
                throw new ArgumentException("No ribbon button is named or shows \"" + nameOrText + "\".", "nameOrText");
            }
            return Press(button);
        }

        /// <summary>
        /// Runs the button's command as Revit does: a new instance of its class, Execute with the
        /// active document's UIApplication and active view, a failure or exception reported to the
        /// user; then the availability of every button is evaluated again. Throws
        /// InvalidOperationException when the button is disabled.
        /// </summary>
        public CommandOutcome Press(HostButton button)
        {
            if (button == null)
            {
                throw new ArgumentNullException("button");
            }
            if (IsShutDown)
            {
                throw new InvalidOperationException("The host has been shut down.");
            }
            if (!button.IsEnabled)
            {
                throw new InvalidOperationException("The button \"" + button.Text + "\" is disabled.");
            }

            var outcome = new CommandOutcome(button);
            try
            {
                IExternalCommand command = CreateCommand(button);
                UIDocument active = UIApplication.ActiveUIDocument;
                var data = new ExternalCommandData(UIApplication, active != null ? active.ActiveView : null);
                string message = "";
                var elements = new ElementSet();
                outcome.Result = command.Execute(data, ref message, elements);
                outcome.Message = message ?? "";
                if (outcome.Result == Result.Failed)
                {
                    Report(outcome.Message.Length > 0 ? outcome.Message : "The external command \"" + button.Text + "\" failed.", null);
                }
            }
            catch (Exception e)
            {
                outcome.Result = Result.Failed;
                outcome.Exception = Unwrap(e);
                ReportException(null, e);
            }
            finally
            {
                RefreshAvailability();
            }
            return outcome;
        }

        private IExternalCommand CreateCommand(HostButton button)
        {
            Assembly assembly = LoadAddInAssembly(button.Item.AssemblyName);
            Type type = assembly.GetType(button.Item.ClassName, false);
            if (type == null)
            {
                throw new TypeLoadException("The class \"" + button.Item.ClassName + "\" of the external command \"" + button.Text + "\" is not found in \"" + button.Item.AssemblyName + "\".");
            }
            if (!typeof(IExternalCommand).IsAssignableFrom(type))
            {
                throw new InvalidOperationException("The class \"" + button.Item.ClassName + "\" does not implement IExternalCommand.");
            }
            if (!type.IsDefined(typeof(TransactionAttribute), true))
            {
                throw new InvalidOperationException("The external command \"" + button.Item.ClassName + "\" lacks the Transaction attribute (Autodesk.Revit.Attributes.TransactionAttribute).");
            }
            return (IExternalCommand)Activator.CreateInstance(type);
        }

        #endregion

        #region Shutdown

        /// <summary>Calls OnShutdown of every started application, then saves the model to its file.</summary>
        public void Shutdown()
        {
            Shutdown(null);
        }

        /// <summary>
        /// Calls OnShutdown of every started application (a failure is reported), then saves the
        /// model to <paramref name="saveToPath"/> (replacing an existing file), or to its own file
        /// when null. A failing save throws. Runs once; later calls do nothing.
        /// </summary>
        public void Shutdown(string saveToPath)
        {
            if (IsShutDown)
            {
                return;
            }
            IsShutDown = true;

            for (int i = 0; i < mApplications.Count; i++)
            {
                try
                {
                    Result result = mApplications[i].OnShutdown(UIControlledApplication);
                    if (result != Result.Succeeded)
                    {
                        Report("The add-in \"" + mAddIns[i].Name + "\" returned \"" + result + "\" from OnShutdown.", null);
                    }
                }
                catch (Exception e)
                {
                    ReportException("The add-in \"" + mAddIns[i].Name + "\" failed to shut down.", e);
                }
            }

            if (Document == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(saveToPath) || SamePath(saveToPath, Document.PathName))
            {
                Document.Save();
            }
            else
            {
                // The caller chose the target: an existing file there is replaced.
                var options = new SaveAsOptions();
                options.OverwriteExistingFile = true;
                Document.SaveAs(Path.GetFullPath(saveToPath), options);
            }
        }

        private static bool SamePath(string a, string b)
        {
            return !string.IsNullOrEmpty(b) && string.Equals(Path.GetFullPath(a), Path.GetFullPath(b), StringComparison.Ordinal);
        }

        #endregion

        #region Messages

        /// <summary>Reports a message to the user (title "Revit").</summary>
        internal void Report(string text, string details)
        {
            var args = new HostMessageEventArgs(MessageTitle, text, details);
            mMessages.Add(args);
            EventHandler<HostMessageEventArgs> handler = MessageReported;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void ReportException(string context, Exception e)
        {
            Exception inner = Unwrap(e);
            string text = "Revit encountered a " + inner.GetType().FullName + ": " + inner.Message;
            if (context != null)
            {
                text = context + "\n" + text;
            }
            Report(text, (context != null ? context + "\n" : "") + inner);
        }

        private static Exception Unwrap(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            return e;
        }

        #endregion

        #region Assemblies

        private static Assembly LoadAddInAssembly(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("No assembly path is given.");
            }
            string fullPath = Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar));
            lock (sResolveLock)
            {
                string folder = Path.GetDirectoryName(fullPath);
                if (!sAddInFolders.Contains(folder))
                {
                    sAddInFolders.Add(folder);
                }
            }
            return Assembly.LoadFrom(fullPath);
        }

        private static void InstallAssemblyResolver()
        {
            lock (sResolveLock)
            {
                if (!sResolverInstalled)
                {
                    AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
                    sResolverInstalled = true;
                }
            }
        }

        // The add-in is built against RevitAPI and RevitAPIUI but does not carry them: it gets the
        // host's own copies, so that its types are the host's. Its other dependencies are looked
        // for beside it.
        private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            string simpleName;
            try
            {
                simpleName = new AssemblyName(args.Name).Name;
            }
            catch (Exception)
            {
                return null;
            }
            if (string.Equals(simpleName, "RevitAPI", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(Document).Assembly;
            }
            if (string.Equals(simpleName, "RevitAPIUI", StringComparison.OrdinalIgnoreCase))
            {
                return typeof(UIApplication).Assembly;
            }
            string[] folders;
            lock (sResolveLock)
            {
                folders = sAddInFolders.ToArray();
            }
            foreach (string folder in folders)
            {
                string candidate = Path.Combine(folder, simpleName + ".dll");
                if (File.Exists(candidate))
                {
                    return Assembly.LoadFrom(candidate);
                }
            }
            return null;
        }

        #endregion
    }
}
