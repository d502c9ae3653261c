/*
 * Code-behind for a custom window template resource dictionary: its handlers run for title-bar
 * elements inside a Window's control template and reach that Window through the LocalExtensions
 * helpers, mostly ForWindowFromTemplate, which acts only when the sender's TemplatedParent is a
 * Window. Buttons minimize, toggle maximize, close after an optional confirmation, open settings
 * or return to the main page. Some actions go straight to Win32 through SendMessage with
 * WM_SYSCOMMAND on the handle from WindowInteropHelper. Title-bar mouse handlers drag the window
 * and restore it from the maximized state while dragging.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using ELRITOR.Dialogs;

namespace ELRITOR.Resources
{
    /// <summary>
    /// Extension helpers over object, so event handlers can pass their untyped sender directly.
    /// </summary>
    static class LocalExtensions
    {
        /// <summary>
        /// Применение действия к окну со стороны дочернего объекта
        /// </summary>
        /// <param name="childDependencyObject">Дочерний объект окна</param>
        /// <param name="action">Делегат действия</param>
        public static void ForWindowFromChild(this object childDependencyObject, Action<Window> action)
        {
            // A sender that is not a DependencyObject becomes null, the loop never runs and the
            // action is skipped. The walk starts at the parent, so a sender that is itself a
            // Window is not matched. It stops at the first Window ancestor or at the tree root.
            var parent = childDependencyObject as DependencyObject;
            while (parent != null)
            {
                parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
                if (parent is Window)
                {
                    action((parent as Window));
                    break;
                }
            }
        }
        /// <summary>
        /// Применение действия к окну со стороны шаблонного кадра без времменных объектов привязки
        /// </summary>
        /// <param name="templateFrameworkElement"></param>
        /// <param name="action"></param>
        public static void ForWindowFromTemplate(this object templateFrameworkElement, Action<Window> action)
        {
            // Only parts of a Window's own template qualify; an element inside a page or another
            // control has a different TemplatedParent, and the action is silently skipped.
            if ((templateFrameworkElement as FrameworkElement).TemplatedParent is Window window)
            {
                // Before every action, the window is capped to the primary screen's maximized
                // size.
                window.MaxWidth = SystemParameters.MaximizedPrimaryScreenWidth;
                window.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
                if (window is not null)
                {
                    action(window);
                }
            }
        }

        public static IntPtr GetWindowHandle(this Window window)
        {
            System.Windows.Interop.WindowInteropHelper helper = new(window);
            return helper.Handle;
        }
    }
    public partial class VS2022WindowStyle : ResourceDictionary
    {

        #region Размер
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);
        const int WM_SYSCOMMAND = 0x112; // 274
        const int SC_SIZE = 0xF000;
        const int SC_KEYMENU = 0xF100; // 61696
        /// <summary>
        /// These values are added to SC_SIZE in DragSize to form the wParam of the sizing command.
        /// </summary>
        public enum SizingAction
        {
            North = 3,
            South = 6,
            East = 2,
            West = 1,
            NorthEast = 5,
            NorthWest = 4,
            SouthEast = 8,
            SouthWest = 7
        }

        #endregion Размер
        /// <summary>
        /// Открытие системного меню окна
        /// </summary>
        /// <param name="sender"><Border</param>
        /// <param name="e"></param>
        private void IconMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Sends SC_KEYMENU with a space character as lParam, the same system command that
            // Alt+Space produces, so the window's system menu opens.
            sender.ForWindowFromTemplate(w => SendMessage(w.GetWindowHandle(), WM_SYSCOMMAND, (IntPtr)SC_KEYMENU, (IntPtr)' '));


        }

        /// <summary>
        /// Нажатие на кнопку  иконки приложения
        /// </summary>
        /// <param name="sender"><Button x:Name="btnNC"</param>
        /// <param name="e"></param>
        private void IconButtonClick(object sender, RoutedEventArgs e)
        {
            // The as cast yields null when the main window is of another type, so this handler
            // relies on the main window being MainWindow.
            var mainWindow = Application.Current.MainWindow as MainWindow;
            mainWindow.ReturnToMain();
        }




        /// <summary>
        /// Кнопка закрытие приложения
        /// </summary>
        /// <param name="sender"><Button x:Name="btnCloseW"</param>
        /// <param name="e"></param>
        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            var mainWindow = Application.Current.MainWindow as MainWindow;
            // Unless a page overrides ToString, Content.ToString() returns its full type name, so
            // these literals must match the namespace and class names exactly.
            string currentPage = mainWindow.pFrame.Content.ToString();
            // Closing from the main page or from device search needs no confirmation; any other
            // page asks first, and answering No leaves the application running.
            if (currentPage == "ELRITOR.MainPage" || currentPage == "ELRITOR.DeviceSearch")
            {
                sender.ForWindowFromTemplate(w => w.Close());
                Application.Current.Shutdown();
                return;
            }
            if (ErrorModalDialog.ShowYesNoMessage("Закрыть приложение?", "Да", "Нет"))
            {
                sender.ForWindowFromTemplate(w => w.Close());
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Кнопка настройка приложения
        /// </summary>
        /// <param name="sender"><Button x:Name="settingsApp"</param>
        /// <param name="e"></param>
        private void SettingsButtonClick(object sender, RoutedEventArgs e)
        {
            SettingsAppModalDialog.ShowSettingsAppModalDialog();
        }

        /// <summary>
        /// Минимаизация
        /// </summary>
        /// <param name="sender"><Button x:Name="btnMinW"</param>
        /// <param name="e"></param>
        private void MinButtonClick(object sender, RoutedEventArgs e)
        {
            sender.ForWindowFromTemplate(w => w.WindowState = WindowState.Minimized);
        }
        /// <summary>
        /// Максимизация окна
        /// </summary>
        /// <param name="sender"><Button x:Name="btnMaxW"</param>
        /// <param name="e"></param>
        private void MaxButtonClick(object sender, RoutedEventArgs e)
        {
            sender.ForWindowFromTemplate(w => w.WindowState = (w.WindowState == WindowState.Maximized) ? WindowState.Normal : WindowState.Maximized);
        }


        /// <summary>
        /// События окна
        /// </summary>
        #region События окна
        private void TitleBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double click toggles maximize instead of starting a drag.
            if (e.ClickCount > 1)
            {
                MaxButtonClick(sender, e);
            }
            else if (e.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove needs the left button held down, which the check above ensures.
                sender.ForWindowFromTemplate(w => w.DragMove());
            }
        }
        private void TitleBarMouseMove(object sender, MouseEventArgs e)
        {
            // Allow drag to reposition
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                sender.ForWindowFromTemplate(w =>
                {
                    // Only a maximized window is handled here; a normal window is already moved by
                    // the DragMove started on mouse down.
                    if (w.WindowState == WindowState.Maximized)
                    {
                        // Allow window to be restored when dragged
                        w.BeginInit();
                        double offset = 40;
                        // Save mouse position before changing window state
                        Point mouse = e.MouseDevice.GetPosition(w);
                        // Clamping to offset keeps the divisor at least 40, so a very narrow
                        // window never divides by zero or by a negative number.
                        double oldRange = Math.Max(w.ActualWidth - (2 * offset), offset);
                        w.WindowState = WindowState.Normal;
                        double newRange = Math.Max(w.ActualWidth - (2 * offset), offset);
                        // Reposition window to proper location
                        w.Left = (mouse.X - offset) * (1 - (newRange / oldRange));
                        w.Top = -7;
                        w.EndInit();
                        w.DragMove();
                    }
                });
            }
        }
        #endregion События окна
        /// <summary>
        /// Растянуть
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="sizingAction"></param>
        private void DragSize(IntPtr handle, SizingAction sizingAction)
        {
            // The sizing direction is added to SC_SIZE, and a second message with code 0x202
            // follows on the same handle.
            SendMessage(handle, WM_SYSCOMMAND, (IntPtr)(SC_SIZE + (int)sizingAction), IntPtr.Zero);
            SendMessage(handle, 0x202, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
