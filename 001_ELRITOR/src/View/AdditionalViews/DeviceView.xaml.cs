/*
 * Hosts a device page whose view model it creates and binds as DataContext. Preview-text handlers
 * cancel typed characters outside each field's allowed set. A Ctrl+click on a text block lets the
 * user pick an .enc file, and the chosen path is handed to the view model, but only when the model
 * is not offline.
 */
using ELRITOR.ModelView;
using ELRITOR.ModelView.AdditionalModelViews;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

namespace ELRITOR.View.AdditionalViews
{
    public partial class DeviceView : Page
    {
        /// <summary>
        /// The property setter does not touch DataContext, which keeps the instance made in the
        /// constructor, while the Ctrl+click handler reads this field.
        /// </summary>
        private DeviceModelView deviceModelView;
        public DeviceModelView DeviceModelView { 
           get { return deviceModelView; }
           set { deviceModelView = value; } 
        }

        public DeviceView()
        {
            InitializeComponent();
            DeviceModelView = new DeviceModelView();
            DataContext = DeviceModelView;
        }

        private void TextBox_PreviewNumInput(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any run of non-digits, and Handled = true cancels the input: "7"
            // passes, "a" or "7a" is dropped.
            var regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Digits and ':' pass, so "12:30" can be typed, while "12.30" is blocked at the '.'.
            var regex = new Regex("[^0-9:]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        private void TextBoxTimeZone_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The '-' at the end of the class is literal, so only digits, '+' and '-' pass, e.g.
            // "+03".
            var regex = new Regex("[^0-9+-]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Проверяем, нажата ли клавиша Ctrl
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                // When the model is offline, the Ctrl+click does nothing.
                if (!deviceModelView.model.IsOffline)
                {
                    OpenFileDialog openFileDialog = new OpenFileDialog
                    {
                        Filter = "Encrypted Files (*.enc)|*.enc",
                        Title = "Выберите файл прошивки"
                    };

                    // ShowDialog returns bool?, so a cancel and a null result both skip the
                    // update.
                    if (openFileDialog.ShowDialog() == true)
                    {
                        string filePath = openFileDialog.FileName;
                        deviceModelView.UpdateFrimwareChooseFile(filePath);
                    }
                }
            }
        }

        private void TextBox_LostFocus_CountWrongPass(object sender, RoutedEventArgs e)
        {
        }

        private void TextBox_LostFocus_TimeOut(object sender, RoutedEventArgs e)
        {
        }
    }
}
