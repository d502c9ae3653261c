/*
 * Describes one report row: report name, buffered flag, logical device and data set names, a list
 * of reasons-for-transfer entries and one chosen default. Each setter stores the value and then
 * passes its property name to NotifyPropertyChanged, and the constructor assigns through these
 * setters. The shape mirrors GooseReportList, with Buffered in place of the interface name.
 */
using System.Collections.ObjectModel;

namespace ELRITOR.Model.AdditionalModels.SettingsModels
{
    /// <summary>
    /// Вывод списка репортов на вкладку IEC61850 RP(BR)
    /// </summary>
    public class ReportsList : Notifier
    {
        private string nameReport;
        /// <summary>
        /// The flag is only stored and reported; nothing in this class changes behaviour based on
        /// it.
        /// </summary>
        private bool buffered;
        private string nameLogicalDevice;
        private string nameDataSet;
        private ReasonsForTransfer defalutReasonsTransfer;
        private ObservableCollection<ReasonsForTransfer> listReasonsForTransfer;
        /// <summary>
        /// Имя репорта
        /// </summary>
        public string NameReport
        {
            get => nameReport;
            set 
            {
                nameReport = value;
                NotifyPropertyChanged("NameReport");
            }
        }
        /// <summary>
        /// Буферизованный репорт
        /// </summary>
        public bool Buffered
        {
            get => buffered;
            set
            {
                buffered = value;
                NotifyPropertyChanged("Buffered");
            }
        }
        /// <summary>
        /// Имя Логического устройства
        /// </summary>
        public string NameLogicalDevice
        {
            get => nameLogicalDevice;
            set
            {
                nameLogicalDevice = value;
                NotifyPropertyChanged("NameLogicalDevice");
            }
        }
        public string NameDataSet
        {
            get => nameDataSet;
            set
            {
                nameDataSet = value;
                NotifyPropertyChanged("NameDataSet");
            }
        }
        /// <summary>
        /// The default is held apart from the list: it need not be one of its items, and null is
        /// accepted.
        /// </summary>
        public ReasonsForTransfer DefalutReasonsTransfer
        {
            get => defalutReasonsTransfer;
            set
            {
                defalutReasonsTransfer = value;
                NotifyPropertyChanged("DefalutReasonsTransfer");
            }
        }
        /// <summary>
        /// Keeps the passed collection reference, so edits the caller makes to that collection
        /// appear here too. Only assigning a new collection goes through this setter.
        /// </summary>
        public ObservableCollection<ReasonsForTransfer> ListReasonsForTransfer
        {
            get => listReasonsForTransfer;
            set
            {
                listReasonsForTransfer = value;
                NotifyPropertyChanged("ListReasonsForTransfer");
            }
        }
        /// <summary>
        /// Конструктоор
        /// </summary>
        /// <param name="nameReport"></param>
        /// <param name="buffered"></param>
        /// <param name="nameLogicalDevice"></param>
        public ReportsList(string nameReport, bool buffered, string nameLogicalDevice, string nameDataSet, ReasonsForTransfer defalutReasonsTransfer, ObservableCollection<ReasonsForTransfer> listReasonsForTransfer)
        {
            // Arguments are assigned in parameter order, so each property's notification fires in
            // that order during construction.
            this.NameReport = nameReport;
            this.Buffered = buffered;
            this.NameLogicalDevice = nameLogicalDevice;
            this.NameDataSet = nameDataSet;
            this.DefalutReasonsTransfer = defalutReasonsTransfer;
            this.ListReasonsForTransfer = listReasonsForTransfer;
        }
    }
}
