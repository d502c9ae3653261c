/*
 * Code-behind for the Modbus settings page. It binds a SettingsModbusModelView as data context and
 * filters keyboard input for range text boxes. Each keystroke is tested against the text it would
 * produce, which must be at most two hyphen-separated integers in 0..65535. The Enter key moves
 * focus between fields instead of being handled by the text box.
 */
using ELRITOR.Dialogs;
using ELRITOR.ModelView;
using ELRITOR.ModelView.ElritorDINViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELRITOR.View.ElritorDIN_Views.SettingsViews
{
    /// <summary>
    /// Логика взаимодействия для SettingsModbusView.xaml
    /// </summary>
    public partial class SettingsModbusView : Page
    {
        public SettingsModbusModelView modelView;

        Model.ElritorDIN_Models.ModbusInputs lastSelectedInput;
        Model.ElritorDIN_Models.ModbusServer parentOfLastSelectedInput;

        public SettingsModbusView()
        {
            InitializeComponent();

            modelView = new SettingsModbusModelView();
            DataContext = modelView;            
        }

        private void ListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void CheckGroup_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void TextBoxStartAddress_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves focus to the next element, and Shift+Enter moves it to the previous one.
            // Marking the event handled stops the text box from processing the key.
            if (e.Key == Key.Return)
            {
                if (Keyboard.FocusedElement is UIElement)
                {
                    (Keyboard.FocusedElement as UIElement).MoveFocus(new System.Windows.Input.TraversalRequest(Keyboard.Modifiers == ModifierKeys.Shift ? FocusNavigationDirection.Previous : FocusNavigationDirection.Next));
                }
                e.Handled = true;
            }
        }

        private void TextBoxRange_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            string fullText = textBox.Text;

            // Формируем новый текст с учетом вводимого символа
            string newText;
            // Builds the text as it would read after this input: the selection is replaced, or the
            // input is inserted at the caret. For example, with "10-2" and the caret at the end,
            // typing "0" gives "10-20".
            if (textBox.SelectionLength > 0)
            {
                newText = fullText.Remove(textBox.SelectionStart, textBox.SelectionLength);
                newText = newText.Insert(textBox.SelectionStart, e.Text);
            }
            else
            {
                newText = fullText.Insert(textBox.SelectionStart, e.Text);
            }

            // Проверяем формат и значения
            e.Handled = !IsValidFormattedText(newText);
        }
        private bool IsValidFormattedText(string text)
        {
            // Разбиваем на части по дефису
            string[] parts = text.Split('-');
            // More than one hyphen gives three or more parts and is rejected.
            if (parts.Length > 2)
                return false;

            foreach (string part in parts)
            {
                // Empty parts are allowed, so partial input such as "-" or "12-" passes while
                // typing. "70000" fails because it exceeds 65535.
                if (!string.IsNullOrEmpty(part))
                {
                    if (!int.TryParse(part, out int num) || num < 0 || num > 65535)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Blocks a second minus key press once the text already holds a hyphen.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Блокируем повторный ввод минуса
            if ((e.Key == Key.OemMinus || e.Key == Key.Subtract))
            {
                if (((TextBox)sender).Text.Contains('-'))
                {
                    e.Handled = true;
                }
            }
        }
    }
}
