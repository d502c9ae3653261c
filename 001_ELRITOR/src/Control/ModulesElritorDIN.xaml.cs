/*
 * Hosts the DIN module editor view and binds it to a view model that is created with the control.
 */
using ELRITOR.Model.ElritorDIN_Models;
using System.Windows;
using System.Windows.Controls;

namespace ELRITOR.Control
{
    /// <summary>
    /// Interaction logic for ModulesElritorDIN.xaml
    /// </summary>
    public partial class ModulesElritorDIN : UserControl
    {
        public ModulesElritorDINViewModel viewModel { get; set; } = new ModulesElritorDINViewModel();

        public ModulesElritorDIN()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against viewModel.
            DataContext = viewModel;
        }
    }
}
