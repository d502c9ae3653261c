/*
 * Outline of the items about to be pasted, shown at the cursor; its DataContext is the list of
 * items read from the clipboard.
 */
using System.Windows.Controls;

namespace Tumbleweed.Controls
{
    internal partial class PastePreview : UserControl
    {
        public PastePreview()
        {
            InitializeComponent();
        }
    }
}
