/*
 * Reads a version from a firmware file name and orders versions field by field. GetFirmwareVersion
 * builds a VersionPo from the name, Compare orders two of them, and the IsVersion methods and
 * CheckVersionCardData turn that order into yes-or-no answers.
 */
using Infrastructure.MemoryMaps.Func0x41;
using System;
using System.Text.RegularExpressions;

namespace ELRITOR.Helpers;

public static class FirmwareVersionChecker
{
    /// <summary>
    /// Разбор версии из текста
    /// </summary>
    /// <param name="filename"></param>
    /// <returns></returns>
    public static VersionPo GetFirmwareVersion(string filename)
    {
        // The name must contain "_v", three dot-separated decimal numbers and a hex string inside
        // "(#...)". For example, "fw_v2.0.9(#a1b2)" gives 2, 0, 9 and "a1b2". A name without this
        // pattern returns null.
        var match = Regex.Match(filename, @"_v(\d+)\.(\d+)\.(\d+)\(#([A-Fa-f0-9]+)\)");
        if (match.Success)
        {
            uint major = uint.Parse(match.Groups[1].Value);
            uint minor = uint.Parse(match.Groups[2].Value);
            uint patch = uint.Parse(match.Groups[3].Value);
            string hash = match.Groups[4].Value;
            return new VersionPo(major, minor, patch, hash);
        }
        return null;
    }

    /// <summary>
    /// Сравниваем две версии
    /// </summary>
    /// <returns></returns>
    public static int Compare(VersionPo a, VersionPo b)
    {
        // Compares Major, then Minor, then Patch, and uses Revision only when all three tie; the
        // sign of the result tells which version is newer.
        int cmp;

        cmp = a.Major.CompareTo(b.Major);
        if (cmp != 0)
            return cmp;

        cmp = a.Minor.CompareTo(b.Minor);
        if (cmp != 0)
            return cmp;

        cmp = a.Patch.CompareTo(b.Patch);
        if (cmp != 0)
            return cmp;

        return a.Revision.CompareTo(b.Revision);
    }

    public static bool IsVersionGreater(VersionPo a, VersionPo b)
    {
        return Compare(a, b) > 0;
    }

    public static bool IsVersionGreaterOrEqual(VersionPo a, VersionPo b)
    {
        return Compare(a, b) >= 0;
    }

    /// <summary>
    /// Returns true for any version at or above 2.0.9 and ignores everything past Patch: 2.0.8
    /// gives false, while 2.0.9 and 2.1.0 give true.
    /// </summary>
    public static bool CheckVersionCardData(VersionPo versionFromFile)
    {
        #region Данные о релизе карточки
        int card_release_version_major = 2;
        int card_release_version_minor = 0;
        int card_release_version_patch = 9; 
        #endregion

        if(versionFromFile.Major > card_release_version_major) return true;
        else if(versionFromFile.Major < card_release_version_major) return false;
        else if(versionFromFile.Minor > card_release_version_minor) return true;
        else if(versionFromFile.Minor < card_release_version_minor) return false;
        else if(versionFromFile.Patch > card_release_version_patch) return true;
        else if(versionFromFile.Patch < card_release_version_patch) return false;
        return true;
    }
}
