/*
 * Holds the attributes of a probe element, which is a single name. The name is stored in the XML
 * attribute "Name" and can be copied onto a functional element. Each real change is bracketed by a
 * changing notice on the owning diagram element and a changed notice on this object, both keyed by
 * the attribute name.
 */
using System.Xml.Linq;

namespace Tumbleweed.ViewModels
{
    internal class ProbeAttributesViewModel : EntityAttributesViewModel
    {
        #region XML Serialization

        private const string NameXMLAttributeName = "Name";

        #endregion
        /// <summary>
        /// Hides the base class's empty static title with the probe's own caption.
        /// </summary>
        public static new string TypeNameForPropertiesDialogTitle => "Щуп";

        private string name = string.Empty;
        public string Name
        {
            get => name;
            set
            {
                if (name != value)
                {
                    // The owning element is told before the value changes and this object's
                    // listeners after it. Assigning an equal value raises neither notice.
                    DiagramEntity.NotifyPropertyChanging(NameXMLAttributeName);
                    name = value;
                    NotifyPropertyChanged(NameXMLAttributeName);
                }
            }
        }

        public virtual void CopyTo(Tumbleweed.FunctionalElements.FunctionalElement obj)
        {
            obj.Name = string.Copy(Name);
        }

        #region XML Serialization
        public override XElement ToXElement(XElement xelement)
        {
            xelement = base.ToXElement(xelement);
            xelement.SetAttributeValue(NameXMLAttributeName, Name);
            return xelement;
        }

        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
            // A missing attribute leaves the current name as it is, which is empty for a new
            // object. A present one goes through the setter, so it raises both notices.
            XAttribute ssAttribute = xelement.Attribute(NameXMLAttributeName);
            if (ssAttribute != null)
            {
                Name = ssAttribute.Value;
            }
        }
        #endregion

        public ProbeAttributesViewModel(DiagramProbeViewModel parent) : base(parent) { }


    }
}
