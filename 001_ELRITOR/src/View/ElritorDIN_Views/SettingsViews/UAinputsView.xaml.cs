/*
 * Page whose only logic creates a UAInputsViewModel, exposes it through modelView and sets it as
 * the data context for XAML bindings.
 */
using ELRITOR.ModelView.ElritorDINViewModels;
using System.Windows;
using System.Windows.Controls;


namespace ELRITOR.View.ElritorDIN_Views.SettingsViews
{
    /// <summary>
    /// Логика взаимодействия для UAinputsView.xaml
    /// </summary>
    public partial class UAinputsView : Page
    {
        public UAInputsViewModel modelView { get; set; }

        public UAinputsView()
        {
            InitializeComponent();
            modelView = new UAInputsViewModel();
            DataContext = modelView;
        }
    }
}
