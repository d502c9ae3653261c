/*
 * Code-behind for a WPF page that creates its own ModuleRS485ModelView as the binding source,
 * blocks non-digit typing in text boxes and range-checks the timeout and address fields. The
 * handlers keep no state besides the view model. Each range handler only passes its sender control
 * and a min/max pair from Constants to Constants.CheckForRangeInt.
 */
using ELRITOR.Helpers;
using ELRITOR.ModelView.ElritorViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELRITOR.View.HibiscusViews.ExpansionModules
{
	/// <summary>
	/// Логика взаимодействия для ModuleRS485View.xaml
	/// </summary>
	public partial class ModuleRS485View : Page
	{
		ModuleRS485ModelView modelView;
		public ModuleRS485View()
		{
			InitializeComponent();
			modelView = new ModuleRS485ModelView();
			DataContext = modelView;
		}

		private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Only the first character of the composed text is tested. Setting Handled to true
			// stops the character from reaching the box.
			e.Handled = !char.IsDigit(e.Text, 0);
		}
		//параметры окна ожидания
		//таймаут подтверждения
		private void ConfirmationTimeoutTextChanged(object sender, RoutedEventArgs e)
		{
			// Each handler differs only in which min/max constants it pairs with the sender; the
			// checking itself is done inside Constants.
			Constants.CheckForRangeInt(sender, Constants.ConfirmationTimeoutMin, Constants.ConfirmationTimeoutMax);
		}
		//таймаут повторной передачи
		private void RetransmissionTimeoutTextChanged(object sender, RoutedEventArgs e)
		{
			Constants.CheckForRangeInt(sender, Constants.RetransmissionTimeoutMin, Constants.RetransmissionTimeoutMax);
		}
		//таймаут разрыва соединения
		private void SessionBreakTimeoutTextChanged(object sender, RoutedEventArgs e)
		{
			Constants.CheckForRangeInt(sender, Constants.SessionBreakTimeoutMin, Constants.SessionBreakTimeoutMax);
		}
		//таймаут синхронизации
		private void ExpectedSyncTimeTextChanged(object sender, RoutedEventArgs e)
		{
			Constants.CheckForRangeInt(sender, Constants.ExpectedSyncTimeMin, Constants.ExpectedSyncTimeMax);
		}

		//параметры пользователя
		//TextBox - адрес ASDU
		private void IOAGeneralAddressTextChanged(object sender, RoutedEventArgs e)
		{
			Constants.CheckForRangeInt(sender, Constants.IOAGeneralAddressMin, Constants.IOAGeneralAddressMax);
		}
	}
}
