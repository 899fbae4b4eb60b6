/*
 * Reads developer feature flags and settings from a per-user registry key under the current user
 * hive, which is opened once, created if missing, and cached in the static rk. Each accessor fails
 * quietly, returning false or "" or skipping the write, when the key cannot be opened or the
 * access throws. Two helpers test the held modifier keys for test shortcuts.
 */
using Microsoft.Win32;
using System;
using System.Windows.Forms;

public class DevelopmentSpeedUpHelpers
{
	static RegistryKey rk;

	public static bool IsModuleTestApplication = false;

	static bool EnsureOpened()
	{
		try
		{
			if (rk == null)
				rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default).OpenSubKey("Software\\Garvetra VDC", true);
			if (rk == null)
				rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default).CreateSubKey("Software\\Garvetra VDC");
			if (rk == null)
				return false;
		}
		catch
		{
			return false;
		}
		return true;
	}

	public static bool IsDeveloper()
	{
		return IsFeatureEnabled("IsDeveloper");
	}

	public static bool HasQuantityTakeoff()
	{
		return IsFeatureEnabled("HasQuantityTakeoff");
	}

	public static bool IsFeatureEnabled(string name)
	{
		if (!EnsureOpened())
			return false;
		var v = rk.GetValue(name);
		// Only a DWORD of 1 counts; a string "1" or a DWORD of 2 reads as off.
		if (v != null && v is int && (int)v == 1)
			return true;
		return false;
	}

	public static bool IsInspectionToolMode()
	{
		return CaldaRel.ApplicationFeatures.Instance.IsInInspectionMode();
	}

	public static bool IsTestKeyCoombinationPressed()
	{
		// Masking before comparing ignores other modifiers, so holding Ctrl+Shift+Alt also passes
		// this test.
		return (Control.ModifierKeys & (Keys.Shift | Keys.Control)) == (Keys.Shift | Keys.Control);
	}

	public static bool IsTestKey2CoombinationPressed()
	{
		return (Control.ModifierKeys & (Keys.Shift | Keys.Control | Keys.Alt)) == (Keys.Shift | Keys.Control | Keys.Alt);
	}

	public static void SetValue(string name, object value)
	{
		if (!EnsureOpened())
			return;
		try
		{
			rk.SetValue(name, value);
		}
		catch
		{
		}
	}

	public static string GetString(string name)
	{
		if (!EnsureOpened())
			return "";
		try
		{
			var v = rk.GetValue(name);
			// An integer 5 becomes "5"; a missing value stays null and returns "", and a value
			// that cannot be converted throws into the catch.
			if (!(v is string))
				v = Convert.ChangeType(v, typeof(string));
			if (v == null)
				return "";
			return v as string;
		}
		catch
		{
		}

		return "";

	}
}
