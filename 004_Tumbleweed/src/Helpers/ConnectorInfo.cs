/*
 * Value bundle describing one connector: the position and size of its diagram item, the
 * connector's point and its ConnectorOrientation.
 */
using System.Windows;
using Tumbleweed.Controls;
using static Tumbleweed.ViewModels.ConnectorViewModel;

namespace Tumbleweed.Helpers
{
    internal struct ConnectorInfo
    {
        public double DiagramItemLeft { get; set; }
        public double DiagramItemTop { get; set; }

        public Size DiagramItemSize { get; set; }

        public Point Position { get; set; }
        public ConnectorOrientation Orientation { get; set; }
    }
}
