/*
 * Holds the logging settings, an on/off flag and a log folder, and loads them from the registry
 * through HelperRegedit when constructed, with change notification for bindings.
 */
using ELRITOR.Helpers;
using ELRITOR.Model;
using System;
using System.IO;

namespace ELRITOR.Dialogs
{
    public class SettingsAppModel : Notifier
    {
        private bool isLoggingOn = true;
        /// <summary>
        /// The default folder sits under the user's Personal folder; UpdateSettings replaces it
        /// with the registry value.
        /// </summary>
        private string pathDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PRIRONOR", "ELRITOR", "Logs");

        public bool IsLoggingOn
        {
            get
            {
                return isLoggingOn;
            }
            set
            {
                isLoggingOn = value;
                NotifyPropertyChanged("IsLoggingOn");
            }
        }

        public string PathDirectory
        {
            get
            {
                return pathDirectory;
            }
            set
            {
                pathDirectory = value;
                NotifyPropertyChanged(nameof(PathDirectory));
            }
        }

        public void UpdateSettings()
        {
            IsLoggingOn = ELRITOR.Helpers.HelperRegedit.GetRegistryKey("IsLoggingOn");
            PathDirectory = ELRITOR.Helpers.HelperRegedit.GetRegistryString("PathDirectoryLogs");
            // A missing or empty folder value is taken to mean that no settings have been stored,
            // so logging is switched on and both defaults are written back to the registry,
            // overriding the flag that was just read.
            if (string.IsNullOrEmpty(PathDirectory))
            {
                IsLoggingOn = true;
                PathDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PRIRONOR", "ELRITOR", "Logs");
                HelperRegedit.SetRegistryString("PathDirectoryLogs", PathDirectory);
                HelperRegedit.SetRegistryKey(IsLoggingOn, "IsLoggingOn");
            }
        }

        public SettingsAppModel()
        {
            UpdateSettings();
        }
    }
}
