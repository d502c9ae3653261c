using ELRITOR.Model;
using ModbusLib;
using System;
using System.Windows;

namespace ELRITOR.Dialogs
{
    /// <summary>
    /// Adds an engineer account to the device, or renames a user and sets a new password. The
    /// name is edited in place on the given user; the password goes to the device only when one is
    /// typed.
    /// </summary>
    public partial class UserEditModalWindow : Window
    {
        /// <summary>
        /// Access level of the engineer accounts the device lists besides the administrator.
        /// </summary>
        private const byte EngineerCode = 2;

        private readonly UserModel user;
        private readonly bool isNewUser;
        private readonly Func<UserModel, MB_ErrorCodes> writeToDevice;

        private UserEditModalWindow(UserModel user, bool isNewUser, Func<UserModel, MB_ErrorCodes> writeToDevice)
        {
            InitializeComponent();
            this.user = user;
            this.isNewUser = isNewUser;
            this.writeToDevice = writeToDevice;
            HeaderText.Text = isNewUser ? "Новый пользователь" : "Изменение пользователя";
            DataContext = user;
        }

        public static UserModel ShowAddNewUserData(Model.HibiscusModels.DeviceModel model)
        {
            return AddNew(u => model.MMHibiscus.CreateUser(EngineerCode, u.NameUser, u.PassUser));
        }

        public static UserModel ShowAddNewUserData(Model.AdditionalModels.DeviceModel model)
        {
            return AddNew(u => model.MMExtensionModule.CreateUser(EngineerCode, u.NameUser, u.PassUser));
        }

        /// <summary>
        /// "Cancel" when nothing was written, so that the caller restores the user's fields.
        /// </summary>
        public static string ShowEditUserData(Model.HibiscusModels.DeviceModel model, UserModel user)
        {
            return Edit(user, model.MMHibiscus.ChangeNameUser, model.MMHibiscus.SetPasswordForKiwi);
        }

        public static string ShowEditUserData(Model.AdditionalModels.DeviceModel model, UserModel user)
        {
            return Edit(user, model.MMExtensionModule.ChangeNameUser, model.MMExtensionModule.SetPasswordForKiwi);
        }

        private static UserModel AddNew(Func<UserModel, MB_ErrorCodes> writeToDevice)
        {
            var user = new UserModel();
            var dialog = new UserEditModalWindow(user, true, writeToDevice) { Owner = Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            return dialog.ShowDialog() == true ? user : null;
        }

        /// <summary>
        /// The name goes to the device only when it was changed, the password only when one is typed.
        /// </summary>
        private static string Edit(UserModel user, Func<string, string, MB_ErrorCodes> changeName, Func<string, string, MB_ErrorCodes> setPassword)
        {
            string oldName = user.NameUser;
            Func<UserModel, MB_ErrorCodes> writeToDevice = u =>
            {
                MB_ErrorCodes err = u.NameUser == oldName ? MB_ErrorCodes.NO_ERROR : changeName(oldName, u.NameUser);
                if (err == MB_ErrorCodes.NO_ERROR && !string.IsNullOrEmpty(u.PassUser))
                    err = setPassword(u.NameUser, u.PassUser);
                return err;
            };
            var dialog = new UserEditModalWindow(user, false, writeToDevice) { Owner = Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            return dialog.ShowDialog() == true ? "OK" : "Cancel";
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(user.NameUser) || (isNewUser && PasswordBox.Password.Length == 0))
            {
                ErrorModalDialog.ShowErrorMessage("Введите имя пользователя и пароль");
                return;
            }
            user.PassUser = PasswordBox.Password;
            MB_ErrorCodes err = writeToDevice(user);
            if (err != MB_ErrorCodes.NO_ERROR)
            {
                ErrorModalDialog.ShowErrorMessage("Произошла ошибка: " + MB_ErrorCodesExtensions.ToString(err));
                return;
            }
            DialogResult = true;
        }
    }
}
