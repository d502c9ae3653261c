/*
 * Describes one GOOSE report row: interface, report, logical device and data set names, plus a
 * list of reasons-for-transfer entries and one entry marked as the default. Every setter stores
 * its value and then passes the property name to NotifyPropertyChanged. The constructor assigns
 * through these setters, so each field raises a notification at construction. The reason objects
 * and their collection are shared by reference with the caller rather than copied.
 */
using System.Collections.ObjectModel;

namespace ELRITOR.Model.AdditionalModels.SettingsModels
{
    /// <summary>
    /// Вывод списка goose-репортов на вкладку IEC61850 RX(TX)
    /// </summary>
    public class GooseReportList : Notifier
    {
        private string nameLan;
        private string nameReport;       
        private string nameLogicalDevice;
        private string nameDataSet;
        /// <summary>
        /// The default is a separate reference, and nothing makes it one of the items in
        /// ListReasonsForTransfer. Replacing the list can therefore leave a default that no longer
        /// appears in it.
        /// </summary>
        private ReasonsForTransfer defalutReasonsTransfer;
        private ObservableCollection<ReasonsForTransfer> listReasonsForTransfer;
        /// <summary>
        /// Имя интерфейса
        /// </summary>
        public string NameLan
        {
            get => nameLan;
            set
            {
                nameLan = value;
                NotifyPropertyChanged("NameLan");
            }
        }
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
        /// Выбранный из списка дефолтный reason for transfer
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
        /// Список reason for transfer
        /// </summary>
        public ObservableCollection<ReasonsForTransfer> ListReasonsForTransfer
        {
            get => listReasonsForTransfer;
            set
            {
                // Stores the caller's collection itself, not a copy, so items added or removed
                // through either reference show up in both. This setter's notification is raised
                // only when a collection is assigned, not when its items change.
                listReasonsForTransfer = value;
                NotifyPropertyChanged("ListReasonsForTransfer");
            }
        }
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="nameReport"></param>
        /// <param name="nameLan"></param>
        /// <param name="nameLogicalDevice"></param>
        /// <param name="nameDataSet"></param>
        /// <param name="defalutReasonsTransfer"></param>
        /// <param name="listReasonsForTransfer"></param>
        public GooseReportList(string nameReport, string nameLan, string nameLogicalDevice, string nameDataSet, ReasonsForTransfer defalutReasonsTransfer, ObservableCollection<ReasonsForTransfer> listReasonsForTransfer)
        {
            // Argument order is report name, then interface name, the reverse of the field order.
            // Both are strings, so swapped arguments compile without error.
            this.NameReport = nameReport;
            this.NameLan = nameLan;
            this.NameLogicalDevice = nameLogicalDevice;
            this.NameDataSet = nameDataSet;
            this.DefalutReasonsTransfer = defalutReasonsTransfer;
            this.ListReasonsForTransfer = listReasonsForTransfer;
        }
    }
}
