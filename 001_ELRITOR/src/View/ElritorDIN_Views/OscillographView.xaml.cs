/*
 * Shows the oscillograph page. Its OscilograpphViewModel is created by the property initializer
 * before the constructor body runs, so it is ready to become the DataContext.
 */
using ELRITOR.ModelView.ElritorDINViewModels;
using System.Windows.Controls;

namespace ELRITOR.View.ElritorDIN_Views
{
    /// <summary>
    /// Логика взаимодействия для OscillographView.xaml
    /// </summary>
    public partial class OscillographView : Page
    {
        public OscilograpphViewModel viewModel { get; set; } = new OscilograpphViewModel();
        public OscillographView()
        {
            InitializeComponent();
            this.DataContext = viewModel;
        }
    }
}
