using Configuration.Sections;
using ELRITOR.Helpers;
using ELRITOR.ModelView.ElritorViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ELRITOR.View.HibiscusViews.ExpansionModules
{
	/// <summary>
	/// Логика взаимодействия для ModuleServer60870View.xaml
	/// </summary>
	public partial class ModuleServer60870View : Page
	{
		public ModuleSettings60870ModelView modelView;

		public ModuleServer60870View()
		{
			InitializeComponent();
			modelView = new ModuleSettings60870ModelView();
			DataContext = modelView;
		}


		private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Subtracting Delta makes a wheel turn away from the user scroll the page up, matching
			// normal scrolling direction.
			ScrollPage.ScrollToVerticalOffset(ScrollPage.VerticalOffset - e.Delta);
			// Marking the event handled stops inner controls from taking the wheel, so the outer
			// page keeps scrolling.
			e.Handled = true;
		}

		//кнопка - добавить сервер 60870
		private void AddItemServer(object sender, RoutedEventArgs e)
		{
			// Adding a server goes through the model view so the new entry appears in the bound
			// list.
			modelView.AddServer60870();
		}

		//обработчики событий: обработка события прокрутки колесиком мыши для параметров
		private void ScrollViewerParameters_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// The parameters panel scrolls on its own, separately from the whole page.
			ScrollViewverParam.ScrollToVerticalOffset(ScrollViewverParam.VerticalOffset - e.Delta);
			e.Handled = true;
		}
		//TextBox - название устройства
		private void TextBox_Validate(object sender, TextCompositionEventArgs e)
		{
			e.Handled = !InputValidation.IsValidateName(e.Text);
		}
		//TextBox - для общего адреса ASDU и для IOA
		//ASDU для GetPoint_Values
		private void TextBox_NumGroupValidate(object sender, TextCompositionEventArgs e)
		{
			e.Handled = !InputValidation.IsValidateNum(e.Text);
		}
		//TextBox - для scale
		private void TextBox_FloatValidate(object sender, TextCompositionEventArgs e)
		{
			e.Handled = !InputValidation.IsValidateFloat(e.Text);
		}
		//обработка события смены фильтра
		private void OnListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
		}
		//TextBox - для обратного опроса
		private void TextBoxBack_LostFocus(object sender, RoutedEventArgs e)
		{
			// Cyclic and back polling periods share one range, so changing it affects both fields.
			Constants.CheckForRangeInt(sender, Constants.CyclicAndBackPeriodMin, Constants.CyclicAndBackPeriodMax);
		}
		//TextBox - для циклического опроса
		private void TextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			Constants.CheckForRangeInt(sender, Constants.CyclicAndBackPeriodMin, Constants.CyclicAndBackPeriodMax);
		}
	}
}
