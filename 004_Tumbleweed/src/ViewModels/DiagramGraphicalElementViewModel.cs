/*
 * A frame or a label drawn on a sheet with the rectangle and text tools. It has no connectors; its
 * attributes are its colours, border and (for a label) text format.
 */
using System.Xml.Linq;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Unlike functional elements, which find their attributes by type name, each subclass here
    /// creates its attributes view model directly in CreateAttributes.
    /// </summary>
    internal abstract class DiagramGraphicalElementViewModel : DiagramEntityViewModel
    {
        protected DiagramGraphicalElementViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
        }

        /// <summary>
        /// Lower bounds on the item's size, 10 by 10 here; the text box raises them to 20 by 15.
        /// </summary>
        public virtual double MinWidth => 10;
        public virtual double MinHeight => 10;

        public static DiagramGraphicalElementViewModel CreateRectangle(DiagramViewModel diagram)
        {
            var item = new DiagramRectangleViewModel(diagram);
            // Reading Attributes creates them now, as CreateFromItemName does, so whatever their
            // constructor sets holds before the new item is shown.
            _ = item.Attributes;
            return item;
        }

        public static DiagramGraphicalElementViewModel CreateTextBox(DiagramViewModel diagram)
        {
            var item = new DiagramTextBoxViewModel(diagram);
            _ = item.Attributes;
            return item;
        }

        /// <summary>
        /// The element is named after the type without its prefix and suffix, so
        /// DiagramTextBoxViewModel saves as "TextBox" and CreateFromItemName can rebuild it from
        /// that name.
        /// </summary>
        public override XElement ToXElement()
        {
            return ToXElement(new XElement(ItemNameOf(GetType())));
        }
    }

    internal sealed class DiagramRectangleViewModel : DiagramGraphicalElementViewModel
    {
        public DiagramRectangleViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
        }

        protected override EntityAttributesViewModel CreateAttributes() => new RectangleAttributesViewModel(this);
    }

    internal sealed class DiagramTextBoxViewModel : DiagramGraphicalElementViewModel
    {
        private const string TextAttributeName = "Text";

        public DiagramTextBoxViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
        }

        public override double MinWidth => 20;
        public override double MinHeight => 15;

        private string text = string.Empty;
        public string Text
        {
            get => text;
            // NotifyPropertyChanging runs before the assignment, so the sheet captures the old
            // text for undo.
            set { if (text != value) { NotifyPropertyChanging(TextAttributeName); text = value; NotifyPropertyChanged(); } }
        }

        protected override EntityAttributesViewModel CreateAttributes() => new TextBoxAttributesViewModel(this);

        protected override XElement ToXElement(XElement xelement)
        {
            // Text is written first; the base then adds the attributes and the position and size.
            xelement.SetAttributeValue(TextAttributeName, Text);
            return base.ToXElement(xelement);
        }

        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
            // A missing Text attribute gives an empty string, so Text is never left null after
            // loading.
            Text = xelement.Attribute(TextAttributeName)?.Value ?? string.Empty;
        }
    }
}
