/*
 * Less-with-hysteresis element: it saves under its own element name and supplies the mirror-image
 * comparison of the greater element to the shared hysteresis base.
 */
using System.Xml.Linq;

using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "Меньше с гистерезисом"
    /// </summary>
    internal sealed class DiagramLessWithHysteresisViewModel : DiagramComparisonElementWithHysteresisViewModel
    {
        private const string ItemName = "LessWithHysteresis";

        public DiagramLessWithHysteresisViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            NumberOfInputs = 3;
            MaxNumberOfInputs = 3;
        }

        public override XElement ToXElement()
        {
            XElement xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        protected override bool DoOperation(float leftOperand, float rightOperand, float hysteresisValue)
        {
            // True only when Y exceeds X by more than the width. x = 4, y = 7 and width 2 give 3 >
            // 2, which is true.
            return rightOperand - leftOperand > hysteresisValue;
        }
    }
}
