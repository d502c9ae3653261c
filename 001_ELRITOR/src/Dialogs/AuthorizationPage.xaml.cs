/*
 * Login dialog for a device. Before the window shows, ShowDialogAuthorization reads the user list
 * from the model and fills the name combo, or reports the read error and returns false without
 * showing the window. Each attempt sends the chosen name and typed password through
 * EnterPasswordForSession. A non-zero response Code closes the dialog with true. A non-zero
 * SessionTime starts a once-a-second countdown on the shared _sessionTimeForWritePass, guarded by
 * _timerCancellationTokenSource. Ctrl+Enter with no user selected and the model in debug state
 * sends the password alone.
 */
using ELRITOR.Model.BaseModels;
using ELRITOR.Model.HibiscusModels;
using Helpers;
using ModbusLib;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELRITOR.Control;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;
using NLog;

namespace ELRITOR.Dialogs
{
    /// <summary>
    /// Holds the name and password of the current login attempt.
    /// </summary>
    public class UserData
    {
        public string Name { get; set; }
        public string Password { get; set; }
    }
    /// <summary>
    /// Логика взаимодействия для AuthorizationPage.xaml
    /// </summary>
    public partial class AuthorizationPage : Window
    {
        /// <summary>
        /// User names read from the device, shown as the choices in the name combo.
        /// </summary>
        public ObservableCollection<string> UserDataList { get; set; } = new ObservableCollection<string>();
        public UserData UserData { get; set; } = new UserData();
        private IDeviceModel model;
        public AuthorizationPage()
        {
            
            InitializeComponent();
        }

        public string[] AllUsersName
        {
            get
            {
                return new string[] { };
            }
        }
 

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        public static bool? ShowDialogAuthorization(IDeviceModel model)
        {
            var authWindow = new AuthorizationPage();
            authWindow.Owner = Application.Current.MainWindow;
            authWindow.DataContext = authWindow;
            authWindow.model = model;
            MB_ErrorCodes error = authWindow.model.ReadUserData("",out var usersData);
            if (error == MB_ErrorCodes.NO_ERROR)
            {
                foreach (var item in usersData)
                {
                    authWindow.UserDataList.Add(item.Name);

                }
                // Preselects the first user read from the device.
                authWindow.UserData.Name = authWindow.UserDataList.First().ToString();


            }
            else
            {
                ErrorModalDialog.ShowErrorMessage("Произошла ошибка: " + MB_ErrorCodesExtensions.ToString(error));
                
                return false;
            }
            // Returns true only if an attempt succeeded, because every other path leaves the
            // dialog open or sets DialogResult to false.
            return authWindow.ShowDialog();
        }

        private void CheckData_BttnClick(object sender, RoutedEventArgs e)
        {
            CheckData();
        }
        /// <summary>
        /// Seconds left before another attempt; UpdateSessionTime writes it and StartTimer counts
        /// it down.
        /// </summary>
        private uint _sessionTimeForWritePass = 0;
        /// <summary>
        /// Non-null and not cancelled means a countdown loop is already running.
        /// </summary>
        private CancellationTokenSource _timerCancellationTokenSource;
        /// <summary>
        /// Set by Ctrl+Enter and cleared after the attempt it triggers, so it affects only one
        /// attempt.
        /// </summary>
        private bool isOnlyPassInput=false;
        private void CheckData()
        {
                // The password is read from the custom password box again on every attempt.
                UserData.Password = PasswordBox.GetPass();
                var accesLevel = model.GetAccessLevelCurrent();

                if (NameCombo.SelectedIndex == -1)
                {
                    if (model.GetStateDebug() && isOnlyPassInput)
                    {
                        // The name sent here is a single NUL character instead of a user name.
                        MB_ErrorCodes error = model.EnterPasswordForSession("\x00", UserData.Password, out var answerForEnterPass);
                        if (error == MB_ErrorCodes.NO_ERROR)
                        {
                            // The reply is only interpreted while GetAccessLevel returns 0.
                            if (model.GetAccessLevel() == 0)
                            {
                                if (answerForEnterPass.Code != 0)
                                {
                                    DialogResult = true;

                                }
                                else if (answerForEnterPass.SessionTime != 0)
                                {
                                    // On this path the remaining time is shown once and does not
                                    // count down.
                                    Error.Text = $"Время до следующей попытки - {answerForEnterPass.SessionTimeSeconds} cек";

                                }
                                else
                                {
                                    Error.Text = "Неправильный пароль";

                                }
                            }
                        }
                        else if (error == MB_ErrorCodes.BAD_RESPONSE)
                            Error.Text = "Что-то пошло не так, повторите попытку";
                        else
                            Error.Text = MB_ErrorCodesExtensions.ToString(error);
                        isOnlyPassInput = false;
                        return;
                    }
                    else
                    {
                        Error.Text = "Выберите пользователя";
                        isOnlyPassInput = false;
                        return;
                    }


                }
                MB_ErrorCodes error2 = model.EnterPasswordForSession(this.UserData.Name, UserData.Password, out var answerForEnterPass2);

                if (error2 == MB_ErrorCodes.NO_ERROR)
                {
                    if (model.GetAccessLevel() == 0)
                    {
                        if (answerForEnterPass2.Code != 0)
                        {
                            // The name and password are stored through the model before the window
                            // closes.
                            model.SaveLastInputAuth(UserData.Name, UserData.Password);
                            DialogResult = true;

                        }
                        else if (answerForEnterPass2.SessionTime != 0)
                        {
                            UpdateSessionTime(answerForEnterPass2.SessionTimeSeconds);
                        }
                        else
                        {
                            Error.Text = "Неправильный пароль";

                        }
                    }
                }
                else
                {
                    Error.Text = MB_ErrorCodesExtensions.ToString(error2);
                }
            
           
        }
        /// <summary>
        /// A second lockout while a countdown runs only replaces the remaining seconds, and the
        /// running loop picks them up on its next tick, so only one loop runs at a time.
        /// </summary>
        public void UpdateSessionTime(uint sessionTimeSeconds)
        {
            _sessionTimeForWritePass = sessionTimeSeconds;

            if (_timerCancellationTokenSource != null && !_timerCancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            _timerCancellationTokenSource = new CancellationTokenSource();
            // The task is not awaited: this method returns while the countdown keeps running on
            // the UI thread between delays.
            StartTimer(_timerCancellationTokenSource.Token);
        }
        private async Task StartTimer(CancellationToken cancellationToken)
        {
            try
            {
                while (_sessionTimeForWritePass > 0 && !cancellationToken.IsCancellationRequested)
                {
                    Error.Text = $"Время до следующей попытки - {_sessionTimeForWritePass} сек";
                    await Task.Delay(1000, cancellationToken);
                    _sessionTimeForWritePass--;
                    // Example: starting at 3, the text shows 3, 2 and 1 a second apart, then
                    // clears after the third second.
                    if (_sessionTimeForWritePass <= 0)
                    {
                        Error.Text = "";
                    }


                }
            }
            catch (TaskCanceledException)
            {
                
            }
            finally
            {
                // Disposing and nulling the source lets the next UpdateSessionTime start a fresh
                // countdown.
                _timerCancellationTokenSource?.Dispose();
                _timerCancellationTokenSource = null;
            }
        }
  

        private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Only Ctrl on its own counts; Ctrl+Shift+Enter is treated as plain Enter.
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    isOnlyPassInput = true;
                    CheckData_BttnClick(null, null);
                    return;
               
                }
                CheckData_BttnClick(null, null);
            }
        }

        private void AuthorizationPage_ContentRendered(object sender, EventArgs e)
        {
            // ContextIdle priority delays the focus call until the first render and layout have
            // finished, so the password input can take focus.
            Dispatcher.BeginInvoke(
                new Action(() => { PasswordBox.FocusPasswordInput(); }),
                System.Windows.Threading.DispatcherPriority.ContextIdle);
        }
    }
}
