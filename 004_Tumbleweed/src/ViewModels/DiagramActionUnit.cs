/*
 * Holds one undoable diagram action: its kind, and the XML of the affected elements before it
 * (Old) and after it (New). Both lists start empty.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Tumbleweed.ViewModels
{
    internal sealed class DiagramActionUnit
    {
        public DiagramActionUnit(DiagramActionType type)
        {
            Type = type;
        }

        public DiagramActionType Type { get; set; }
        public IList<XElement> Old { get; set; } = new List<XElement>();
        public IList<XElement> New { get; set; } = new List<XElement>();
    }
}
