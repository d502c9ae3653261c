/*
 * Lets the user edit the list of analog or discrete DIN modules in a modal window and hands back
 * the result. Each static Show method fills a new EditModulesDINViewModel with the caller's
 * modules passed through CloneModule and shows the dialog. On Save it sets each module's Type and
 * ImageKey from its short description and voltage, then copies the list out. The view model's add
 * and remove commands keep Order numbered 1..n and cap the list size per mode, and after each add
 * the UpdatedList callback scrolls the window to the newest row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ELRITOR.Command;
using ELRITOR.Dialogs;
using ELRITOR.Model;
using ELRITOR.Helpers;
using Configuration.Sections;
using System.Windows.Threading;

namespace ELRITOR.Dialogs
{
    /// <summary>
    /// Interaction logic for EditModulesDINModalDialog.xaml
    /// </summary>
    public partial class EditModulesDINModalDialog : Window
    {
        /// <summary>
        /// Created once per dialog in the constructor and also set as DataContext, so the bindings
        /// and the static Show methods share one instance.
        /// </summary>
        public EditModulesDINViewModel ViewModel { get; }

        private EditModulesDINModalDialog(EditModulesMode mode)
        {
            InitializeComponent();
            ViewModel = new EditModulesDINViewModel(mode);
            DataContext = ViewModel;
        }

        /// <summary>
        /// Returns true only when the dialog is closed with Save. On any other close the out
        /// collection is empty rather than null and the edited modules are not copied out.
        /// </summary>
        public static bool ShowEditAnalogModulesDialog(
            ObservableCollection<ElritorDINModule> analogModules, 
            byte countModules, 
            out ObservableCollection<ElritorDINModule> editedAnalogModules)
        {
            var dlg = new EditModulesDINModalDialog(EditModulesMode.Analog);
            dlg.Owner = Application.Current.MainWindow;

            // Editing works on what CloneModule returns, not on the caller's collection directly.
            foreach (var _module in analogModules)
                dlg.ViewModel.ModulesList.Add(ElritorDinModuleInfo.CloneModule(_module));
            dlg.ViewModel.CountModules = countModules;
            // Subscribed after the initial fill, so only later adds trigger scrolling.
            dlg.ViewModel.UpdatedList += dlg.Modules_CollectionChanged;

            bool? result = dlg.ShowDialog();

            editedAnalogModules = new ObservableCollection<ElritorDINModule>();

            if (result == true)
            {
                // Runs only on Save, so types and image keys are derived once from the final
                // descriptions and voltages.
                dlg.ViewModel.NormalizeTypesAndImages();

                foreach (var _module in dlg.ViewModel.ModulesList)
                    editedAnalogModules.Add(_module);
            }

            return result == true;
        }

        /// <summary>
        /// Same flow as the analog variant; discrete mode sets the size limit, the default module
        /// and the type mapping.
        /// </summary>
        public static bool ShowEditDiscreteModulesDialog(
            ObservableCollection<ElritorDINModule> discreteModules, 
            byte countModules, 
            out ObservableCollection<ElritorDINModule> editedDiscreteModules)
        {
            var dlg = new EditModulesDINModalDialog(EditModulesMode.Discrete);
            dlg.Owner = Application.Current.MainWindow;

            foreach (var _module in discreteModules)
                dlg.ViewModel.ModulesList.Add(ElritorDinModuleInfo.CloneModule(_module));
            dlg.ViewModel.CountModules = countModules;
            dlg.ViewModel.UpdatedList += dlg.Modules_CollectionChanged;

            bool? result = dlg.ShowDialog();

            editedDiscreteModules = new ObservableCollection<ElritorDINModule>();

            if (result == true)
            {
                dlg.ViewModel.NormalizeTypesAndImages();

                foreach (var _module in dlg.ViewModel.ModulesList)
                    editedDiscreteModules.Add(_module);
            }

            return result == true;
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog return this value.
            DialogResult = false;
        }

        private void SaveButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Modules_CollectionChanged()
        {
            // Background priority delays the scroll until the list has rendered the new item, so
            // the last row exists when the window scrolls to it.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // Guards the empty list, which has no last item to index.
                if (ListModules.Items.Count == 0) return;

                var lastItem = ListModules.Items[ListModules.Items.Count - 1];
                ListModules.ScrollIntoView(lastItem);
            }));
        }
    }

    /// <summary>
    /// Holds the editable module list for one dialog and the mode-specific choices that the window
    /// binds to.
    /// </summary>
    public class EditModulesDINViewModel : Notifier
    {
        /// <summary>
        /// Add is disabled once the list reaches this count in analog mode; the limit of 30 applies
        /// in discrete mode.
        /// </summary>
        public const byte MaxCountAnalogModules = 2;
        public const byte MaxCountDiscreteModules = 30;

        public EditModulesMode Mode { get; }
        public byte CountModules;

        public string Title => Mode == EditModulesMode.Analog
            ? "ДОБАВИТЬ АНАЛОГОВЫЙ МОДУЛЬ"
            : "ДОБАВИТЬ ДИСКРЕТНЫЙ МОДУЛЬ";

        public ICommand RemoveModuleCommand { get; }
        /// <summary>
        /// Enabled only when the bound parameter is a module, such as a row's item.
        /// </summary>
        private bool CanRemoveModuleCommand(object p) => p is ElritorDINModule;
        private void OnRemoveModuleCommand(object p)
        {
            if (!(p is ElritorDINModule module))
                return;

            if (ModulesList.Contains(module))
                ModulesList.Remove(module);

            // Renumbers after removal; removing the second of three modules leaves orders 1 and 2.
            ReorderLists();
        }

        public ICommand AddModuleCommand { get; }
        /// <summary>
        /// With 2 analog modules present, Count 2 is not below 2, so Add is disabled.
        /// </summary>
        public bool CanAddModuleCommandExecute(object p) => Mode == EditModulesMode.Analog
            ? ModulesList.Count < MaxCountAnalogModules
            : ModulesList.Count < MaxCountDiscreteModules;
        private void OnAddModuleCommandExecuted(object p)
        {
            // Provisional order; ReorderLists renumbers the whole list right after the add anyway.
            int num = ModulesList.Count + 1;
            // A new module defaults to the first entry of the mode's select list with 24 V, which
            // matches the default Type: 4AI/4AO for analog, 8DI for discrete.
            var module = new ElritorDINModule
            {
                Type = Mode == EditModulesMode.Analog ? ModuleType.Analog_4AI4AO : ModuleType.Discrete_8DI_24V,
                Order = (byte)num,
                DescriptionShort = ModuleSelectList.FirstOrDefault(),
                Voltage = 24
            };

            ModulesList.Add(module);
            ReorderLists();

            // Notifies the window after an add so it can scroll; removal does not raise it.
            UpdatedList?.Invoke();
        }

        /// <summary>
        /// Assigns Order 1, 2, 3 and so on in list order; a byte is enough because the list is
        /// capped at 30.
        /// </summary>
        public void ReorderLists()
        {
            byte num = 1;
            foreach (ElritorDINModule module in ModulesList)
            {
                module.Order = num;
                num++;
            }
        }

        /// <summary>
        /// Voltage choices offered in the UI. NormalizeTypesAndImages treats 24 as the 24 V variant
        /// and any other value as 220 V.
        /// </summary>
        public List<byte> VoltageModuleList { get; } = new List<byte>()
        {
            220, 24
        };
        public List<string> AnalogModuleList { get; } = new List<string>()
        {
            "4AI/4AO", "4AI/4AO KIS", "8U"
        };
        public List<string> DiscreteModuleList { get; } = new List<string>()
        {
            "8DI", "12DO", "18DO", "16DI", "8DI/4DO"
        };

        /// <summary>
        /// Filled once in the constructor from AnalogModuleList or DiscreteModuleList, depending on
        /// mode; its first entry is the default for new modules.
        /// </summary>
        public ObservableCollection<string> ModuleSelectList { get; } = new ObservableCollection<string>();

        public ObservableCollection<ElritorDINModule> ModulesList { get; } = new ObservableCollection<ElritorDINModule>();

        /// <summary>
        /// The window sets this to Modules_CollectionChanged; it is null-checked before each call.
        /// </summary>
        public Action UpdatedList;

        public EditModulesDINViewModel(EditModulesMode mode)
        {
            RemoveModuleCommand = new LambdaCommand(OnRemoveModuleCommand, CanRemoveModuleCommand);
            AddModuleCommand = new LambdaCommand(OnAddModuleCommandExecuted, CanAddModuleCommandExecute);

            Mode = mode;

            if (mode == EditModulesMode.Analog)
                ModuleSelectList.AddRange(AnalogModuleList);
            else
                ModuleSelectList.AddRange(DiscreteModuleList);
        }

        /// <summary>
        /// Derives each module's Type from DescriptionShort and, for discrete modules, from
        /// Voltage, then recomputes ImageKey from the Type for every module. For example, 16DI at
        /// 220 V becomes Discrete_16DI_220V, while 12DO and 18DO force Voltage to 220 whatever
        /// value was chosen.
        /// </summary>
        public void NormalizeTypesAndImages()
        {
            foreach (var module in ModulesList)
            {
                if (Mode == EditModulesMode.Analog)
                {
                    switch (module.DescriptionShort)
                    {
                        case "4AI/4AO":
                            module.Type = ModuleType.Analog_4AI4AO;
                            break;

                        case "4AI/4AO KIS":
                            module.Type = ModuleType.Analog_4AI4AO_KIS;
                            break;

                        case "8U":
                            module.Type = ModuleType.Analog_8U;
                            break;

                        // An unrecognized description keeps the module's existing Type, but its
                        // ImageKey is still refreshed.
                        default:
                            break;
                    }
                }
                else
                {
                    switch (module.DescriptionShort)
                    {
                        case "8DI":
                            // Any voltage other than 24 selects the 220 V variant.
                            module.Type = module.Voltage == 24
                                ? ModuleType.Discrete_8DI_24V
                                : ModuleType.Discrete_8DI_220V;
                            break;

                        case "12DO":
                            module.Type = ModuleType.Discrete_12DO;
                            module.Voltage = 220;
                            break;

                        case "18DO":
                            module.Type = ModuleType.Discrete_18DO;
                            module.Voltage = 220;
                            break;

                        case "16DI":
                            module.Type = module.Voltage == 24
                                ? ModuleType.Discrete_16DI_24V
                                : ModuleType.Discrete_16DI_220V;
                            break;

                        case "8DI/4DO":
                            module.Type = module.Voltage == 24
                                ? ModuleType.Discrete_8DI4DO_24V
                                : ModuleType.Discrete_8DI4DO_220V;
                            break;

                        default:
                            break;
                    }
                }

                module.ImageKey = ElritorDinModuleInfo.GetImageKey(module.Type);
            }
        }
    }
}
