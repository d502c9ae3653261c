/*
 * Builds an NLog configuration from the app settings and installs it globally. Apply resolves the
 * log folder, creates it and its archive subfolder, and then either routes every level to a
 * rolling file plus the console or discards all output. Bind applies the settings once and applies
 * them again whenever the logging switch or the folder changes. Each Apply replaces
 * LogManager.Configuration completely.
 */
using ELRITOR.Dialogs;

using NLog.Config;
using NLog.Targets;

using System;
using System.IO;

namespace ELRITOR.Helpers
{
    internal class NLogConfigurator
    {
        public static void Apply(SettingsAppModel settings)
        {
            // This default folder, under the user's Personal folder, is used only when
            // PathDirectory is null, empty or whitespace.
            var logDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                "PRIRONOR",
                "ELRITOR",
                "Logs");

            var directory = string.IsNullOrWhiteSpace(settings.PathDirectory)
                ? logDir
                : settings.PathDirectory;

            var archiveDir = Path.Combine(directory, "archive");

            // Both folders are created even when logging is off. CreateDirectory does nothing if a
            // folder already exists, but an invalid or inaccessible PathDirectory throws here.
            Directory.CreateDirectory(directory);
            Directory.CreateDirectory(archiveDir);

            var config = new LoggingConfiguration();

            if (settings.IsLoggingOn)
            {
                // Archives are numbered through the {#} placeholder inside the archive folder.
                // KeepFileOpen holds the file handle between writes, with concurrent writes from
                // other processes turned off.
                var file = new FileTarget("file")
                {
                    FileName = Path.Combine(directory, "elritor.log"),

                    Layout = "${longdate} | ${uppercase:${level}} | ${message}",

                    ArchiveFileName = Path.Combine(archiveDir, "elritor.{#}.log"),
                    ArchiveEvery = FileArchivePeriod.Day,
                    ArchiveAboveSize = 10 * 1024 * 1024,  // 10 MB
                    MaxArchiveFiles = 14,                  // хранить 14 архивов
                    MaxArchiveDays = 30,                  // и не старше 30 дней
                    ArchiveOldFileOnStartup = false,                 // не архивировать лог при старте
                    EnableFileDelete = true,                  // разрешить удаление старых файлов

                    KeepFileOpen = true,
                    ConcurrentWrites = false,
                    CreateDirs = true
                };

                var console = new ConsoleTarget("logconsole")
                {
                    Layout = "${longdate} | ${uppercase:${level}} | ${message}"
                };

                config.AddTarget(file);
                config.AddTarget(console);

                config.AddRule(NLog.LogLevel.Trace, NLog.LogLevel.Fatal, console, "*");
                config.AddRule(NLog.LogLevel.Trace, NLog.LogLevel.Fatal, file, "*");
            }
            else
            {
                // Loggers keep working but write to a NullTarget, so nothing is stored or printed.
                config.AddRuleForAllLevels(new NullTarget("null"), "*");
            }

            NLog.LogManager.Configuration = config;
            // Pushes the new configuration to loggers that were created before this call.
            NLog.LogManager.ReconfigExistingLoggers();
        }

        public static void Bind(SettingsAppModel settings)
        {
            Apply(settings);

            // Only these two properties trigger a rebuild; changes to any other setting are
            // ignored.
            settings.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(settings.IsLoggingOn) ||
                    e.PropertyName == nameof(settings.PathDirectory))
                {
                    Apply(settings);
                }
            };
        }
    }
}
