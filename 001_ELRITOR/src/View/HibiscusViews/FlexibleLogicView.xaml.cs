/*
 * Hosts the flexible logic page. Its frame switches between the signals view and the scheme editor
 * according to the combo box selection. The editor page lives in the view model's
 * ProjectEditorPage through a wrapper property, so both share one instance. Returning to signals
 * first checks the editor for unsaved changes, then either saves them or reloads the flexible
 * logic data.
 */
using ELRITOR.Dialogs;
using ELRITOR.Model;
using ELRITOR.ModelView.ElritorViewModels;
using ELRITOR.Properties;
using System.Windows;
using System.Windows.Controls;
using Tumbleweed.Controls;

namespace ELRITOR.View.HibiscusViews
{
    /// <summary>
    /// Логика взаимодействия для FlexibleLogicView.xaml
    /// </summary>
    public partial class FlexibleLogicView : Page
    {
        public FlexibleLogicModelView modelView;
        private SignalsFlexibleView signalsFlexibleView;
        /// <summary>
        /// Reads and writes go straight to the view model, so the editor instance and its edit
        /// state survive frame navigation.
        /// </summary>
        private ProjectEditorPage projectEditorPage
        {
            get => modelView.ProjectEditorPage;
            set => modelView.ProjectEditorPage = value;
        }

        public FlexibleLogicView()
        {
            InitializeComponent();

            modelView = new FlexibleLogicModelView();
            this.DataContext = modelView;

            // The signals view gets the same view model, so both views work on one data set.
            signalsFlexibleView = new SignalsFlexibleView(modelView);

            pFrame.Navigate(signalsFlexibleView);
        }

        private void GoToSignals()
        {
            // SelectionChanged can be raised while InitializeComponent is still building the tree,
            // before pFrame is assigned.
            if (pFrame == null) return;

            if (signalsFlexibleView == null)
            {
                signalsFlexibleView = new SignalsFlexibleView(modelView);
            }
            // The unsaved-changes prompt runs before navigating, so the user decides about the
            // editor's changes before leaving it.
            CheckIsFliexbleProjectChanged();
            pFrame.Navigate(signalsFlexibleView);
            return;
        }

        /// <summary>
        /// Проверка изменных несохраненных данных гибкой логики,
        /// если данные изменены, выводит диалог для сохранения изменений,
        /// при отказе от сохранения заново инициализирует данные гибкой логики
        /// </summary>
        public void CheckIsFliexbleProjectChanged()
        {
            if (projectEditorPage.Editor.HasUnsavedChanges)
            {
                if (ErrorModalDialog.ShowYesNoMessage("В гибкой логике остались несохраненные изменения.\nСохранить?", "Да", "Нет"))
                {
                    // SaveFLProject returns error text; null or empty means the save succeeded.
                    var result = modelView.SaveFLProject(true);
                    if (!string.IsNullOrEmpty(result))
                    {
                        ErrorModalDialog.ShowErrorMessage("Не удалось сохранить гибкую логику\nОшибка:\n " + result + "\n");
                    }
                }
                else
                {
                    // Declining to save discards the edits by reinitialising the flexible logic
                    // data in the view model.
                    modelView.InitFlexibleLogic();
                }
            }
        }

        private void GoToSchemes()
        {
            if (pFrame == null) return;
            if (projectEditorPage == null)
            {
                // Created lazily on the first visit to the schemes and kept in the view model, so
                // later visits reuse the same editor.
                projectEditorPage = new ProjectEditorPage();
            }
            pFrame.Navigate(projectEditorPage
            );
            return;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(sender is ComboBox comboBox)
            {
                var selected = comboBox.SelectedValue.ToString();

                // The choice is made by the display string; any other value leaves the frame
                // unchanged.
                if (selected == "Сигналы")
                {
                    this.GoToSignals();
                }
                else if (selected == "Схемы")
                {
                    this.GoToSchemes();
                }
            }
        }
    }
}
