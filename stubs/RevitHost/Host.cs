// Stand-in for the Revit program: reads the add-in manifest, loads the add-in applications, opens
// the model, keeps the ribbon's buttons and runs their commands. No window here (see MainForm), so
// tests can drive it.

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    /// <summary>
    /// The Revit program without its window: Start loads the manifest's applications (OnStartup)
    /// and opens the model; Press runs a button's command as Revit does; Shutdown calls
    /// OnShutdown and saves the model. To be called from one (UI) thread.
    /// </summary>
    public class Host
    {
        private static readonly List<string> sAddInFolders = new List<string>();

        private readonly List<KeyValuePair<string, IExternalApplication>> mApplications = new List<KeyValuePair<string, IExternalApplication>>();
        private readonly List<HostButton> mButtons = new List<HostButton>();
        private readonly List<HostMessageEventArgs> mMessages = new List<HostMessageEventArgs>();
        private readonly Dictionary<string, IExternalCommandAvailability> mAvailabilities = new Dictionary<string, IExternalCommandAvailability>();

        static Host()
        {
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }

        /// <summary>Raised for every message reported to the user (failed command, exception, load error).</summary>
        public event EventHandler<HostMessageEventArgs> MessageReported;

        /// <summary>The user-interface application handed to commands and availability classes.</summary>
        public UIApplication UIApplication { get; private set; }

        /// <summary>What the add-ins get in OnStartup and OnShutdown; holds the ribbon.</summary>
        public UIControlledApplication UIControlledApplication { get; private set; }

        /// <summary>The model opened by Start.</summary>
        public Document Document { get; private set; }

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

        /// <summary>
        /// Starts the add-in applications of the manifest (its AddIn nodes of type Application) and
        /// opens the model, in Revit's order. A failing application is reported and skipped; a
        /// missing or unreadable manifest or model throws.
        /// </summary>
        public void Start(string manifestPath, string modelPath)
        {
            var application = new Application();
            UIApplication = new UIApplication(application);
            UIControlledApplication = new UIControlledApplication(application);

            string fullManifest = Path.GetFullPath(manifestPath);
            var xml = new XmlDocument();
            xml.Load(fullManifest);
            foreach (XmlElement addIn in xml.SelectNodes("/RevitAddIns/AddIn[@Type='Application']"))
            {
                // Paths written for Windows use backslashes; a relative one starts at the manifest's folder.
                string assembly = addIn["Assembly"].InnerText.Trim().Replace('\\', Path.DirectorySeparatorChar);
                StartApplication(addIn["Name"].InnerText.Trim(), Path.Combine(Path.GetDirectoryName(fullManifest), assembly), addIn["FullClassName"].InnerText.Trim());
            }

            Document = UIApplication.OpenAndActivateDocument(Path.GetFullPath(modelPath)).Document;

            foreach (string tabName in UIControlledApplication.GetRibbonTabNames())
            {
                foreach (RibbonPanel panel in UIControlledApplication.GetRibbonPanels(tabName))
                {
                    foreach (RibbonItem[] slot in panel.GetSlots())
                    {
                        foreach (RibbonItem item in slot)
                        {
                            mButtons.Add(new HostButton(tabName, panel, (PushButton)item, slot.Length > 1));
                        }
                    }
                }
            }
            RefreshAvailability();
        }

        private void StartApplication(string name, string assemblyPath, string className)
        {
            try
            {
                var application = (IExternalApplication)Activator.CreateInstance(LoadAddInAssembly(assemblyPath).GetType(className, true));
                Result result = application.OnStartup(UIControlledApplication);
                if (result != Result.Succeeded)
                {
                    Report("Failed to initialize the add-in \"" + name + "\" because the add-in returned \"" + result + "\".", null);
                    return;
                }
                mApplications.Add(new KeyValuePair<string, IExternalApplication>(name, application));
            }
            catch (Exception e)
            {
                ReportException("Failed to initialize the add-in \"" + name + "\".", e);
            }
        }

        /// <summary>The button whose current text is <paramref name="text"/>, or null.</summary>
        public HostButton FindButton(string text)
        {
            return mButtons.Find(b => b.Text == text);
        }

        /// <summary>
        /// Asks every button's availability class again (Revit does it when the state changes; the
        /// host at start and after each command). Without a class a button is available when a
        /// document is open; a class that throws makes it unavailable.
        /// </summary>
        public void RefreshAvailability()
        {
            foreach (HostButton button in mButtons)
            {
                string className = button.Item.AvailabilityClassName;
                if (string.IsNullOrEmpty(className))
                {
                    button.IsEnabled = UIApplication.ActiveUIDocument != null;
                    continue;
                }
                try
                {
                    IExternalCommandAvailability availability;
                    if (!mAvailabilities.TryGetValue(className, out availability))
                    {
                        Type type = LoadAddInAssembly(button.Item.AssemblyName).GetType(className, true);
                        availability = (IExternalCommandAvailability)Activator.CreateInstance(type);
                        mAvailabilities.Add(className, availability);
                    }
                    // The host's view area shows no elements, so nothing is ever selected.
                    button.IsEnabled = availability.IsCommandAvailable(UIApplication, new CategorySet());
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("RevitHost: availability class \"" + className + "\" failed: " + Unwrap(e));
                    button.IsEnabled = false;
                }
            }
        }

        /// <summary>Presses the button showing <paramref name="text"/> (ArgumentException when none).</summary>
        public Result Press(string text)
        {
            HostButton button = FindButton(text);
            if (button == null)
            {
                throw new ArgumentException("No ribbon button shows \"" + text + "\".", "text");
            }
            return Press(button);
        }

        /// <summary>
        /// Runs the button's command as Revit does: a new instance of its class, Execute with the
        /// active document's UIApplication and view, a failure or exception reported to the user;
        /// then every button's availability again. InvalidOperationException when it is disabled.
        /// </summary>
        public Result Press(HostButton button)
        {
            if (!button.IsEnabled)
            {
                throw new InvalidOperationException("The button \"" + button.Text + "\" is disabled.");
            }
            Result result = Result.Failed;
            try
            {
                Type type = LoadAddInAssembly(button.Item.AssemblyName).GetType(button.Item.ClassName, true);
                if (!type.IsDefined(typeof(TransactionAttribute), true))
                {
                    throw new InvalidOperationException("The external command \"" + type.FullName + "\" lacks the Transaction attribute.");
                }
                var command = (IExternalCommand)Activator.CreateInstance(type);
                UIDocument active = UIApplication.ActiveUIDocument;
                string message = "";
                result = command.Execute(new ExternalCommandData(UIApplication, active.ActiveView), ref message, new ElementSet());
                if (result == Result.Failed)
                {
                    Report(string.IsNullOrEmpty(message) ? "The external command \"" + button.Text + "\" failed." : message, null);
                }
            }
            catch (Exception e)
            {
                ReportException(null, e);
            }
            RefreshAvailability();
            return result;
        }

        /// <summary>
        /// Calls OnShutdown of every started application (a failure is reported), then saves the
        /// model to <paramref name="saveToPath"/> (replacing an existing file), or to its own file
        /// when null. A failing save throws. Runs once.
        /// </summary>
        public void Shutdown(string saveToPath)
        {
            if (IsShutDown)
            {
                return;
            }
            IsShutDown = true;
            foreach (KeyValuePair<string, IExternalApplication> application in mApplications)
            {
                try
                {
                    Result result = application.Value.OnShutdown(UIControlledApplication);
                    if (result != Result.Succeeded)
                    {
                        Report("The add-in \"" + application.Key + "\" returned \"" + result + "\" from OnShutdown.", null);
                    }
                }
                catch (Exception e)
                {
                    ReportException("The add-in \"" + application.Key + "\" failed to shut down.", e);
                }
            }
            if (saveToPath == null)
            {
                Document.Save();
            }
            else
            {
                Document.SaveAs(Path.GetFullPath(saveToPath), new SaveAsOptions { OverwriteExistingFile = true });
            }
        }

        /// <summary>Reports a message to the user.</summary>
        internal void Report(string text, string details)
        {
            var args = new HostMessageEventArgs(text, details);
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
            string prefix = context != null ? context + "\n" : "";
            Report(prefix + text, prefix + inner);
        }

        private static Exception Unwrap(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            return e;
        }

        private static Assembly LoadAddInAssembly(string path)
        {
            string fullPath = Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar));
            string folder = Path.GetDirectoryName(fullPath);
            if (!sAddInFolders.Contains(folder))
            {
                sAddInFolders.Add(folder);
            }
            return Assembly.LoadFrom(fullPath);
        }

        // The add-in is built against RevitAPI and RevitAPIUI but does not carry them: it gets the
        // host's own copies, so that its types are the host's. Its other dependencies are looked
        // for beside it.
        private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            string name = new AssemblyName(args.Name).Name;
            if (name == "RevitAPI")
            {
                return typeof(Document).Assembly;
            }
            if (name == "RevitAPIUI")
            {
                return typeof(UIApplication).Assembly;
            }
            foreach (string folder in sAddInFolders)
            {
                string candidate = Path.Combine(folder, name + ".dll");
                if (File.Exists(candidate))
                {
                    return Assembly.LoadFrom(candidate);
                }
            }
            return null;
        }
    }
}
