/*
 * Code-behind for the Modbus settings page: it binds a new SettingsModbusModelView as DataContext
 * and filters keyboard input in its text boxes. Range boxes accept only text shaped like a number
 * or number-number, each number 0–65535. The check runs on the text as it would look after the
 * keystroke, and Enter moves focus the way Tab does.
 */
using DeviceConfiguration.Sections;
using ELRITOR.ModelView.ElritorViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELRITOR.View.HibiscusViews.SettingsViews
{
    /// <summary>
    /// Интерфейс взаимодействия для SettingsModbusView.xaml
    /// </summary>
    public partial class SettingsModbusView : Page
    {
        public SettingsModbusModelView modelView;
        private ELRITOR.Model.HibiscusModels.ModbusInputs lastSelectedInput;
        private ELRITOR.Model.HibiscusModels.ModbusServer parentOfLastSelectedInput;

        public SettingsModbusView()
        {
            InitializeComponent();
            modelView = new SettingsModbusModelView();
            DataContext = modelView;
        }

        private void ListView_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void CheckGroup_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void TextBoxStartAddress_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter moves focus to the next element and Shift+Enter to the previous one; marking
            // the key handled keeps it from reaching the box itself.
            if (e.Key == Key.Return)
            {
                var uiElement = Keyboard.FocusedElement as UIElement;
                uiElement?.MoveFocus(new TraversalRequest(
                    Keyboard.Modifiers == ModifierKeys.Shift ? FocusNavigationDirection.Previous : FocusNavigationDirection.Next));

                e.Handled = true;
            }
        }

        private void TextBoxRange_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var textBox = (TextBox)sender;
            string currentText = textBox.Text;
            string newText;

            // Builds the text the box would hold after this input: a selection is replaced,
            // otherwise the text is inserted at the caret. Example: "10-6" with the caret at the
            // end plus "5" gives "10-65".
            if (textBox.SelectionLength > 0)
            {
                newText = currentText.Remove(textBox.SelectionStart, textBox.SelectionLength);
                newText = newText.Insert(textBox.SelectionStart, e.Text);
            }
            else
            {
                newText = currentText.Insert(textBox.SelectionStart, e.Text);
            }

            // Rejected input never reaches the box, so an invalid range cannot be typed in key by
            // key.
            e.Handled = !IsValidFormattedText(newText);
        }

        private bool IsValidFormattedText(string text)
        {
            // Empty parts are allowed, so partial entries such as "", "-" and "5-" pass while
            // typing. Example: "100-70000" fails because 70000 > 65535, and "1-2-3" fails with
            // three parts.
            string[] parts = text.Split('-');
            if (parts.Length > 2)
                return false;

            foreach (var part in parts)
            {
                if (!string.IsNullOrEmpty(part))
                {
                    if (!int.TryParse(part, out int val) || val < 0 || val > 65535)
                        return false;
                }
            }
            return true;
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Запрещаем ввод минуса если он уже есть
            if (e.Key == Key.OemMinus || e.Key == Key.Subtract)
            {
                var textBox = (TextBox)sender;
                if (textBox.Text.Contains('-'))
                {
                    e.Handled = true;
                }
            }
        }
    }
}
