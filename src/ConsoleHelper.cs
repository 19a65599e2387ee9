/*
 * Sends messages either to the console or to message boxes, deciding first from the parent process
 * and then from command-line switches. In box mode it collects log text in a shared queue that
 * Ending shows in one box. The switches also choose between installing and removing, and can
 * suppress that final box. VdcInstaller hooks installer events: after install it passes "auto"
 * plus the installer context parameters to Program.LMain, and before uninstall it runs
 * Program.Main with "auto" and "/u".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using ModBuilder;

public static class ConsoleHelper
{
    /// <summary>
    /// Text collected in GUI mode; nothing clears it, so each log call appends to all earlier text.
    /// </summary>
    public static string msgQueue = "";
    public static bool bDoInstall = true;
    public static bool UseGUI = false;
    public static bool bNoOkPrompt = false;

    [DllImport("user32.dll")]
    static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll")]
    static extern IntPtr GetForegroundWindow();

    public static void ProbeGUI()
    {
        Process parent = ParentProcessUtilities.GetParentProcess();
        // No parent process found means message boxes are used.
        if (parent == null)
        {
            UseGUI = true;
            return;
        }

        // Only the listed console hosts keep console output; every other parent, Explorer
        // included, selects message boxes.
        switch (parent.ProcessName.ToLower())
        {
            case "cmd":
            case "far":
            case "conemuc":
                UseGUI = false;
                break;

            case "explorer":
                UseGUI = true;
                break;

            default:
                UseGUI = true;
                break;
        }
    }

    public static void Starting(string[] args)
    {
        ProbeGUI();
        // Switches are matched as lower-case substrings and applied in order, so later arguments
        // override earlier ones; "nogui" also contains "gui", so its second check is what clears
        // UseGUI.
        for (int i = 0; i < args.Length; i++)
        {
            string arg = args[i].ToLower();

            if (arg.Contains("gui"))
                UseGUI = true;

            if (arg.Contains("nogui"))
                UseGUI = false;

            // Automatic mode forces message boxes but also suppresses the final prompt, so Ending
            // then shows nothing.
            if (arg.Contains("auto") || arg.Contains("all"))
            {
                bNoOkPrompt = true;
                UseGUI = true;
            }

            // Any argument containing "/u" or "-u", such as "/user", turns the run into a removal.
            if (arg.Contains("/u"))
                bDoInstall = false;

            if (arg.Contains("-u"))
                bDoInstall = false;
        }

        if (UseGUI)
        {
            IntPtr handle = Process.GetCurrentProcess().MainWindowHandle;
            // nCmdShow 0 is SW_HIDE, hiding this process's main window, if it has one, once output
            // goes to message boxes.
            if (handle != IntPtr.Zero)
                ShowWindow(handle, 0);
        }
    }

    public static void Ending()
    {
        // Shows everything queued so far in one box unless the OK prompt is suppressed.
        if (msgQueue != "" && !bNoOkPrompt)
            MsgBox(msgQueue, "Info");
    }

    public static void MsgBox(string info, string title = "Error")
    {
        // In GUI mode the text still reaches the console after the box; an "Error" title picks the
        // warning icon, any other title the information icon.
        if (UseGUI)
            MessageBox.Show(info, "Autocad Modeler register - " + title,
                            MessageBoxButtons.OK, title == "Error" ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
        else if (title == "Error")
            Console.Write("Error: ");

        Console.WriteLine(info);
    }

    public static void LogMsgLine(string info)
    {
        if (UseGUI)
            msgQueue += info + "\n";
        else
            Console.WriteLine(info);
    }

    public static void LogMsg(string info)
    {
        if (UseGUI)
            msgQueue += info;
        else
            Console.Write(info);
    }

    public static NativeWindow GetSetupMainWindow()
    {
        NativeWindow window = new NativeWindow();

        try
        {
            // SingleOrDefault throws when more than one msiexec process has a main window; the
            // catch below then returns null.
            var h = Process.GetProcessesByName("msiexec").Where(p => p.MainWindowHandle != IntPtr.Zero).Select(p => p.MainWindowHandle).
                SingleOrDefault();
            if (h != IntPtr.Zero)
            {
                window.AssignHandle(h);
            }
            else
            {
                // Without a setup window the foreground window becomes the owner; a null result
                // leaves LMain's dialog unowned.
                IntPtr foreground = GetForegroundWindow();
                if (foreground != IntPtr.Zero)
                    window.AssignHandle(foreground);
                else
                    return null;
            }
        }

        catch (Exception)
        {
            return null;
        }

        return window;
    }

}

[System.ComponentModel.RunInstaller(true)]
public class VdcInstaller : System.Configuration.Install.Installer
{
    private System.ComponentModel.IContainer components;

    public VdcInstaller()
    {
        InitializeComponent();
    }

    public override void Install(System.Collections.IDictionary stateSaver)
    {
        base.Install(stateSaver);
    }

    void Msg(System.Collections.IDictionary savedState)
    {
        string s = "";
        foreach (System.Collections.DictionaryEntry e in this.Context.Parameters)
            s += e.Key + " = " + e.Value + "\n";
        System.Windows.Forms.MessageBox.Show(s);
    }

    protected override void OnCommitted(System.Collections.IDictionary savedState)
    {
        base.OnCommitted(savedState);
    }

    protected override void OnAfterInstall(System.Collections.IDictionary savedState)
    {
        // Arguments start with "auto", then hold each context parameter as "/key" followed by its
        // value.
        List<string> applyArgs = new List<string>();
        applyArgs.Add("auto");
        foreach (System.Collections.DictionaryEntry e in this.Context.Parameters)
        {
            applyArgs.Add("/" + e.Key);
            applyArgs.Add(e.Value.ToString());
        }
        base.OnAfterInstall(savedState);
        string targetdir = System.IO.Path.GetDirectoryName(this.Context.Parameters["assemblypath"]);
        Program prog = new Program();
        // A failed update fails the install with its queued error; a dialog left without a copy queues none.
        if (prog.LMain(applyArgs.ToArray(), targetdir) != 0 && ConsoleHelper.msgQueue != "")
            throw new System.Configuration.Install.InstallException(ConsoleHelper.msgQueue);
    }

    protected override void OnBeforeUninstall(System.Collections.IDictionary savedState)
    {
        base.OnBeforeUninstall(savedState);
        // "auto" forces GUI mode without the OK prompt and "/u" clears bDoInstall.
        Program.Main(new string[] {"auto", "/u"}); // uninstall
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Visual Studio generated designer code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
    }

    #endregion
}
