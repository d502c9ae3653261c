/*
 * Greater-with-hysteresis element: it saves under its own element name and supplies the comparison
 * for the shared hysteresis base.
 */
using System.Xml.Linq;

using Tumbleweed.FunctionalElements;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Функциональный элемент "Больше с гистерезисом"
    /// </summary>
    internal sealed class DiagramGreaterWithHysteresisViewModel : DiagramComparisonElementWithHysteresisViewModel
    {
        private const string ItemName = "GreaterWithHysteresis";

        public DiagramGreaterWithHysteresisViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {

        }

        public override XElement ToXElement()
        {
            XElement xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        protected override bool DoOperation(float leftOperand, float rightOperand, float hysteresisValue)
        {
            // True only when X exceeds Y by more than the width. x = 10, y = 7 and width 2 give 3
            // > 2, which is true; x = 8.5 gives 1.5 > 2, which is false.
            return leftOperand - rightOperand > hysteresisValue;
        }
    }
}
