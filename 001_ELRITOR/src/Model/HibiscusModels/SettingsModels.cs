/*
 * Bindable models for the configuration screens: picked signals and signal names, data set tabs
 * with address rows, an XML-serialized navigation tree, GOOSE and report entries, and the
 * transmission reasons each entry can use. Every notifying property stores its value and then
 * calls NotifyPropertyChanged without comparing it to the old value, so assigning the same value
 * still raises a notification. Constructors assign through the public setters, so notifications
 * also fire during construction. Collections are held by reference: replacing a collection
 * property notifies, while adding or removing items relies on ObservableCollection's own events.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace ELRITOR.Model.HibiscusModels
{
    /// <summary>
    /// Pairs a selected signal's name with the source it came from.
    /// </summary>
    public class PickedSignal : Notifier
    {
        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                NotifyPropertyChanged();
            }
        }

        private string signalSource;
        public string SignalSource
        {
            get { return signalSource; }
            set
            {
                signalSource = value;
                NotifyPropertyChanged();
            }
        }

        public PickedSignal(string name, string signalSource)
        {
            Name = name;
            SignalSource = signalSource;
        }
    }

    /// <summary>
    /// Wraps one signal name for display in a list.
    /// </summary>
    public class Signals : Notifier
    {
        private string signalName;
        public string SignalName
        {
            get { return signalName; }
            set
            {
                signalName = value;
                NotifyPropertyChanged();
            }
        }

        public Signals(string signalName)
        {
            SignalName = signalName;
        }
    }

    /// <summary>
    /// One tab of data sets: a header plus the address rows shown under it.
    /// </summary>
    public class DataSetTab : Notifier
    {
        private string header;
        public string Header
        {
            get { return header; }
            set
            {
                header = value;
                NotifyPropertyChanged();
            }
        }

        private ObservableCollection<DataSetsList> dataSetsLists;
        public ObservableCollection<DataSetsList> DataSetsLists
        {
            get { return dataSetsLists; }
            set
            {
                dataSetsLists = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The collection is stored as passed, so later changes made through either reference
        /// appear in the tab.
        /// </summary>
        public DataSetTab(string header, ObservableCollection<DataSetsList> dataSetsLists)
        {
            Header = header;
            DataSetsLists = dataSetsLists;
        }

    }
    /// <summary>
    /// One data set address row.
    /// </summary>
    public class DataSetsList : Notifier
    {
        private string address;
        public string Address
        {
            get { return address; }
            set
            {
                address = value;
                NotifyPropertyChanged();
            }
        }

        public DataSetsList(string address)
        {
            Address = address;
        }
    }
    /// <summary>
    /// Node of the navigation tree, recursive through Groups. XmlSerializer writes each table as a
    /// repeated NavigationTable element and each subgroup as a repeated NavigationGroup element
    /// directly under this node, with no wrapping list element.
    /// </summary>
    [XmlType]
    public class NavigationGroup : Notifier
    {
        [XmlElement("NavigationTable")]
        public List<NavigationTable> Tables { get; set; }

        [XmlElement("NavigationGroup")]
        public List<NavigationGroup> Groups { get; set; }

        /// <summary>
        /// Yields Tables first, then Groups, each in list order; it is computed on each read and
        /// not serialized. Both lists must be non-null, since Cast and Concat throw on a null
        /// source.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<object> Items => Tables.Cast<object>().Concat(Groups);

        /// <summary>
        /// Written as an XML attribute rather than a child element, and raises no change
        /// notification.
        /// </summary>
        [XmlAttribute]
        public string GroupType { get; set; }

        [XmlAttribute]
        private string signalSource;
        /// <summary>
        /// Serialized as an attribute and, unlike the other members of this class, raises change
        /// notifications.
        /// </summary>
        [XmlAttribute]
        public string SignalSource
        {
            get { return signalSource; }
            set
            {
                signalSource = value;
                NotifyPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Leaf of the navigation tree. With no attributes on its properties, Name and Tag are written
    /// as child elements, and neither raises change notifications.
    /// </summary>
    [XmlType]
    public class NavigationTable
    {
        public string Name { get; set; }
        public string Tag { get; set; }
    }

    /// <summary>
    /// GOOSE entry holding the names of the network interface, report, logical device and data set,
    /// plus a default transmission reason and the list of reasons to pick from.
    /// </summary>
    public class GooseReportList : Notifier
    {
        private string nameLan;
        public string NameLan
        {
            get { return nameLan; }
            set
            {
                nameLan = value;
                NotifyPropertyChanged();
            }
        }

        private string nameReport;
        public string NameReport
        {
            get { return nameReport; }
            set
            {
                nameReport = value;
                NotifyPropertyChanged();
            }
        }

        private string nameLogicalDevice;
        public string NameLogicalDevice
        {
            get { return nameLogicalDevice; }
            set
            {
                nameLogicalDevice = value;
                NotifyPropertyChanged();
            }
        }

        private string nameDataSet;
        public string NameDataSet
        {
            get { return nameDataSet; }
            set
            {
                nameDataSet = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the reason chosen by default; the setter does not require it to be a member of
        /// ListReasonsForTransfer.
        /// </summary>
        private ReasonsForTransfer defalutReasonsTransfer;
        public ReasonsForTransfer DefalutReasonsTransfer
        {
            get { return defalutReasonsTransfer; }
            set
            {
                defalutReasonsTransfer = value;
                NotifyPropertyChanged();
            }
        }

        private ObservableCollection<ReasonsForTransfer> listReasonsForTransfer;
        public ObservableCollection<ReasonsForTransfer> ListReasonsForTransfer
        {
            get { return listReasonsForTransfer; }
            set
            {
                listReasonsForTransfer = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// The parameter order puts the report name before the interface name, unlike the property
        /// order above, so callers must pass them in this order.
        /// </summary>
        public GooseReportList(string nameReport, string nameLan,
            string nameLogicalDevice, string nameDataSet, ReasonsForTransfer defalutReasonsTransfer, ObservableCollection<ReasonsForTransfer> listReasonsForTransfer)
        {
            NameReport = nameReport;
            NameLan = nameLan;
            NameLogicalDevice = nameLogicalDevice;
            NameDataSet = nameDataSet;
            DefalutReasonsTransfer = defalutReasonsTransfer;
            ListReasonsForTransfer = listReasonsForTransfer;
        }
    }

    /// <summary>
    /// Tree node for display. Only Children notifies, and only when the collection is replaced;
    /// Name is a plain auto-property, so renaming an existing node does not refresh bindings.
    /// </summary>
    public class TreeNodeViewModel : Notifier
    {
        private ObservableCollection<TreeNodeViewModel> children;
        public string Name { get; set; }

        public ObservableCollection<TreeNodeViewModel> Children
        {
            get { return children; }
            set
            {
                children = value;
                NotifyPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Report entry with the same shape as GooseReportList, except that a Buffered flag takes the
    /// place of the interface name.
    /// </summary>
    public class ReportsList : Notifier
    {
        private string nameReport;
        public string NameReport
        {
            get { return nameReport; }
            set
            {
                nameReport = value;
                NotifyPropertyChanged();
            }
        }

        private bool buffered;
        public bool Buffered
        {
            get { return buffered; }
            set
            {
                buffered = value;
                NotifyPropertyChanged();
            }
        }

        private string nameLogicalDevice;
        public string NameLogicalDevice
        {
            get { return nameLogicalDevice; }
            set
            {
                nameLogicalDevice = value;
                NotifyPropertyChanged();
            }
        }

        private string nameDataSet;
        public string NameDataSet
        {
            get { return nameDataSet; }
            set
            {
                nameDataSet = value;
                NotifyPropertyChanged();
            }
        }

        private ReasonsForTransfer defalutReasonsTransfer;
        public ReasonsForTransfer DefalutReasonsTransfer
        {
            get { return defalutReasonsTransfer; }
            set
            {
                defalutReasonsTransfer = value;
                NotifyPropertyChanged();
            }
        }

        private ObservableCollection<ReasonsForTransfer> listReasonsForTransfer;
        public ObservableCollection<ReasonsForTransfer> ListReasonsForTransfer
        {
            get { return listReasonsForTransfer; }
            set
            {
                listReasonsForTransfer = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Same argument order as the GooseReportList constructor, with buffered second.
        /// </summary>
        public ReportsList(string nameReport, bool buffered,
            string nameLogicalDevice, string nameDataSet, ReasonsForTransfer defalutReasonsTransfer, ObservableCollection<ReasonsForTransfer> listReasonsForTransfer)
        {
            NameReport = nameReport;
            Buffered = buffered;
            NameLogicalDevice = nameLogicalDevice;
            NameDataSet = nameDataSet;
            DefalutReasonsTransfer = defalutReasonsTransfer;
            ListReasonsForTransfer = listReasonsForTransfer;
        }
    }

    /// <summary>
    /// Transmission reason option: a display name and three independent flags for data change,
    /// quality change and data update. No combination is enforced, so all three may be false.
    /// </summary>
    public class ReasonsForTransfer : Notifier
    {
        private string nameReasons;
        public string NameReasons
        {
            get { return nameReasons; }
            set
            {
                nameReasons = value;
                NotifyPropertyChanged();
            }
        }

        private bool ifChangeData;
        public bool IfChangeData
        {
            get { return ifChangeData; }
            set
            {
                ifChangeData = value;
                NotifyPropertyChanged();
            }
        }

        private bool ifChangeQuality;
        public bool IfChangeQuality
        {
            get { return ifChangeQuality; }
            set
            {
                ifChangeQuality = value;
                NotifyPropertyChanged();
            }
        }

        private bool ifUpdateData;
        public bool IfUpdateData
        {
            get { return ifUpdateData; }
            set
            {
                ifUpdateData = value;
                NotifyPropertyChanged();
            }
        }

        public ReasonsForTransfer(string nameReasons, bool ifChangeData, bool ifChangeQuality, bool ifUpdateData)
        {
            NameReasons = nameReasons;
            IfChangeData = ifChangeData;
            IfChangeQuality = ifChangeQuality;
            IfUpdateData = ifUpdateData;
        }
    }
}
