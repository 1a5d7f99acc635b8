// Stand-in for the Revit program: command line entry point.

using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RevitHost
{
    /// <summary>
    /// RevitHost.exe &lt;manifest.addin&gt; &lt;model.rvt&gt; [--save-to &lt;path&gt;] [--press "&lt;button text or name&gt;"]...
    /// Exit code: 0 when nothing was reported, 1 when something failed (start, command, save),
    /// 2 on a usage error.
    /// </summary>
    public static class Program
    {
        /// <summary>The usage line.</summary>
        public const string Usage = "usage: RevitHost.exe <manifest.addin> <model.rvt> [--save-to <path>] [--press \"<button text or name>\"]...";

        /// <summary>Runs the host window.</summary>
        [STAThread]
        public static int Main(string[] args)
        {
            string manifestPath = null;
            string modelPath = null;
            string saveToPath = null;
            var presses = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg == "--help" || arg == "-h" || arg == "/?")
                {
                    Console.WriteLine(Usage);
                    Console.WriteLine("  Loads the add-in applications of the manifest, opens the model and shows the ribbon.");
                    Console.WriteLine("  --save-to <path>   on close, save the model there instead of over the model file");
                    Console.WriteLine("  --press <button>   press this button (its text or name) once the window is shown;");
                    Console.WriteLine("                     repeatable, pressed in order; the window closes after the last");
                    return 0;
                }
                if (arg == "--save-to" || arg == "--press")
                {
                    if (i + 1 >= args.Length)
                    {
                        return UsageError(arg + " needs a value.");
                    }
                    if (arg == "--save-to")
                    {
                        saveToPath = args[++i];
                    }
                    else
                    {
                        presses.Add(args[++i]);
                    }
                }
                else if (arg.StartsWith("--", StringComparison.Ordinal))
                {
                    return UsageError("unknown option " + arg + ".");
                }
                else if (manifestPath == null)
                {
                    manifestPath = arg;
                }
                else if (modelPath == null)
                {
                    modelPath = arg;
                }
                else
                {
                    return UsageError("unexpected argument " + arg + ".");
                }
            }
            if (manifestPath == null || modelPath == null)
            {
                return UsageError("the manifest and the model are required.");
            }

            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

            var host = new Host();
            MainForm form = null;
            host.MessageReported += delegate (object sender, HostMessageEventArgs e)
            {
                Console.Error.WriteLine("RevitHost: " + e.Details);
                MessageBox.Show(form, e.Text, e.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            };
            // An exception thrown by an add-in's window outside Execute (an event handler of its
            // dialog) is reported and the windows go on, as in Revit; Mono's default would print
            // it and end the whole program.
            System.Windows.Forms.Application.ThreadException += delegate (object sender, System.Threading.ThreadExceptionEventArgs e)
            {
                host.Report("Revit encountered a " + e.Exception.GetType().FullName + ": " + e.Exception.Message, e.Exception.ToString());
            };

            try
            {
                host.Start(manifestPath, modelPath);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("RevitHost: cannot start: " + e);
                try
                {
                    host.Shutdown(null);
                }
                catch (Exception)
                {
                    // Nothing was opened, so there is nothing to save.
                }
                return 1;
            }

            form = new MainForm(host, saveToPath, presses);
            System.Windows.Forms.Application.Run(form);
            return form.Succeeded && host.Messages.Count == 0 ? 0 : 1;
        }

        private static int UsageError(string message)
        {
            Console.Error.WriteLine("RevitHost: " + message);
            Console.Error.WriteLine(Usage);
            return 2;
        }
    }
}
