// Stand-in for InstallUtil, the host that runs a setup's installer classes:
//   InstallUtil [/u] [/key=value ...] <exe>
// loads the exe, creates each class marked [RunInstaller(true)] with an InstallContext holding the
// given /key=value parameters and /assemblypath=<exe>, and calls what an install reaches after its
// own work (OnAfterInstall) or, with /u, what an uninstall reaches first (OnBeforeUninstall).
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;

static class Program
{
    static int Main(string[] args)
    {
        string[] options = args.Take(args.Length - 1).ToArray();
        string exe = Path.GetFullPath(args.Last());
        string[] parameters = options.Where(a => a != "/u").Concat(new[] { "/assemblypath=" + exe }).ToArray();

        foreach (Type type in Assembly.LoadFrom(exe).GetTypes())
        {
            RunInstallerAttribute run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
            if (run == null || !run.RunInstaller)
                continue;

            Installer installer = (Installer)Activator.CreateInstance(type);
            installer.Context = new InstallContext(null, parameters);
            MethodInfo step = type.GetMethod(options.Contains("/u") ? "OnBeforeUninstall" : "OnAfterInstall", BindingFlags.Instance | BindingFlags.NonPublic);
            step.Invoke(installer, new object[] { new Hashtable() });
        }
        return 0;
    }
}
