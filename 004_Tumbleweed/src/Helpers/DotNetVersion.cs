/*
 * Checks whether the installed .NET Framework 4.x meets a requested version by comparing the
 * Release value under the local machine NDP v4 Full registry key with a minimum for each version.
 * The version is folded into one key as major*100 + middle*10 + minor, so (4, 7, 2) looks up 472
 * and requires Release of at least 461808; a missing key or a version not in the table gives
 * false.
 */
using System;
using Microsoft.Win32;
using System.Collections.Generic;

namespace Tumbleweed.Helpers
{
    public static class DotNetVersion
    {
        private static readonly Dictionary<Int32, Int32> dictionary = new Dictionary<Int32, int>()
        {
                { 450, 378389 },
                { 451, 378675 },
                { 452, 379893 },

                { 460, 393295 },
                { 461, 394254 },
                { 462, 394802 },

                { 470, 460798 },
                { 471, 461308 },
                { 472, 461808 },

                { 480, 528040 }
        };

        public static bool IsCompatibleVersion(Int32 major, Int32 middle, Int32 minor)
        {
            bool result = false;
            RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full");

            if (key != null && Int32.TryParse(key.GetValue("Release")?.ToString(), out int release))
            {
                if (dictionary.TryGetValue(major * 100 + middle * 10 + minor, out int minimalRelease))
                {
                    result = (release >= minimalRelease);
                }
            }

            key?.Dispose();
            return result;
        }
    }
}
