/*
 * Page that holds a frame and uses a ComboBox to switch it between a signals page and a scheme
 * editor page. The signals page is built in the constructor and reused. The editor page is kept on
 * FlexibleLogicModelView, so it lives as long as that view model. Before the frame returns to
 * signals, the editor is checked for unsaved changes. The user may save them; declining reloads
 * the flexible logic from the view model.
 */
using ELRITOR.Dialogs;
using ELRITOR.ModelView;
using ELRITOR.ModelView.ElritorDINViewModels;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Tumbleweed.Controls;

namespace ELRITOR.View.ElritorDIN_Views
{
    /// <summary>
    /// Interaction logic for FlexibleLogicView.xaml
    /// </summary>
    public partial class FlexibleLogicView : Page
    {
        SignalsFlexibleView _signalsFlexibleView;
        public FlexibleLogicModelView modelView;

        /// <summary>
        /// Reads and writes go straight to the view model, so the editor page is created once and
        /// shared with it.
        /// </summary>
        ProjectEditorPage projectEditorPage { get => modelView.ProjectEditorPage; set => modelView.ProjectEditorPage = value; }

        public FlexibleLogicView()
        {
            InitializeComponent();
            modelView = new FlexibleLogicModelView();
            DataContext = modelView;

            _signalsFlexibleView = new SignalsFlexibleView(modelView);
            pFrame.Navigate(_signalsFlexibleView);
        }
        private void GoToSignals()
        {
            if (pFrame == null)
                return;

            if (_signalsFlexibleView == null)
                _signalsFlexibleView = new SignalsFlexibleView(modelView);

            // The unsaved-changes prompt comes before navigation, so the choice is made while the
            // editor is still shown.
            CheckIsFliexbleProjectChanged();

            pFrame.Navigate(_signalsFlexibleView);
        }

        public void CheckIsFliexbleProjectChanged()
        {
            if (projectEditorPage.Editor.HasUnsavedChanges)
            {
                if (ErrorModalDialog.ShowYesNoMessage("В гибкой логике остались несохраненные изменения.\nСохранить?", "Да", "Нет"))
                {
                    string result = modelView.SaveFLProject(true);
                    // A null or empty result from SaveFLProject counts as success; any other text
                    // is shown as the error.
                    if (!string.IsNullOrEmpty(result))
                        ErrorModalDialog.ShowErrorMessage("Не удалось сохранить гибкую логику\nОшибка:\n " + result + "\n");
                }
                else
                {
                    // Declining reinitialises the flexible logic, which drops the editor's unsaved
                    // edits.
                    modelView.InitFlexibleLogic();
                }
            }
        }

        private void GoToSchemes()
        {
            if (pFrame == null)
                return;

            if (projectEditorPage == null)
                projectEditorPage = new ProjectEditorPage();

            pFrame.Navigate(projectEditorPage);
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;

            if (comboBox == null)
                return;

            // The selected value is compared with the literal display strings, so any other value
            // leaves the frame as it is.
            string select = comboBox.SelectedValue.ToString();

            if (select == "Сигналы")
                GoToSignals();
            else if(select == "Схемы")
                GoToSchemes();
        }


    }
}
