/*
 * Code-behind for a settings page whose bindings resolve against the view model created in the
 * constructor, which the handlers also read through modelView. Most handlers filter keyboard
 * input: text-input handlers cancel characters that fail a check, and key handlers move focus on
 * Enter or block a second minus sign. When a background-period box loses focus, its value is
 * copied to every group of the owning server.
 */
using ELRITOR.Control;
using ELRITOR.Helpers;
using ELRITOR.ModelView.ElritorViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Configuration.Sections;

namespace ELRITOR.View.HibiscusViews.SettingsViews
{
    /// <summary>
    /// Логика взаимодействия для Settings60870View.xaml
    /// </summary>
    public partial class Settings60870View : Page
    {
        public Settings60870ModelView modelView;
        public Settings60870View()
        {
            InitializeComponent();
            // The view model must exist before any handler runs, because the handlers use
            // modelView directly rather than DataContext.
            modelView = new Settings60870ModelView();
            DataContext = modelView;
        }


        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the wheel event handled stops it from being routed on, so wheel input does
            // not scroll this area.
            e.Handled = true;
        }
        private void AddItemServer(object sender, RoutedEventArgs e)
        {
        }
        private void ScrollViewerParameters_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        private void TextBox_Validate(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Setting Handled to true discards the typed text, so only characters that pass the
            // check reach the box.
            e.Handled = !InputValidation.IsValidateName(e.Text);
        }
        private void TextBox_NumGroupValidate(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            e.Handled = !InputValidation.IsValidateNum(e.Text);
        }
        private void TextBox_FloatValidate(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            e.Handled = !InputValidation.IsValidateFloat(e.Text);
        }

        private void OnListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        private void TextBoxBack_LostFocus(object sender, RoutedEventArgs e)
        {
            var ibox = sender as UstBoxControl;
            if (ibox != null)
            {
                var currentGroup = ibox.DataContext as ConfigurationGroup;
                if (currentGroup != null)
                {
                    // The owning server is found by searching each server's group list for this
                    // exact group; if no server contains it, nothing changes.
                    ServerIec104 currentConfig = modelView.Iec104Svr.ServerIec104List.
                        FirstOrDefault(server => server.ConfigurationGroup.Contains(currentGroup));
                    // Text that is not a whole number from 0 to 65535 fails the parse and leaves
                    // every group unchanged.
                    if (currentConfig != null && ushort.TryParse(ibox.ValueDisplay, out var result))
                    {
                        // Every group of that server gets the same period, so editing one group's
                        // box changes all its siblings.
                        foreach (var group in currentConfig.ConfigurationGroup)
                        {
                            group.BackgroundScanningPeriod = result;
                            group.UpdateValuesView();
                        }
                    }
                }
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.CyclicAndBackPeriodMin, Constants.CyclicAndBackPeriodMax);
        }

        private void TabItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
                // Passes 2 to the view model's rebuild method as soon as the tab is pressed.
                modelView.OnRebuildCardDataExecuted(2);
        }
        private void TabItem_PreviewMouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            modelView.selectedIndex = 0;
        }
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Получаем текущий элемент управления
                System.Windows.UIElement element = Keyboard.FocusedElement as System.Windows.UIElement;

                if (element != null)
                {
                    // Перемещаем фокус на следующий элемент управления
                    element.MoveFocus(new TraversalRequest((Keyboard.Modifiers == ModifierKeys.Shift)
                        ? FocusNavigationDirection.Previous
                        : FocusNavigationDirection.Next));
                }
                // Handling Enter stops the box from processing the key further once focus has
                // moved.
                e.Handled = true;
            }
        }
        private void TextBoxRange_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = (TextBox)sender;

            // Получить текущий текст вместе с новым символом
            string currentText = textBox.Text;
            // The text is built as it would look after this input, replacing any selection, so the
            // whole result is validated; e.g. "12-3" with "3" selected and "45" typed gives
            // "12-45".
            string newText;


            // Если существует выделение, замените его
            if (textBox.SelectionLength > 0)
            {
                newText = currentText.Remove(textBox.SelectionStart, textBox.SelectionLength);
                newText = newText.Insert(textBox.SelectionStart, e.Text);
            }
            else
            {
                newText = currentText.Insert(textBox.SelectionStart, e.Text);
            }

            // Проверить, соответствует ли новый текст формату 'a-b'
            e.Handled = !IsValidFormattedText(newText);
        }

        /// <summary>
        /// Accepts at most one hyphen, with each side empty or an unsigned 32-bit number, so
        /// partial input such as "", "5-" and "-7" passes while typing.
        /// </summary>
        private bool IsValidFormattedText(string text)
        {
            // Разделить текст по символу '-'
            string[] parts = text.Split(new[] { '-' }, StringSplitOptions.None);
        

            // Убедиться, что нет более двух частей   
            if (parts.Length > 2)
            {
                // Example: "1-2-3" splits into three parts and is rejected.
                return false;
            }

            // Проверить возможные диапазоны
            foreach (string part in parts)
            {
                // Если не пусто
                if (!string.IsNullOrEmpty(part))
                {
                    // uint.TryParse fails on letters and on values above 4294967295, so such text
                    // is refused.
                    if (!uint.TryParse(part, out uint value) || (value < 0) || (value > uint.MaxValue))
                        return false;
                }              
            }
            return true;
        }
        private void TextBox_PreviewKeyDown1(object sender, KeyEventArgs e)
        {
            // Both main-keyboard and keypad minus keys are covered; either is swallowed when the
            // text already contains a hyphen, keeping a single separator.
            if (e.Key == Key.OemMinus || e.Key == Key.Subtract)
            {
                TextBox textBox = (TextBox)sender;
                // Проверяем, содержит ли текущий текст символ '-'
                if (textBox.Text.Contains('-'))
                {
                    // Ничего не делаем, если символ уже есть в тексте
                    e.Handled = true;
                }
            }
        }
    }
}
