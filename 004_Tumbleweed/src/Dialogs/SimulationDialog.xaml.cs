/*
 * Code-behind for a modal dialog that prepares a simulation run. The Browse handler stores a
 * chosen .cff path on the Simulator bound as DataContext, and the two buttons close the window
 * with a true or false DialogResult. The caller reads that result from ShowDialog.
 */
using System.Windows;
using Microsoft.Win32;
using Tumbleweed.Helpers;

namespace Tumbleweed.Dialogs
{
    public partial class SimulationDialog
    {
        public SimulationDialog()
        {
            InitializeComponent();
        }

        private void SelectOscillogram_Click(object sender, RoutedEventArgs e)
        {
            var saveFileDialog = new SaveFileDialog
            {
                Filter = "Files (*.cff)|*.cff",
                Title = "Сохранить осциллограмму в ...",
            };

            // ShowDialog returns bool?, so the comparison with true also treats a cancelled
            // (false) or null result as no choice, and the previous filename stays.
            if (saveFileDialog.ShowDialog() == true)
            {
                ((Simulator) DataContext).OscillogramFilename = saveFileDialog.FileName;
            }
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            // WPF allows DialogResult only on a window opened with ShowDialog; the caller sees
            // true here and false from CloseButton_Click.
            DialogResult = true;
            Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
