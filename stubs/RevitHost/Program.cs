// Stand-in for the Revit program: command line entry point.

using System;
using System.Windows.Forms;

namespace RevitHost
{
    /// <summary>
    /// RevitHost.exe &lt;manifest.addin&gt; &lt;model.rvt&gt; [--save-to &lt;path&gt;]. Exit code: 0 when
    /// nothing was reported, 1 when something failed (start, command, save), 2 on a usage error.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            bool saveTo = args.Length == 4 && args[2] == "--save-to";
            if (args.Length != 2 && !saveTo)
            {
                Console.Error.WriteLine("usage: RevitHost.exe <manifest.addin> <model.rvt> [--save-to <path>]");
                return 2;
            }

            System.Windows.Forms.Application.EnableVisualStyles();
            var host = new Host();
            MainForm form = null;
            host.MessageReported += (sender, e) =>
            {
                Console.Error.WriteLine("RevitHost: " + e.Details);
                MessageBox.Show(form, e.Text, "Revit", MessageBoxButtons.OK, MessageBoxIcon.Error);
            };
            // An exception thrown by an add-in's window outside Execute (an event handler of its
            // dialog) is reported and the windows go on, as in Revit; Mono's default would print
            // it and end the whole program.
            System.Windows.Forms.Application.ThreadException += (sender, e) =>
            {
                host.Report("Revit encountered a " + e.Exception.GetType().FullName + ": " + e.Exception.Message, e.Exception.ToString());
            };

            try
            {
                host.Start(args[0], args[1]);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("RevitHost: cannot start: " + e);
                return 1;
            }
            form = new MainForm(host, saveTo ? args[3] : null);
            System.Windows.Forms.Application.Run(form);
            return host.Messages.Count == 0 ? 0 : 1;
        }
    }
}
