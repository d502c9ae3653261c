/*
 * Code-behind for a slide control whose content is defined entirely in its XAML.
 */
using System.Windows.Controls;

namespace install.Views.Controls.Slides
{
    /// <summary>
    /// Interaction logic for AsuSlide.xaml
    /// </summary>
    public partial class AsuSlide : UserControl
    {

        public AsuSlide()
        {
            InitializeComponent();
        }
        
    }
}
