/*
 * Report control block of LLN0 with its trigger options, optional fields and instance count,
 * mapped for XmlSerializer. TrgOps and OptFields fold their flags into bit masks through
 * TriggersValue. The class derives from Notifier, but its properties are plain auto-properties
 * that raise nothing, so code that changes them calls UpdateData for the bindings to re-read the
 * values.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace ELRITOR.Model
{
    /// <summary>
    /// Блок управления отчётами LLN0
    /// </summary>
    [XmlType(Namespace = SCL.Ns)]
    public class ReportControl : Notifier
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("desc")]
        public string Desc { get; set; }

        [XmlAttribute("datSet")]
        public string DatSet { get; set; }

        /// <summary>
        /// Integrity period, read as unsigned; SCL gives it in milliseconds.
        /// </summary>
        [XmlAttribute("intgPd")]
        public uint IntgPd { get; set; }

        [XmlAttribute("rptID")]
        public string RptID { get; set; }

        [XmlAttribute("confRev")]
        public uint ConfRev { get; set; }

        /// <summary>
        /// Written on every save, since it has no DefaultValue.
        /// </summary>
        [XmlAttribute("buffered")]
        public bool Buffered { get; set; }

        [XmlAttribute("bufTime")]
        public uint BufTime { get; set; }

        /// <summary>
        /// "True" - несколько экземпляров блока (по RptEnabled.Max)
        /// </summary>
        [XmlAttribute("indexed")]
        public string Indexed { get; set; }

        [XmlElement("TrgOps")]
        public TrgOps TrgOps { get; set; } = new TrgOps();

        [XmlElement("OptFields")]
        public OptFields OptFields { get; set; } = new OptFields();

        [XmlElement("RptEnabled")]
        public RptEnabled RptEnabled { get; set; } = new RptEnabled();

        /// <summary>
        /// Обновляет привязки после изменения полей из кода
        /// </summary>
        public void UpdateData()
        {
            // By the INotifyPropertyChanged convention a null name means all properties, so every
            // binding to this block re-reads.
            NotifyPropertyChanged(null);
        }
    }

    /// <summary>
    /// Условия формирования отчёта
    /// </summary>
    [XmlType(Namespace = SCL.Ns)]
    public class TrgOps
    {
        /// <summary>
        /// DefaultValue(false) drops these attributes from the output when false, and a missing one
        /// reads as false.
        /// </summary>
        [XmlAttribute("dchg"), DefaultValue(false)]
        public bool Dchg { get; set; }

        [XmlAttribute("qchg"), DefaultValue(false)]
        public bool Qchg { get; set; }

        [XmlAttribute("dupd"), DefaultValue(false)]
        public bool Dupd { get; set; }

        /// <summary>
        /// Period sets bit 8 of TriggersValue; with dchg and the default gi the mask is 1 | 8 | 16
        /// = 25.
        /// </summary>
        [XmlAttribute("period"), DefaultValue(false)]
        public bool Period { get; set; }

        /// <summary>
        /// The initializer makes a missing gi attribute read as true, and DefaultValue(true) leaves
        /// it out of the output when true; only false is written.
        /// </summary>
        [XmlAttribute("gi"), DefaultValue(true)]
        public bool Gi { get; set; } = true;

        /// <summary>
        /// Битовая маска условий: dchg 1, qchg 2, dupd 4, period 8, gi 16
        /// </summary>
        [XmlIgnore]
        public int TriggersValue => (Dchg ? 1 : 0) | (Qchg ? 2 : 0) | (Dupd ? 4 : 0) | (Period ? 8 : 0) | (Gi ? 16 : 0);
    }

    /// <summary>
    /// Необязательные поля отчёта
    /// </summary>
    [XmlType(Namespace = SCL.Ns)]
    public class OptFields
    {
        [XmlAttribute("seqNum"), DefaultValue(false)]
        public bool SeqNum { get; set; }

        [XmlAttribute("timeStamp"), DefaultValue(false)]
        public bool TimeStamp { get; set; }

        [XmlAttribute("reasonCode"), DefaultValue(false)]
        public bool ReasonCode { get; set; }

        [XmlAttribute("dataSet"), DefaultValue(false)]
        public bool DataSet { get; set; }

        [XmlAttribute("dataRef"), DefaultValue(false)]
        public bool DataRef { get; set; }

        [XmlAttribute("bufOvfl"), DefaultValue(false)]
        public bool BufOvfl { get; set; }

        [XmlAttribute("entryID"), DefaultValue(false)]
        public bool EntryID { get; set; }

        /// <summary>
        /// configRef is the top bit of the mask; seqNum, timeStamp and dataSet alone give 1 + 2 + 8
        /// = 11.
        /// </summary>
        [XmlAttribute("configRef"), DefaultValue(false)]
        public bool ConfigRef { get; set; }

        /// <summary>
        /// Битовая маска полей: seqNum 1, timeStamp 2, reasonCode 4, dataSet 8, dataRef 16,
        /// bufOvfl 32, entryID 64, configRef 128
        /// </summary>
        [XmlIgnore]
        public int TriggersValue => (SeqNum ? 1 : 0) | (TimeStamp ? 2 : 0) | (ReasonCode ? 4 : 0) | (DataSet ? 8 : 0)
            | (DataRef ? 16 : 0) | (BufOvfl ? 32 : 0) | (EntryID ? 64 : 0) | (ConfigRef ? 128 : 0);
    }

    [XmlType(Namespace = SCL.Ns)]
    public class RptEnabled
    {
        /// <summary>
        /// Number of instances of the block; the initializer makes it one when max is missing.
        /// </summary>
        [XmlAttribute("max")]
        public uint Max { get; set; } = 1;
    }
}
