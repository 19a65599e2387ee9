/*
 * Builds the application's registry path under the current user from the configured manufacturer
 * and product name. It opens that key in the 64-bit view with read-write access, creating the key
 * when it cannot be opened, and reads or writes string values there. GetRegistryPath stores its
 * result in the shared regPath field, which OpenApplicationRegKey reads right after refreshing it.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows.Forms;
using VdcCommon;

public class RegistryHelper
{
    public static string       regPath = "";

    public static string       GetRegistryPath(string exesPath = null)
    {
            regPath = "SOFTWARE\\" + ApplicationFeatures.Instance.ApplicationManufacturer + "\\" + ApplicationFeatures.Instance.ProductName;
            // A manufacturer containing this name, in any case, uses a fixed vendor path with the
            // product name appended instead.
            if (ApplicationFeatures.Instance.ApplicationManufacturer.Contains("novapoint", StringComparison.InvariantCultureIgnoreCase))
                regPath = "SOFTWARE\\Vianova\\Novapoint\\" + ApplicationFeatures.Instance.ProductName;

        return regPath;
    }

    public static string       ApplicationRegistryPath {
        get { return GetRegistryPath(null); }
    }

    public static bool         OpenApplicationRegKey(ref RegistryKey key, string subPath = null, bool bForceToOpen = false)
    {
        GetRegistryPath(null);
        RegistryKey        rootKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
        RegistryKey        bkey = null;
        string             p = regPath;
        if (subPath != null)
            p += "\\" + subPath;
        // OpenSubKey returns null for a missing key; an exception only shows a box when
        // bForceToOpen is set, and either way creation is tried next.
        try {
            bkey = rootKey.OpenSubKey(p, RegistryKeyPermissionCheck.ReadWriteSubTree);
        }
        catch (Exception ex)
        {
            if (bForceToOpen)
                FlexibleMessageBoxNS.FlexibleMessageBox.Show("Could not open registry path '" + p + "' - you probably need to run ConfigSwitcher.exe\n" +
                    "Error: " + ex.Message,
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        if (bkey == null)  {
            try {
                bkey = rootKey.CreateSubKey(p, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            catch (System.Exception ex) {
                FlexibleMessageBoxNS.FlexibleMessageBox.Show("Could not create registry path '" + p + "': " + ex.Message,
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }
        if (bkey == null)
            return false;
        // The key is set only on success; the caller then owns it and must dispose it.
        key = bkey;
        return true;
    }

    static public string    GetApplicationRegValue(string valueName)
    {
        RegistryKey     key = null;
        if (!OpenApplicationRegKey(ref key, null, false))
            return null;
        using (key) {
            // Missing values and values that are not strings both give null.
            return key.GetValue(valueName) as string;
        }
    }

    static public bool    TrySetApplicationRegValue(string valueName, string value)
    {
        RegistryKey     key = null;
        if (!OpenApplicationRegKey(ref key, null, false))
            return false;
        using (key) {
            try {
                key.SetValue(valueName, value);
                return true;
            }
            catch (Exception) {
                // Any SetValue failure, such as denied access, gives false instead of throwing.
                return false;
            }
        }
    }
}
