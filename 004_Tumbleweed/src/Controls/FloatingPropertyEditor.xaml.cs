/*
 * Code-behind that only loads the XAML layout and adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tumbleweed.Controls
{
    /// <summary>
    /// Interaction logic for FloatingPropertyEditor.xaml
    /// </summary>
    public partial class FloatingPropertyEditor : UserControl
    {
        public FloatingPropertyEditor()
        {
            this.InitializeComponent();
        }
    }
}
