/*
 * A sheet item with a place and a size and an attributes view model: functional elements,
 * graphical elements and probes. A saved item is an XML element named after its type without the
 * "Diagram" prefix and "ViewModel" suffix, so a DragObject, a saved sheet and a pasted item all
 * find their view model by that name.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    internal abstract class DiagramEntityViewModel : DiagramItemViewModelBase
    {
        private const string LeftAttributeName = "Left";
        private const string TopAttributeName = "Top";
        private const string WidthAttributeName = "Width";
        private const string HeightAttributeName = "Height";

        protected DiagramEntityViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
        }

        private EntityAttributesViewModel attributes;
        /// <summary>
        /// Атрибуты элемента, made on first use by CreateAttributes: the functional element or
        /// attributes view model named after the view model.
        /// </summary>
        public EntityAttributesViewModel Attributes => attributes ??= CreateAttributes();

        protected virtual EntityAttributesViewModel CreateAttributes() => null;

        private bool isInvalid;
        public bool IsInvalid
        {
            get => isInvalid;
            set
            {
                if (isInvalid != value)
                {
                    isInvalid = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private double left;
        public double Left
        {
            get => left;
            set { if (left != value) { NotifyPropertyChanging(LeftAttributeName); left = value; NotifyPropertyChanged(); } }
        }

        private double top;
        public double Top
        {
            get => top;
            set { if (top != value) { NotifyPropertyChanging(TopAttributeName); top = value; NotifyPropertyChanged(); } }
        }

        private double width;
        public virtual double Width
        {
            get => width;
            set { if (width != value) { NotifyPropertyChanging(WidthAttributeName); width = value; NotifyPropertyChanged(); } }
        }

        private double height;
        public virtual double Height
        {
            get => height;
            set { if (height != value) { NotifyPropertyChanging(HeightAttributeName); height = value; NotifyPropertyChanged(); } }
        }

        /// <summary>
        /// XML name of a view model type: "DiagramAndGateViewModel" gives "AndGate".
        /// </summary>
        public static string ItemNameOf(Type viewModelType)
        {
            string name = viewModelType.Name;
            if (name.StartsWith("Diagram"))
                name = name.Substring("Diagram".Length);
            if (name.EndsWith("ViewModel"))
                name = name.Substring(0, name.Length - "ViewModel".Length);
            return name;
        }

        /// <summary>
        /// Creates the view model that an XML item name stands for, or null for an unknown name.
        /// </summary>
        public static DiagramItemViewModelBase CreateFromItemName(string itemName, DiagramViewModel diagram)
        {
            Type type = typeof(DiagramEntityViewModel).Assembly.GetType("Tumbleweed.ViewModels.Diagram" + itemName + "ViewModel");
            if (type == null || type.IsAbstract || !typeof(DiagramItemViewModelBase).IsAssignableFrom(type))
                return null;
            var item = (DiagramItemViewModelBase)Activator.CreateInstance(type, diagram);
            // The attributes are made at once, so what their constructors set (validity, default
            // values) holds before the item is read or shown.
            if (item is DiagramEntityViewModel entity)
                _ = entity.Attributes;
            return item;
        }

        /// <summary>
        /// Creates the view model for a toolbox item dropped on a sheet. The DragObject carries the
        /// functional element type; its view model has the same name between "Diagram" and
        /// "ViewModel" and lays itself out. Its attributes then take their first values, such as
        /// the next free name of a variable or input command.
        /// </summary>
        public static DiagramEntityViewModel CreateFromDragObject(DragObject dragObject, DiagramViewModel diagram)
        {
            var entity = CreateFromItemName(dragObject.ContentType.Name, diagram) as DiagramEntityViewModel;
            entity?.Attributes?.InitializeDragObject();
            return entity;
        }

        protected override XElement ToXElement(XElement xelement)
        {
            Attributes?.ToXElement(xelement);
            xelement.SetAttributeValue(LeftAttributeName, XmlNumber.Format(Left));
            xelement.SetAttributeValue(TopAttributeName, XmlNumber.Format(Top));
            xelement.SetAttributeValue(WidthAttributeName, XmlNumber.Format(Width));
            xelement.SetAttributeValue(HeightAttributeName, XmlNumber.Format(Height));
            return base.ToXElement(xelement);
        }

        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
            var culture = Diagram?.Device?.Culture;
            XAttribute attribute;
            double value;
            if ((attribute = xelement.Attribute(LeftAttributeName)) != null && XmlNumber.TryParse(attribute.Value, culture, out value))
                Left = value;
            if ((attribute = xelement.Attribute(TopAttributeName)) != null && XmlNumber.TryParse(attribute.Value, culture, out value))
                Top = value;
            if ((attribute = xelement.Attribute(WidthAttributeName)) != null && XmlNumber.TryParse(attribute.Value, culture, out value))
                Width = value;
            if ((attribute = xelement.Attribute(HeightAttributeName)) != null && XmlNumber.TryParse(attribute.Value, culture, out value))
                Height = value;
            Attributes?.FromXElement(xelement);
        }
    }
}
