/*
 * Runs the library selection dialog, command-line runs, the installer host and the console and
 * registry helpers against a kit that each test builds and disposes. Tests put source files in
 * place with Kit.Add or Zip, then install, run the program with arguments, or open
 * UserLibrarySelectionForm. They check the forms that come up in callbacks passed to Ui.Drive, and
 * afterwards check files under kit.Documents, registry values and output text.
 * ConsoleOrWindowOutput swaps Console.Out for the whole process, and RegistryHelperCalls changes
 * the shared ApplicationFeatures singleton.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FlexibleMessageBoxNS;
using Xunit;

public class JobTests
{
    /// <summary>
    /// AA takes its value from Kit; MO is the second application folder, used with AA in the
    /// product theory rows.
    /// </summary>
    const string AA = Kit.AA, MO = "Modeler for MAGNET Office";

    [Fact]
    public void DialogInstallsTheChosenLibraryAndSwitchesToAnother()
    {
        // Besides the library files, the kit holds a hidden file, a .svn folder and a second
        // library, Other. These check what the install leaves out and what the dialog later lists.
        using (Kit kit = new Kit().Add(AA + "/Common/common.txt", AA + "/Common/.hidden", AA + "/.svn/entries",
                   AA + "/English metric/parts.txt", AA + "/English metric/Textures/wood.txt", AA + "/English metric/Sounds/click.txt",
                   AA + "/Other/parts.txt", AA + "/Other/Textures/stone.txt", "Explorer/Common/e.txt", "Explorer/English metric/e.txt"))
        {
            kit.Install();
            string aa = Path.Combine(kit.Documents, AA);
            Assert.True(File.Exists(Path.Combine(aa, "English metric", "Textures", "wood.txt")));
            Assert.True(File.Exists(Path.Combine(kit.Documents, "Explorer", "English metric", "e.txt")));
            // The hidden file is not copied, and Other is absent because only the chosen library
            // and Common were installed.
            Assert.False(File.Exists(Path.Combine(aa, "Common", ".hidden")));
            Assert.False(Directory.Exists(Path.Combine(aa, "Other")));
            Assert.Equal("English metric", kit.Registry("UserLibrary"));
            Assert.StartsWith(Path.Combine(aa, "Common"), kit.Registry("UserDirCommonModeler"));
            Assert.StartsWith(Path.Combine(kit.Documents, "Explorer", "Common"), kit.Registry("UserDirCommonExplorer"));
            // Both "00" paths point into the chosen library, whose folder holds both Textures and
            // Sounds.
            Assert.Contains("English metric", kit.Registry("00", "TexturePath"));
            Assert.Contains("English metric", kit.Registry("00", "SoundPath"));
            Assert.Equal("5.3.2024 10:20:30", File.ReadAllText(Path.Combine(aa, "Common", "lastUpdateDateTimeInfo.txt")));

            using (UserLibrarySelectionForm form = new UserLibrarySelectionForm())
                Assert.Equal(DialogResult.OK, Ui.Drive(() => form.ShowDialog(), Ui.On<UserLibrarySelectionForm>(f =>
                {
                    ListBox list = Ui.Control<ListBox>(f, "listBoxLibraries");
                    // Only real library folders are offered; Common and .svn do not appear in the
                    // list.
                    Assert.Equal(new[] { "English metric", "Other" }, list.Items.Cast<string>());
                    Assert.Equal("English metric user library was copied from newest template", Ui.Control<Label>(f, "labelLibraryState").Text);
                    Assert.Equal(kit.Documents, Ui.Control<LinkLabel>(f, "linkExtractionPath").Text);
                    // Index 1 is Other, so OK switches the current library to it.
                    list.SelectedIndex = 1;
                    Ui.Click(f, "buttonOk");
                })));
            Assert.Equal("Other", kit.Registry("UserLibrary"));
            Assert.Contains("Other", kit.Registry("00", "TexturePath"));
            // Other has Textures but no Sounds, so after the switch there is one texture entry,
            // "00", and no SoundPath.
            Assert.Null(kit.Registry("01", "TexturePath"));
            Assert.Null(kit.Registry("00", "SoundPath"));

            // A library is now registered, so Cancel is shown and closes the dialog with Cancel,
            // unlike the first-run case below.
            using (UserLibrarySelectionForm form = new UserLibrarySelectionForm())
                Assert.Equal(DialogResult.Cancel, Ui.Drive(() => form.ShowDialog(), Ui.On<UserLibrarySelectionForm>(f => Ui.Click(f, "buttonCancel"))));
        }
    }

    [Fact]
    public void FirstRunDialogCannotBeClosedWithoutAChoice()
    {
        // No Install here, so no library is registered yet.
        using (Kit kit = new Kit().Add(AA + "/English metric/parts.txt"))
        using (UserLibrarySelectionForm form = new UserLibrarySelectionForm())
        {
            DialogResult result = Ui.Drive(() => form.ShowDialog(),
                Ui.On<UserLibrarySelectionForm>(f =>
                {
                    Assert.False(Ui.Control<Button>(f, "buttonCancel").Visible);
                    // Cancel is hidden and OK is expected to sit where Cancel would have been.
                    Assert.Equal(Ui.Control<Button>(f, "buttonCancel").Left, Ui.Control<Button>(f, "buttonOk").Left);
                    // Closing without a choice is expected to bring up the message box below;
                    // after OK on it, the dialog still takes the OK click.
                    f.Close();
                }),
                Ui.On<FlexibleMessageBoxForm>(box =>
                {
                    Assert.Equal("You must select some user library for first time.", box.MessageText);
                    box.button1.PerformClick();
                }),
                Ui.On<UserLibrarySelectionForm>(f => Ui.Click(f, "buttonOk")));
            Assert.Equal(DialogResult.OK, result);
        }
    }

    [Fact]
    public void LinkCreatesAndOpensTheDestination()
    {
        using (Kit kit = new Kit().Add(AA + "/English metric/parts.txt"))
        using (UserLibrarySelectionForm form = new UserLibrarySelectionForm())
        {
            Ui.Drive(() => form.ShowDialog(), Ui.On<UserLibrarySelectionForm>(f =>
            {
                LinkLabel link = Ui.Control<LinkLabel>(f, "linkExtractionPath");
                // OnLinkClicked is protected, so it is invoked by reflection with the first link,
                // as a click would do.
                typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                // Clicking the link must create the Documents folder if it is not there.
                Assert.True(Directory.Exists(kit.Documents));
                Ui.Click(f, "buttonOk");
            }));
        }
    }

    static void Modify(Kit kit, params string[] files)
    {
        foreach (string file in files)
            Kit.Write(Path.Combine(kit.Documents, AA, "English metric", file), "mine", new DateTime(2030, 1, 1));
    }

    static DialogResult Reinstall(Action<FlexibleMessageBoxForm> answer, params Ui.Step[] more)
    {
        using (UserLibrarySelectionForm form = new UserLibrarySelectionForm())
            return Ui.Drive(() => form.ShowDialog(), new[] { Ui.On<UserLibrarySelectionForm>(f => Ui.Click(f, "buttonOk")), Ui.On(answer) }.Concat(more).ToArray());
    }

    [Fact]
    public void NewerFilesInTheDestinationAreKeptOrReplacedAsAnswered()
    {
        // The long name is 43 characters. Sorted first, it joins with ", parts.txt" into 54
        // characters, so the prompt is expected to cut the list to 50 characters and add " ...".
        const string longName = "a-rather-long-file-name-for-the-listing.txt";
        // same.txt stays equal to its source after the install, so it is never counted among the
        // changed files.
        using (Kit kit = new Kit().Add(AA + "/English metric/parts.txt", AA + "/English metric/" + longName, AA + "/English metric/same.txt"))
        {
            kit.Install();
            string parts = Path.Combine(kit.Documents, AA, "English metric", "parts.txt");
            Modify(kit, "parts.txt", longName);

            Assert.Equal(DialogResult.OK, Reinstall(box =>
            {
                Assert.Contains("There are 2 files", box.MessageText);
                Assert.Contains("File name(s): " + (longName + ", parts.txt").Substring(0, 50) + " ...\n", box.MessageText);
                // button1 keeps the changed files, which is why parts.txt still reads "mine".
                box.button1.PerformClick();
            }));
            Assert.Equal("mine", File.ReadAllText(parts));

            Assert.Equal(DialogResult.OK, Reinstall(box => box.button2.PerformClick()));
            // Source files hold their own relative path as text, so this content shows that
            // button2 copied the source back.
            Assert.Equal(AA + "/English metric/parts.txt", File.ReadAllText(parts));

            Modify(kit, "parts.txt");
            // button3 cancels the whole copy; the dialog then stays open until its Cancel is
            // clicked, and the file stays untouched.
            Assert.Equal(DialogResult.Cancel, Reinstall(box => box.button3.PerformClick(), Ui.On<UserLibrarySelectionForm>(f => Ui.Click(f, "buttonCancel"))));
            Assert.Equal("mine", File.ReadAllText(parts));
        }
    }

    [Fact]
    public void AutoUpdatesOnlyWhatIsOutOfDate()
    {
        using (Kit kit = new Kit().Add(AA + "/Common/common.txt", AA + "/English metric/parts.txt"))
        {
            Assert.Null(kit.Run(null, 5, "auto", "nogui").Item1);

            kit.Install();
            Assert.Equal(Tuple.Create((int?)0, "Current user library 'English metric' is up-to-date, nothing special is needed.\n"), kit.Run("auto", "nogui"));

            string source = Path.Combine(kit.Source, AA, "English metric", "parts.txt"), copy = Path.Combine(kit.Documents, AA, "English metric", "parts.txt");
            // Moving the source time a day later makes the copy out of date, so the next auto run
            // updates it.
            Kit.Write(source, "new", Kit.Time.AddDays(1));
            Assert.Equal(Tuple.Create((int?)0, "Updating user library 'English metric...   ok.\n"), kit.Run("auto", "nogui"));
            Assert.Equal("new", File.ReadAllText(copy));

            Kit.Write(source, "newer", Kit.Time.AddDays(2));
            // Without "nogui" nothing is expected on the console, yet the update still happens.
            Assert.Equal(Tuple.Create((int?)0, ""), kit.Run("auto"));
            Assert.Equal("newer", File.ReadAllText(copy));

            Kit.Write(Path.Combine(kit.Source, AA, "English metric", "blocked.txt"), "x", Kit.Time.AddDays(3));
            // A folder placed at the target path of blocked.txt makes writing that file fail. The
            // exit code is expected as -2 & 0xFF = 254, the low byte of -2.
            Directory.CreateDirectory(Path.Combine(kit.Documents, AA, "English metric", "blocked.txt"));
            Assert.Equal(Tuple.Create((int?)(-2 & 0xFF), "Updating user library 'English metric...   Error updating user library.\n"), kit.Run("auto", "nogui"));
        }
    }

    [Fact]
    public void AllCopiesRegistersAndStampsEveryLibrary()
    {
        using (Kit kit = new Kit().Add(AA + "/Common/common.txt", AA + "/English metric/Textures/wood.txt", AA + "/Other/Textures/stone.txt", "Explorer/Common/e.txt"))
        {
            Assert.Equal(0, kit.Run("/all").Item1);
            foreach (string folder in new[] { AA + "/Common", AA + "/English metric", AA + "/Other", "Explorer/Common" })
                Assert.True(File.Exists(Path.Combine(kit.Documents, folder, "lastUpdateDateTimeInfo.txt")), folder);
            // Two libraries hold Textures, so /all is expected to register a second entry, "01".
            Assert.NotNull(kit.Registry("01", "TexturePath"));
            Assert.NotNull(kit.Registry("UserDirCommonExplorer"));
        }
    }

    /// <summary>
    /// Builds the files in a sibling ".files" folder and zips that folder. Entries are therefore
    /// relative to it, each holding its own path as text with Kit.Time. The folder is deleted
    /// afterwards.
    /// </summary>
    static void Zip(string zip, params string[] files)
    {
        string folder = zip + ".files";
        foreach (string file in files)
            Kit.Write(Path.Combine(folder, file), file, Kit.Time);
        Directory.CreateDirectory(Path.GetDirectoryName(zip));
        ZipFile.CreateFromDirectory(folder, zip);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void ReleaseKitInstallsFromTheZip()
    {
        using (Kit kit = new Kit())
        {
            // The zip folder name comes from kit.Manufacturer with " VDC" removed and an
            // application suffix added.
            string zipFolder = Path.Combine(Kit.ExeDir, "UserLibrary", kit.Manufacturer.Replace(" VDC", "") + "_AutodeskAutocadModeler");
            Zip(Path.Combine(zipFolder, "UserLibrary.zip"), AA + "/Common/common.txt", AA + "/English metric/Textures/wood.txt", AA + "/Other/parts.txt");
            kit.Install();
            Assert.True(File.Exists(Path.Combine(kit.Documents, AA, "English metric", "Textures", "wood.txt")));
            Assert.True(File.Exists(Path.Combine(kit.Documents, AA, "Common", "lastUpdateDateTimeInfo.txt")));

            // Once the zip is gone, the dialog reports it as missing and closes with Cancel after
            // the box is confirmed.
            Directory.Delete(zipFolder, true);
            Assert.Equal(DialogResult.Cancel, Ui.Drive(() => new UserLibrarySelectionForm().ShowDialog(), Ui.On<FlexibleMessageBoxForm>(box =>
            {
                Assert.StartsWith("User library zip was not found (", box.MessageText);
                box.button1.PerformClick();
            })));
        }
    }

    [Fact]
    public void ReleaseSwitchPrefersTheZipToTheDevelopmentFolders()
    {
        using (Kit kit = new Kit().Add(AA + "/English metric/dev.txt"))
        {
            // The development folder holds only dev.txt and the zip only zip.txt, so the copied
            // file shows which of the two /release used.
            Zip(Path.Combine(kit.RunDir, "UserLibrary", "UserLibrary.zip"), AA + "/English metric/zip.txt");
            Assert.Equal(0, kit.Run("/all", "/release").Item1);
            Assert.True(File.Exists(Path.Combine(kit.Documents, AA, "English metric", "zip.txt")));
            Assert.False(File.Exists(Path.Combine(kit.Documents, AA, "English metric", "dev.txt")));
        }
    }

    [Theory]
    [InlineData("AutodeskAutocadModeler", AA, AA + "|Explorer")]
    [InlineData("MAGNETOfficeModeler", MO, MO + "|Explorer")]
    [InlineData("Inspect", "Inspect", AA + "|" + MO + "|Inspect|Explorer")]
    [InlineData("Explorer", "Explorer", "Explorer")]
    [InlineData("CaldezaMetro", "CaldezaMetro", AA + "|" + MO + "|Explorer")]
    public void EachProductCopiesItsOwnFolders(string product, string application, string expected)
    {
        using (Kit kit = new Kit(product, application))
        {
            string prefix = application == "CaldezaMetro" ? "CaldezaMetro/" : "";
            foreach (string folder in new[] { AA, MO, "Inspect", "Explorer" })
                kit.Add(prefix + folder + "/Common/c.txt", prefix + folder + "/English metric/l.txt");
            using (UserLibrarySelectionForm form = new UserLibrarySelectionForm())
            {
                // The library is set directly and CopyUserLibrary is called without showing the
                // form.
                form.userLibrary = "English metric";
                Assert.True(form.CopyUserLibrary());
            }
            string destination = application == "CaldezaMetro" ? Path.Combine(kit.Source, kit.Manufacturer) : kit.Documents;
            Assert.Equal(expected.Split('|').OrderBy(f => f), Directory.GetDirectories(destination).Select(Path.GetFileName).OrderBy(f => f));
        }
    }

    [Fact]
    public void InstallerUpdatesAfterInstallAndBeforeUninstall()
    {
        using (Kit kit = new Kit().Add(AA + "/English metric/parts.txt"))
        {
            kit.Install();
            string source = Path.Combine(kit.Source, AA, "English metric", "parts.txt"), copy = Path.Combine(kit.Documents, AA, "English metric", "parts.txt");
            Kit.Write(source, "installed", Kit.Time.AddDays(1));
            // InstallUtil without /u reaches OnAfterInstall, which must copy the newer source.
            Assert.Equal(0, kit.Run("InstallUtil.exe", 60).Item1);
            Assert.Equal("installed", File.ReadAllText(copy));

            Kit.Write(source, "uninstalled", Kit.Time.AddDays(2));
            // With /u, InstallUtil reaches OnBeforeUninstall, which also updates the copy.
            Assert.Equal(0, kit.Run("InstallUtil.exe", 60, "/u").Item1);
            Assert.Equal("uninstalled", File.ReadAllText(copy));
        }
    }

    [Fact]
    public void ConsoleOrWindowOutput()
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        // Console.Out is replaced to capture output and restored in finally, so later tests write
        // to the real console again.
        Console.SetOut(output);
        try
        {
            ConsoleHelper.ProbeGUI();
            Assert.True(ConsoleHelper.UseGUI);

            ConsoleHelper.Starting(new[] { "gui" });
            ConsoleHelper.LogMsg("queued");
            // In gui mode the logged text is held back while the run goes on and is written only
            // after Ending shows the info window and it is closed.
            Assert.Equal("", output.ToString());
            Ui.Drive(() => { ConsoleHelper.Ending(); return 0; }, Ui.On<Form>(box =>
            {
                Assert.Equal("Autocad Modeler register - Info", box.Text);
                box.Close();
            }));
            Assert.Equal("queued\n", output.ToString());

            // With "nogui", UseGUI is off and LogMsgLine output follows the earlier text directly.
            ConsoleHelper.Starting(new[] { "auto", "nogui" });
            Assert.False(ConsoleHelper.UseGUI);
            ConsoleHelper.LogMsgLine("printed");
            ConsoleHelper.Ending();
            Assert.Equal("queued\nprinted\n", output.ToString());
        }
        finally
        {
            Console.SetOut(console);
        }
    }

    [Fact]
    public void RegistryHelperCalls()
    {
        using (Kit kit = new Kit())
        {
            Assert.Equal(@"SOFTWARE\" + kit.Manufacturer + @"\AutodeskAutocadModeler", RegistryHelper.ApplicationRegistryPath);
            Assert.Null(RegistryHelper.GetApplicationRegValue("Value"));
            Assert.True(RegistryHelper.TrySetApplicationRegValue("Value", "set"));
            Assert.Equal("set", RegistryHelper.GetApplicationRegValue("Value"));

            Microsoft.Win32.RegistryKey key = null;
            Assert.True(RegistryHelper.OpenApplicationRegKey(ref key));
            key.SetValue("Number", 5);
            key.Dispose();
            // A number written through the opened key is expected to read back as null through
            // GetApplicationRegValue.
            Assert.Null(RegistryHelper.GetApplicationRegValue("Number"));
            Assert.True(RegistryHelper.OpenApplicationRegKey(ref key, "Sub"));
            key.Dispose();
            Assert.NotNull(Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegistryHelper.ApplicationRegistryPath + @"\Sub"));

            // ApplicationFeatures.Instance is one object for the whole process, so this
            // manufacturer stays set after the test ends.
            VdcCommon.ApplicationFeatures.Instance.ApplicationManufacturer = "Vianova NovaPoint AS";
            // The expected path shows the registry path following the new manufacturer value.
            Assert.Equal(@"SOFTWARE\Vianova\Novapoint\AutodeskAutocadModeler", RegistryHelper.GetRegistryPath());
        }
    }
}
