/*
 * Shows a modal message box over the main window, blurs that window while the box is open, and
 * reports whether the user chose abort. Callers use the static ShowDialogWindow, which sets the
 * owner, applies the blur, passes the text through the private ShowDialog overload and clears the
 * blur once the dialog closes.
 */
using System.Windows;

using System.Windows.Media.Effects;
using System.Windows.Controls;


namespace install.Views.Windows
{
    /// <summary>
    /// Interaction logic for ModalDialog.xaml
    /// </summary>
    public partial class ModalDialog : Window
    {

        public ModalDialog()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Hides the base ShowDialog so the message text is set before the window blocks.
        /// </summary>
        private new bool? ShowDialog(string msg)
        {
            TextMessage.Text = msg;
            return base.ShowDialog();
        }


        public static bool ShowDialogWindow(string msg)
        {
            var dialog = new ModalDialog {Owner = Application.Current.MainWindow};
            ApplyBlurEffect(Application.Current.MainWindow);
            var result = dialog.ShowDialog(msg);
            RemoveBlurEffect(Application.Current.MainWindow);
            // Abort yields true; close, cancel or shutting the window any other way yields false
            // or null, and both are read as false.
            return result ?? false;
        }
        

        private void CloseBtnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        

        private void AbortBtnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
        

        private void CancelBtnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        

        // Метод для применения эффекта размытия к окну
        private static void ApplyBlurEffect(Window window)
        {
            var blurEffect = new BlurEffect
            {
                Radius = 10
            };
            window.Effect = blurEffect; // Применяем эффект ко всему окну
        }
        

        // Метод для удаления эффекта размытия с окна
        private static void RemoveBlurEffect(Window window)
        {
            window.Effect = null; // Убираем эффект с окна
        }

    }
}
