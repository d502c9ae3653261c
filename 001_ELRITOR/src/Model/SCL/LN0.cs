/*
 * XmlSerializer mapping of LLN0 within an LDevice: its data sets, report control blocks, DOI
 * values, GOOSE subscriptions and GOOSE control blocks. DataSet and ReportControl are
 * ObservableCollections so the UI sees added and removed entries; the rest are plain lists.
 * GSEControl and ReportControl refer to a data set by its name in datSet, and nothing here checks
 * that the name exists. ExtRef.Address carries the publisher's address parameters, read through
 * the same Address.GetP as the Communication section.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace ELRITOR.Model
{
    /// <summary>
    /// Логический узел LLN0: наборы данных, отчёты, значения DOI, подписки и блоки GOOSE
    /// </summary>
    [XmlType(Namespace = SCL.Ns)]
    public class LN0
    {
        [XmlAttribute("desc")]
        public string Desc { get; set; }

        /// <summary>
        /// Initializers hold when the attribute is missing from the file or the node is built in
        /// code.
        /// </summary>
        [XmlAttribute("lnClass")]
        public string LnClass { get; set; } = "LLN0";

        [XmlAttribute("inst")]
        public string Inst { get; set; } = "";

        [XmlAttribute("lnType")]
        public string LnType { get; set; }

        [XmlElement("DataSet")]
        public ObservableCollection<DataSet> DataSet { get; set; } = new ObservableCollection<DataSet>();

        [XmlElement("ReportControl")]
        public ObservableCollection<ReportControl> ReportControl { get; set; } = new ObservableCollection<ReportControl>();

        /// <summary>
        /// Начальные значения объектов данных переносятся без разбора
        /// </summary>
        [XmlAnyElement("DOI", Namespace = SCL.Ns)]
        public XmlElement[] DOI { get; set; }

        /// <summary>
        /// Stays null when the file has no Inputs element; the ExtRef list is reached through it.
        /// </summary>
        [XmlElement("Inputs")]
        public Inputs Inputs { get; set; }

        [XmlElement("GSEControl")]
        public List<GSEControl> GSEControl { get; set; } = new List<GSEControl>();

        /// <summary>
        /// Exact, case-sensitive match on Name; a true result means the name is taken.
        /// </summary>
        public bool IsNameIsExist(string name) => DataSet.Any(r => r.Name == name);
    }

    /// <summary>
    /// Блок управления публикацией GOOSE
    /// </summary>
    [XmlType(Namespace = SCL.Ns)]
    public class GSEControl
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("desc")]
        public string Desc { get; set; }

        [XmlAttribute("datSet")]
        public string DatSet { get; set; }

        /// <summary>
        /// Unsigned, so a negative or non-numeric confRev fails the load.
        /// </summary>
        [XmlAttribute("confRev")]
        public uint ConfRev { get; set; }

        [XmlAttribute("type")]
        public string Type { get; set; } = "GOOSE";

        [XmlAttribute("appID")]
        public string AppID { get; set; }
    }

    /// <summary>
    /// Входящие сигналы (подписка GOOSE)
    /// </summary>
    [XmlType(Namespace = SCL.Ns)]
    public class Inputs
    {
        [XmlElement("ExtRef")]
        public List<ExtRef> ExtRef { get; set; } = new List<ExtRef>();
    }

    [XmlType(Namespace = SCL.Ns)]
    public class ExtRef
    {
        [XmlAttribute("iedName")]
        public string IedName { get; set; }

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

        [XmlAttribute("daName")]
        public string DaName { get; set; }

        [XmlAttribute("intAddr")]
        public string IntAddr { get; set; }

        [XmlAttribute("serviceType")]
        public string ServiceType { get; set; }

        [XmlAttribute("srcLDInst")]
        public string SrcLDInst { get; set; }

        /// <summary>
        /// SrcLDInst and SrcCBName name the publishing control block; Address may be null, so read
        /// it through GetAddressP, which then gives null.
        /// </summary>
        [XmlAttribute("srcCBName")]
        public string SrcCBName { get; set; }

        /// <summary>
        /// Адрес публикующего GOOSE блока (MAC-Address, APPID, VLAN-ID, VLAN-PRIORITY, ConfRev)
        /// </summary>
        [XmlElement("Address")]
        public Address Address { get; set; }

        /// <summary>
        /// Значение параметра адреса по типу или null, если его нет
        /// </summary>
        public string GetAddressP(string key) => Address?.GetP(key);
    }
}
