/*
 * Code-behind for an empty start page that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace install.Views
{
    /// <summary>
    /// Interaction logic for StartView.xaml
    /// </summary>
    public partial class StartView : Page
    {

        public StartView()
        {
            InitializeComponent();
        }
        
    }
}
