// Shared setup: the repository, the add-in's data in $HOME/MivoDor, model copies, the host, modal
// windows driven from a timer, and the beam service stand-in.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using RevitHost;
using Xunit;

static class Env
{
    const BindingFlags cFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    public static readonly string Home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MivoDor");
    public static readonly string Repo = FindRepo(new FileInfo(typeof(Env).Assembly.Location).Directory);

    static string FindRepo(DirectoryInfo dir)
    {
        return File.Exists(Path.Combine(dir.FullName, "MivoDor.slnx")) ? dir.FullName : FindRepo(dir.Parent);
    }

    /// <summary>Installs the add-in's data and PrivateMode.txt (none when null), starts the host on the model.</summary>
    public static Host Start(string model, string privateMode = null)
    {
        string data = Repo + "/stubs/data/MivoDor";
        foreach (string file in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Home + file.Substring(data.Length)));
            File.Copy(file, Home + file.Substring(data.Length), true);
        }
        File.Copy(Repo + "/src/MivoDor_SP.txt", Home + "/MivoDor_SP.txt", true);
        foreach (string name in new[] { "PrivateMode.txt", "request.xml", "response.xml" })
        {
            File.Delete(Path.Combine(Home, name));
        }
        if (privateMode != null)
        {
            File.WriteAllText(Path.Combine(Home, "PrivateMode.txt"), privateMode);
        }
        Host host = new Host();
        host.Start(Repo + "/src/bin/Debug/MivoDor.addin", model);
        return host;
    }

    /// <summary>A copy of stubs/data/name, edited by (regex, replacement) pairs.</summary>
    public static string Model(string name, params string[] edits)
    {
        string text = File.ReadAllText(Repo + "/stubs/data/" + name);
        for (int i = 0; i < edits.Length; i += 2)
        {
            text = Regex.Replace(text, edits[i], edits[i + 1], RegexOptions.Multiline);
        }
        return Write(text);
    }

    public static string Write(string text)
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".rvt");
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>The document as the stand-in writes it, without its title (the file's name).</summary>
    public static string Saved(Document doc)
    {
        string path = Write("");
        doc.SaveAs(path, new SaveAsOptions { OverwriteExistingFile = true });
        return Regex.Replace(File.ReadAllText(path), "^  Title = .*\n", "", RegexOptions.Multiline);
    }

    /// <summary>Presses the button; what the host reports (failure, exception) fails the test.</summary>
    public static void Press(Host host, string button)
    {
        host.Press(button);
        Assert.True(host.Messages.Count == 0, string.Join("\n", host.Messages.Select(m => m.Details)));
    }

    /// <summary>
    /// Runs action while a timer ticking in its modal loops posts onWindow for each window shown
    /// (so that the windows it opens are seen too); a failure there, or a minute, closes them all.
    /// Windows that do their work in their Shown event and close before a tick are seen by a
    /// watching thread, and only listed.
    /// </summary>
    public static List<Form> Drive(Action action, Action<Form> onWindow)
    {
        List<Form> seen = new List<Form>();
        Exception error = null;
        Stopwatch watch = Stopwatch.StartNew();
        HashSet<Form> glimpsed = new HashSet<Form>();
        bool done = false;
        Thread watcher = new Thread(() =>
        {
            while (!done)
            {
                try
                {
                    glimpsed.UnionWith(Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList());
                }
                catch (InvalidOperationException)
                {
                }
                Thread.Sleep(1);
            }
        }) { IsBackground = true };
        watcher.Start();
        using (Control marshal = new Control())
        using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 1 })
        {
            marshal.CreateControl();
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
                {
                    error = error ?? (watch.Elapsed.TotalSeconds > 60 ? new TimeoutException(form.Name + " stayed open") : null);
                    if (error != null)
                    {
                        form.Close();
                    }
                    else if (!seen.Contains(form))
                    {
                        seen.Add(form);
                        marshal.BeginInvoke((Action)(() =>
                        {
                            try
                            {
                                onWindow(form);
                            }
                            catch (Exception ex)
                            {
                                error = error ?? ex;
                            }
                        }));
                    }
                }
            };
            timer.Start();
            action();
        }
        done = true;
        watcher.Join();
        seen.AddRange(glimpsed.Except(seen));
        if (error != null)
        {
            throw new Exception("In a window: " + error.Message, error);
        }
        return seen;
    }

    /// <summary>Texts of a control, its children and its class's text fields (a message box's).</summary>
    public static string Text(Control control)
    {
        IEnumerable<string> fields = control.GetType().GetFields(cFields | BindingFlags.DeclaredOnly)
            .Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(control));
        return string.Join("\n", new[] { control.Text }.Concat(fields).Concat(control.Controls.Cast<Control>().Select(Text)));
    }

    public static T Find<T>(Control control, string name) where T : Control
    {
        return (T)control.Controls.Find(name, true).Single();
    }

    public static object Field(object target, string name)
    {
        return target.GetType().GetField(name, cFields).GetValue(target);
    }

    /// <summary>What the renderer of an analysis dialog raises for a click on the element.</summary>
    public static void ClickElement(Form dialog, int id)
    {
        object renderer = Field(dialog, "mRenderer");
        ((Delegate)Field(renderer, "ObjectClicked")).DynamicInvoke(id);
    }
}

/// <summary>The beam service stand-in on a free port, reached through http_proxy.</summary>
public sealed class Service : IDisposable
{
    readonly Process mProcess;

    public Service()
    {
        string exe = Env.Repo + "/stubs/BeamService/bin/Debug/BeamService.exe";
        mProcess = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" --port 0") { UseShellExecute = false, RedirectStandardOutput = true });
        string line = mProcess.StandardOutput.ReadLine() ?? "";
        Match port = Regex.Match(line, @"listening on 127\.0\.0\.1:(\d+)");
        Assert.True(port.Success, "BeamService: " + line);
        new Thread(() => mProcess.StandardOutput.ReadToEnd()) { IsBackground = true }.Start();
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port.Groups[1].Value);
        Environment.SetEnvironmentVariable("no_proxy", null);
    }

    public void Dispose()
    {
        mProcess.Kill();
        mProcess.Dispose();
    }
}

[CollectionDefinition("Service")]
public class ServiceCollection : ICollectionFixture<Service>
{
}
