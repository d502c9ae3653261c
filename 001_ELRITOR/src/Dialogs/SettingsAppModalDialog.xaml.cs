/*
 * Edits the logging settings in a modal window. Save stores the logging flag and the log directory
 * in the registry through HelperRegedit, applies them to NLog through NLogConfigurator, and closes
 * with true. Close closes with false.
 */
using ELRITOR.Helpers;
using Helpers;
using System.Windows;

namespace ELRITOR.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для SettingsAppModalDialog.xaml
    /// </summary>
    public partial class SettingsAppModalDialog : System.Windows.Window
    {
        public SettingsAppModel SettingsAppModel { get; set; } = new SettingsAppModel();
		public SettingsAppModalDialog()
        {
            InitializeComponent();
        }

        public static bool ShowSettingsAppModalDialog()
        {
            var dialog = new SettingsAppModalDialog() { Owner = Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            var res = dialog.ShowDialog();
            // Closing the window any other way gives null, which is reported as false, the same as
            // Close.
            return res.GetValueOrDefault();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            HelperRegedit.SetRegistryKey(SettingsAppModel.IsLoggingOn, "IsLoggingOn");
            HelperRegedit.SetRegistryString("PathDirectoryLogs", SettingsAppModel.PathDirectory);
            // The registry is written first, so the stored values are in place even if applying
            // them to NLog throws.
            NLogConfigurator.Apply(SettingsAppModel);
            this.DialogResult = true;
        }
		/// <summary>
		/// The folder picker opens at the current PathDirectory, and its caption depends on
		/// App.UseTestTheme. Cancelling leaves the path unchanged.
		/// </summary>
		private void ChooseDirectoryClick(object sender, RoutedEventArgs e)
		{
            using (System.Windows.Forms.FolderBrowserDialog browserDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (App.UseTestTheme)
                {
                    browserDialog.Description = "Выберите папку для логирования конфигуратора i-Link";
                }
                else
                {
                    browserDialog.Description = "Выберите папку для логирования конфигуратора Elritor";
                }
                browserDialog.SelectedPath = SettingsAppModel.PathDirectory;
                if (browserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SettingsAppModel.PathDirectory = browserDialog.SelectedPath;
                }
            }
        }
	}
}
