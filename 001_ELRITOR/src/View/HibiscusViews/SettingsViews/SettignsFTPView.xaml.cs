/*
 * FTP settings page bound to its own view model. It filters login typing so that typed text may
 * contain only Latin letters, digits, dot, underscore and hyphen, and the resulting login must
 * start with a letter.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using ELRITOR.ModelView.ElritorViewModels;

namespace ELRITOR.View.HibiscusViews.SettingsViews
{
    /// <summary>
    /// Логика взаимодействия для SettignsFTPView.xaml
    /// </summary>
    public partial class SettignsFTPView : Page
    {
        public SettignsFTPView()
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so DataContext receives this
        /// instance.
        /// </summary>
        private SettignsFTPViewModel viewModel = new SettignsFTPViewModel();
        private static readonly Regex AllowedFull = new Regex(@"^[A-Za-z][A-Za-z0-9._-]*$", RegexOptions.Compiled);
        private static readonly Regex AllowedChars = new Regex(@"^[A-Za-z0-9._-]+$", RegexOptions.Compiled);

        private void Login_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!(sender is TextBox tb)) return;

            
            // Rejects input containing any character outside the allowed set.
            if (!AllowedChars.IsMatch(e.Text))
            {
                e.Handled = true;
                return;
            }

            
            string current = tb.Text ?? string.Empty;
            int pos = tb.SelectionStart;
            int selLen = tb.SelectionLength;

            // Builds the text as it would be after typing replaces the selection. Example: "ab"
            // with the caret at 0 plus "1" gives "1ab", which fails AllowedFull because it starts
            // with a digit, so the input is blocked.
            string candidate = current.Remove(pos, selLen).Insert(pos, e.Text);

            if (candidate.Length > 0 && !AllowedFull.IsMatch(candidate))
            {
                e.Handled = true;
                return;
            }

            e.Handled = false;
        }
    }
}
