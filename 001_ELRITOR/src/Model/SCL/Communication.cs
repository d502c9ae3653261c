/*
 * XmlSerializer mapping of the SCL Communication section: one SubNetwork holding one ConnectedAP,
 * whose Address and GSE entries carry the network parameters of the device and of each GOOSE
 * control block. Address keeps its parameters as a list of type/value pairs, read and written
 * through GetP and SetP, so parameters of any type survive a load. Every class is bound to the SCL
 * namespace, which the serializer needs to match the elements of a CID file.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ELRITOR.Model
{
    [XmlType(Namespace = SCL.Ns)]
    public class Communication
    {
        [XmlElement("SubNetwork")]
        public SubNetwork SubNetwork { get; set; } = new SubNetwork();
    }

    [XmlType(Namespace = SCL.Ns)]
    public class SubNetwork
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlElement("ConnectedAP")]
        public ConnectedAP ConnectedAP { get; set; } = new ConnectedAP();
    }

    [XmlType(Namespace = SCL.Ns)]
    public class ConnectedAP
    {
        [XmlAttribute("iedName")]
        public string IedName { get; set; }

        [XmlAttribute("apName")]
        public string ApName { get; set; }

        /// <summary>
        /// Unlike GSE.Address, this has no initializer, so it stays null when the file has no
        /// Address element here.
        /// </summary>
        [XmlElement("Address")]
        public Address Address { get; set; }

        [XmlElement("GSE")]
        public List<GSE> GSE { get; set; } = new List<GSE>();
    }

    /// <summary>
    /// Адрес из параметров P (например, type="MAC-Address", "APPID", "VLAN-ID", "VLAN-PRIORITY")
    /// </summary>
    [XmlType(Namespace = SCL.Ns)]
    public class Address
    {
        [XmlElement("P")]
        public List<P> P { get; set; } = new List<P>();

        /// <summary>
        /// Значение параметра с указанным типом или null
        /// </summary>
        public string GetP(string type) => P.FirstOrDefault(r => r.Type == type)?.Value;

        /// <summary>
        /// Updates the first parameter of that type, or appends a new one; if the list holds
        /// duplicates, only the first changes, and it is also the one GetP returns.
        /// </summary>
        public void SetP(string type, string value)
        {
            P p = P.FirstOrDefault(r => r.Type == type);
            if (p == null)
            {
                p = new P() { Type = type };
                P.Add(p);
            }
            p.Value = value;
        }
    }

    [XmlType(Namespace = SCL.Ns)]
    public class P
    {
        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    /// <summary>
    /// Параметры публикации GOOSE блока управления cbName логического устройства ldInst
    /// </summary>
    [XmlType(Namespace = SCL.Ns)]
    public class GSE
    {
        [XmlAttribute("ldInst")]
        public string LdInst { get; set; }

        [XmlAttribute("cbName")]
        public string CbName { get; set; }

        [XmlElement("Address")]
        public Address Address { get; set; } = new Address();

        [XmlElement("MinTime")]
        public Duration MinTime { get; set; } = new Duration();

        [XmlElement("MaxTime")]
        public Duration MaxTime { get; set; } = new Duration();
    }

    /// <summary>
    /// Время в единицах unit с множителем multiplier (например, мс: unit="s" multiplier="m")
    /// </summary>
    [XmlType(Namespace = SCL.Ns)]
    public class Duration
    {
        [XmlAttribute("unit")]
        public string Unit { get; set; } = "s";

        [XmlAttribute("multiplier")]
        public string Multiplier { get; set; } = "m";

        /// <summary>
        /// Text that is not an unsigned integer makes the whole deserialization fail.
        /// </summary>
        [XmlText]
        public uint Value { get; set; }
    }
}
