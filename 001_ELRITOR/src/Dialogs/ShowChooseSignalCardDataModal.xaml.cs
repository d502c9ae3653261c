/*
 * Lets the user choose which signal groups of a BasicFunctionalSoftware to use. UpdateList fills
 * SignalsFromBaseList with one row per group, giving its Russian label and the number of items in
 * the group. For IEC-101 it leaves out the launch-element output signal group and the binary input
 * signal group. Both static helpers show the window modally and always hand back the list with the
 * user's ticks. They return true only when the window is closed through AddAndClose.
 */
using ELRITOR.Model.HibiscusModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace ELRITOR.Dialogs
{
    /// <summary>
    /// One row in the list. DisplayName joins the label and the count; for example, Name "Двоичные
    /// входы" with CountSignals 16 gives "Двоичные входы (16)".
    /// </summary>
    public class SignalsFromBase
    {
        public bool IsChecked { get; set; } = false;
        public string Name { get; set; }
        public string DisplayName
        {
            get { return string.Format("{0} ({1})", Name, CountSignals); }
        }
        public int CountSignals { get; set; }
    }

    /// <summary>
    /// Логика взаимодействия для ShowChooseSignalCardDataModal.xaml
    /// </summary>
    public partial class ShowChooseSignalCardDataModal : Window
    {
        public ObservableCollection<SignalsFromBase> SignalsFromBaseList { get; set; } = new ObservableCollection<SignalsFromBase>();
        DeviceModel model = ELRITOR.Model.HibiscusModels.DeviceModel.GetInstans();

        /// <summary>
        /// Maps each group key to its label. UpdateList reads only these six keys, so each lookup
        /// finds an entry.
        /// </summary>
        private Dictionary<string, string> signalNamesTranslations = new Dictionary<string, string>
        {
            { "BinaryFDOutputSignals", "Выходные сигналы пусковых органов" },
            { "BinaryOutputSignals", "Двоичные выходные сигналы" },
            { "BinaryInputs", "Двоичные входы" },
            { "BinaryOutputs", "Двоичные выходы" },
            { "BinaryInputSignals", "Двоичные входные сигналы" },
            { "AnalogOutputSignals", "Аналоговые выходные сигналы" },
        };

        public ShowChooseSignalCardDataModal()
        {
            InitializeComponent();
            DataContext = this;
        }

        public static bool ShowChooseSignalModal(BasicFunctionalSoftware basicFunctionalSoftware, out ObservableCollection<SignalsFromBase> signalsFromBases)
        {
            ShowChooseSignalCardDataModal dialog = new ShowChooseSignalCardDataModal() { Owner = Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            dialog.UpdateList(basicFunctionalSoftware, false);
            var res = dialog.ShowDialog();
            // The list is handed back even when the user cancels, so callers must check the
            // returned bool before using the ticks.
            signalsFromBases = dialog.SignalsFromBaseList;
            return res == true;
        }

        /// <summary>
        /// Same as ShowChooseSignalModal except that it passes true, which leaves out the two
        /// groups excluded for IEC-101.
        /// </summary>
        public static bool ShowChooseSignalModal101(BasicFunctionalSoftware basicFunctionalSoftware, out ObservableCollection<SignalsFromBase> signalsFromBases)
        {
            ShowChooseSignalCardDataModal dialog = new ShowChooseSignalCardDataModal() { Owner = Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            dialog.UpdateList(basicFunctionalSoftware, true);
            var res = dialog.ShowDialog();
            signalsFromBases = dialog.SignalsFromBaseList;
            return res == true;
        }

        public void UpdateList(BasicFunctionalSoftware basicFunctionalSoftware, bool Is101Protocol)
        {
            // Clearing first keeps repeated calls from adding the rows twice.
            SignalsFromBaseList.Clear();

            {
                // The count is read even when the row is then skipped, so every group of
                // basicFunctionalSoftware must be non-null whatever the protocol.
                var BinaryFDOutputSignals = new SignalsFromBase
                {
                    Name = signalNamesTranslations["BinaryFDOutputSignals"],
                    CountSignals = basicFunctionalSoftware.BinaryFDOutputSignals.BinaryFDOutputSignal.Count
                };
                // Without IEC-101 the list has six rows in the order written here. With IEC-101 it
                // has four: binary output signals, binary inputs, binary outputs and analog output
                // signals.
                if (!Is101Protocol) 
                    SignalsFromBaseList.Add(BinaryFDOutputSignals);
            }

            var BinaryOutputSignals = new SignalsFromBase
            {
                Name = signalNamesTranslations["BinaryOutputSignals"],
                CountSignals = basicFunctionalSoftware.BinaryOutputSignals.BinaryOutputSignal.Count
            };
            SignalsFromBaseList.Add(BinaryOutputSignals);

            var BinaryInputs = new SignalsFromBase
            {
                Name = signalNamesTranslations["BinaryInputs"],
                CountSignals = basicFunctionalSoftware.BinaryInputs.BinaryInput.Count
            };
            SignalsFromBaseList.Add(BinaryInputs);

            var BinaryOutputs = new SignalsFromBase
            {
                Name = signalNamesTranslations["BinaryOutputs"],
                CountSignals = basicFunctionalSoftware.BinaryOutputs.BinaryOutput.Count
            };
            SignalsFromBaseList.Add(BinaryOutputs);

            var BinaryInputSignals = new SignalsFromBase
            {
                Name = signalNamesTranslations["BinaryInputSignals"],
                CountSignals = basicFunctionalSoftware.BinaryInputSignals.BinaryInputSignal.Count
            };
            // The second group left out for IEC-101. Its count is still read above.
            if (!Is101Protocol) SignalsFromBaseList.Add(BinaryInputSignals);
            var AnalogOutputSignals = new SignalsFromBase
            {
                Name = signalNamesTranslations["AnalogOutputSignals"],
                CountSignals = basicFunctionalSoftware.AnalogOutputSignals.AnalogOutputSignal.Count
            };
            SignalsFromBaseList.Add(AnalogOutputSignals);
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// DialogResult true makes both static helpers return true.
        /// </summary>
        private void AddAndClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
