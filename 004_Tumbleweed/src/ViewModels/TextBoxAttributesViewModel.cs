/*
 * Keeps a diagram label's text formatting: color, font size, font name, bold, italic and
 * underline, on top of the shared graphical attributes of its base class. Each setter notifies the
 * owning diagram entity before the field changes and raises its own change notice after it, and
 * skips both when the value is unchanged. The constructor builds a sorted list of installed font
 * families and sets the defaults. FromXElement then overwrites only the attributes that are
 * present and readable. ToXElement writes all six attributes next to the base class's own, in the
 * text forms that FromXElement reads back.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Tumbleweed.Helpers;
using System.Windows.Media;

namespace Tumbleweed.ViewModels
{
    sealed class TextBoxAttributesViewModel : GraphicalElementAttributesViewModel
    {
        /// <summary>
        /// These constants are the XML attribute names. The font and style setters also use them as
        /// the names in their change notices, where they match the property names. TextBrush
        /// notices use nameof instead, because TextColor is not its property name.
        /// </summary>
        private const string TextColorAttributeName = "TextColor";
        private const string FontSizeAttributeName = "FontSize";
        private const string FontNameAttributeName = "FontName";
        private const string IsBoldAttributeName = "IsBold";
        private const string IsItalicAttributeName = "IsItalic";
        private const string IsUnderlineAttributeName = "IsUnderline";

        /// <summary>
        /// Title text that the properties dialog shows for a label. It is static, so it is read
        /// from the type without an instance.
        /// </summary>
        public static string TypeNameForPropertiesDialogTitle { get { return "Надпись"; } }

        private SolidColorBrush textBrush;
        public SolidColorBrush TextBrush
        {
            get { return textBrush; }
            set
            {
                // For this brush type, != compares references, so a new brush of the same color
                // still counts as a change and raises both notices.
                if (textBrush != value)
                {
                    // The entity is notified before the assignment, so a handler of the changing
                    // notice still reads the old value. The other setters follow the same order.
                    DiagramEntity.NotifyPropertyChanging(nameof(TextBrush));
                    textBrush = value;
                    NotifyPropertyChanged(nameof(TextBrush));
                }
            }
        }

        private double fontSize;
        public double FontSize
        {
            get => fontSize;
            set
            {
                if (fontSize != value)
                {
                    DiagramEntity.NotifyPropertyChanging(FontSizeAttributeName);
                    fontSize = value;
                    NotifyPropertyChanged(FontSizeAttributeName);
                }
            }
        }

        private string fontName;
        public string FontName
        {
            get => fontName;
            set
            {
                if (fontName != value)
                {
                    DiagramEntity.NotifyPropertyChanging(FontNameAttributeName);
                    fontName = value;
                    NotifyPropertyChanged(FontNameAttributeName);
                }
            }
        }

        private bool isBold;
        public bool IsBold
        {
            get => isBold;
            set
            {
                if (isBold != value)
                {
                    DiagramEntity.NotifyPropertyChanging(IsBoldAttributeName);
                    isBold = value;
                    NotifyPropertyChanged(IsBoldAttributeName);
                }
            }
        }

        private bool isItalic;
        public bool IsItalic
        {
            get => isItalic;
            set
            {
                if (isItalic != value)
                {
                    DiagramEntity.NotifyPropertyChanging(IsItalicAttributeName);
                    isItalic = value;
                    NotifyPropertyChanged(IsItalicAttributeName);
                }
            }
        }

        private bool isUnderline;
        public bool IsUnderline
        {
            get => isUnderline;
            set
            {
                if (isUnderline != value)
                {
                    DiagramEntity.NotifyPropertyChanging(IsUnderlineAttributeName);
                    isUnderline = value;
                    NotifyPropertyChanged(IsUnderlineAttributeName);
                }
            }
        }

        /// <summary>
        /// Installed font families, with each family's source name as both key and value.
        /// SortedList keeps them ordered by key.
        /// </summary>
        public SortedList<string, string> FontNameList { get; set; }

        public TextBoxAttributesViewModel(DiagramTextBoxViewModel parent) : base(parent)
        {
            FontNameList = new SortedList<string, string>();
            // SortedList.Add throws on a duplicate key, so this requires that no two system
            // families report the same Source.
            foreach (FontFamily family in Fonts.SystemFontFamilies)
                FontNameList.Add(family.Source, family.Source);

            // Defaults go through the setters, so each one that differs from the current field
            // raises notices via DiagramEntity. IsUnderline is not set here and stays false.
            TextBrush = Brushes.Black;
            FontSize = 10;
            FontName = "Arial";
            IsBold = false;
            IsItalic = false;
        }

        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
            XAttribute attr = xelement.Attribute(TextColorAttributeName);
            if (attr != null)
            {
                // A purely numeric value is used as an index for Helpers.Colors.GetBrushByIndex.
                // Any other text goes to ColorConverter, which accepts names and #-hex forms such
                // as the #AARRGGBB text ToXElement writes, and throws on text it cannot read.
                if (Int32.TryParse(attr.Value, out Int32 index))
                    TextBrush = Helpers.Colors.GetBrushByIndex(index);
                else
                    TextBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(attr.Value));
            }
            attr = xelement.Attribute(FontSizeAttributeName);
            // The size is parsed with the device culture when both Diagram and Device are
            // reachable; otherwise a null culture is passed. A value that XmlNumber.TryParse
            // rejects leaves the current size, for example the constructor's 10.
            if (attr != null)
                if (XmlNumber.TryParse(attr.Value, DiagramEntity.Diagram?.Device?.Culture, out double size))
                    FontSize = size;

            attr = xelement.Attribute(FontNameAttributeName);
            // The name is taken as written, with no check against FontNameList.
            if (attr != null)
                FontName = attr.Value;

            attr = xelement.Attribute(IsBoldAttributeName);
            // Boolean.TryParse accepts True or False in any letter case, which covers what
            // bool.ToString writes. Any other text leaves the flag unchanged; the same holds for
            // italic and underline.
            if (attr != null)
                if (Boolean.TryParse(attr.Value, out Boolean tempIsBold))
                    IsBold = tempIsBold;

            attr = xelement.Attribute(IsItalicAttributeName);
            if (attr != null)
                if (Boolean.TryParse(attr.Value, out Boolean item))
                    IsItalic = item;

            attr = xelement.Attribute(IsUnderlineAttributeName);
            if (attr != null)
                if (Boolean.TryParse(attr.Value, out Boolean underline))
                    IsUnderline = underline;
        }

        public override XElement ToXElement(XElement xelement)
        {
            // The base class writes its attributes first. SetAttributeValue then adds or replaces
            // each of these, so saving twice into one element still leaves a single copy of each
            // attribute.
            xelement = base.ToXElement(xelement);
            // Color.ToString gives #AARRGGBB text, which the ColorConverter branch of FromXElement
            // reads back to the same color.
            xelement.SetAttributeValue(TextColorAttributeName, TextBrush.Color.ToString());
            xelement.SetAttributeValue(FontSizeAttributeName, XmlNumber.Format(FontSize));
            xelement.SetAttributeValue(FontNameAttributeName, FontName);
            xelement.SetAttributeValue(IsBoldAttributeName, IsBold.ToString());
            xelement.SetAttributeValue(IsItalicAttributeName, IsItalic.ToString());
            xelement.SetAttributeValue(IsUnderlineAttributeName, IsUnderline.ToString());
            return xelement;
        }
    }
}
