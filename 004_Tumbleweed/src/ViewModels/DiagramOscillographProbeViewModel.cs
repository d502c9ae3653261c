/*
 * Oscillograph probe drawn on the diagram: a 70 × 15 marker whose instrument is the project's
 * oscillograph. Its position follows the first point of the connection it measures.
 */
using System.Xml.Linq;

using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Модель отображения щупа осциллографа
    /// </summary>
    internal class DiagramOscillographProbeViewModel : DiagramProbeViewModel
    {
        public const string ItemName = "OscillographProbe";

        protected override MeasuringInstrument Instrument
        {
            get { return Diagram.Device.Project.Oscillograph; }
        }

        public DiagramOscillographProbeViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
            Width = 70;
            Height = 15;
        }

        public override XElement ToXElement()
        {
            XElement xelement = new XElement(ItemName);
            return base.ToXElement(xelement);
        }

        public override void UpdatePosition()
        {
            // Without a connection, Left and Top stay as they are. The coordinates are copied, so
            // the probe moves with its connection only when this is called again.
            if (Connection != null)
            {
                // Берем координаты нулевой точки соединения
                Left = Connection.ConnectionPoints[0].X;
                Top = Connection.ConnectionPoints[0].Y;
            }
        }
    }
}
