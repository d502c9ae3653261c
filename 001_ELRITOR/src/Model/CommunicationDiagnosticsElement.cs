/*
 * Holds one named element's communication frame and error counters; the setters raise no
 * notification, so callers set the values and then call UpdateData once.
 */
namespace ELRITOR.Model
{
    public class CommunicationDiagnosticsElement : Notifier
    {
        public string Name { get; set; }
        public uint FrameSent { get; set; }
        public uint FrameReceived { get; set; }
        public uint ErrorsTransmit { get; set; }
        public uint ErrorsHAL { get; set; }
        public uint ErrorsFrame { get; set; }
        public uint ErrorsCRC { get; set; }

        public void UpdateData()
        {
            NotifyPropertyChanged(null);  // Уведомляет о всех изменениях
        }
    }
}
