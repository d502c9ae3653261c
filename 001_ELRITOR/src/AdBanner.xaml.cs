/*
 * Code-behind for a promotional window: three buttons open external pages in the system's default
 * handler, and the exit button can first record in the current user's registry that the banner
 * should not be shown again.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using Microsoft.Win32;
using ELRITOR.Dialogs;
using System.ComponentModel.Design;

namespace ELRITOR
{
    /// <summary>
    /// Логика взаимодействия для AdBanner.xaml
    /// </summary>
    public partial class AdBanner : Window
    {
        public AdBanner()
        {InitializeComponent();}

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so comparing with true treats both unchecked and
            // indeterminate as keep showing.
            if (CheckShow.IsChecked == true)
            {
                SetSettingsShowBanner();
            }
            Close();
        }
        /// <summary>
        /// Opens the subkey under the current user's hive, creating it if needed, and stores the
        /// day of the choice as text plus a DWORD flag set to 1. A registry failure is only written
        /// to the console, so the window still closes.
        /// </summary>
        private void SetSettingsShowBanner()
        {
            try
            {

                // Указываем желаемый раздел реестра
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey("PRIRONOR\\ELRITOR"))
                {
                    if (key != null)
                    {
                        // Записываем короткую дату
                        string currentDate = DateTime.Now.ToString("yyyy-MM-dd");
                        key.SetValue("LastBannerDate", currentDate, RegistryValueKind.String);
                        key.SetValue("AdBannerNeverShow", 1, RegistryValueKind.DWord);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Ошибка при записи в реестр: {ex.Message}");
            }
        }
        private void ShowVideo_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl("https://video.example/product-video");
        }
        private void ShowTechnicalDocumentation_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl("https://www.vendor.example/docs/manual.pdf");
        }
        private void ShowSiteMT_Click(object sender, RoutedEventArgs e)
        {
            OpenUrl("https://vendor.example/iris-din/?utm_source=yandex&utm_medium=cpc&utm_campaign=elritor_po&utm_content=iris_din&utm_term=perehod");
        }
        private void OpenUrl(string url)
        {
            try
            {
                // UseShellExecute must be true so the URL goes to the shell and opens in its
                // default handler; with it false, the URL would be treated as the path of a
                // program to run.
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                Dialogs.ErrorModalDialog.ShowErrorMessage($"Не удалось открыть ссылку: {ex.Message}");
            }
        }
    }
}
