/*
 * Root of the SCL (CID) model: Deserialize turns the bytes of a CID file into this tree through
 * XmlSerializer, and every class of the model takes the namespace in Ns, so only elements in that
 * namespace are matched. Communication and DataTypeTemplates start as empty objects, while Header
 * and IED stay null when the file lacks them. Services and the DOI elements of each LN0 are kept
 * as raw XML elements, so their content is held without being parsed.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ELRITOR.Model
{
    /// <summary>
    /// Корневой элемент файла описания сервера МЭК 61850 (SCL/CID) для XmlSerializer.
    /// Имена элементов и атрибутов - по схеме SCL (МЭК 61850-6).
    /// </summary>
    [XmlRoot("SCL", Namespace = Ns)]
    [XmlType(Namespace = Ns)]
    public class SCL
    {
        /// <summary>
        /// Elements outside this namespace are not bound to the model properties.
        /// </summary>
        public const string Ns = "http://www.iec.ch/61850/2003/SCL";

        [XmlAttribute("version")]
        public string Version { get; set; }

        [XmlAttribute("revision")]
        public string Revision { get; set; }

        [XmlElement("Header")]
        public Header Header { get; set; }

        [XmlElement("Communication")]
        public Communication Communication { get; set; } = new Communication();

        [XmlElement("IED")]
        public IED IED { get; set; }

        [XmlElement("DataTypeTemplates")]
        public DataTypeTemplates DataTypeTemplates { get; set; } = new DataTypeTemplates();

        /// <summary>
        /// Читает SCL из содержимого CID файла
        /// </summary>
        public static SCL Deserialize(byte[] fileData)
        {
            // A new serializer on each call; the framework caches the generated serialization code
            // for this constructor form, so repeated loads do not rebuild it.
            XmlSerializer serializer = new XmlSerializer(typeof(SCL));
            // Malformed XML or a value that does not fit a property type makes Deserialize throw
            // InvalidOperationException.
            using (XmlReader reader = XmlReader.Create(new MemoryStream(fileData)))
            {
                return (SCL)serializer.Deserialize(reader);
            }
        }
    }

    [XmlType(Namespace = SCL.Ns)]
    public class Header
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("version")]
        public string Version { get; set; }

        [XmlAttribute("revision")]
        public string Revision { get; set; }

        [XmlAttribute("toolID")]
        public string ToolID { get; set; }

        [XmlAttribute("nameStructure")]
        public string NameStructure { get; set; }
    }

    [XmlType(Namespace = SCL.Ns)]
    public class IED
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("desc")]
        public string Desc { get; set; }

        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlAttribute("manufacturer")]
        public string Manufacturer { get; set; }

        [XmlAttribute("configVersion")]
        public string ConfigVersion { get; set; }

        /// <summary>
        /// Службы сервера переносятся без разбора
        /// </summary>
        [XmlAnyElement("Services", Namespace = SCL.Ns)]
        public XmlElement Services { get; set; }

        [XmlElement("AccessPoint")]
        public AccessPoint AccessPoint { get; set; } = new AccessPoint();
    }

    [XmlType(Namespace = SCL.Ns)]
    public class AccessPoint
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Created empty, so a model built in code has a Server to add devices to.
        /// </summary>
        [XmlElement("Server")]
        public Server Server { get; set; } = new Server();
    }

    [XmlType(Namespace = SCL.Ns)]
    public class Server
    {
        [XmlElement("LDevice")]
        public List<LDevice> LDevice { get; set; } = new List<LDevice>();
    }

    [XmlType(Namespace = SCL.Ns)]
    public class LDevice
    {
        [XmlAttribute("inst")]
        public string Inst { get; set; }

        [XmlAttribute("desc")]
        public string Desc { get; set; }

        [XmlElement("LN0")]
        public LN0 LN0 { get; set; }

        /// <summary>
        /// LN entries of the device; LN0 is a separate property and null when absent.
        /// </summary>
        [XmlElement("LN")]
        public List<LN> LN { get; set; } = new List<LN>();
    }

    [XmlType(Namespace = SCL.Ns)]
    public class LN
    {
        [XmlAttribute("desc")]
        public string Desc { get; set; }

        [XmlAttribute("prefix")]
        public string Prefix { get; set; }

        [XmlAttribute("lnClass")]
        public string LnClass { get; set; }

        /// <summary>
        /// Integer, unlike LN0.Inst which is text, so a non-numeric inst on any LN fails the whole
        /// load.
        /// </summary>
        [XmlAttribute("inst")]
        public int Inst { get; set; }

        [XmlAttribute("lnType")]
        public string LnType { get; set; }
    }
}
