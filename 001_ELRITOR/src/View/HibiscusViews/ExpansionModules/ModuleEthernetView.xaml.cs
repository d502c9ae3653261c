using ELRITOR.Helpers;
using ELRITOR.ModelView.ElritorViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELRITOR.View.HibiscusViews.ExpansionModules
{
	/// <summary>
	/// Логика взаимодействия для ModuleEthernetView.xaml
	/// </summary>
	public partial class ModuleEthernetView : Page
	{
		ModuleEthernetModelView modelView;
		public ModuleEthernetView()
		{
			// InitializeComponent must run first so the named controls exist before the model view
			// is attached as the binding source.
			InitializeComponent();
			modelView = new ModuleEthernetModelView();
			// Every binding in the page resolves against this model view, so replacing DataContext
			// later detaches the fields from it.
			DataContext = modelView;
		}

		private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Only the first character of the composed text is checked, so a composition of
			// several characters passes if it starts with a digit. Pasted text does not raise this
			// event and is not filtered here.
			e.Handled = !char.IsDigit(e.Text, 0);
		}

		//TextBox
		//Параметры запуска связи
		private void PortTextChanged(object sender, RoutedEventArgs e)
		{
			// The same range check is applied to each field with its own limits, so a new field
			// needs its own handler and Min/Max pair.
			Constants.CheckForRangeInt(sender, Constants.PortMin, Constants.PortMax);
		}

		//TextBox 
		//Блок конфигурирования таймаутов
		private void ConfirmationTimeoutTextChanged(object sender, RoutedEventArgs e)
		{
			Constants.CheckForRangeInt(sender, Constants.ConfirmationTimeoutMin, Constants.ConfirmationTimeoutMax);
		}

		//TextBox 
		//Блок конфигурирования таймаутов
		private void RetransmissionTimeoutTextChanged(object sender, RoutedEventArgs e)
		{
			Constants.CheckForRangeInt(sender, Constants.RetransmissionTimeoutMin, Constants.RetransmissionTimeoutMax);
		}

		//TextBox 
		//Блок конфигурирования таймаутов
		private void SessionBreakTimeoutTextChanged(object sender, RoutedEventArgs e)
		{
			Constants.CheckForRangeInt(sender, Constants.SessionBreakTimeoutMin, Constants.SessionBreakTimeoutMax);
		}

		//TextBox 
		//Блок конфигурирования таймаутов
		private void ExpectedSyncTimeTextChanged(object sender, RoutedEventArgs e)
		{
			Constants.CheckForRangeInt(sender, Constants.ExpectedSyncTimeMin, Constants.ExpectedSyncTimeMax);
		}

		//TextBox 
		//Адрес ASDU
		private void IOAGeneralAddressTextChanged(object sender, RoutedEventArgs e)
		{
			Constants.CheckForRangeInt(sender, Constants.IOAGeneralAddressMin, Constants.IOAGeneralAddressMax);
		}
	}
}
