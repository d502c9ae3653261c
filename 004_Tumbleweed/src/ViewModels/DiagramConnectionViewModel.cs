/*
 * A wire from an output connector to an input connector. The line runs from the source to half
 * way, then vertically, then to the sink. A new wire being drawn has no sink yet and ends at the
 * point given to DrawToPoint. In monitoring the wire carries the state of its source to its sink.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;

namespace Tumbleweed.ViewModels
{
    internal class DiagramConnectionViewModel : DiagramItemViewModelBase
    {
        public const string ItemName = "Connection";
        private const string SourceIdAttributeName = "SourceID";
        private const string SourceIndexAttributeName = "SourceIndex";
        private const string SinkIdAttributeName = "SinkID";
        private const string SinkIndexAttributeName = "SinkIndex";

        private ConnectorViewModel sourceConnector;
        private ConnectorViewModel sinkConnector;
        private Point endPoint;

        public DiagramConnectionViewModel(DiagramViewModel parentDiagram) : base(parentDiagram)
        {
        }

        public DiagramConnectionViewModel(DiagramViewModel parentDiagram, ConnectorViewModel sourceConnector)
            : base(parentDiagram)
        {
            SourceConnector = sourceConnector;
            endPoint = sourceConnector.Position;
            UpdateConnectionPoints();
        }

        public ConnectorViewModel SourceConnector
        {
            get => sourceConnector;
            set => Reconnect(ref sourceConnector, value);
        }

        public ConnectorViewModel SinkConnector
        {
            get => sinkConnector;
            set
            {
                Reconnect(ref sinkConnector, value);
                if (sinkConnector != null && sourceConnector != null)
                    sinkConnector.State = sourceConnector.State;
            }
        }

        /// <summary>
        /// Corner points of the line, from the source to the sink.
        /// </summary>
        public IList<Point> ConnectionPoints { get; private set; } = new List<Point>();

        /// <summary>
        /// The corner points for drawing the line.
        /// </summary>
        public PointCollection Points => new PointCollection(ConnectionPoints);

        /// <summary>
        /// Crossings with other wires on the sheet, where the line is drawn with a mark.
        /// </summary>
        public IList<Point> IntersectionPoints { get; set; } = new List<Point>();

        /// <summary>
        /// Moves the loose end of a wire being drawn.
        /// </summary>
        public void DrawToPoint(Point point)
        {
            endPoint = point;
            UpdateConnectionPoints();
        }

        public void UpdateConnectionPoints()
        {
            if (sourceConnector == null)
                return;
            Point start = sourceConnector.Position;
            Point end = sinkConnector?.Position ?? endPoint;
            double middleX = (start.X + end.X) / 2;
            ConnectionPoints = new List<Point>
            {
                start,
                new Point(middleX, start.Y),
                new Point(middleX, end.Y),
                end
            };
            NotifyPropertyChanged(nameof(ConnectionPoints));
            NotifyPropertyChanged(nameof(Points));
        }

        private void Reconnect(ref ConnectorViewModel field, ConnectorViewModel value)
        {
            if (ReferenceEquals(field, value))
                return;
            if (field != null)
                field.PropertyChanged -= OnConnectorPropertyChanged;
            field = value;
            if (field != null)
                field.PropertyChanged += OnConnectorPropertyChanged;
            UpdateConnectionPoints();
        }

        private void OnConnectorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ConnectorViewModel.Position))
                UpdateConnectionPoints();
            else if (e.PropertyName == nameof(ConnectorViewModel.State) && sender == sourceConnector && sinkConnector != null)
                sinkConnector.State = sourceConnector.State;
        }

        public override XElement ToXElement()
        {
            var xelement = new XElement(ItemName);
            xelement.SetAttributeValue(SourceIdAttributeName, sourceConnector.Parent.Id.ToString());
            xelement.SetAttributeValue(SourceIndexAttributeName, sourceConnector.Index.ToString());
            xelement.SetAttributeValue(SinkIdAttributeName, sinkConnector.Parent.Id.ToString());
            xelement.SetAttributeValue(SinkIndexAttributeName, sinkConnector.Index.ToString());
            return ToXElement(xelement);
        }

        /// <summary>
        /// The elements at both ends must already be on the sheet or in its paste list.
        /// </summary>
        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
            SourceConnector = FindConnector(xelement, SourceIdAttributeName, SourceIndexAttributeName, false);
            SinkConnector = FindConnector(xelement, SinkIdAttributeName, SinkIndexAttributeName, true);
        }

        private ConnectorViewModel FindConnector(XElement xelement, string idAttributeName, string indexAttributeName, bool isInput)
        {
            XAttribute id = xelement.Attribute(idAttributeName);
            XAttribute index = xelement.Attribute(indexAttributeName);
            if (id == null || index == null)
                throw new DiagramViewModel.Exception("Соединение без элемента");
            Guid elementId = new Guid(id.Value);
            var element = (Diagram.GetItemFromPasteList(elementId) ?? Diagram.GetItem(elementId)) as DiagramFunctionalElementViewModel;
            int i = int.Parse(index.Value);
            var connectors = isInput ? element?.Inputs : element?.Outputs;
            if (connectors == null || i < 0 || i >= connectors.Count)
                throw new DiagramViewModel.Exception("Соединение с несуществующим элементом");
            return connectors[i];
        }
    }
}
