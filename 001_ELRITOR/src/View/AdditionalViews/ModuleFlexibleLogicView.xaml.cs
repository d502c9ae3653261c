/*
 * Switches a frame between a signals page and a scheme editor page, choosing by the caption picked
 * in a combo box. Both pages work against a single view model created here. The signals page
 * receives that view model directly, and the editor page is stored on it. The frame starts on the
 * signals page.
 */
using System.Windows;
using System.Windows.Controls;
using Tumbleweed.Controls;
using ELRITOR.ModelView.AdditionalModelViews;

namespace ELRITOR.View.AdditionalViews
{
    public partial class ModuleFlexibleLogicView : Page
    {
        ModuleSignalsFlexibleView signalsFlexibleView;
        ModuleFlexibleLogicModelView modelView;

        public ModuleFlexibleLogicView()
        {
            InitializeComponent();
            modelView = new ModuleFlexibleLogicModelView();
            DataContext = modelView;
            signalsFlexibleView = new ModuleSignalsFlexibleView(modelView);
            // The signals page is the initial content, matching the first caption.
            pFrame.Navigate(signalsFlexibleView);
        }

        private void GoToSignals()
        {
            if (pFrame is null)
                return;
            if (signalsFlexibleView == null)
                signalsFlexibleView = new ModuleSignalsFlexibleView(modelView);

            // Each switch to signals first prepares the configuration for export, so the signals
            // page shows the current state.
            modelView.Model_PrepareToExportConfig();
            pFrame.Navigate(signalsFlexibleView);
        }

        private void GoToSchemes()
        {
            if (pFrame is null) 
                return;
            // The editor page is created once and kept on the view model, so later switches reuse
            // the same page and its edits.
            if (modelView.ProjectEditorPage == null)
                modelView.ProjectEditorPage = new ProjectEditorPage();

            pFrame.Navigate(modelView.ProjectEditorPage);
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(sender is ComboBox))
                return;
            ComboBox box = sender as ComboBox;

            // Only the two exact captions navigate, and any other value is ignored.
            var item = box.SelectedValue.ToString();
            if (item == "Сигналы")
                GoToSignals();
            else if (item == "Схемы")
                GoToSchemes();
        }

    }
}
