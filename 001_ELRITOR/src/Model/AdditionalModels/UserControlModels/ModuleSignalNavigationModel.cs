/*
 * Defines an XML-serializable navigation tree. A group holds child tables and nested groups, which
 * serialize as repeated NavigationTable and NavigationGroup elements.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ELRITOR.Model.AdditionalModels.UserControlModels
{
    [XmlType]
    public class NavigationGroup : Notifier
    {
        [XmlElement("NavigationTable")] 
        public List<NavigationTable> Tables { get; set; }
        [XmlElement("NavigationGroup")] 
        public List<NavigationGroup> Groups { get; set; }
        /// <summary>
        /// Combines both lists lazily, tables first and then groups. It reads the current contents
        /// on each enumeration and is left out of the XML.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<object> Items { get => Tables.Cast<object>().Concat(Groups); }
        
        [XmlAttribute] 
        public string GroupType { get; set; }
        [XmlAttribute]
        private string signalSource;
        [XmlAttribute]
        public string SignalSource
        {
            get { return signalSource; }
            set { signalSource = value; NotifyPropertyChanged("SignalSource"); }
        }
    }

    [XmlType]
    public class NavigationTable
    {
        public string Name { get; set; }
        public string Tag { get; set; }
    }
}
