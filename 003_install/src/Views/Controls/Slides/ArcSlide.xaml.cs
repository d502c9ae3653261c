/*
 * Code-behind for another slide control; its layout and content live only in XAML.
 */
using System.Windows.Controls;

namespace install.Views.Controls.Slides
{
    /// <summary>
    /// Interaction logic for ArcSlide.xaml
    /// </summary>
    public partial class ArcSlide : UserControl
    {

        public ArcSlide()
        {
            InitializeComponent();
        }
        
    }
}
