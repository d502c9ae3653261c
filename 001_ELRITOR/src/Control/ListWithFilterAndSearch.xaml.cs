/*
 * Wraps a filterable signal list as a WPF user control that exposes the selected element and the
 * requested signal kind as dependency properties. On the first Loaded it passes both to its
 * ListWithFilterAndSearchModelView, which builds the lists. After that, selection changes are
 * synchronised between the model view and CardDataElementInfo.
 */
using ELRITOR.Model.ElritorDIN_Models;
using ELRITOR.Model.HibiscusModels;
using ELRITOR.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ELRITOR.Control
{
    /// <summary>
    /// Interaction logic for ListWithFilterAndSearch.xaml
    /// </summary>
    public partial class ListWithFilterAndSearch : UserControl
    {
        bool _isUpdating = false;

        public static readonly DependencyProperty CardDataElementInfoProperty =
            DependencyProperty.Register("CardDataElementInfo", typeof(CardDataElementsInfo), typeof(ListWithFilterAndSearch),
            new FrameworkPropertyMetadata(new CardDataElementsInfo(), OnValueChanged));

        private static void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var me = sender as ListWithFilterAndSearch;
        }


        public CardDataElementsInfo CardDataElementInfo
        {
            get { return (CardDataElementsInfo)GetValue(CardDataElementInfoProperty); }
            set
            {
                // Skips the write when the reference is unchanged or a write is already running.
                // Bindings set the dependency property through the property system and bypass this
                // check.
                if (!_isUpdating && CardDataElementInfo != value)
                {
                    _isUpdating = true;
                    SetValue(CardDataElementInfoProperty, value);
                    _isUpdating = false;
                }
            }
        }
        public static readonly DependencyProperty TypeSignalsProperty =
            DependencyProperty.Register("TypeSignals", typeof(string), typeof(ListWithFilterAndSearch),
            new FrameworkPropertyMetadata("", OnValueChangedTypeSignals));

        private static void OnValueChangedTypeSignals(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
        }

        public string TypeSignals
        {
            get { return (string)GetValue(TypeSignalsProperty); }
            set
            {
                SetValue(TypeSignalsProperty, value);
            }
        }

        public ListWithFilterAndSearchModelView ModelView { get; set; } = 
            new ListWithFilterAndSearchModelView();

        public ListWithFilterAndSearch()
        {
            InitializeComponent();
            this.DataContext = this;
            Loaded += ListWithFilterAndSearch_Loaded;
        }

        private void ListWithFilterAndSearch_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree, so unsubscribing
            // keeps InitModel, which also attaches model events, to a single run.
            Loaded -= ListWithFilterAndSearch_Loaded;
            // Values set by the parent are read here rather than in the constructor, where the
            // dependency properties still hold their defaults.
            ModelView.SelectedCardDataElementInfo = CardDataElementInfo;
            ModelView.TypeSignals = TypeSignals;
            ModelView.InitModel();
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the model view has no selection yet but the parent supplied one, the parent's
            // value is pushed down and nothing is written back.
            if (ModelView.SelectedCardDataElementInfo == null && 
                CardDataElementInfo != null)
            {
                ModelView.SelectedCardDataElementInfo = CardDataElementInfo; 
                return;
            }
            // Otherwise a differing model-view selection becomes the new CardDataElementInfo
            // through the guarded setter.
            if (ModelView.SelectedCardDataElementInfo != 
                CardDataElementInfo)
            {
                CardDataElementInfo = ModelView.SelectedCardDataElementInfo; 
                return;
            }
        }
    }
}
