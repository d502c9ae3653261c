/*
 * SCL data set of LLN0 as the UI edits it: Name and IsEditName raise change notifications, and
 * each FCDA entry forms two reference strings, one for lists and one for the configuration.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace ELRITOR.Model
{
    /// <summary>
    /// Набор данных LLN0
    /// </summary>
    [XmlType(Namespace = SCL.Ns)]
    public class DataSet : Notifier
    {
        private string name;
        private bool isEditName;

        [XmlAttribute("name")]
        public string Name
        {
            get { return name; }
            set { name = value; NotifyPropertyChanged("Name"); }
        }

        [XmlAttribute("desc")]
        public string Desc { get; set; }

        [XmlElement("FCDA")]
        public ObservableCollection<FCDA> FCDA { get; set; } = new ObservableCollection<FCDA>();

        /// <summary>
        /// Имя набора открыто для редактирования
        /// </summary>
        [XmlIgnore]
        public bool IsEditName
        {
            get { return isEditName; }
            set { isEditName = value; NotifyPropertyChanged("IsEditName"); }
        }

        /// <summary>
        /// Compares against FCDA.Name, so the argument must be in that form, with the fc in
        /// brackets.
        /// </summary>
        public bool CheckIsExistByName(string nameFCDA) => FCDA.Any(r => r.Name == nameFCDA);

        /// <summary>
        /// Копирует имя, описание и состав другого набора
        /// </summary>
        public void SetState(DataSet dataSet)
        {
            Name = dataSet.Name;
            // Desc has no notification; only Name and FCDA refresh in the UI from here.
            Desc = dataSet.Desc;
            // The collection is new, but its FCDA objects are the same instances as in the source
            // set.
            FCDA = new ObservableCollection<FCDA>(dataSet.FCDA);
            // The FCDA property itself raises nothing, so the bound list is told of the new
            // collection here.
            NotifyPropertyChanged("FCDA");
        }

        /// <summary>
        /// The command parameter is ignored.
        /// </summary>
        public void OnEditNameCommandExecuted(object p)
        {
            IsEditName = true;
        }
    }

    /// <summary>
    /// Элемент набора данных: ссылка на DO или DA с функциональной связью fc
    /// </summary>
    [XmlType(Namespace = SCL.Ns)]
    public class FCDA
    {
        [XmlAttribute("ldInst")]
        public string LdInst { get; set; }

        [XmlAttribute("prefix")]
        public string Prefix { get; set; }

        [XmlAttribute("lnClass")]
        public string LnClass { get; set; }

        [XmlAttribute("lnInst")]
        public string LnInst { get; set; }

        [XmlAttribute("doName")]
        public string DoName { get; set; }

        /// <summary>
        /// May be empty or absent; both references then end at DoName. Dots in a nested name become
        /// $ in NameforCFG, so LD0, MMXU, 1, TotW, mag.f with fc MX give LD0/MMXU1$MX$TotW$mag$f.
        /// </summary>
        [XmlAttribute("daName")]
        public string DAName { get; set; }

        [XmlAttribute("fc")]
        public string Fc { get; set; }

        /// <summary>
        /// Ссылка вида LD0/GGIO1.Ind1.stVal [ST]
        /// </summary>
        [XmlIgnore]
        public string Name => $"{LdInst}/{Prefix}{LnClass}{LnInst}.{DoName}{(string.IsNullOrEmpty(DAName) ? "" : "." + DAName)} [{Fc}]";

        /// <summary>
        /// Ссылка для строки DE конфигурации, вида LD0/GGIO1$ST$Ind1$stVal
        /// </summary>
        [XmlIgnore]
        public string NameforCFG => $"{LdInst}/{Prefix}{LnClass}{LnInst}${Fc}${DoName}{(string.IsNullOrEmpty(DAName) ? "" : "$" + DAName.Replace('.', '$'))}";
    }
}
