/*
 * Models tabbed data-set tables. Each DataSetTab has a header and an observable collection of
 * DataSetsList rows, and each row holds one address as text.
 */
namespace ELRITOR.Model.AdditionalModels.UserControlModels
{
    public class DataSetTab:Notifier
    {
        private string header;
        public string Header
        {
            get { return header; }
            set { header = value; NotifyPropertyChanged("Header"); }
        }
        private System.Collections.ObjectModel.ObservableCollection<DataSetsList> dataSetsLists;
        public System.Collections.ObjectModel.ObservableCollection<DataSetsList> DataSetsLists
        {
            get { return dataSetsLists; }
            // Replacing the collection notifies the view. Items added to the existing collection
            // are reported by the collection itself.
            set { dataSetsLists = value; NotifyPropertyChanged("DataSetsLists"); }
        }
        public DataSetTab(string header, System.Collections.ObjectModel.ObservableCollection<DataSetsList> dataSetsLists)
        {
            this.Header = header;
            DataSetsLists = dataSetsLists;
        }
    }

    public class DataSetsList : Notifier
    {
        private string address;
        /// <summary>
        /// The address is kept as a string, so no numeric format or range is enforced.
        /// </summary>
        public string Address
        {
            get { return address; }
            set { address = value; NotifyPropertyChanged("Address"); }
        }
        public DataSetsList(string address)
        {
            this.Address = address;
        }
    }
}
