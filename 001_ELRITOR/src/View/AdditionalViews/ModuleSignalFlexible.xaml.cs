/*
 * Shows the signals of the flexible-logic module. The parameterised constructor binds the caller's
 * view model, so both pages share state. The parameterless one leaves DataContext unset.
 */
using System.Windows.Controls;
using ELRITOR.ModelView.AdditionalModelViews;


namespace ELRITOR.View.AdditionalViews
{
    /// <summary>
    /// Логика взаимодействия для ModuleSignalsFlexibleView.xaml
    /// </summary>
    public partial class ModuleSignalsFlexibleView : Page
    {
        public ModuleSignalsFlexibleView()
        {
            InitializeComponent();
        }

        public ModuleSignalsFlexibleView(ModuleFlexibleLogicModelView modelView)
        {
            InitializeComponent();

            DataContext = modelView;
        }
    }
}
