/*
 * Attributes shared by the frame and the label: fill and border colours, border thickness and
 * dash pattern. Colours are saved as #AARRGGBB text and dashes as the row of Helpers.DashStyles;
 * reading also accepts a colour as the row of Helpers.Colors.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using System.Xml.Linq;
using Tumbleweed.Helpers;
using DashStyles = Tumbleweed.Helpers.DashStyles;

namespace Tumbleweed.ViewModels
{
    internal abstract class GraphicalElementAttributesViewModel : EntityAttributesViewModel
    {
        /// <summary>
        /// Names of the XML attributes that ToXElement writes and FromXElement reads; a stored
        /// element without one of them keeps the current value of that property.
        /// </summary>
        private const string FillColorAttributeName = "FillColor";
        private const string BorderColorAttributeName = "BorderColor";
        private const string BorderThicknessAttributeName = "BorderThickness";
        private const string DashStyleAttributeName = "DashStyle";

        protected GraphicalElementAttributesViewModel(DiagramGraphicalElementViewModel parent) : base(parent)
        {
            // The defaults go through the setters, so they raise the same notifications as a later
            // edit: transparent fill, black border one unit thick, and dash row 0.
            FillBrush = Brushes.Transparent;
            BorderBrush = Brushes.Black;
            BorderThickness = 1;
            DashStyle = DashStyles.GetDashStyleByIndex(0);
        }

        private SolidColorBrush fillBrush;
        public SolidColorBrush FillBrush
        {
            get => fillBrush;
            // Each setter does nothing when the value is unchanged; otherwise the owning
            // DiagramEntity is told before the field is written, and this view model raises
            // PropertyChanged after.
            set { if (fillBrush != value) { DiagramEntity.NotifyPropertyChanging(nameof(FillBrush)); fillBrush = value; NotifyPropertyChanged(); } }
        }

        private SolidColorBrush borderBrush;
        public SolidColorBrush BorderBrush
        {
            get => borderBrush;
            set { if (borderBrush != value) { DiagramEntity.NotifyPropertyChanging(nameof(BorderBrush)); borderBrush = value; NotifyPropertyChanged(); } }
        }

        private double borderThickness;
        public double BorderThickness
        {
            get => borderThickness;
            set { if (borderThickness != value) { DiagramEntity.NotifyPropertyChanging(nameof(BorderThickness)); borderThickness = value; NotifyPropertyChanged(); } }
        }

        private DoubleCollection dashStyle;
        public DoubleCollection DashStyle
        {
            get => dashStyle;
            // DoubleCollection is compared by reference, so a separate collection with the same
            // dashes still counts as a change.
            set { if (dashStyle != value) { DiagramEntity.NotifyPropertyChanging(nameof(DashStyle)); dashStyle = value; NotifyPropertyChanged(); } }
        }

        public override XElement ToXElement(XElement xelement)
        {
            xelement = base.ToXElement(xelement);
            // Color.ToString gives the #AARRGGBB text, for example #FF000000 for black, which
            // BrushFromXml reads back through ColorConverter.
            xelement.SetAttributeValue(FillColorAttributeName, FillBrush.Color.ToString());
            xelement.SetAttributeValue(BorderColorAttributeName, BorderBrush.Color.ToString());
            xelement.SetAttributeValue(BorderThicknessAttributeName, XmlNumber.Format(BorderThickness));
            // A dash pattern not found in Helpers.DashStyles is saved as row 0.
            xelement.SetAttributeValue(DashStyleAttributeName, (DashStyles.GetIndexByDashStyle(DashStyle) ?? 0).ToString());
            return xelement;
        }

        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
            XAttribute attr;
            if ((attr = xelement.Attribute(FillColorAttributeName)) != null)
                FillBrush = BrushFromXml(attr.Value);
            if ((attr = xelement.Attribute(BorderColorAttributeName)) != null)
                BorderBrush = BrushFromXml(attr.Value);
            // The thickness is parsed with the culture of the diagram's device, or with null when
            // there is no diagram or no device; text that fails to parse leaves the thickness as
            // it was.
            if ((attr = xelement.Attribute(BorderThicknessAttributeName)) != null
                && XmlNumber.TryParse(attr.Value, DiagramEntity.Diagram?.Device?.Culture, out double thickness))
                BorderThickness = thickness;
            // The row is parsed as an invariant integer; a row that GetDashStyleByIndex does not
            // know keeps the current pattern.
            if ((attr = xelement.Attribute(DashStyleAttributeName)) != null
                && Int32.TryParse(attr.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int index))
                DashStyle = DashStyles.GetDashStyleByIndex(index) ?? DashStyle;
        }

        /// <summary>
        /// Text that parses as an integer, for example "3", is a row of Helpers.Colors, and a row
        /// with no brush gives a transparent one; any other text, such as #FF000000, goes to
        /// ColorConverter, whose exceptions on unreadable text are not caught here.
        /// </summary>
        private static SolidColorBrush BrushFromXml(string value)
        {
            if (Int32.TryParse(value, out int index))
                return Helpers.Colors.GetBrushByIndex(index) ?? Brushes.Transparent;
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(value));
        }
    }
}
