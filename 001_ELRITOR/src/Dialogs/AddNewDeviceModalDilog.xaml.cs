/*
 * Shows a modal window for entering a new device and returns the filled-in DeviceModelNew only if
 * the user confirms. ShowAddNewDevice creates the window, gives it a fresh DeviceModelNew and
 * makes the window its own binding source. The add button will not close the window while the
 * chosen line's protocol reads "Нет" or "-".
 */
using ELRITOR.Helpers;
using ELRITOR.Model.HibiscusModels;
using System.Windows;

namespace ELRITOR.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для AddNewDevice.xaml
    /// </summary>
    public partial class AddNewDeviceModalDilog : Window
    {
        public DeviceModel model => DeviceModel.GetInstans();
        public AddNewDeviceModalDilog()
        {
            InitializeComponent();
        }
        public DeviceModelNew DeviceModelNew { get; set; } 
        /// <summary>
        /// The only results are true or null, never false. The result field is false unless
        /// ButtonClickAdd set it, so closing from the title bar or with CloseBttnClick gives null.
        /// </summary>
        public bool? ShowDialogAdd()
        {
            HeaderText.Text = "Добавить новое устройство";
            ShowDialog();
            if (result)
                return true;
            else
                return null;
        }
        bool result;

        public static DeviceModelNew ShowAddNewDevice()
        {
            AddNewDeviceModalDilog dialog = new AddNewDeviceModalDilog();
            dialog.DeviceModelNew = new DeviceModelNew();
            dialog.Owner = Application.Current.MainWindow;
            // The XAML binds to the window itself, which exposes DeviceModelNew and model as
            // properties.
            dialog.DataContext = dialog;
            return dialog.ShowDialogAdd() == true
            ? dialog.DeviceModelNew
            : null;
        }

        private void CloseBttnClick(object sender, RoutedEventArgs e)
        {
            result = false;
            Close();
        }

        private void ButtonClickAdd(object sender, RoutedEventArgs e)
        {
            // "-" means no serial line matches IndentificatorClient, and "Нет" means the line's
            // protocol code is 0 or unknown.
            if (DeviceModelNew.Protocol == "Нет" || DeviceModelNew.Protocol == "-")
            {
                ErrorModalDialog.ShowErrorMessage("Пожалуйста, выберите порт");
                return;
            }
            result = true;
            this.DialogResult = true;
        }




    }
}
