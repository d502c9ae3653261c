/*
 * XML mapping of the Device element, which holds one BasicFunctionalSoftware section.
 */
using System.Xml.Serialization;

namespace ELRITOR.Model.HibiscusModels
{
    [XmlRoot(ElementName = "Device")]
    public class Device
    {
        [XmlElement(ElementName = "BasicFunctionalSoftware")]
        public BasicFunctionalSoftware BasicFunctionalSoftware { get; set; }
    }
}
