/*
 * Lets the user pick an install folder with the Windows Forms folder browser and exposes the
 * choice as a bindable SelectedPath dependency property.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;


namespace install.Views.Controls
{
    /// <summary>
    /// Interaction logic for OpenFolder.xaml
    /// </summary>
    public partial class OpenFolder
    {

        public string SelectedPath
        {
            get => (string) GetValue(SelectedPathProperty);
            set => SetValue(SelectedPathProperty, value);
        }

        public static readonly DependencyProperty SelectedPathProperty = DependencyProperty.Register(
            nameof(SelectedPath),
            typeof(string),
            typeof(OpenFolder),
            new PropertyMetadata(null)
        );

        public OpenFolder()
        {
            InitializeComponent();
        }

        private void SelectInstallDir(object sender, RoutedEventArgs e)
        {
            SelectDirToInstall();
        }
        

        private void SelectDirToInstall()
        {
            // The current path is created first so the browser can open on it.
            if (!Directory.Exists(SelectedPath))
            {
                Directory.CreateDirectory(SelectedPath);
            }

            using var fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.SelectedPath = SelectedPath;
            // Cancelling or closing the browser keeps the previous path; only OK writes the choice
            // back, which also updates any binding.
            if (fbd.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
            SelectedPath = fbd.SelectedPath;
        }
        
    }
}
