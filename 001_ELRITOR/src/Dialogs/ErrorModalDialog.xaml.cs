/*
 * Shows modal message boxes owned by the main window in several forms: a plain OK message, a wider
 * auto-height message, a yes/no question, a yes/no question with a port picker, and a fixed
 * message chosen by a numeric error code. Each static helper chooses which button panel is visible
 * and then calls the string ShowDialog overload, which sets the text and blocks. The yes/no answer
 * is read afterwards from codeWindowYesNo, which only the Yes button sets to true, and the chosen
 * port from the shared ErrorDialogModelView.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELRITOR.Model.HibiscusModels;
using ELRITOR.Helpers;

namespace ELRITOR.Dialogs
{
    /// <summary>
    /// Interaction logic for ErrorModalDialog.xaml
    /// </summary>
    public partial class ErrorModalDialog : Window
    {
        public ErrorModalDialog()
        {
            InitializeComponent();
            // The modelView initializer runs before this body, so the DataContext is already the
            // instance that the port helper fills later.
            DataContext = modelView;
        }
        /// <summary>
        /// Overload that sets the text first. The inner parameterless call resolves to
        /// Window.ShowDialog, so it blocks until the window closes.
        /// </summary>
        public void ShowDialog(string message)
        {
            Message.Text = message;
            this.ShowDialog();
        }
        public static void ShowErrorMessage(string message)
        {
            // OK-only layout with the yes/no panel hidden, so OkBtn_KeyDown lets Enter or Escape
            // close the dialog.
            var dlg = new ErrorModalDialog
            {
                Owner = Application.Current.MainWindow,
                OkBtn = { Visibility = Visibility.Visible },
                YesNoBtns = { Visibility = Visibility.Hidden }
            };
            dlg.ShowDialog(message);
        }
        public static void ShowExtendedErrorMessage(string message)
        {
            // A Height of NaN lets the window size its height to the message, with a fixed width
            // of 800 for long text.
            var dlg = new ErrorModalDialog
            {
                Height = double.NaN,
                Width = 800,
                Owner = Application.Current.MainWindow,
                OkBtn = { Visibility = Visibility.Visible },
                YesNoBtns = { Visibility = Visibility.Hidden }
            };
            dlg.ShowDialog(message);
            dlg.Width = 514;
            dlg.Height = 314;
        }

        public static bool ShowYesNoMessage(string message, string yesMsg = "Да", string noMsg = "Нет")
        {
            var dlg = new ErrorModalDialog
            {
                Owner = Application.Current.MainWindow,
                OkBtn = { Visibility = Visibility.Hidden },
                YesNoBtns = { Visibility = Visibility.Visible },
                YesBtn = { Content = yesMsg },
                NoBtn = { Content = noMsg }
            };
            dlg.ShowDialog(message);
            // True only if Yes was clicked; No, closing the window or any other route leaves the
            // default false.
            return dlg.codeWindowYesNo;

        }

        /// <summary>
        /// Returns the yes/no answer and the port value bound to the combo box, which starts as the
        /// first port's Value.
        /// </summary>
        public static Tuple<bool, byte> ShowYesNoMessageWithTransferDeviceOnPort(string message, ObservableCollection<TypeAndValue> listPorts, string yesMsg = "Да", string noMsg = "Нет")
        {
            var dlg = new ErrorModalDialog();
            dlg.Owner = Application.Current.MainWindow;
            dlg.OkBtn.Visibility = Visibility.Hidden;
            dlg.YesNoBtns.Visibility = Visibility.Visible;
            dlg.modelView.AvaliblePorts.AddRange(listPorts);
            dlg.modelView.SelectedPort = dlg.modelView.AvaliblePorts.FirstOrDefault().Value;
            dlg.ComboNumPorts.Visibility = Visibility.Visible;
            dlg.YesBtn.Content = yesMsg;
            dlg.NoBtn.Content = noMsg;
            dlg.ShowDialog(message);
            bool resultCode = dlg.codeWindowYesNo;
            byte resultPortSelected = dlg.modelView.SelectedPort;

            return new Tuple<bool, byte>(resultCode, resultPortSelected);
        }
        /// <summary>
        /// Codes 0 through 8 each pick a fixed message; any other code, including the default
        /// argument, shows the unknown-error text.
        /// </summary>
        public static void ShowErrorMessage(int code = 10000)
        {
            var dlg = new ErrorModalDialog();
            dlg.Owner = Application.Current.MainWindow;
            dlg.OkBtn.Visibility = Visibility.Visible;
            dlg.YesNoBtns.Visibility = Visibility.Hidden;
            switch (code)
            {
                case 0:
                    dlg.ShowDialog("Ошибка Modbus \"Неизвестная функция\"");
                    break;
                case 1:
                    dlg.ShowDialog("Ошибка Modbus \"Некорректный адрес данных\"");
                    break;
                case 2:
                    dlg.ShowDialog("Ошибка Modbus \"Некорректное значение данных\"");
                    break;
                case 3:
                    dlg.ShowDialog("Ошибка Modbus \"Сбой оборудования\"");
                    break;
                case 4:
                    dlg.ShowDialog("Ошибка контрольной суммы (CRC)");
                    break;
                case 5:
                    dlg.ShowDialog("Проблемы с порядком байтов");
                    break;
                case 6:
                    dlg.ShowDialog("Ошибка соединения");
                    break;
                case 7:
                    dlg.ShowDialog("Ошибка таймаута");
                    break;
                case 8:
                    dlg.ShowDialog("Ошибки преобразования типов");
                    break;
                default:
                    dlg.ShowDialog("Неизвестная ошибка");
                    break;
            }
        }

        /// <summary>
        /// Read by the yes/no helpers after ShowDialog returns.
        /// </summary>
        public bool codeWindowYesNo = false;

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            codeWindowYesNo = false;
        }

        public ErrorDialogModelView modelView { get; set; } = new ErrorDialogModelView();

        private void YesBttnClick(object sender, RoutedEventArgs e)
        {
            codeWindowYesNo = true;
            // The answer is carried in codeWindowYesNo, not in DialogResult; setting DialogResult
            // only closes the window.
            this.DialogResult = false;
        }

        private void OkBtn_KeyDown(object sender, KeyEventArgs e)
        {
            // These keys close the dialog only in the OK layout and do nothing while the yes/no
            // buttons are shown.
            if (e.Key == Key.Return || e.Key == Key.Escape)
            {
                if (OkBtn.Visibility == Visibility.Visible)
                    CloseButtonClick(null, null);
            }
        }
    }
}
