/*
 * Stores and reads named settings under the PRIRONOR\ELRITOR subkey of the current user's registry
 * hive. The setters create the subkey when it is absent. The getters only open it and fall back to
 * a default when the subkey or the value is missing.
 */
using Microsoft.Win32;

namespace ELRITOR.Helpers;

internal static class HelperRegedit
{
    public static void SetRegistryKey(bool value, string keyName)
    {
        string subKey = @"PRIRONOR\ELRITOR";
        using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(subKey))
        {
            // With the DWord kind, the bool is stored as 1 or 0, the form GetRegistryKey reads
            // back.
            regKey?.SetValue(keyName, value, RegistryValueKind.DWord);
        }
    }

    public static bool GetRegistryKey(string keyName)
    {
        string subKey = @"PRIRONOR\ELRITOR";
        using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(subKey))
        {
            if (regKey != null)
            {
                object value = regKey.GetValue(keyName);
                if (value != null)
                {
                    // The cast expects a DWORD value; any number other than 1 reads as false.
                    return (int)value == 1;
                }
            }
        }
        return false;
    }

    public static void SetRegistryString(string keyName, string value)
    {
        string subKey = @"PRIRONOR\ELRITOR";
        using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(subKey))
        {
            regKey?.SetValue(keyName, value, RegistryValueKind.String);
        }
    }

    public static string GetRegistryString(string keyName)
    {
        string subKey = @"PRIRONOR\ELRITOR";
        using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(subKey))
        {
            if (regKey != null)
            {
                object value = regKey.GetValue(keyName);
                if (value != null)
                {
                    return value.ToString();
                }
            }
        }
        return string.Empty;
    }
}
