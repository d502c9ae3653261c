/*
 * Root of everything that lies on a sheet: functional elements, graphical elements, probes and
 * connections. Holds the identity, the owning sheet, selection and drawing order, and the XML
 * hooks through which a sheet saves and loads its items.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Tumbleweed.ViewModels
{
    internal abstract class DiagramItemViewModelBase : INotifyPropertyChanged
    {
        private const string IdAttributeName = "Id";
        private const string ZIndexAttributeName = "ZIndex";
        private const string ParentIdAttributeName = "ParentId";

        public event PropertyChangedEventHandler PropertyChanged;

        protected DiagramItemViewModelBase(DiagramViewModel parentDiagram)
        {
            Diagram = parentDiagram;
        }

        public Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Лист схемы, на котором лежит элемент.
        /// </summary>
        public DiagramViewModel Diagram { get; set; }

        /// <summary>
        /// Empty for an item of its own; ResizeThumb resizes only such items.
        /// </summary>
        public Guid ParentId { get; set; } = Guid.Empty;

        private bool isSelected;
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private int zIndex;
        public int ZIndex
        {
            get => zIndex;
            set
            {
                if (zIndex != value)
                {
                    NotifyPropertyChanging(nameof(ZIndex));
                    zIndex = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public void NotifyPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Called before a saved value changes, so the sheet can keep the old state for undo.
        /// </summary>
        public void NotifyPropertyChanging(string name)
        {
            Diagram?.CaptureChange(this);
        }

        /// <summary>
        /// Записывает элемент в XML-элемент с именем его типа.
        /// </summary>
        public abstract XElement ToXElement();

        protected virtual XElement ToXElement(XElement xelement)
        {
            xelement.SetAttributeValue(IdAttributeName, Id.ToString());
            xelement.SetAttributeValue(ZIndexAttributeName, ZIndex.ToString());
            if (ParentId != Guid.Empty)
                xelement.SetAttributeValue(ParentIdAttributeName, ParentId.ToString());
            return xelement;
        }

        public virtual void FromXElement(XElement xelement)
        {
            XAttribute attribute;
            if ((attribute = xelement.Attribute(IdAttributeName)) != null)
                Id = new Guid(attribute.Value);
            if ((attribute = xelement.Attribute(ZIndexAttributeName)) != null && int.TryParse(attribute.Value, out int z))
                ZIndex = z;
            if ((attribute = xelement.Attribute(ParentIdAttributeName)) != null)
                ParentId = new Guid(attribute.Value);
        }
    }
}
