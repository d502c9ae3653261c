/*
 * Code-behind for a WPF settings page that creates its own Settings60870ModelView and makes it the
 * data context. Its handlers filter typed text, range-check fields, and send edits and tab clicks
 * back to that model view. When a background-period box loses focus, the parsed value is copied to
 * every configuration group of the server that owns the edited group, so all groups of one server
 * share one period. A range box accepts only "number-number" text, which is enforced both on text
 * input and on the minus key.
 */
using Configuration.Sections;
using ELRITOR.Control;
using ELRITOR.Helpers;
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
    /// Interaction logic for Settings60870View.xaml
    /// </summary>
    public partial class Settings60870View : Page
    {
        public Settings60870ModelView modelView;
        public Settings60870View()
        {
            InitializeComponent();
            modelView = new Settings60870ModelView();
            DataContext = modelView;
        }

        /// <summary>
        /// Marking the preview wheel event handled also marks the MouseWheel event that follows it,
        /// so the scroll viewer does not scroll on the wheel.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }


        private void AddItemServer(object sender, RoutedEventArgs e)
        {

        }
        private void ScrollViewerParameters_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }


        /// <summary>
        /// Each typed chunk is checked on its own by InputValidation, and a rejected chunk is
        /// dropped by marking the event handled.
        /// </summary>
        private void TextBox_NumGroupValidate(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !InputValidation.IsValidateNum(e.Text);
        }
        private void TextBox_FloatValidate(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !InputValidation.IsValidateFloat(e.Text);
        }

        private void OnListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Only a UstBoxControl whose DataContext is a ConfigurationGroup takes part. The period is
        /// applied to the whole owning server, not just the edited group.
        /// </summary>
        private void TextBoxBack_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is UstBoxControl textBox)
            {
                ConfigurationGroup currentGroup = textBox.DataContext as ConfigurationGroup;
                if (currentGroup is not null)
                {
                    // The first server whose ConfigurationGroup collection contains the edited
                    // group is taken. If no server holds it, nothing changes.
                    ServerIec104 server = modelView.Iec104Svr.ServerIec104List.FirstOrDefault(server => server.ConfigurationGroup.Contains(currentGroup));
                    // ushort.TryParse fails on empty, non-numeric or out-of-range text (for
                    // example "70000"), and the groups then keep their old period.
                    if (server != null && ushort.TryParse(textBox.ValueDisplay, out ushort period))
                    {
                        foreach (ConfigurationGroup group in server.ConfigurationGroup)
                        {
                            group.BackgroundScanningPeriod = period;
                            // UpdateValuesView runs after each assignment so that every group's
                            // display shows the new period, not only the edited box.
                            group.UpdateValuesView();
                        }
                    }
                }
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // The allowed bounds come from the shared cyclic and background period constants in
            // Constants.
            Constants.CheckForRangeInt(sender, Constants.CyclicAndBackPeriodMin, Constants.CyclicAndBackPeriodMax);
        }

        private void TabItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            modelView.OnRebuildCardDataExecuted(2);
        }

        private void TabItem_PreviewMouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            modelView.selectedIndex = 0;
        }

        /// <summary>
        /// Enter moves focus to the next element and Shift+Enter to the previous one. The key is
        /// marked handled so the box itself does nothing more with Return.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (Keyboard.FocusedElement is UIElement focusedElement)
                {
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                        focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    else
                        focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// This builds the text as it would look after the input: a selection is replaced,
        /// otherwise the input is inserted at the caret. For example, "10-2" with the caret at the
        /// end plus "5" gives "10-25", which passes, while replacing a selected "2" with "x" gives
        /// "10-x", which is rejected.
        /// </summary>
        private void TextBoxRange_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var textBox = (TextBox)sender;
            string currentText = textBox.Text;

            string newText;
            if (textBox.SelectionLength > 0)
            {
                newText = currentText.Remove(textBox.SelectionStart, textBox.SelectionLength);
                newText = newText.Insert(textBox.SelectionStart, e.Text);
            }
            else
            {
                newText = currentText.Insert(textBox.SelectionStart, e.Text);
            }

            e.Handled = !IsValidFormattedText(newText);
        }

        // Метод для проверки формата (число-число)
        private bool IsValidFormattedText(string text)
        {
            // Разрешаем только цифры и один дефис
            var parts = text.Split('-');

            // Если больше двух частей — неверный формат
            if (parts.Length > 2)
                return false;

            // Проверяем, что каждая часть — беззнаковое 32-битное число
            foreach (var part in parts)
            {
                // Empty parts are accepted so that partial input such as "", "12-" or "-" can be
                // typed on the way to a full range.
                if (!string.IsNullOrEmpty(part))
                {
                    // Each non-empty part must parse as a 32-bit unsigned integer; for example,
                    // "4294967296" fails the parse.
                    if (!uint.TryParse(part, out uint num) || num < 0 || num > UInt32.MaxValue)
                        return false;
                }
            }

            // Reaching here means at most one hyphen and only valid or empty number parts.
            return true;
        }

        /// <summary>
        /// Both minus keys are blocked once the text already holds a hyphen, so at most one hyphen
        /// can be typed.
        /// </summary>
        private void TextBox_PreviewKeyDown1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.OemMinus || e.Key == Key.Subtract)
                // Проверяем, есть ли уже дефис в TextBox
                if (((TextBox)sender).Text.Contains('-'))
                {
                    e.Handled = true; // Запрещаем ввод второго дефиса
                }
        }
    }
}
