/*
 * XmlSerializer mapping of the SCL DataTypeTemplates section. Types refer to one another by id
 * strings: a DO or SDO names a DOType through Type, and a DA or BDA names a DAType or EnumType
 * through Type when its bType is a structure or enumeration. Nothing here resolves those ids; the
 * lists are plain collections in file order. The boolean trigger attributes carry
 * DefaultValue(false), so the serializer leaves them out of the output when they are false.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ELRITOR.Model
{
    [XmlType(Namespace = SCL.Ns)]
    public class DataTypeTemplates
    {
        [XmlElement("LNodeType")]
        public List<LNodeType> LNodeType { get; set; } = new List<LNodeType>();

        [XmlElement("DOType")]
        public List<DOType> DOType { get; set; } = new List<DOType>();

        [XmlElement("DAType")]
        public List<DAType> DAType { get; set; } = new List<DAType>();

        [XmlElement("EnumType")]
        public List<EnumType> EnumType { get; set; } = new List<EnumType>();
    }

    [XmlType(Namespace = SCL.Ns)]
    public class LNodeType
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("lnClass")]
        public string LnClass { get; set; }

        [XmlElement("DO")]
        public List<DO> DO { get; set; } = new List<DO>();
    }

    [XmlType(Namespace = SCL.Ns)]
    public class DO
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Id of a DOType in this section.
        /// </summary>
        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlAttribute("desc")]
        public string Desc { get; set; }
    }

    [XmlType(Namespace = SCL.Ns)]
    public class DOType
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("cdc")]
        public string Cdc { get; set; }

        [XmlAttribute("desc")]
        public string Desc { get; set; }

        /// <summary>
        /// SDO and DA are kept in separate lists, so on save all SDO elements come before all DA
        /// elements, whatever their order in the file.
        /// </summary>
        [XmlElement("SDO")]
        public List<SDO> SDO { get; set; } = new List<SDO>();

        [XmlElement("DA")]
        public List<DA> DA { get; set; } = new List<DA>();
    }

    /// <summary>
    /// Вложенный объект данных в DOType, с теми же атрибутами, что и DO
    /// </summary>
    [XmlType(Namespace = SCL.Ns)]
    public class SDO : DO
    {
    }

    [XmlType(Namespace = SCL.Ns)]
    public class DA
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("desc")]
        public string Desc { get; set; }

        [XmlAttribute("fc")]
        public string Fc { get; set; }

        [XmlAttribute("bType")]
        public string BType { get; set; }

        /// <summary>
        /// In SCL it names a DAType for bType Struct or an EnumType for bType Enum; nothing here
        /// checks it.
        /// </summary>
        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlAttribute("valKind")]
        public string ValKind { get; set; }

        [XmlAttribute("dchg"), DefaultValue(false)]
        public bool Dchg { get; set; }

        [XmlAttribute("qchg"), DefaultValue(false)]
        public bool Qchg { get; set; }

        [XmlAttribute("dupd"), DefaultValue(false)]
        public bool Dupd { get; set; }
    }

    [XmlType(Namespace = SCL.Ns)]
    public class DAType
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlElement("BDA")]
        public List<BDA> BDA { get; set; } = new List<BDA>();
    }

    [XmlType(Namespace = SCL.Ns)]
    public class BDA
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("bType")]
        public string BType { get; set; }

        /// <summary>
        /// Like DA.Type, names a further DAType or EnumType for nested structures.
        /// </summary>
        [XmlAttribute("type")]
        public string Type { get; set; }
    }

    [XmlType(Namespace = SCL.Ns)]
    public class EnumType
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlElement("EnumVal")]
        public List<EnumVal> EnumVal { get; set; } = new List<EnumVal>();
    }

    [XmlType(Namespace = SCL.Ns)]
    public class EnumVal
    {
        /// <summary>
        /// Read as an integer, so a non-numeric ord makes the load fail.
        /// </summary>
        [XmlAttribute("ord")]
        public int Ord { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}
