/*
 * View model for a port choice: SelectedPort raises a change notification on every set, and
 * AvaliblePorts starts empty for the caller to fill.
 */
using DeviceConfiguration.Utils;
using ELRITOR.Model.HibiscusModels;
using System.Collections.ObjectModel;

namespace ELRITOR.Dialogs
{
    public class ErrorDialogModelView : Notifier
    {
        private byte selectedPort;
        public byte SelectedPort
        {
            get => selectedPort;
            set
            {
                selectedPort = value;
                NotifyPropertyChanged(nameof(SelectedPort));
            }
        }
        public ObservableCollection<TypeAndValue> AvaliblePorts { get; set; } = [];
    }
}
