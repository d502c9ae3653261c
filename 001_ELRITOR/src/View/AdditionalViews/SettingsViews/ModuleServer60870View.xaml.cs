/*
 * Binds the IEC 60870 server settings page to its own view model. It filters typed text through
 * shared validators, adds servers on request and replaces default wheel scrolling on two scroll
 * viewers. When the background-period box of a configuration group loses focus, the value is
 * range-checked. The parsed value is then copied to every group of the server that owns that
 * group.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Configuration.Sections;
using ELRITOR.Helpers;
using ELRITOR.ModelView.AdditionalModelViews.SettingsModelViews;
using ELRITOR.ModelView.AdditionalModelViews;

namespace ELRITOR.View.AdditionalViews.SettingsViews
{
    public partial class ModuleServer60870View : Page
    {
        public ModuleSettings60870ModelView modelView; 
        public ModuleServer60870View()
        {
            InitializeComponent();
            modelView = new ModuleSettings60870ModelView();
            DataContext = modelView;
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Delta is positive when the wheel turns away from the user, so one notch of 120
            // lowers the offset by 120 and scrolls up. Setting Handled stops inner controls from
            // scrolling too.
            ScrollPage.ScrollToVerticalOffset(ScrollPage.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        private void AddItemServer(object sender, RoutedEventArgs e)
        {
            modelView.AddServer60870();
        }

        private void ScrollViewerParameters_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The same scroll rule applies to the parameter list's viewer.
            ScrollViewverParam.ScrollToVerticalOffset(ScrollViewverParam.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        private void TextBox_Validate(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !InputValidation.IsValidateName(e.Text);
        }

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
        private void TextBoxBack_LostFocus(object sender, RoutedEventArgs e)
        {
            // The range check runs first, and then the text is read back for propagation.
            Constants.CheckForRangeInt(sender, Constants.CyclicAndBackPeriodMin, Constants.CyclicAndBackPeriodMax);
            if (sender is TextBox textBox)
            {
                if (textBox.DataContext is ConfigurationGroup currentGroup)
                {
                    // The owning server is found by searching each server's group list for the
                    // edited group instance.
                    var parentServer = modelView.Iec104Svr0.ServerIec104List.FirstOrDefault(server =>
                                                                                server.ConfigurationGroup.Contains(currentGroup));
                    // Propagation is skipped if no server owns the group or the text is not a
                    // ushort (empty, negative, or above 65535).
                    if (parentServer != null && ushort.TryParse(textBox.Text, out ushort arg2))
                        foreach (var item in parentServer.ConfigurationGroup)
                        {
                            // Every group of that server gets the same period, e.g. typing 30 in
                            // one group sets 30 in all of them.
                            item.BackgroundScanningPeriod = arg2;
                            item.UpdateValuesView();
                        }
                }
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Other period boxes get only the range check, with no propagation to sibling groups.
            Constants.CheckForRangeInt(sender, Constants.CyclicAndBackPeriodMin, Constants.CyclicAndBackPeriodMax);
        }
    }
}
