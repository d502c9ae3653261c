/*
 * Base for logic functions that share a displayed symbol and an output-inversion flag. Subclasses
 * set FunctionSymbol in their constructors, while IsInverseOutput is copied and saved as a
 * "true"/"false" XML attribute.
 */
using System;
using System.Xml.Linq;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// Базовый класс для всех логических функций.
    /// Как правило, это: И, ИЛИ, НЕ.
    /// </summary>
    abstract class LogicElement : FunctionalElement
    {
        string functionSymbol = String.Empty;
        /// <summary>
        /// Not copied by CopyTo or saved to XML, so its value comes only from the subclass
        /// constructor.
        /// </summary>
        public string FunctionSymbol
        {
            get { return functionSymbol; }
            set
            {
                if (functionSymbol != value)
                {
                    functionSymbol = value;
                    NotifyPropertyChanged("FunctionSymbol");
                }
            }
        }

        bool isInverseOutput;
        public bool IsInverseOutput
        {
            get { return isInverseOutput; }
            set
            {
                if (isInverseOutput != value)
                {
                    // Unlike FunctionSymbol, this setter announces the change to DiagramEntity
                    // before the field changes, so the inversion is treated as a user-editable
                    // diagram property.
                    DiagramEntity.NotifyPropertyChanging("IsInverseOutput");
                    isInverseOutput = value;
                    NotifyPropertyChanged("IsInverseOutput");
                }
            }
        }

        protected LogicElement(DiagramLogicElementViewModel parent)
            : base(parent)
        {
        }

        public override void CopyTo(FunctionalElement obj)
        {
            base.CopyTo(obj);

            ((LogicElement) obj).IsInverseOutput = IsInverseOutput;
        }

        #region XML serialization

        public override XElement ToXElement(XElement xelement)
        {
            base.ToXElement(xelement);
            // A bool is written as "true" or "false". Boolean.Parse in FromXElement ignores case,
            // so the value reads back unchanged.
            xelement.SetAttributeValue("IsInverseOutput", IsInverseOutput);
            return xelement;
        }

        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
            // When the attribute is absent, the constructor default stays in place (true for
            // NotFunction).
            var attr = xelement.Attribute("IsInverseOutput");
            if (attr != null)
            {
                IsInverseOutput = Boolean.Parse(attr.Value);
            }
        }

        #endregion
    }
}
