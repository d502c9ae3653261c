/*
 * Finds the newest firmware package in the Firmware folder next to the executable and fills four
 * module versions from it. SetFrimwareVersions calls GetLatestFirmwarePath and, when it gets a
 * path, passes it to UpdateVersions. UpdateVersions records the path and file name, resets all
 * four versions, then reads the package's entry names through CpioReader. Three versions come from
 * entry names that match a pattern; the fourth comes from the text of a versions.txt entry in the
 * same package. Each version setter reports its name through NotifyPropertyChanged, and
 * VersionPo.Reset raises VersionStr, so views bound to VersionX.VersionStr see both a replaced
 * version and an in-place reset.
 */
using Infrastructure.MemoryMaps;
using Infrastructure.MemoryMaps.Func0x41;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;

namespace ELRITOR.Model.HibiscusModels
{
    public class OperationFrimwareBase : Notifier
    {
        private VersionPo versionCP = new VersionPo();
        private VersionPo versionKM = new VersionPo();
        private VersionPo versionAUX = new VersionPo();
        private VersionPo versionExtModule = new VersionPo();

        private string fileFirmWareName = "";

        public string filepathFirmWare;

        public VersionPo VersionCP
        {
            get => versionCP;
            set
            {
                versionCP = value;
                NotifyPropertyChanged("VersionCP");
            }
        }
        public VersionPo VersionKM
        {
            get => versionKM;
            set
            {
                versionKM = value;
                NotifyPropertyChanged("VersionKM");
            }
        }
        public VersionPo VersionAUX
        {
            get => versionAUX;
            set
            {
                versionAUX = value;
                NotifyPropertyChanged("VersionAUX");
            }
        }
        public VersionPo VersionExtModule
        {
            get => versionExtModule;
            set
            {
                versionExtModule = value;
                NotifyPropertyChanged("VersionExtModule");
            }
        }

        private DeviceModel model => DeviceModel.GetInstans();

        public OperationFrimwareBase()
        {
        }
        public string FileFirmWareName //Имя файла
        {
            get => fileFirmWareName;
            set
            {
                fileFirmWareName = value;
                NotifyPropertyChanged(nameof(FileFirmWareName));
            }
        }

        /// <summary>
        /// When no package is found, nothing changes, so the versions and file name shown before
        /// stay as they were.
        /// </summary>
        public void SetFrimwareVersions()
        {
            var path = GetLatestFirmwarePath(); //the latest .swu
            if (path != null)
            {
                UpdateVersions(path);
            }
        }
        public void UpdateVersions(string filePath)
        {
            filepathFirmWare = filePath;
            // Keeps only the text after the last backslash, so a path written with forward slashes
            // stays whole.
            FileFirmWareName = filePath.Split('\\').Last();
            var files = CpioReader.GetFilenames(filePath);

            // Resets the current instances before any are replaced, so a module missing from this
            // package keeps a reset version rather than the one from an earlier package.
            VersionCP.Reset();
            VersionAUX.Reset();
            VersionExtModule.Reset();
            VersionKM.Reset();

            // Example: the entry imt_fw_uspd_master_v1.4.12.a3f9.bin.enc gives type master,
            // version 1.4.12 and hash a3f9. The .enc suffix is optional and case is ignored. The
            // pattern is not anchored, so it can also match inside a longer entry name.
            var regex = new Regex(@"imt_fw_uspd_(?<type>master|slave|extension)_v(?<major>\d+)\.(?<minor>\d+)\.(?<patch>\d+)\.(?<hash>[A-Fa-f0-9]+)\.bin(?:\.enc)?", RegexOptions.IgnoreCase);
            foreach (string file in files)
            {
                Match match = regex.Match(file);
                if (match.Success)
                {
                    string type = match.Groups["type"].Value.ToLower();

                    // A number too large for uint fails TryParse, and that entry is skipped.
                    if (uint.TryParse(match.Groups["major"].Value, out uint major) &&
                        uint.TryParse(match.Groups["minor"].Value, out uint minor) &&
                        uint.TryParse(match.Groups["patch"].Value, out uint patch))
                    {
                        string hash = match.Groups["hash"].Value;

                        VersionPo version = new VersionPo(major, minor, patch, hash);

                        // If several entries have the same type, the last one wins. The pattern
                        // admits only these three types, and KM is never set here.
                        switch (type)
                        {
                            case "master":
                                VersionCP = version;
                                break;
                            case "slave":
                                VersionAUX = version;
                                break;
                            case "extension":
                                VersionExtModule = version;
                                break;
                        }
                    }

                }
            }

            // Only an entry named exactly versions.txt is read.
            if (files.Contains("versions.txt"))
            {
                using (StringReader sr = new StringReader(CpioReader.ExtractFileContent(filePath, "versions.txt")))
                {
                    string line = "";
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line.StartsWith("uspdapp ")) {
                            // Example: the line "uspdapp 2.0.7.beef" splits into four parts and
                            // gives VersionKM 2.0.7 with hash BEEF. Any other number of parts is
                            // ignored, and a later matching line overrides an earlier one.
                            string[] version = line.Substring("uspdapp ".Length).Split('.');

                            if (version.Length == 4 &&
                                uint.TryParse(version[0], out uint major) &&
                                uint.TryParse(version[1], out uint minor) &&
                                uint.TryParse(version[2], out uint patch))
                            {
                                string hash = version[3].ToUpperInvariant();

                                VersionKM = new VersionPo(major, minor, patch, hash);
                            }
                        }
                    }
                }
            }
        }

        public string GetLatestFirmwarePath() {
            try
            {
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Firmware");
                if (!Directory.Exists(folder))
                {
                    return null;
                }

                // Versions are compared as System.Version, so uspd_2.10.0.swu beats
                // uspd_2.9.5-rc.swu even though it sorts lower as text. A dash suffix without dots
                // is allowed and plays no part in the ordering. Names that do not match are
                // dropped.
                return (from x in Directory.GetFiles(folder, "*.swu").Select(path => new { path, Match = Regex.Match(Path.GetFileName(path), @"uspd_(\d+)\.(\d+)\.(\d+)(?:-[^.]*)?\.swu", RegexOptions.IgnoreCase) })
                        where x.Match.Success
                        let version = new System.Version(int.Parse(x.Match.Groups[1].Value), int.Parse(x.Match.Groups[2].Value), int.Parse(x.Match.Groups[3].Value))
                        select new { x.path, version }
                    into x orderby x.version descending
                        select x).FirstOrDefault()?.path;
            }
            catch (Exception)
            {
                // Any failure, such as a number too large for int.Parse, gives null, the same
                // result as having no package.
                return null;
            }
        }
    }
}
