using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using FlexibleMessageBoxNS;
using Microsoft.Win32;
using System.Diagnostics;
using System.Runtime.InteropServices;
using FSUtilsNS;
using System.Linq;

public partial class UserLibrarySelectionForm : Form
{
    RegistryKey rkey;

    // Template path (contains 2 or 1 folders: All the time "Common" + also folder related to source type - Inspect, modeler, designer)
    string userTemplatePath = null;

    // Template File (zip library - contains 2 or 1 folders: All the time "Common" + also folder related to source type - Inspect, modeler, designer)
    string userTemplateFile = null;

    // Are folders collected directly from Solution or whole directory structure distributed from installer (zip).
    bool bDevelopmentFolderStructure = false;

    // Are we able to close? In case of not closing may happen we launch executable from command line window or from desktop icon... Please supply UI for selection first...
    bool bAllowCancel = false;
    
    // Where the binary data will be copied from and where to (UserTemplateFile and UserLibraryPath)
    FSUtilsNS.AnyFolder copyFromFs;

    // What we want to copy?
    const string strMOModeler = "MAGNETOfficeModeler";
    const string strAAModeler = "AutodeskAutocadModeler";
    const string strInspect = "Inspect";
    const string strExplorer = "Explorer";

    // For dialog handling
    FSUtilsNS.FSUtils.FileReplaceAction? fileReplaceResult = null;

    // List of files to replace value...
    string files2replace = "";
    int filesCount = 0;

    [DllImport("user32")] // the name of the DLL can have a trailing ".dll"
    internal static extern bool EnableWindow(IntPtr hwnd, bool bEnable);

    public string userLibraryThatWasSelected = "";

    public UserLibrarySelectionForm()
    {
        // Get path to current location (could be INSPCT from USER library or OTHER location)
        userTemplatePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        // Try to find folder which contains files which CAN BE USER LIBRARY (but it could be ZIP file if we are on release kit)
        string testPath = userTemplatePath + @"\..\"+VdcCommon.ApplicationFeatures.Instance.ApplicationName + "UserLibrary\\";
        
        // It seems that we are debugging - and hence we have development structure source folder relative to release kit user library folder.
        bDevelopmentFolderStructure = true;
        
        // The first fallback looks for the manufacturer folder one level up. If neither folder
        // exists, or with /release, the zip release layout is assumed.
        if (!Directory.Exists(testPath))
        {
            // Probably we are inside of a manufacturer specific structure...
            testPath = userTemplatePath + @"\..\"+@"UserLibrary\" + VdcCommon.ApplicationFeatures.Instance.ApplicationManufacturer;
        }

        if (!Directory.Exists(testPath) || CommandLineSwitchEnabled("release"))
        {
            // Now we know that it's release kit (ZIP)
            bDevelopmentFolderStructure = false;

            // Add another folder with full manufacturer id - manufacturer id (company name + division) + Manufacturer Product Name
            string tmpTestPath = Path.Combine(userTemplatePath, "UserLibrary", VdcCommon.ApplicationFeatures.Instance.ApplicationManufacturer.Replace(" VDC", "")+ "_" + VdcCommon.ApplicationFeatures.Instance.ProductName.Replace(" ", "_"));

            // Each fallback is tried only when the previous candidate folder is missing, and the
            // last fallback is the executable's own folder.
            if (!Directory.Exists(tmpTestPath))
            {
                // probably we are in a folder which contains all the user libraries...
                tmpTestPath = userTemplatePath + @"\UserLibrary";

                if (!Directory.Exists(tmpTestPath))
                {
                    // Default is at least UserTemplate folder -> We are backward compatible (alfa 7.x)
                    tmpTestPath = userTemplatePath + @"\..\"+@"UserTemplate";

                    if (!Directory.Exists(tmpTestPath))
                    {
                        // :)
                        tmpTestPath = userTemplatePath;
                    }
                }
            }

            testPath = tmpTestPath;
        }

        userTemplatePath = testPath;

        // The folder may still be missing here. In that case the debugger stops, and without a
        // debugger the constructor continues.
        if (!Directory.Exists(testPath))
        {
            // would say something really is weird
            if (System.Diagnostics.Debugger.IsAttached)
                System.Diagnostics.Debugger.Break();
        }


        // Get path where all the libraries and their names are stored + local folder where library should be extracted (into my documents...).
        userTemplateFile = "";

        if (!bDevelopmentFolderStructure)
        {
            // Add to path name of file
            userTemplateFile = Path.Combine(userTemplatePath, "UserLibrary.zip");

            // Does it exists?!
            if (!File.Exists(userTemplateFile))
            {
                // Break this whole process -> try give your user some info ;)... for first time users will lauch INSPECT..
                FlexibleMessageBox.Show(string.Format("User library zip was not found ({0})", userTemplateFile), "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                // Returning early leaves copyFromFs null. Because of that, ShowDialog returns
                // Cancel and the update checks return false.
                return;
            }
        }
        else
        {
            // For folder struct we know that we should have UserTemplate or else folder...
            userTemplateFile = userTemplatePath;
        }

        // For this application one folder is not enough!
        if (VdcCommon.ApplicationFeatures.Instance.ApplicationName == "CaldezaMetro")
        {
            // Add manufacturer folder name...
            string testPath2 = Path.Combine(userTemplateFile, VdcCommon.ApplicationFeatures.Instance.ApplicationName);

            // Used only when that subfolder exists. The same application also uses the source path
            // as its destination, see GetDestinationPath.
            if (Directory.Exists(testPath2))
                userTemplateFile = testPath2;
        }


        // Try to load
        try
        {
            // Create object to read...
            this.copyFromFs = new FSUtilsNS.AnyFolder(userTemplateFile, System.IO.FileMode.Open);
        }
        catch (Exception ex)
        {
            // Break this whole process
            FlexibleMessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            return;
        }

        // Grab current selected library
        this.GetSetValue(true, "UserLibrary", ref userLibrary);

        // We might witch between user libraries?
        this.userLibraryThatWasSelected = userLibrary;
    }

    // Overloaded Dispose method 
    new private void Dispose()
    {
        // Free base memory!
        base.Dispose();

        // Local Dispose!
        if (this.copyFromFs != null)
        {
            this.copyFromFs.Dispose();
        }
    }

    private string GetUserTemplateSourcePath(string userLibrary)
    {
        string sourcePath = "";

        // In the development layout the manufacturer folder is the source, whatever library is
        // selected.
        if (bDevelopmentFolderStructure)
            sourcePath = Path.Combine(userTemplatePath, VdcCommon.ApplicationFeatures.Instance.ApplicationManufacturer);
        else
            sourcePath = Path.Combine(userTemplatePath, userLibrary);

        return sourcePath;
    }

    private string GetDestinationPath(string userLibrary)
    {
        string destPath = null;

        // For this application the library stays at its source location. All other applications
        // copy into Documents\<manufacturer>.
        if (VdcCommon.ApplicationFeatures.Instance.ApplicationName == "CaldezaMetro")
            destPath = GetUserTemplateSourcePath(userLibrary);
        else
            destPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), VdcCommon.ApplicationFeatures.Instance.ApplicationManufacturer);


        return destPath;
    }

    public void UpdateCurrentUserLibraryToLatest()
    {
        bool bUIPromptIsNeeded = false;

        this.GetSetIsCurrentUserLibraryLatest(true, ref bUIPromptIsNeeded);
    }

    // Get UP TO DATE ATTRIBUTES
    public bool GetIsCurrentUserLibraryLatest(ref bool bUIPromptIsNeeded)
    {
        return GetSetIsCurrentUserLibraryLatest(false, ref bUIPromptIsNeeded);
    }

    private string[] GetFoldersToCopy(FSUtilsNS.AnyFolder copyFromFs, string app2copy, string userLibrary)
    {
        string []folders2Copy = null;
        string checkFolder = null;

        int foldersCount = 0;
        
        // An empty library name means every top-level folder under the application folder is
        // returned, each already joined with the application folder name.
        if (userLibrary == "")
        {
            folders2Copy = copyFromFs.GetFolderList(app2copy, "*", System.IO.SearchOption.TopDirectoryOnly, "").Select(x => Path.Combine(app2copy, x)).ToArray();
        }
        else
        {
            // Two passes over the same checks: the first only counts the folders that exist so the
            // array can be sized, the second fills it. Both passes must test the same folders in
            // the same order, or the second pass writes past the end of the array.
            for (int i = 0; i < 2; i++)
            {

                // Add userlibrary
                checkFolder = Path.Combine(app2copy, userLibrary);
                if (copyFromFs.FolderExists(checkFolder))
                {
                    if (i == 1)
                        folders2Copy[foldersCount] = checkFolder;

                    foldersCount++;
                }

                // Add common folder
                checkFolder = Path.Combine(app2copy, @"Common");
                if (copyFromFs.FolderExists(checkFolder))
                {
                    if (i == 1)
                        folders2Copy[foldersCount] = checkFolder;

                    foldersCount++;
                }

                // After counting, the array is allocated and the counter reset so the second pass
                // indexes from zero. With no matching folders the result is an empty array, not
                // null.
                if (i == 0)
                {
                    folders2Copy = new string[foldersCount];
                    foldersCount = 0;
                }
            }
        }
        
        return folders2Copy;
    }

    private static bool CommandLineSwitchEnabled(string cmdSwitch)
    {
        // This is a substring match anywhere in the command line, so "/all" also matches any
        // argument containing it, such as "/allow".
        if (Environment.CommandLine.IndexOf("/" + cmdSwitch, StringComparison.InvariantCultureIgnoreCase) != -1)
        {
            // we HAVE switch
            return true;
        }

        return false;
    }
    
    private List<string> GetAppFoldersToCopy()
    {
        // The Explorer product copies only its own folder and never lists the source.
        if (VdcCommon.ApplicationFeatures.Instance.ProductName == strExplorer)
        {
            return new[] { strExplorer }.ToList();
        }

        List<string> app2copy = this.copyFromFs.GetFolderList("", "*", System.IO.SearchOption.TopDirectoryOnly, "").ToList();

        if (VdcCommon.ApplicationFeatures.Instance.ProductName == strMOModeler)
            app2copy.Remove("Modeler for Autodesk Autocad");

        if (VdcCommon.ApplicationFeatures.Instance.ProductName == strAAModeler)
            app2copy.Remove("Modeler for MAGNET Office");

        // The Inspect folder is copied only for the Inspect product.
        if (VdcCommon.ApplicationFeatures.Instance.ProductName != strInspect)
            app2copy.Remove("Inspect");

        return app2copy;
    }

    public bool GetSetIsCurrentUserLibraryLatest(bool bSetUpToDate, ref bool bUIPromptIsNeeded)
    {
        // The prompt flag starts true and is cleared only when a stamp file was actually read,
        // under /all, or when no source folder was found.
        bUIPromptIsNeeded = true;

        string userLibrary = this.userLibrary;

        // What we want to copy?
        bool bForceAll = CommandLineSwitchEnabled("all");

        // The /all switch clears the library name used here, not the selected one, so that
        // GetFoldersToCopy returns every folder.
        if (bForceAll)
        {
            // We already know that we should copy - so force try to copy...
            bUIPromptIsNeeded = false;

            // Just copy all...
            userLibrary = "";
        }
        else
        {
            if (userLibrary == "")
                return false;
        }

        // Where to copy?
        string destPath = GetDestinationPath(userLibrary);

        // Try to prepare destination
        if (!Directory.Exists(destPath))
        {
            // In check mode a missing destination means not up to date. Only set mode creates it.
            if (!bSetUpToDate)
                return false;

            try
            {
                Directory.CreateDirectory(destPath);
            }
            catch (Exception ex)
            {
                FlexibleMessageBox.Show(string.Format("Folder '{0}' cannot be created:\nError: {1}", destPath, ex.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
        }

        // Try to grab Locations for the product
        if (copyFromFs == null)
            return false;

        // What we want to copy?
        List<string> app2copy = GetAppFoldersToCopy();

        // Check modification date & attributes
        bool bModificationDateIsFound = false;

        for (int i = 0; i < app2copy.Count; i++)
        {
            // Ok get user library folders...
            string[] foldersToCopy = GetFoldersToCopy(this.copyFromFs, app2copy[i], userLibrary);
            
            foreach (string folder in foldersToCopy)
            {
                bool bIsCommon = true;
                string key = GetRegistryKeyNameFromFolder(app2copy[i], folder, ref bIsCommon);

                // Here we copy only "Common library" and selected "user library folder"
                if (!bIsCommon && !bForceAll && (userLibrary == "" || Path.GetFileName(folder) != userLibrary))
                    continue;

                string value = "";

                // We always need this information...
                if (!this.GetSetValue(true, key, ref value) || string.IsNullOrEmpty(value))
                {
                    return false;
                }

                // Starts from the earliest DateTime so any real file time replaces it. A folder
                // with no files stamps "1.1.0001 00:00:00".
                DateTime dt = DateTime.MinValue;
                string destFullPath = System.IO.Path.Combine(destPath, folder) + @"\";
                string sourceFullPath = folder;

                // Please try to find modification date...
                if (copyFromFs.FolderExists(sourceFullPath))
                {
                    bModificationDateIsFound = true;

                    foreach (string file in copyFromFs.GetFileList(sourceFullPath, "*", "nohidden"))
                    {
                        DateTime tmp = copyFromFs.GetAttributes(Path.Combine(sourceFullPath, file), "lastwritetime").LastWriteTime;

                        if (tmp > dt)
                            dt = tmp;
                    }

                    // The stamp stores the newest source file time as text. Checking compares this
                    // exact text, so a change of the format string makes every stored stamp look
                    // out of date.
                    string sLocalFileDateTime = dt.ToString("d.M.yyyy HH:mm:ss");

                    // We have it so we can eventually compare online attributes with current stored on file system...
                    string lastUpdateFilePath = Path.Combine(destFullPath, "lastUpdateDateTimeInfo.txt");


                    if (bSetUpToDate)
                    {
                        // Update the database attributes...
                        File.WriteAllText(lastUpdateFilePath, sLocalFileDateTime);
                    }
                    else
                    {
                        // Check the database attributes
                        if (!File.Exists(lastUpdateFilePath))
                            return false;

                        string sDatabaseLastFileDateTime = File.ReadAllText(lastUpdateFilePath);

                        // At least one stored stamp exists, so the caller can decide without
                        // asking the user.
                        bUIPromptIsNeeded = false;

                        // Is our most up to date file the same as database modification date...
                        if (sDatabaseLastFileDateTime != sLocalFileDateTime)
                        {
                            return false;
                        }
                    }
                }
            }
        }

        // No source folder was found at all, so false is returned and no prompt is needed.
        if (!bModificationDateIsFound)
        {
            // If we have reference and it doesn't have attribute (which is stored in database while modifing) force CopyUserLibrary()
            bUIPromptIsNeeded = false;
            return false;
        }

        return true;
    }

    public new DialogResult ShowDialog()
    {
        if (this.copyFromFs == null)
            return DialogResult.Cancel;

        // The designer controls are built lazily on the first show, since the constructor never
        // calls InitializeComponent.
        if (this.components == null)
            this.InitializeComponent();

        return base.ShowDialog();
    }

    public new DialogResult ShowDialog(IWin32Window owner)
    {
        if (this.copyFromFs == null)
            return DialogResult.Cancel;

        if (this.components == null)
            this.InitializeComponent();

        return base.ShowDialog(owner);
    }

    public bool GetSetValue(bool bGet, string key, ref string value)
    {
        // The application key is opened once and cached. If opening fails, both reads and writes
        // report false.
        if (this.rkey == null)
            RegistryHelper.OpenApplicationRegKey(ref this.rkey, null, false);

        if (this.rkey == null)
            return false;

        if (bGet)
        {
            object tmp = this.rkey.GetValue(key);

            // A missing or non-string value reads as "".
            value = tmp as string;
            if (value == null)
                value = "";
        }
        else
        {
            // set
            try
            {
                this.rkey.SetValue(key, value);
            }
            catch (Exception setEx)
            {
                FlexibleMessageBox.Show(string.Format("Error: Failed to set registry key '{0}' value: {1}", key, setEx.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
        }
        
        return true;
    }

    public static bool bIsMetric = true;
    
    private void UserLibrarySelectionForm_Load(object sender, EventArgs e)
    {
        // Add all "product" user library folders to listbox
        // Make sure we are searching in correct folders (we need to distinguish between modeler / vit / vks user libraries) - as these folders are separated from each other
        List<string> libraries = this.copyFromFs.GetFolderList(VdcCommon.ApplicationFeatures.Instance.ApplicationName, "*", System.IO.SearchOption.TopDirectoryOnly, "").ToList();
        
        // Select valid library
        int idx2Select = -1;

        // Common and .svn are folders of the source, not libraries to choose.
        libraries.Remove("Common");
        libraries.Remove(".svn");


        for (int i = 0; i < libraries.Count; i++)
        {
            // Reselecting the previously stored library is what allows Cancel. If nothing is
            // stored, the first library named English and metric is preselected.
            if (this.userLibrary == libraries[i])
            {
                // This was user selected before - to user selected...
                idx2Select = i;
                bAllowCancel = true;
            }

            // Select English metric as default if not already found
            if (idx2Select == -1 && libraries[i].Contains(@"english", StringComparison.InvariantCultureIgnoreCase) && libraries[i].Contains(@"metric", StringComparison.InvariantCultureIgnoreCase))
            {
                idx2Select = i;
            }
        }

        // With no libraries the dialog closes as Cancel, and the load still continues below.
        if (libraries.Count == 0)
        {
            this.DialogResult = DialogResult.Cancel;
            this.bAllowCancel = true;
            this.Close();
        }

        listBoxLibraries.DataSource = libraries;

        // And only when we have EVERYTHING ready select index...
        if (idx2Select != -1)
            listBoxLibraries.SelectedIndex = idx2Select;

        // Cancel is disabled on first time...
        if (!bAllowCancel)
        {
            // On the first run OK takes Cancel's place and Cancel is hidden.
            buttonOk.Left = buttonCancel.Left;
            buttonCancel.Visible = false;
        }

        // Manually rised event
        listBoxLibraries.SelectedIndexChanged += new System.EventHandler(listBoxLibraries_SelectedIndexChanged);
        // The handler is attached only after the list is filled and the index set, and is then
        // called once by hand so the path and state labels show the starting selection.
        listBoxLibraries_SelectedIndexChanged(null, null);
    }

    private void AddRemoveTextureOrSoundPath(string userLibrary, bool bToAdd)
    {
        List<string> app2copy = GetAppFoldersToCopy();

        // We selected something "OTHER" than <none>
        string destPath = GetDestinationPath(userLibrary);

        // Qress key cache (performance) ;)...
        Dictionary<string, RegistryKey> keys = new Dictionary<string, RegistryKey>();

        // Removal with no selected library does nothing.
        if (userLibrary == "" && !bToAdd)
        {
            // Cannot remove user library settings....
            return;
        }

        // Ok get user library folders...
        for (int i = 0; i < app2copy.Count; i++)
        {
            string[] foldersToCopy = GetFoldersToCopy(this.copyFromFs, app2copy[i], userLibrary);

            foreach (string folder in foldersToCopy)
            {
                // Here we use application folders
                string destFullPath = Path.Combine(destPath, folder) + @"\";
                string sourceFullPath = folder;


                // When adding, destination folders that were never copied are skipped, so no paths
                // are registered for them.
                if (bToAdd && !Directory.Exists(destFullPath))
                    continue;


                foreach (string subFolder in copyFromFs.GetFolderList(sourceFullPath, "*", System.IO.SearchOption.AllDirectories, ""))
                {
                    foreach (string check in new[] {@"Sounds", @"Textures"})
                    {
                        if (subFolder.EndsWith(check, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // We add / remove from this folder...
                            RegistryKey pathKey = null;

                            // Ok maybe value should be added - lets get value...
                            string sFullFolderPath = Path.Combine(destFullPath, subFolder);
                            bool bLetMeAdd = bToAdd;

                            // First check that cache does not contains already all we need...
                            if (!keys.ContainsKey(check))
                            {
                                // where to add?
                                string regPath = check.Substring(0, check.Length - 1) + "Path";

                                if (!RegistryHelper.OpenApplicationRegKey(ref pathKey, regPath, false))
                                    continue;

                                // Put to cache..
                                keys[check] = pathKey;
                            }
                            else
                            {
                                pathKey = keys[check];
                            }

                            // Prepare search name
                            int size = 0;

                            List<string> valueNames = pathKey.GetValueNames().ToList();

                            // Values are named "00", "01", and so on. After sorting, the first gap
                            // found in that sequence, or the next number, becomes the name for a
                            // new entry. The two-digit format keeps string order equal to number
                            // order up to 99.
                            valueNames.Sort();

                            foreach (string valueName in valueNames)
                            {
                                // size only advances while names match exactly in sequence.
                                // Example: with "00", "01" and "03", size stops at 2 and "02" is
                                // used.
                                if (bToAdd && size.ToString("D2") == valueName)
                                {
                                    // ADD: Get next condition testable name to add value to...
                                    size++;
                                }

                                string value = pathKey.GetValue(valueName, "") as string;

                                // Path comparison ignores case. A match either blocks a duplicate
                                // add or deletes the entry when removing.
                                if (String.Compare(sFullFolderPath, value, true) == 0)
                                {
                                    if (bToAdd)
                                    {
                                        // ADD: Already there
                                        bLetMeAdd = false;
                                    }
                                    else
                                    {
                                        // Remove: Delete!
                                        try
                                        {
                                            pathKey.DeleteValue(valueName);
                                        }
                                        catch { }
                                    }
                                }
                            }

                            if (bLetMeAdd)
                            {
                                // toAdd
                                pathKey.SetValue(size.ToString("D2"), sFullFolderPath);
                            }
                        }
                    }
                }
            }
        }

        // Save...
        foreach (RegistryKey key in keys.Values)
            key.Close(); // Flush
    }

    // Copying (every time app runs...)

    private void buttonOk_Click(object sender, EventArgs e)
    {
      
        // The paths registered for the previously selected library are removed before the new
        // selection is stored and copied.
        AddRemoveTextureOrSoundPath(this.userLibraryThatWasSelected, false);

        this.userLibrary = (string)listBoxLibraries.SelectedItem;
        this.GetSetValue(false, "UserLibrary", ref this.userLibrary);


        // set and forget
        Enabled = false;

        // On the first run the dialog closes after any OK, successful or not, and from then on
        // closing is allowed: before DialogResult is set, as under Mono that closes at once.
        bool bFirstRun = !this.bAllowCancel;
        this.bAllowCancel = true;

        if (CopyUserLibrary())
        {
            this.DialogResult = DialogResult.OK;
        }
        else
        {
            // user select some library on first run? - oh man that's unbelievable.. isn't it ;)...
            if (bFirstRun)
                this.DialogResult = DialogResult.Cancel;
        }

        Enabled = true;

        if (bFirstRun)
        {
            // We can now close this dialog
            this.Close();
        }
    }

    public string userLibrary = "";

    /// <summary>
    /// Common folders map to "UserDirCommon" plus the application folder name with spaces and "VDC"
    /// removed, and every "Modeler for ..." folder shares "UserDirCommonModeler". For other
    /// folders, any name containing "Modeler" shares "UserDir". Example: "Inspect" with
    /// "Inspect\Common" gives "UserDirCommonInspect".
    /// </summary>
    public static string GetRegistryKeyNameFromFolder(string folder, string subFolder, ref bool bIsCommon)
    {
        string returnVal = folder;

        // File is common for all applications - rewrite key for all applications!
        bIsCommon = subFolder.EndsWith(@"\Common") || subFolder.EndsWith(Path.DirectorySeparatorChar + "Common");

        // Which key?
        if (bIsCommon)
        {
            //Modeler for AutoCAD -> Modeler (so we modify common for all modelers)
            if (returnVal.StartsWith("Modeler for"))
                returnVal = "Modeler";

            returnVal = "UserDirCommon" + returnVal.Replace(" ", "").Replace("VDC", "");
        }
        else
            if (returnVal.Contains("Modeler", true))
                returnVal = "UserDir";
            else
                returnVal = "UserDir" + returnVal.Replace(" ", "").Replace("VDC", "");

        return returnVal;
    }

    /// <summary>
    /// Copies all files from zip file to new Default path...
    /// </summary>
    /// <returns></returns>
    public bool CopyUserLibrary()
    {
        // Retval
        bool bOk = true;

        // What we want to copy?
        bool bForceAll = CommandLineSwitchEnabled("all");
        string userLibrary = bForceAll ? "" : this.userLibrary;

        // Try to grab Locations for the product
        if (copyFromFs == null)
            return false;

        string copyFrom = GetUserTemplateSourcePath(userLibrary);

        // Zip file support - in default source is folder - in distribution if it's ".zip" remove it
        if (!Directory.Exists(copyFrom))
            copyFrom += ".zip";

        string destPath = GetDestinationPath(userLibrary);


        VdcUi.WaitFormManager.Visible = true;

        // reset handler
        this.fileReplaceResult = null;
        this.files2replace = "";
        this.filesCount = 0;
 
        // Subscribe event for single thread...
        FSUtils.fileReplacePrompt = new FSUtilsNS.FSUtils.delegateFileReplacePrompt(delegateFileReplacePrompt);

        // What we want to copy?
        List<string> app2copy = GetAppFoldersToCopy();

        // Copy!
        for (int i = 0; bOk && i < app2copy.Count; i++)
        {
            // Ok get user library folders...
            string[] foldersToCopy = GetFoldersToCopy(this.copyFromFs, app2copy[i], userLibrary);

            foreach (string folder in foldersToCopy)
            {
                // Copy folder to Documents or Documents/ConfigManufacturer folder
                string destFullPath = Path.Combine(destPath, folder) + @"\";

                // Here we use application folders
                string sourceFullPath = folder;

                // The first failed folder stops all copying. In that case texture and sound paths
                // and stamps are not updated.
                using (FSUtilsNS.AnyFolder destFs = new FSUtilsNS.AnyFolder(destFullPath, FileMode.Open))
                if (!FSUtils.CopyFiles(copyFromFs, destFs, sourceFullPath, destFullPath + @"\", "nohidden"))
                {
                    // There was problem on copying - break out
                    bOk = false;
                    break;
                }

                bool bIsCommon = true;
                string key = GetRegistryKeyNameFromFolder(app2copy[i], folder, ref bIsCommon);

                // Here we copy only "Common library" and selected "user library folder"
                if (!bIsCommon && !bForceAll && (userLibrary == "" || Path.GetFileName(folder) != userLibrary))
                    continue;

                // Registry path (old code)
                bOk = this.GetSetValue(false, key, ref destFullPath);

                // Found a problem - no write permissions in registry
                if (!bOk)
                    break;
            }
        }

        // Prompt window can be destroyed..
        FSUtils.fileReplacePrompt = null;

        // Texture and sound registration and stamping run only after every folder copied and its
        // registry path was written.
        if (bOk)
        {
            // Add texture and sound paths to current app...            
            AddRemoveTextureOrSoundPath(userLibrary, true);

            // Update up to date attributes...
            UpdateCurrentUserLibraryToLatest();
        }

        VdcUi.WaitFormManager.Visible = false;

        return bOk;
    }

    public FSUtilsNS.FSUtils.FileReplaceAction delegateFileReplacePrompt(string sourceFileName, string targetFilename, FSUtilsNS.FileOrFolderAttributes sourceattr, FileOrFolderAttributes targetattr, FolderListingBase infs, FolderListingBase outfs)
    {
        // Once the user has answered the summary prompt, that answer is reused for every later
        // call until CopyUserLibrary resets the field.
        if (this.fileReplaceResult != null)
        {
            // This was handled in defined way - so just return value...
            return this.fileReplaceResult.Value;
        }

        // Ask at the begining what to do - if user wishes to cancel then he can cancel the opeation - but on system warnings we are ok...
        if (sourceFileName == null)
        {
            // A null source name marks the end of the listing. With no newer-target files counted,
            // replacing goes ahead without asking.
            if (this.filesCount == 0)
                return FSUtils.FileReplaceAction.doReplace;

            FlexibleMessageBoxNS.FlexibleMessageBoxForm form = new FlexibleMessageBoxNS.FlexibleMessageBoxForm();

            form.SetDialogButtons(System.Windows.Forms.MessageBoxButtons.YesNoCancel, MessageBoxDefaultButton.Button1, false);
            form.CaptionText = "Copy files from \"" + Path.GetFileName(infs.FolderName) + "\" to \"" + Path.GetFileName(outfs.FolderName) + "\"...";
            form.MessageText = string.Format("There are {0} files with the same names having newer modification date / time.\n\nWould you like to keep existing files or replace with default one ?\n\nFile name(s): {1}\n", filesCount, files2replace);
            form.button1.Text = "&Keep existing";
            form.button2.Text = "&Replace";
            form.button3.Text = "&Cancel";
            form.SetDialogIcon(MessageBoxIcon.Exclamation);
            form.RecalculateDialogSizes();
            form.SetDialogStartPosition(this);

            DialogResult result = form.ShowDialog();
            form.Dispose();

            FSUtils.FileReplaceAction retval = FSUtils.FileReplaceAction.doNotReplace;

            switch (result)
            {
                // Yes is button1 "Keep existing" and No is button2 "Replace". Any result other than
                // Yes or No, including a closed window, becomes cancel.
                case DialogResult.Yes:
                    retval = FSUtils.FileReplaceAction.doNotReplace;
                    break;
                case DialogResult.No:
                    retval = FSUtils.FileReplaceAction.doReplace;
                    break;
                case DialogResult.Cancel:
                default:
                    retval = FSUtils.FileReplaceAction.cancel;
                    break;
            }

            this.fileReplaceResult = retval;

            return retval;
        }

        // We are not yet in last file, so just check dates...
        if (sourceattr.LastWriteTime >= targetattr.LastWriteTime)
            return FSUtils.FileReplaceAction.doNotReplace;

        // Ok we are about to replace so we should add our file to files2replacer
        int maxStrLen = 50;

        // The file list shown in the prompt is capped near 50 characters. Once over the cap, "
        // ..." is appended a single time, and further names are only counted.
        if (this.files2replace.Length > maxStrLen)
        {
            if (!files2replace.EndsWith("..."))
                files2replace += " ...";
        }
        else
        {
            if (!String.IsNullOrEmpty(files2replace))
                files2replace += ", ";

            files2replace += targetFilename;

            // Trim
            if (files2replace.Length > maxStrLen)
                files2replace = files2replace.Substring(0, maxStrLen) + " ...";
        }

        // Now replace....
        this.filesCount++;

        return FSUtils.FileReplaceAction.doReplace;
    }

    // Open directory in explorer...
    private void linkExtractionPath_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        try
        {
            string path = GetDestinationPath(this.userLibrary);

            // Make sure we have folder in place
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            ProcessStartInfo StartInfo = new ProcessStartInfo();
            StartInfo.FileName = "explorer";
            StartInfo.Arguments = path;
            StartInfo.UseShellExecute = true;
            Process start = new Process();
            start.StartInfo = StartInfo;
            start.Start();
        }
        catch (Exception ex)
        {
            FlexibleMessageBox.Show(string.Format("Error: {0}", ex.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
    }


    private void listBoxLibraries_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        buttonOk_Click(null, null);
    }

    /// <summary>
    /// Closing is refused until a library has been chosen once or the dialog allowed cancel.
    /// </summary>
    private bool AllowClose()
    {
        if (!bAllowCancel)
            FlexibleMessageBox.Show("You must select some user library for first time.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

        return bAllowCancel;
    }


    private void UserLibrarySelectionForm_FormClosing(object sender, FormClosingEventArgs e)
    {
        if (!AllowClose())
            e.Cancel = true;
    }

    private void listBoxLibraries_SelectedIndexChanged(object sender, EventArgs e)
    {
        bool bUpToDate = false;

        // Reset library...
        this.userLibrary = (string)listBoxLibraries.SelectedItem;

        // Show where the library will be extracted
        linkExtractionPath.Text = GetDestinationPath(this.userLibrary);

        if (!String.IsNullOrEmpty(this.userLibrary))
        {
            // Check if library should be updated
            bool bUIPromptIsNeeded = true;

            // The label reports "was copied from newest template" only when the stamp check
            // passes. Any false result, including a missing stamp, shows "should be updated."
            if (GetIsCurrentUserLibraryLatest(ref bUIPromptIsNeeded))
                bUpToDate = true;
        }

        labelLibraryState.Text = string.Format("{0} user library {1}", this.userLibrary, !bUpToDate ? "should be updated." : "was copied from newest template");
    }
}
