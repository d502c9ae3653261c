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

		/// <summary>
		/// Keeps one LAN point per interface of the chosen mode.
		/// </summary>
		private void Mode_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			modelView.EthernetInterface.UpdateCountInterfaces();
		}
	}
}
