/*
 * XML root of a Project document, holding its DB element and the Device element that carries the
 * signal sections.
 */
using ELRITOR.Model.HibiscusModels.CardDataBase;
using System.Xml.Serialization;

namespace ELRITOR.Model.HibiscusModels
{
    [XmlRoot(ElementName = "Project")]
    public class ProjectCardData
    {
        [XmlElement(ElementName = "DB")]
        public DB DB { get; set; }
        [XmlElement(ElementName = "Device")]
        public Device Device { get; set; }
    }
}
