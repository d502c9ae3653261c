/*
 * Shows flexible-logic signals. The constructor that takes a FlexibleLogicModelView makes that
 * instance the DataContext, so the page shares state with its caller; the parameterless
 * constructor sets no DataContext of its own.
 */
using ELRITOR.Dialogs;
using ELRITOR.ModelView.ElritorDINViewModels;
using ELRITOR.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ELRITOR.View.ElritorDIN_Views
{
    /// <summary>
    /// Логика взаимодействия для SignalsFlexibleView.xaml
    /// </summary>
    public partial class SignalsFlexibleView : Page
    {

        public SignalsFlexibleView()
        {
            InitializeComponent();

        }

        public SignalsFlexibleView(FlexibleLogicModelView modelView)
        {
            InitializeComponent();
            DataContext = modelView;
        }
    }
}
