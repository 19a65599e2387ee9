using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FlexibleMessageBoxNS;
using Microsoft.Win32;
using VdcCommon;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A library kit of a manufacturer of its own, in the development layout beside the exe
/// (bin/UserLibrary/&lt;manufacturer&gt;), with its destination in Documents and its registry key.
/// </summary>
class Kit : IDisposable
{
    public static readonly string ExeDir = Path.GetDirectoryName(typeof(UserLibrarySelectionForm).Assembly.Location);
    public static readonly DateTime Time = new DateTime(2024, 3, 5, 10, 20, 30);
    public const string AA = "Modeler for Autodesk Autocad";

    public readonly string Manufacturer = "Test VDC " + Guid.NewGuid().ToString("N").Substring(0, 8);
    public readonly string Source, Documents, RunDir;

    public Kit(string productName = "AutodeskAutocadModeler", string applicationName = AA)
    {
        ApplicationFeatures.Instance.ApplicationManufacturer = Manufacturer;
        ApplicationFeatures.Instance.ProductName = productName;
        ApplicationFeatures.Instance.ApplicationName = applicationName;
        Source = Path.Combine(ExeDir, "..", "UserLibrary", Manufacturer);
        Documents = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Manufacturer);
        RunDir = Path.Combine(ExeDir, "..", "run-" + Manufacturer.Substring(9));
    }

    public void Dispose()
    {
        foreach (string folder in new[] { Source, RunDir, Path.Combine(ExeDir, "UserLibrary") })
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
    }

    public static void Write(string path, string text, DateTime time)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        File.SetLastWriteTime(path, time);
    }

    // Adds files to the source, each holding its own name.
    public Kit Add(params string[] files)
    {
        foreach (string file in files)
            Write(Path.Combine(Source, file), file, Time);
        return this;
    }

    public string Registry(string name, string subKey = null)
    {
        using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegistryHelper.ApplicationRegistryPath + (subKey == null ? "" : "\\" + subKey)))
            return key == null ? null : key.GetValue(name) as string;
    }

    // Saves the registry of this process, for a program run after it.
    public void FlushRegistry()
    {
        RegistryKey key = null;
        RegistryHelper.OpenApplicationRegKey(ref key);
        key.Flush();
        key.Dispose();
    }

    // Chooses the preselected library in the first-run dialog.
    public void Install()
    {
        using (UserLibrarySelectionForm form = new UserLibrarySelectionForm())
            Assert.Equal(DialogResult.OK, Ui.Drive(() => form.ShowDialog(), Ui.On<UserLibrarySelectionForm>(f => Ui.Click(f, "buttonOk"))));
        FlushRegistry();
    }

    /// <summary>
    /// Runs a copy of the program with this kit's settings (or, with host, the program through that
    /// host) and returns its exit code and output; a null code when it was still running after the
    /// seconds given.
    /// </summary>
    public Tuple<int?, string> Run(string host, int seconds, params string[] args)
    {
        string exe = Path.Combine(RunDir, "ModBuilder.exe");
        if (!File.Exists(exe))
        {
            Directory.CreateDirectory(RunDir);
            File.Copy(Path.Combine(ExeDir, "ModBuilder.exe"), exe);
            File.WriteAllText(exe + ".config", "<configuration><appSettings>" +
                "<add key=\"ApplicationManufacturer\" value=\"" + Manufacturer + "\"/>" +
                "<add key=\"ProductName\" value=\"" + ApplicationFeatures.Instance.ProductName + "\"/>" +
                "<add key=\"ApplicationName\" value=\"" + ApplicationFeatures.Instance.ApplicationName + "\"/>" +
                "</appSettings></configuration>");
        }
        IEnumerable<string> words = host == null ? new[] { exe }.Concat(args) : new[] { Path.Combine(ExeDir, "..", host) }.Concat(args).Concat(new[] { exe });
        ProcessStartInfo start = new ProcessStartInfo("mono", string.Join(" ", words.Select(w => "\"" + w + "\""))) { UseShellExecute = false, RedirectStandardOutput = true };
        using (Process process = Process.Start(start))
        {
            var output = process.StandardOutput.ReadToEndAsync();
            if (!process.WaitForExit(seconds * 1000))
            {
                process.Kill();
                return Tuple.Create((int?)null, "");
            }
            return Tuple.Create((int?)process.ExitCode, output.Result);
        }
    }

    public Tuple<int?, string> Run(params string[] args)
    {
        return Run(null, 60, args);
    }
}

/// <summary>
/// Works the program's windows as a user would: each step waits for the window of its kind to be
/// the topmost, then acts on it from the window's own message loop.
/// </summary>
static class Ui
{
    public class Step { public Type Kind; public Action<Form> Act; }

    public static Step On<T>(Action<T> act) where T : Form
    {
        return new Step { Kind = typeof(T), Act = form => act((T)form) };
    }

    public static T Control<T>(Form form, string name) where T : Control
    {
        return (T)form.Controls.Find(name, true).Single();
    }

    public static void Click(Form form, string button)
    {
        Control<Button>(form, button).PerformClick();
    }

    public static TResult Drive<TResult>(Func<TResult> body, params Step[] steps)
    {
        Queue<Step> queue = new Queue<Step>(steps);
        Exception failure = null;
        DateTime end = DateTime.Now.AddSeconds(30);
        TResult result;
        using (Timer timer = new Timer { Interval = 100 })
        {
            timer.Tick += (sender, e) =>
            {
                Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                if (top == null)
                    return;
                bool expected = queue.Count > 0 && queue.Peek().Kind.IsInstanceOfType(top);
                if (failure == null && !expected && top is FlexibleMessageBoxForm)
                    failure = new Exception("Unexpected box: " + ((FlexibleMessageBoxForm)top).MessageText);
                if (failure != null || DateTime.Now > end)
                {
                    failure = failure ?? new TimeoutException(queue.Count + " steps left");
                    top.Dispose();
                }
                else if (expected)
                {
                    Step step = queue.Dequeue();
                    top.BeginInvoke((Action)(() => { try { step.Act(top); } catch (Exception ex) { failure = ex; } }));
                }
            };
            timer.Start();
            result = body();
            timer.Stop();
        }
        if (failure != null)
            throw failure;
        Assert.Empty(queue);
        return result;
    }
}
