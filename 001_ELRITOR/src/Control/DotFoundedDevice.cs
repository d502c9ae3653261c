using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ELRITOR.Control
{
    /// <summary>
    /// A found device on the search animation.
    /// </summary>
    public class DotFoundedDevice : UserControl
    {
        public DotFoundedDevice()
        {
            Content = new Ellipse { Width = 10, Height = 10, Fill = Brushes.Green };
        }
    }
}
