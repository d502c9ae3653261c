/*
 * Finds the newest encrypted firmware file for each DIN module type under the application's
 * Firmware/DIN folder and gives it out per module. The constructor runs Load once, and a later
 * call to Load rescans and replaces all four FirmwareInfo properties. FindLatest lists files by
 * prefix, TryParseFirmwareVersionFromFileName reads the version from each name, and the highest
 * version wins. GetFirmwareForAnalogModule then maps a configured module to one of these results.
 */
using Configuration.Sections;
using Infrastructure.MemoryMaps.Func0x41;
using NLog;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace ELRITOR.Model.ElritorDIN_Models
{
    public class FrimwareUpdater
    {
        private const string FirmwareDir = "Firmware/DIN";

        public FirmwareInfo VersionCM { get; private set; } = new FirmwareInfo("CM");
        public FirmwareInfo Version4AI4AO { get; private set; } = new FirmwareInfo("4AI4AO");
        public FirmwareInfo Version8U { get; private set; } = new FirmwareInfo("8U");
        public FirmwareInfo VersionTX { get; private set; } = new FirmwareInfo("TX");

        public FrimwareUpdater()
        {
            Load();
        }

        public void Load()
        {
            var basePath = AppDomain.CurrentDomain.BaseDirectory;
            var firmwareDir = Path.Combine(basePath, FirmwareDir);

            VersionCM = FindLatest(firmwareDir, "CM", "vdingd");
            Version4AI4AO = FindLatest(firmwareDir, "4AI4AO", "idinaiao");
            Version8U = FindLatest(firmwareDir, "8U", "gmvv8u");
            VersionTX = FindLatest(firmwareDir, "TX", "gdineth");
        }

        private FirmwareInfo FindLatest(string dir, string name, string filePrefix)
        {
            var result = new FirmwareInfo(name);

            if (Directory.Exists(dir))
            {
                var candidate = Directory
                    .GetFiles(dir, filePrefix + "_v*.enc", SearchOption.TopDirectoryOnly)
                    .Select(path => new { Path = path, Version = TryParseFirmwareVersionFromFileName(path) })
                    .Where(x => x.Version != null)
                    .OrderByDescending(x => x.Version.Major)
                    .ThenByDescending(x => x.Version.Minor)
                    .ThenByDescending(x => x.Version.Patch)
                    .ThenByDescending(x => x.Version.Revision)
                    .FirstOrDefault();

                if (candidate != null)
                {
                    result.FilePath = candidate.Path;
                    result.Version = candidate.Version;
                }
            }

            return result;
        }

        private VersionPo TryParseFirmwareVersionFromFileName(string path)
        {
            var fileName = Path.GetFileNameWithoutExtension(path);
            // The version must end the name once the extension is removed, so "x_v2.3.0.15.enc"
            // parses as 2.3.0.15. A digit group too large for uint makes uint.Parse throw
            // OverflowException.
            var match = Regex.Match(
                fileName,
                @"_v(?<major>\d+)\.(?<minor>\d+)\.(?<patch>\d+)\.(?<revision>\d+)$",
                RegexOptions.IgnoreCase);

            if (!match.Success)
                return null;

            return new VersionPo(
                uint.Parse(match.Groups["major"].Value),
                uint.Parse(match.Groups["minor"].Value),
                uint.Parse(match.Groups["patch"].Value),
                uint.Parse(match.Groups["revision"].Value));
        }

        public FirmwareInfo GetFirmwareForAnalogModule(Configuration.Sections.ElritorDINModule module)
        {
            if (module == null)
                return FirmwareInfo.Empty;

            switch (module.Type)
            {
                case ModuleType.Analog_4AI4AO:
                case ModuleType.Analog_4AI4AO_KIS:
                    return Version4AI4AO;

                case ModuleType.Analog_8U:
                    return Version8U;

                default:
                    return FirmwareInfo.Empty;
            }
        }
    }

    public class FirmwareInfo
    {
        public string Name { get; }

        public string FilePath { get; set; } = "";
        public VersionPo Version { get; set; } = new VersionPo(1, 0, 0, 0);

        public string VersionStr => Version.VersionRevStr;

        /// <summary>
        /// This is false when FindLatest found no matching file, because FilePath then stays empty.
        /// </summary>
        public bool HasFile => !string.IsNullOrEmpty(FilePath);

        public FirmwareInfo(string name)
        {
            Name = name;
        }

        public static FirmwareInfo Empty { get; } = new FirmwareInfo("")
        {
            FilePath = "",
            Version = new VersionPo(0, 0, 0, 0)
        };
    }
}
