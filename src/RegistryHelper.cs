/*
 * Reads and writes string values under a per-user registry key built from the application's
 * manufacturer and product name. GetRegistryPath rebuilds the shared static regPath on every call,
 * and OpenApplicationRegKey relies on that before opening the key in the 64-bit current-user view.
 * The get and set helpers open the key (creating it when absent), dispose it after one value
 * access, and report failure as null or false instead of throwing.
 */
using FlexibleMessageBoxNS;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows.Forms;
using CaldaRel;
using VdcUi.ExtensionMethods;

public class RegistryHelper
{
    /// <summary>
    /// Shared with OpenApplicationRegKey, which reads it right after GetRegistryPath refreshes it.
    /// </summary>
    public static string regPath = "";
    public static string GetRegistryPath(string exesPath = null)
    {
        regPath = @"SOFTWARE\" + ApplicationFeatures.Instance.ApplicationManufacturer + @"\" + ApplicationFeatures.Instance.ProductName;
        // A manufacturer containing "novapoint" in any letter case, e.g. "Novapoint AS", replaces
        // the manufacturer segment with a fixed two-level prefix.
        if (ApplicationFeatures.Instance.ApplicationManufacturer.Contains("novapoint", StringComparison.InvariantCultureIgnoreCase))
        {
            regPath = @"SOFTWARE\Vianova\Novapoint\" + ApplicationFeatures.Instance.ProductName;
        }
        return regPath;
    }

    public static string ApplicationRegistryPath
    {
        get
        {
            return GetRegistryPath();
        }
    }

    /// <summary>
    /// Opens the application key in Registry. Returns false if it fails
    /// </summary>
    public static bool OpenApplicationRegKey(ref RegistryKey key, string subPath=null, bool bForceToOpen = false)
    {
            // Must run first, because it sets regPath, which keyPath is built from.
            GetRegistryPath();
        RegistryKey localRootKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
            RegistryKey appRegKey = null;
            string keyPath = regPath;
            if (subPath != null)
                keyPath+= @"\" + subPath;

            try
            {
                // OpenSubKey gives null for a missing key, and an exception here only shows a
                // warning when bForceToOpen is set.
                appRegKey = localRootKey.OpenSubKey(keyPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            catch (Exception ex)
            {
                if (bForceToOpen)
                    FlexibleMessageBox.Show(string.Format("Could not open registry path '{0}' - you probably need to run ConfigSwitcher.exe\nError: {1}", keyPath, ex.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // A missing or unopenable key falls through to creation, so on a first run the key is
            // made instead of the call failing.
            if (appRegKey == null)
            {
                try
                {
                    appRegKey = localRootKey.CreateSubKey(keyPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
                catch (Exception ex)
                {
                    FlexibleMessageBox.Show(string.Format("Could not create registry path '{0}': {1}", keyPath, ex.Message), "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }

            if (appRegKey == null)
                return false;
            // key is assigned only on success, so on false the caller's reference is left
            // unchanged.
            key = appRegKey;
            return true;
    }

    /// <summary>
    /// Get value from Registry. Return null if fails for any reason
    /// </summary>
    public static string GetApplicationRegValue(string valueName)
    {
        RegistryKey appRegKey=null;
        if (!OpenApplicationRegKey(ref appRegKey))
            return null;
        using(appRegKey)
        {
            // A missing name or a non-string value yields null, the same result as an open
            // failure.
            return appRegKey.GetValue(valueName) as string;
        }
    }
    /// <summary>
    /// Sets value in Registry. Returns false if it fails
    /// </summary>
    public static bool TrySetApplicationRegValue(string valueName, string value)
    {
        RegistryKey appRegKey = null;
        if (!OpenApplicationRegKey(ref appRegKey))
            return false;
        using (appRegKey)
        {
            try
            {
                // Any exception from the write is swallowed and reported as false.
                appRegKey.SetValue(valueName, value);
                return true;

            }
            catch(Exception)
            {
            }
            return false;
        }
    }

}
