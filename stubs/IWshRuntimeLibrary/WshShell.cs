/*
 * Stand-in for the Windows Script Host object model interop (IWshRuntimeLibrary), of which the
 * installer uses WshShell.CreateShortcut and IWshShortcut's TargetPath, Description, IconLocation,
 * WorkingDirectory and Save. It writes the .lnk file itself through the Windows shell's ShellLink
 * object (IShellLinkW, saved through IPersistFile), so it runs on Windows only.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        /// <summary>
        /// A shortcut to be written at pathLink; nothing reaches the disk until Save, which keeps
        /// what an existing file there holds and is not set here.
        /// </summary>
        public IWshShortcut CreateShortcut(string pathLink) => new WshShortcut(pathLink);
    }

    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Description { get; set; }
        /// <summary>"file" or "file,index", as in the shell's icon references.</summary>
        string IconLocation { get; set; }
        string WorkingDirectory { get; set; }
        void Save();
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string fullName;

        public WshShortcut(string fullName)
        {
            this.fullName = fullName;
        }

        public string TargetPath { get; set; } = "";
        public string Description { get; set; } = "";
        public string IconLocation { get; set; } = "";
        public string WorkingDirectory { get; set; } = "";

        public void Save()
        {
            var link = (IShellLinkW)new ShellLink();
            try
            {
                var file = (IPersistFile)link;
                if (File.Exists(fullName))
                    file.Load(fullName, 0);

                link.SetPath(TargetPath);
                link.SetDescription(Description);
                link.SetWorkingDirectory(WorkingDirectory);
                string iconPath = IconLocation;
                int iconIndex = 0;
                int comma = iconPath.LastIndexOf(',');
                if (comma >= 0 && int.TryParse(iconPath.Substring(comma + 1), out iconIndex))
                    iconPath = iconPath.Substring(0, comma);
                link.SetIconLocation(iconPath, iconIndex);
                file.Save(fullName, true);
            }
            finally
            {
                Marshal.ReleaseComObject(link);
            }
        }
    }

    [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
    internal class ShellLink
    {
    }

    /// <summary>
    /// The shell's IShellLinkW, its methods in vtable order. Those never called here are declared
    /// without their arguments, only to hold their slots.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214F9-0000-0000-C000-000000000046")]
    internal interface IShellLinkW
    {
        void GetPath();
        void GetIDList();
        void SetIDList();
        void GetDescription();
        void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string name);
        void GetWorkingDirectory();
        void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string dir);
        void GetArguments();
        void SetArguments();
        void GetHotkey();
        void SetHotkey();
        void GetShowCmd();
        void SetShowCmd();
        void GetIconLocation();
        void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string iconPath, int iconIndex);
        void SetRelativePath();
        void Resolve();
        void SetPath([MarshalAs(UnmanagedType.LPWStr)] string file);
    }
}
