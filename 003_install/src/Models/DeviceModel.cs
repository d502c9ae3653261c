/*
 * Holds the one installer state that the wizard pages share, and performs the installation itself.
 * The constructor picks names, texts and the default folder from the device type. The install
 * action runs the install steps and a simulated progress counter as two parallel tasks, waits for
 * both, and marks completion only when no step failed. Installing writes each bundled setup
 * resource into the target folder, runs it and deletes it, then creates shortcuts and writes the
 * uninstall and install-path registry entries. Progress, completion and error are change-notifying
 * properties that views bind to and that the close button reads.
 */
using install.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Policy;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using IWshRuntimeLibrary;
using File = System.IO.File;

namespace install.Models
{
    /// <summary>
    /// The constructor is private, so views reach the object only through GetInstans and never
    /// construct their own.
    /// </summary>
    internal class DeviceModel : ViewModel
    {
        #region Свойства для реализации MVVM шаблона
                
        /// <summary>
        /// Created on the first GetInstans call and kept for the life of the process.
        /// </summary>
        private static DeviceModel deviceModel;

        private int installProgress;
        private bool installationCompleted;
        private bool installationError;
        private bool isDebug;

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call,
        /// so a setting changed on one page is seen by all the others.
        /// </summary>
        public static DeviceModel GetInstans()
        {
            if (deviceModel == null)
                deviceModel = new DeviceModel();
           
            return deviceModel;
        }
        #endregion //Свойства для реализации MVVM шаблона
        /// <summary>
        /// Метод установки программы
        /// </summary>
        public Action InstallProgrammAction => CreateTaskForInstallProgramm;

        /// <summary>
        /// Путь установки в зависимости от выбранного устройства
        /// </summary>
        public string InstallPath { get; set; } = $"C:\\Program Files (x86)\\PRIRONOR";

        /// <summary>
        /// Свойство для определения рабочего стола
        /// </summary>
        public bool DesktopShortcut { get; set; } = true;

        /// <summary>
        /// Свойство для определения меню пуск
        /// </summary>
        public bool StartMenuShortcut { get; set; } = true;

        /// <summary>
        /// приватный конструктор класса DeviceModel, который определяет новый экземпляр класса
        /// </summary>
        private DeviceModel() 
        {
            // DeviceType always returns the same enum value, so only one case ever runs. Each case
            // sets the display name, the folder name and the texts, and sets InstallPath to the
            // base folder joined with the folder name, for example the base folder plus "Elritor".
            switch (DeviceType)
            {
                case DeviceType.Melissa:
                    ApplicationName = "Melissa";
                    ApplicationFolder = "Melissa";
                    WelcomeText = "Добро пожаловать в Мелисса!";
                    DeviceDescriptionText = "Предотвращение аварий, контактное\u00A0измерение температуры.";
                    InstallPath = Path.Combine(BaseInstallPath, ApplicationFolder);
                    break;

                case DeviceType.Kiwi:
                    ApplicationName = "KIWI";
                    ApplicationFolder = "KIWI";
                    WelcomeText = "Добро пожаловать в KIWI!";
                    DeviceDescriptionText = "Эталон удобства настройки релейной\u00A0защиты.";
                    InstallPath = Path.Combine(BaseInstallPath, ApplicationFolder);
                    break;

                case DeviceType.Repey:
                    ApplicationName = "Repey";
                    ApplicationFolder = "Repey";
                    WelcomeText = "Добро пожаловать в Репей!";
                    DeviceDescriptionText = "Репей — цепляй на аккумуляторы и все будет окей.";
                    InstallPath = Path.Combine(BaseInstallPath, ApplicationFolder);
                    break;

                case DeviceType.Kaktus:
                    ApplicationName = "Kaktus";
                    ApplicationFolder = "Kaktus";
                    WelcomeText = "Добро пожаловать в Кактус!";
                    DeviceDescriptionText = "Тепловизионное реле защиты.";
                    InstallPath = Path.Combine(BaseInstallPath, ApplicationFolder);
                    break;

                case DeviceType.Iris:
                    ApplicationName = "IRIS";
                    ApplicationFolder = "IRIS";
                    WelcomeText = "Добро пожаловать в Ирис!";
                    DeviceDescriptionText = "Больше, чем простой измерительный\u00A0прибор.";
                    InstallPath = Path.Combine(BaseInstallPath, ApplicationFolder);
                    break;

                case DeviceType.Elritor:
                    ApplicationName = "Elritor";
                    ApplicationFolder = "Elritor";
                    WelcomeText = "Добро пожаловать в Elritor!";
                    DeviceDescriptionText = "3 в 1: УСПД, ПЛК, конвертер протоколов.";
                    InstallPath = Path.Combine(BaseInstallPath, ApplicationFolder);
                    break;

                case DeviceType.KiwiViewer:
                    ApplicationName = "KIWI-Viewer";
                    ApplicationFolder = "KIWI-Viewer";
                    WelcomeText = "Добро пожаловать в KIWI-Viewer!";
                    DeviceDescriptionText = "Осциллограмма - это просто.";
                    InstallPath = Path.Combine(BaseInstallPath, ApplicationFolder);
                    break;

                case DeviceType.KiwiMonitor:
                    ApplicationName = "KIWI-Monitor";
                    ApplicationFolder = "KIWI-Monitor";
                    WelcomeText = "Добро пожаловать в KIWI-Monitor!";
                    DeviceDescriptionText = "Все данные в ваших руках.";
                    InstallPath = Path.Combine(BaseInstallPath, ApplicationFolder);
                    break;

                case DeviceType.Kiwi61850:
                    ApplicationName = "KIWI-61850";
                    ApplicationFolder = "KIWI-61850";
                    WelcomeText = "Добро пожаловать в KIWI-61850!";
                    DeviceDescriptionText = "Простая конфигурация сложных систем.";
                    InstallPath = Path.Combine(BaseInstallPath, ApplicationFolder);
                    break;
            }
        }

        /// <summary>
        /// Base folder under Program Files (x86). InstallPath's initializer holds this same value
        /// until the constructor body appends the device folder to it.
        /// </summary>
        private const string BaseInstallPath = "C:\\Program Files (x86)\\PRIRONOR";
        /// <summary>
        /// HKLM key that lists programs for removal; ApplicationName is appended as the subkey.
        /// </summary>
        private static readonly string RegistryUninstallPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        /// <summary>
        /// HKCU key where the chosen install folder is recorded for each application name.
        /// </summary>
        private static readonly string RegistryAppPath = @"SOFTWARE\PRIRONOR\";

        /// <summary>
        /// Fixed device type. The constructor, the shortcut choices and FinalView all branch on it.
        /// </summary>
        public DeviceType DeviceType => DeviceType.Elritor;
        public string WelcomeText { get; private set; }
        public string DeviceDescriptionText { get; private set; }
        public string ApplicationName { get; private set; }
        public string ApplicationFolder { get; private set; }
        /// <summary>
        /// Percentage from 0 to 100, raised through Set so bound views update. IncrementProgress
        /// writes it from a worker task, and CreateTaskForInstallProgramm sets 100 at the end.
        /// </summary>
        public int InstallProgress
        {
            get => installProgress;
            set => Set(ref installProgress, value);
        }
        /// <summary>
        /// Set only after both tasks finish without an error flag; CloseWindow reads it to close
        /// without asking.
        /// </summary>
        public bool InstallationCompleted
        {
            get => installationCompleted;
            set => Set(ref installationCompleted, value);
        }
        /// <summary>
        /// Set by InstallProgramm when a setup step exits with a nonzero code or any step throws.
        /// It also stops IncrementProgress early and keeps completion from being set.
        /// </summary>
        public bool InstallationError
        {
            get => installationError;
            set => Set(ref installationError, value);
        }

        public bool IsDebug
        {
            get => isDebug;
            set => Set(ref isDebug, value);
        }
        #region методы 
        /// <summary>
        /// метод создания задачи на выполнение процесса установки
        /// </summary>
        private void CreateTaskForInstallProgramm()
        {
            // Cleared first so that a failure from an earlier run neither blocks completion nor
            // stops the new progress loop at once.
            InstallationError = false;

            List<Task> taskList = new List<Task>();
            try
            {

                // The install work and the counter run in parallel. The counter only simulates
                // progress and is not tied to the install steps.
                Task installTask = Task.Factory.StartNew(() => { InstallProgramm(); });
                taskList.Add(installTask);

                Task progressTask = Task.Factory.StartNew(() => { IncrementProgress(); });
                taskList.Add(progressTask);
            }
            catch (Exception ex)
            {

            }

            // Blocks the caller until both tasks end: the install has returned, and the counter
            // has reached 99 or seen the error flag.
            Task.WaitAll(taskList.ToArray());

            // Only a clean run jumps the bar to 100 and sets InstallationCompleted; on error the
            // bar stays wherever the counter stopped.
            if (InstallationError != true)
            {
                InstallProgress = 100;
                InstallationCompleted = true;
            }
        }
        /// <summary>
        /// метод установки программы
        /// </summary>
        private void InstallProgramm()
        {
            try
            {
                // Appends the device folder when the chosen path does not already end with it. A
                // picked folder such as D:\Tools becomes D:\Tools\<folder>, while the default path
                // is left unchanged, so the folder is never added twice.
                if (Path.GetFileName(InstallPath) != ApplicationFolder)
                    InstallPath = Path.Combine(InstallPath, ApplicationFolder);

                if (!Directory.Exists(InstallPath))
                    Directory.CreateDirectory(InstallPath);

                // The three setup resources run strictly in order, each only after the previous
                // one exited with code 0. The first nonzero exit sets the error flag and skips the
                // shortcuts and registry entries.
                if (ExecuteProcess($"install.Resources.Application.Pre-setup.bat") != 0)
                {
                    InstallationError = true;
                    return;
                }

                if (ExecuteProcess($"install.Resources.Application.SetupApp.exe") != 0)
                {
                    InstallationError = true;
                    return;
                }

                if (ExecuteProcess($"install.Resources.Application.Post-setup.bat") != 0)
                {
                    InstallationError = true;
                    return;
                }

                // The main desktop shortcut always replaces an existing one. For three device
                // types an extra shortcut to a second executable in the same folder is also made,
                // and only one of those three cases replaces an existing file.
                if (DesktopShortcut)
                {
                    CreateShortcut(ApplicationName, true);
                    if (DeviceType == DeviceType.Iris)
                        CreateShortcut("KIWI-Viewer", false);
                    else if (DeviceType == DeviceType.Kiwi)
                        CreateShortcut("KIWI-Viewer", true);
                    else if (DeviceType == DeviceType.Repey)
                        CreateShortcut("KIWI-Viewer", false);
                }

                // Start-menu shortcuts have no overwrite choice, and the same three device types
                // get the extra shortcut.
                if (StartMenuShortcut)
                {
                    CreateStartMenuShortcut(ApplicationName);

                    if (DeviceType == DeviceType.Iris)
                        CreateStartMenuShortcut("KIWI-Viewer");
                    else if (DeviceType == DeviceType.Kiwi)
                        CreateStartMenuShortcut("KIWI-Viewer");
                    else if (DeviceType == DeviceType.Repey)
                        CreateStartMenuShortcut("KIWI-Viewer");
                }

                // Registry entries come last, after the setup steps have put the main executable
                // in place, because AddRegistryUninstallPath reads that file's version resource.
                AddRegistryUninstallPath();
                AddRegistryAppPath();
            }
            catch (Exception ex)
            {
                InstallationError = true;
            }
        }        
        /// <summary>
        /// метод инкремента прогресса
        /// </summary>
        private void IncrementProgress()
        {
            // Climbs in bursts of 5 to 9 percent, each percent taking 1000/3 to 1000/6 ms (333 to
            // 166 ms). It never passes 99, so only CreateTaskForInstallProgramm can show 100.
            Random random = new Random();

            InstallProgress = 0;
            while (InstallProgress < 99)
            {
                int randomNumber = random.Next(5, 10);
                // Clamps the last burst: at 95 a draw of 8 becomes 4, so the count stops at 99.
                if (InstallProgress + randomNumber > 99)
                    randomNumber = 99 - InstallProgress;
                int randomTime = random.Next(3, 7);
                for (int i = 0; i < randomNumber; i++)
                {
                    if (InstallProgress < 99)
                        InstallProgress++;
                    else
                        return;
                    Thread.Sleep(1000 / randomTime);
                    // Checked after every step so that a failed install stops the bar within one
                    // sleep.
                    if (InstallationError)
                        return;
                }
            }

        }
        /// <summary>
        /// метод создания процесса
        /// </summary>
        /// <param name="resourceName"></param>
        /// <returns></returns>
        private int ExecuteProcess(string resourceName)
        {
            // Copies the embedded resource named by resourceName into the install folder, runs it
            // there, waits for it, deletes the copy and returns the process exit code.
            var assembly = Assembly.GetExecutingAssembly();
            // The file is named after the full resource name, e.g.
            // install.Resources.Application.SetupApp.exe, so it keeps the extension it needs to
            // run.
            var fullFileName = Path.Combine(InstallPath, resourceName);

            using (var fileStream = assembly.GetManifestResourceStream(resourceName))
            using (var file = File.Create(fullFileName))
                fileStream.CopyTo(file);

            // UseShellExecute, the .NET Framework default, starts the .bat resources through
            // their shell file association just as the .exe.
            var process = Process.Start(new ProcessStartInfo()
            {
                FileName = fullFileName,
                WorkingDirectory = InstallPath,
                UseShellExecute = true,
            });
            // Waiting is required because the exit code is read and the file is deleted right
            // after.
            process.WaitForExit();

            // Reached only after a normal exit; an exception from starting or waiting leaves the
            // copy in the folder.
            File.Delete(fullFileName);

            return process.ExitCode;
        }
        /// <summary>
        /// метод создания ярлыка
        /// </summary>
        /// <param name="applicationName"></param>
        /// <param name="overwrite"></param>
        /// <param name="shortcutName"></param>
        private void CreateShortcut(string applicationName, bool overwrite, string shortcutName = null)
        {
            // shortcutName defaults to applicationName, so the .lnk and the target share a name:
            // <name>.lnk points to InstallPath\<name>.exe.
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            if (string.IsNullOrEmpty(shortcutName))
                shortcutName = applicationName;
            string ShortcutPath = Path.Combine(desktopPath, shortcutName) + ".lnk";

            // With overwrite false an existing shortcut is kept. The non-short-circuit & evaluates
            // both sides but gives the same result as &&.
            if (File.Exists(ShortcutPath) & !overwrite)
                return;

            string applicationFullPath = Path.Combine(InstallPath, applicationName) + ".exe";
            // No shortcut is written when the target executable is missing, so an extra shortcut
            // for a program not present in the folder is skipped without error.
            if (File.Exists(applicationFullPath))
            {
                var WshShell = new WshShell();
                // WshShell.CreateShortcut opens or creates the .lnk in memory; nothing reaches
                // disk until Save.
                var shortcut = (IWshShortcut)WshShell.CreateShortcut(ShortcutPath);
                shortcut.TargetPath = applicationFullPath;
                shortcut.Description = DeviceDescriptionText;
                shortcut.IconLocation = applicationFullPath;
                shortcut.WorkingDirectory = InstallPath;
                shortcut.Save();
            }
        }
        /// <summary>
        /// метод создания ярлыка в меню пуск
        /// </summary>
        /// <param name="applicationName"></param>
        /// <param name="shortcutName"></param>
        private void CreateStartMenuShortcut(string applicationName, string shortcutName = null)
        {
            // Shortcuts go into a vendor subfolder of the user's Start-menu Programs, under
            // ApplicationFolder, which is created on demand. The extra shortcut uses the same
            // folder because ApplicationFolder is used for every call.
            string startMenuPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs\\PRIRONOR", ApplicationFolder);

            if (!Directory.Exists(startMenuPath))
                Directory.CreateDirectory(startMenuPath);

            if (string.IsNullOrEmpty(shortcutName))
                shortcutName = applicationName;

            // Unlike the desktop variant, this replaces any existing shortcut whenever the target
            // executable exists.
            startMenuPath = Path.Combine(startMenuPath, shortcutName) + ".lnk";
            string applicationFullPath = Path.Combine(InstallPath, applicationName) + ".exe";
            if (File.Exists(applicationFullPath))
            {
                var WshShell = new WshShell();
                var shortcut = (IWshShortcut)WshShell.CreateShortcut(startMenuPath);
                shortcut.TargetPath = applicationFullPath;
                shortcut.Description = DeviceDescriptionText;
                shortcut.IconLocation = applicationFullPath;
                shortcut.WorkingDirectory = InstallPath;
                shortcut.Save();
            }

        }
        /// <summary>
        /// метод записи пут в деинсталляции в реестр
        /// </summary>
        private void AddRegistryUninstallPath()
        {
            // GetVersionInfo needs this executable to exist. If it is missing, the exception ends
            // the install through InstallProgramm's catch before any key is written.
            string exePath = Path.Combine(InstallPath, ApplicationName) + ".exe";
            string displayName = ApplicationName;
            string publisherName = "Пример Приборостроение";
            // Points the uninstall entry at uninstall.exe in the install folder, the same file
            // that CloseWindow runs when the install is cancelled.
            string uninstallString = Path.Combine(InstallPath, "uninstall.exe");
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(exePath);

            string fileVersion = fileVersionInfo.FileVersion;
            string productVersion = fileVersionInfo.ProductVersion;


            string regPath = Path.Combine(RegistryUninstallPath, ApplicationName);
            // Writing under HKLM needs administrator rights. CreateSubKey opens the key if it
            // already exists, so a reinstall overwrites the values.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(regPath))
            {
                key.SetValue("DisplayIcon",       exePath);
                key.SetValue("DisplayName",       displayName);
                key.SetValue("Publisher",         publisherName);
                key.SetValue("UninstallString",   uninstallString);
                // The main executable's ProductVersion becomes the version shown in the
                // installed-programs list.
                key.SetValue("DisplayVersion",    productVersion);
            }
        }

        /// <summary>
        ///метод записывает путь установки в реестр HKCU
        /// </summary>
        private void AddRegistryAppPath()
        {
            // Stored under HKCU, so the folder is recorded only for the user who runs the
            // installer.
            string regPath = Path.Combine(RegistryAppPath, ApplicationName);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(regPath))
            {
                key.SetValue("InstallPath", InstallPath);
            }
        }
        #endregion метода     
    }
}
