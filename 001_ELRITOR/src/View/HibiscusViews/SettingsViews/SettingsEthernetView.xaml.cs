/*
 * Code-behind for the Ethernet settings page. It binds a new SettingsEthernetModelView as
 * DataContext, range-checks numeric text boxes through Constants.CheckForRangeInt, and guards
 * which protocol each poll channel may take. When a channel's protocol combo changes, the choice
 * is compared against the other channels in the model view's Ethernet.PollChannel list and
 * reverted with an error if it breaks a one-channel or client-IP rule. An accepted IEC-104 server
 * choice opens a hint popup whose link scrolls the poll list to the IEC-104 settings header.
 * Editing a channel's client IP re-applies the IEC-104 rule after the change.
 */
using DeviceConfiguration.Sections;
using ELRITOR.Dialogs;
using ELRITOR.Helpers;
using ELRITOR.ModelView.ElritorViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELRITOR.View.HibiscusViews.SettingsViews
{
    /// <summary>
    /// Интерфейс взаимодействия для SettingsEthernetView.xaml
    /// </summary>
    public partial class SettingsEthernetView : Page
    {
        /// <summary>
        /// Created in the constructor and also used as the page's DataContext; the handlers below
        /// read the channel list from its Ethernet section.
        /// </summary>
        public SettingsEthernetModelView modelView;
        public SettingsEthernetView()
        {
            InitializeComponent();
            modelView = new SettingsEthernetModelView();
            DataContext = modelView;
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the first character of the composed text is tested, so a non-digit keystroke
            // such as "a" or "-" is swallowed before it reaches the box.
            e.Handled = !char.IsDigit(e.Text, 0);
        }

        private void PortTextChanged(object sender, RoutedEventArgs e)
        {
            // Each TextChanged handler passes its box and that field's own Min/Max pair from
            // Constants to the shared range check; the handlers differ only in the bounds.
            Constants.CheckForRangeInt(sender, Constants.PortMin, Constants.PortMax);
        }

        private void ConfirmationTimeoutTextChanged(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.ConfirmationTimeoutMin, Constants.ConfirmationTimeoutMax);
        }

        private void RetransmissionTimeoutTextChanged(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.RetransmissionTimeoutMin, Constants.RetransmissionTimeoutMax);
        }

        private void SessionBreakTimeoutTextChanged(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.SessionBreakTimeoutMin, Constants.SessionBreakTimeoutMax);
        }

        private void ExpectedSyncTimeTextChanged(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.ExpectedSyncTimeMin, Constants.ExpectedSyncTimeMax);
        }

        private void IOAGeneralAddressTextChanged(object sender, RoutedEventArgs e)
        {
            Constants.CheckForRangeInt(sender, Constants.IOAGeneralAddressMin, Constants.IOAGeneralAddressMax);
        }


        private void ProtocolCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The first selection (nothing removed) or a clear (nothing added) passes unchecked,
            // which also guarantees a previous item exists for any revert below.
            if (e.AddedItems.Count == 0 || e.RemovedItems.Count == 0) return;

            var combo = (ComboBox)sender;
            string added = e.AddedItems[0] as string;
            string removed = e.RemovedItems[0] as string;

            // Items that are not strings come out of the as-casts as null and are ignored.
            if (string.IsNullOrEmpty(added) || string.IsNullOrEmpty(removed)) return;

            // The channel being edited is taken from the combo's DataContext; any other context is
            // ignored.
            var currentChannel = combo.DataContext as PollingChannel;
            if (currentChannel == null) return;
            // The items name no server: a channel's server is its ModuleInstanceNumber, 0 for №1
            // and 1 for №2.
            if (added == "IEC-104 server") added += " №" + (currentChannel.ModuleInstanceNumber + 1);

            var ethernet = modelView.Ethernet;

            // Another channel already holding ApplicationProtocolCode 4 blocks this choice; the
            // current channel is excluded so its own old code does not count.
            if (added.Contains("RAW: TCP-RS") &&
                ethernet.PollChannel.Any(ch => ch != currentChannel && ch.ApplicationProtocolCode == 4))
            {
                // The handler is detached while the removed item is put back, so the revert does
                // not re-enter this validation; it is attached again right after.
                combo.SelectionChanged -= ProtocolCombo_SelectionChanged;
                combo.SelectedItem = removed;
                combo.SelectionChanged += ProtocolCombo_SelectionChanged;

                ErrorModalDialog.ShowErrorMessage("Протокол RAW: TCP-RS может быть назначен только на один канал.");
                return;
            }

            // Same single-channel rule for ApplicationProtocolCode 3, with the same detach, revert
            // and reattach sequence.
            if (added.Contains("IEC 61850 server") &&
                ethernet.PollChannel.Any(ch => ch != currentChannel && ch.ApplicationProtocolCode == 3))
            {
                combo.SelectionChanged -= ProtocolCombo_SelectionChanged;
                combo.SelectedItem = removed;
                combo.SelectionChanged += ProtocolCombo_SelectionChanged;

                ErrorModalDialog.ShowErrorMessage("Протокол IEC 61850 server может быть назначен только на один канал.");
                return;
            }

            // Several channels may share IEC-104 server №1 (code 2, instance 0) only if every one
            // of them has a nonzero ClientIpAddress. Example: another channel on №1 with client IP
            // 0, or the current channel at 0, reverts the choice; both nonzero lets it through.
            if (added.Contains("IEC-104 server №1"))
            {
                var existing104Server1 = ethernet.PollChannel
                    .Where(ch => ch != currentChannel
                        && ch.ApplicationProtocolCode == 2
                        && ch.ModuleInstanceNumber == 0)
                    .ToList();
                if (existing104Server1.Count > 0)
                {
                    bool currentClientIpIsEmpty = currentChannel.ClientIpAddress == 0;
                    bool otherClientIpEmpty = existing104Server1.Any(ch => ch.ClientIpAddress == 0);
                    if (currentClientIpIsEmpty || otherClientIpEmpty)
                    {
                        combo.SelectionChanged -= ProtocolCombo_SelectionChanged;
                        combo.SelectedItem = removed;
                        combo.SelectionChanged += ProtocolCombo_SelectionChanged;

                        ErrorModalDialog.ShowErrorMessage("Создавать более одного канала на IEC-104 server №1 можно только если \"IP-адрес клиента\" у всех каналов отличается от 0.0.0.0.");
                        return;
                    }
                }
            }

            // Same check for server №2, matching channels with ModuleInstanceNumber 1.
            if (added.Contains("IEC-104 server №2"))
            {
                var existing104Server2 = ethernet.PollChannel
                    .Where(ch => ch != currentChannel
                        && ch.ApplicationProtocolCode == 2
                        && ch.ModuleInstanceNumber == 1)
                    .ToList();
                if (existing104Server2.Count > 0)
                {
                    bool currentClientIpIsEmpty = currentChannel.ClientIpAddress == 0;
                    bool otherClientIpEmpty = existing104Server2.Any(ch => ch.ClientIpAddress == 0);
                    if (currentClientIpIsEmpty || otherClientIpEmpty)
                    {
                        combo.SelectionChanged -= ProtocolCombo_SelectionChanged;
                        combo.SelectedItem = removed;
                        combo.SelectionChanged += ProtocolCombo_SelectionChanged;

                        ErrorModalDialog.ShowErrorMessage("Создавать более одного канала на IEC-104 server №2 можно только если \"IP-адрес клиента\" у всех каналов отличается от 0.0.0.0.");
                        return;
                    }
                }
            }

            // Reached only when every check above passed, so the hint appears only for an accepted
            // IEC-104 server choice.
            if (added.Contains("IEC-104 server №1") || added.Contains("IEC-104 server №2"))
                ShowIec104HintPopup();
        }

        /// <summary>
        /// При 0 у текущего и другие с адресом — откатываем здесь и в модели и выводим ошибку.
        /// </summary>
        private void IpCanalChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            var ipTextBox = sender as ELRITOR.Control.IpTextBox;
            if (ipTextBox == null) return;

            var currentChannel = ipTextBox.DataContext as PollingChannel;
            if (currentChannel == null) return;
            // Only IEC-104 channels (code 2) are checked, and only against other channels on the
            // same server instance; with no such channels any address is allowed.
            if (currentChannel.ApplicationProtocolCode != 2) return;

            var ethernet = modelView.Ethernet;
            byte serverNo = currentChannel.ModuleInstanceNumber;
            var otherChannels104 = ethernet.PollChannel
                .Where(ch => ch != currentChannel
                    && ch.ApplicationProtocolCode == 2
                    && ch.ModuleInstanceNumber == serverNo)
                .ToList();

            if (otherChannels104.Count == 0) return;

            // A zero address on a shared server is undone: the channel takes the first nonzero
            // address among its peers, or stays 0 if none has one, UpdateData is called, and the
            // error is shown in both cases.
            if (currentChannel.ClientIpAddress == 0)
            {
                var existingWithAddress = otherChannels104.FirstOrDefault(ch => ch.ClientIpAddress != 0);
                if (existingWithAddress != null)
                {
                    currentChannel.ClientIpAddress = existingWithAddress.ClientIpAddress;
                }
                currentChannel.UpdateData();
                ErrorModalDialog.ShowErrorMessage("Создавать более одного канала на IEC-104 server №" + (serverNo == 0 ? "1" : "2") + " можно только если \"IP-адрес клиента\" у всех каналов отличается от 0.0.0.0.");
                return;
            }

            // A nonzero address is kept here; if a peer still has 0, the user is only warned and
            // nothing is reverted.
            bool otherHasZero = otherChannels104.Any(ch => ch.ClientIpAddress == 0);
            if (otherHasZero)
            {
                ErrorModalDialog.ShowErrorMessage("На IEC-104 server №" + (serverNo == 0 ? "1" : "2") + " настроено более одного канала. У всех каналов должен быть задан \"IP-адрес клиента\" (не 0.0.0.0).");
            }
        }

        private void Mode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any mode change recounts the Ethernet interfaces and then has the model view rebuild
            // its interface list.
            modelView.Ethernet.EthernetInterface.UpdateCountInterfaces();
            modelView.UpdateListInterfaces();
        }

        private void ShowIec104HintPopup()
        {
            // Closing first forces a fresh open even when the popup is already showing, since
            // setting IsOpen to true again would change nothing.
            Iec104HintPopup.IsOpen = false;
            Iec104HintPopup.IsOpen = true;
        }

        private void Iec104HintLink_Click(object sender, MouseButtonEventArgs e)
        {
            Iec104HintPopup.IsOpen = false;
            // The link closes the hint and jumps PollScroll to the IEC-104 settings header.
            ScrollToElement(PollScroll, Iec104SettingsHeader);
        }

        private void ScrollToElement(ScrollViewer viewer, FrameworkElement target)
        {
            if (viewer == null || target == null)
                return;
            // The target's top-left corner is mapped into the scroll content's coordinates, so
            // point.Y is its distance from the top of the content. The content must be a Visual
            // ancestor of the target, or the cast or transform throws.
            var point = target.TransformToAncestor((System.Windows.Media.Visual)viewer.Content)
                .Transform(new System.Windows.Point(0, 0));
            viewer.ScrollToVerticalOffset(point.Y);
            target.BringIntoView();
        }

        private void Iec104HintClose_Click(object sender, MouseButtonEventArgs e)
        {
            Iec104HintPopup.IsOpen = false;
        }
    }
}
