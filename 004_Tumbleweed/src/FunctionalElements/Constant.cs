/*
 * Base for constant blocks. It holds the constant as text and copies that text to a duplicate.
 */
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    // Базовый класс для значений переменных-констант
    abstract class Constant : FunctionalElement
    {
        /// <summary>
        /// This name is used both as the XML attribute name and as the property name in change
        /// notifications.
        /// </summary>
        protected const string ValueXMLAttributeName = "Value";
        string constantValue = string.Empty;

        public string Value
        {
            get { return constantValue; }
            set
            {
                // An equal value raises no notification; a changed value raises changing before
                // the write and changed after it.
                if (constantValue != value)
                {
                    DiagramEntity.NotifyPropertyChanging(ValueXMLAttributeName);
                    constantValue = value;
                    NotifyPropertyChanged(ValueXMLAttributeName);
                }
            }
        }

        public Constant(DiagramConstantViewModel parent) : base(parent)
        {
        }

        public override void CopyTo(FunctionalElement obj)
        {
            // Assigning through the setter makes the target raise its own notifications.
            base.CopyTo(obj);

            ((Constant)obj).Value = this.Value;
        }
    }
}
