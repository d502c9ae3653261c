/*
 * Model view for the start page that shows the program version and handles self-update.
 * Construction reads the informational version and runs CheckForUpdate on a pool thread, which
 * compares the dotted number fetched from the server with the local one and raises
 * IsNewVersionAvailable on the UI thread. UpdateProggramCommand runs UpdateProgramm, which
 * downloads the installer into the Downloads folder under a progress dialog; StartSetupNewVersion
 * then launches it and shuts the application down. Both network steps return early when
 * UseTestTheme is set.
 */
using ELRITOR.Command;
using ELRITOR.Dialogs;
using ELRITOR.Model;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace ELRITOR
{
    public class MainPageModelView : Notifier
    {
        /// <summary>
        /// Win32 call that returns 0 on success and writes out the folder path for the given
        /// known-folder id.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out string pszPath);

        private readonly static Guid DownloadsFolderGuid = new Guid("374DE290-123F-4565-9164-39C4925E467B");

        /// <summary>
        /// Used only by CheckForUpdate; the download path builds its own client.
        /// </summary>
        WebClientWithTimeout client = new WebClientWithTimeout(2000);


        string version;
        bool isNewVersionAvailable = false;

        public MainPageModelView()
        {
            UpdateProggramCommand = new LambdaCommand(OnUpdateProggramCommand);

            // Stays null if the assembly has no informational version attribute.
            var versionAttr = (AssemblyInformationalVersionAttribute)Assembly.GetExecutingAssembly()
                .GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false).FirstOrDefault();

            if (versionAttr != null)
                Version = versionAttr.InformationalVersion;

            // Runs off the UI thread so the network request does not block the window; results
            // come back through the dispatcher.
            Task.Run(() =>
            {
                CheckForUpdate();
            });
        }

        public void CheckForUpdate()
        {
            if (App.UseTestTheme)
                return;

            string url = "https://vendor.example/resourses/soft/elritor/ElritorVerSetup.txt";
            try
            {   
                // Any exception here, such as a failed request or a missing Version, ends in the
                // catch below and leaves the flag false.
                var versionString = new System.IO.StreamReader(client.OpenRead(url)).ReadToEnd().Trim();

                var serverParts = versionString.Trim().Split('.');
                // Text from '(' onward is dropped, so a local "1.4.2 (beta)" compares as 1, 4, 2.
                var localParts = Version.Split('(')[0].Trim().Split('.');

                // сравнение по частям: major, minor, patch, revision...
                int maxLength = Math.Min(serverParts.Length, localParts.Length);

                // Parts are compared numerically from the left, and the first difference decides.
                // For example, server "1.4.10" against local "1.4.9" finds 10 > 9 at index 2 and
                // sets the flag. A part that is not an integer stops the check with no result.
                for (int i = 0; i < maxLength; i++)
                {

                    int localVersion, serverVersion;

                    if(!int.TryParse(serverParts[i],out serverVersion))
                        return;

                    if (!int.TryParse(localParts[i], out localVersion))
                        return;

                    if (serverVersion > localVersion)
                    {
                        // The property is bound to the UI, so it is set through the dispatcher
                        // from this worker thread.
                        System.Windows.Application.Current?.Dispatcher.BeginInvoke(new Action(() => { IsNewVersionAvailable = true; }));
                        return;
                    }
                    else if (serverVersion < localVersion)
                    {
                        return; // локально новее
                    }
                }

                // если все совпадает, но сервер длиннее — обновление нужно
                if (serverParts.Length > localParts.Length)
                    System.Windows.Application.Current?.Dispatcher.BeginInvoke(new Action(() => { IsNewVersionAvailable = true; }));
            }
            catch (Exception) { return; }
        }

        public ICommand UpdateProggramCommand { get; set; }

        private void OnUpdateProggramCommand(object p)
        {
            UpdateProgramm();
        }

        public void UpdateProgramm()
        {
            if (App.UseTestTheme)
                return;

            try
            {
                // The delegate runs the whole download and returns only after it ends; its
                // progress handler reports percent out of 100 and cancels the client once
                // checkCancel reports true.
                var result = DownloadingModalDialog.ShowProgressDialog("Подождите", "Скачивание новой версии конфигуратора", (updateProgress, checkCancel) =>
                {
                   
                    using (var client = new WebClientWithTimeout(2000))
                    {
                        client.DownloadProgressChanged += (sender, e) =>
                        {
                            updateProgress(Convert.ToUInt32(e.ProgressPercentage), 100);
                            if(checkCancel())
                                client.CancelAsync();
                        };
                        client.DownloadFileCompleted += (sender, e) =>
                        {
                            if (e.Cancelled)
                            {
                                checkCancel?.Invoke();
                            }
                            else if (e.Error != null)
                            {
                                System.Windows.Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    ErrorModalDialog.ShowErrorMessage(e.Error.Message);
                                }));
                            }
                        };
                        // Blocking here keeps the delegate, and so the dialog, running until the
                        // download task finishes.
                        StartDownloadProgramm(client).Wait();
                    }
                    return 0;
                });


                // Only a successful dialog result launches the installer; any other result shows
                // the dialog's error text.
                if (result.Error == ProgressWindowErrorCode.Success)
                {
                    StartSetupNewVersion();
                }
                else
                {
                    ErrorModalDialog.ShowErrorMessage("Произошла ошибка:" + result.ErrorStr);
                }
            }
            catch (Exception) { return; }
        }

        private static string GetDownloadsFolder()
        {
            // If the known-folder lookup fails, the Downloads folder under the user profile is
            // used instead.
            if (SHGetKnownFolderPath(DownloadsFolderGuid, 0, IntPtr.Zero, out string folderPath) == 0)
            {
                return folderPath;
            }

            // Fallback, если что-то пошло не так
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        }

        public async Task StartDownloadProgramm(WebClient client)
        {
            string url = "https://vendor.example/resourses/soft/elritor/ElritorSetup.exe";
            // StartSetupNewVersion rebuilds this same path to find the installer, so the two must
            // stay in step.
            var outputPath = Path.Combine(GetDownloadsFolder(), "ElritorSetup.exe");
            {
                await client.DownloadFileTaskAsync(new Uri(url), outputPath);
            }
        }

        public void StartSetupNewVersion()
        {
            // The notice is queued on the dispatcher; the installer is then started, a launch
            // failure is ignored, and Shutdown is requested.
            System.Windows.Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                ErrorModalDialog.ShowErrorMessage("Конфигуратор будет закрыт для установки новой версии");
            }));
            var outputPath = Path.Combine(GetDownloadsFolder(), "ElritorSetup.exe");
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(outputPath) { UseShellExecute = true });
            }
            catch { }
            System.Windows.Application.Current?.Shutdown();
        }

        public string Version
        {
            get { return version; }
            set
            {
                version = value;
                NotifyPropertyChanged("Version");
            }
        }

        public bool IsNewVersionAvailable
        {
            get { return isNewVersionAvailable; }
            set
            {
                isNewVersionAvailable = value;
                NotifyPropertyChanged("IsNewVersionAvailable");
            }
        }
    }
}
