/*
 * Manages the device's analog and discrete DIN module lists through commands bound in the view.
 * Add and edit commands open a modal dialog with the current list. When the dialog returns true,
 * the model's list is cleared and refilled from the result, ReorderLists renumbers the modules,
 * and the model rebuilds its settings. Removal follows the same renumber-then-rebuild path. After
 * the model finishes parsing a configuration, the lists are renumbered and the view is refreshed.
 */
using Configuration.Sections;
using ELRITOR.Command;
using ELRITOR.Dialogs;
using ELRITOR.Model;
using ELRITOR.Model.ElritorDIN_Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ELRITOR.Control
{
    public class ModulesElritorDINViewModel : Notifier
    {
        /// <summary>
        /// Every access goes through DeviceModel.GetInstans(), and ModuleDIN below is read through
        /// it too.
        /// </summary>
        public DeviceModel model => DeviceModel.GetInstans();

        public ElritorDINModule BaseModule { get; set; }

        public ModuleDIN ModuleDIN => model.ModuleDIN;

        public ICommand AddAnalogCommand { get; }
        public ICommand AddDiscreteCommand { get; }
        public ICommand RemoveModuleCommand { get; }
        public ICommand EditModuleCommand { get; }

        public ModulesElritorDINViewModel()
        {
            AddAnalogCommand = new LambdaCommand(OnAddAnalogCommand, CanAddAnalogModuleCommand);
            AddDiscreteCommand = new LambdaCommand(OnAddDiscreteCommand, CanAddDiscreteModuleCommand);
            RemoveModuleCommand = new LambdaCommand(OnRemoveModuleCommand, CanRemoveModuleCommand);
            EditModuleCommand = new LambdaCommand(OnEditModuleCommand, null);

            // Each completed configuration parse renumbers the lists and refreshes the bindings.
            model.ParseConfigComplete += Model_ParseConfigComplete;

            // Numbers any modules already in the model before the control sets this object as its
            // DataContext.
            ReorderLists();
        }

        public void SendRebuildSettings()
        {
            model.RebuildSettings();
        }

        private void Model_ParseConfigComplete()
        {
            ReorderLists();

            // Renumbering comes first so the refreshed view shows the new Order and UID values.
            NotifyPropertyChanged("ModuleDIN");
            NotifyPropertyChanged(null);
            ModuleDIN.UpdateLists();
        }

        #region AnalogModulesCommand

        /// <summary>
        /// Adding is enabled while fewer than two analog modules exist, and disabled once two are
        /// present.
        /// </summary>
        public bool CanAddAnalogModuleCommand(object p)
        {
            if (model.ModuleDIN.AnalogModules.Count < 2)
            { return true; }
            else
            { return false; }

        }
        private void OnAddAnalogCommand(object p)
        {
            // The dialog gets the current list and its count cast to a byte. Only a true result
            // replaces the model's list, by clearing and refilling the same collection rather than
            // assigning a new one.
            if (EditModulesDINModalDialog.ShowEditAnalogModulesDialog(ModuleDIN.AnalogModules, (byte)model.ModuleDIN.AnalogModules.Count, out ObservableCollection<ElritorDINModule> result))
            {
                //Обновляем список модулей в модели
                model.ModuleDIN.AnalogModules.Clear();
                foreach (ElritorDINModule item in result)
                {
                    model.ModuleDIN.AnalogModules.Add(item);
                }
                // Renumbering must come before the rebuild so the rebuilt settings see the new
                // Order and UID values.
                ReorderLists();
                SendRebuildSettings();
            }
        }

        #endregion

        #region DiscreteModulesCommand

        /// <summary>
        /// Adding is enabled while fewer than thirty discrete modules exist.
        /// </summary>
        public bool CanAddDiscreteModuleCommand(object p)
        {
            if(model.ModuleDIN.DiscreteModules.Count < 30)
            { return true; }
            else
            { return false; }
        }        
        private void OnAddDiscreteCommand(object p)
        {
            if (EditModulesDINModalDialog.ShowEditDiscreteModulesDialog(model.ModuleDIN.DiscreteModules, (byte)model.ModuleDIN.DiscreteModules.Count, out ObservableCollection<ElritorDINModule> result))
            {
                //Обновляем список модулей в модели
                model.ModuleDIN.DiscreteModules.Clear();
                foreach (ElritorDINModule item in result)
                {
                    model.ModuleDIN.DiscreteModules.Add(item);
                }
                ReorderLists();
                SendRebuildSettings();
            }
        }

        #endregion

        #region EditModuleCommand

        /// <summary>
        /// Opens the same dialog as the matching add command, chosen by which list holds the
        /// module. A parameter that is not an ElritorDINModule, or a module found in neither list,
        /// does nothing.
        /// </summary>
        private void OnEditModuleCommand(object p)
        {
            if (!(p is ElritorDINModule module)) { return; }

            if (model.ModuleDIN.AnalogModules.Contains(module))
            {
                if (EditModulesDINModalDialog.ShowEditAnalogModulesDialog(ModuleDIN.AnalogModules, (byte)model.ModuleDIN.AnalogModules.Count, out ObservableCollection<ElritorDINModule> result))
                {
                    //Обновляем список модулей в модели
                    model.ModuleDIN.AnalogModules.Clear();
                    foreach (ElritorDINModule item in result)
                    {
                        model.ModuleDIN.AnalogModules.Add(item);
                    }
                    ReorderLists();
                    SendRebuildSettings();
                }
            }
            else if (model.ModuleDIN.DiscreteModules.Contains(module))
            {
                if (EditModulesDINModalDialog.ShowEditDiscreteModulesDialog(ModuleDIN.DiscreteModules, (byte)model.ModuleDIN.DiscreteModules.Count, out ObservableCollection<ElritorDINModule> result))
                {
                    //Обновляем список модулей в модели
                    model.ModuleDIN.DiscreteModules.Clear();
                    foreach (ElritorDINModule item in result)
                    {
                        model.ModuleDIN.DiscreteModules.Add(item);
                    }
                    ReorderLists();
                    SendRebuildSettings();
                }
            }
        }

        #endregion

        #region RemoveModuleCommand

        /// <summary>
        /// Enables removal for any ElritorDINModule parameter, whether or not it is in either list.
        /// </summary>
        private bool CanRemoveModuleCommand(object p)
        {
            if (p is ElritorDINModule)
            { return true; }
            else
            { return false; }
        }

        private void OnRemoveModuleCommand(object p)
        {
            if (!(p is ElritorDINModule module)) { return; }

            if (model.ModuleDIN.AnalogModules.Contains(module)) { model.ModuleDIN.AnalogModules.Remove(module); }
            else if (model.ModuleDIN.DiscreteModules.Contains(module)) { model.ModuleDIN.DiscreteModules.Remove(module); }

            // These run for any ElritorDINModule parameter, even one that was in neither list.
            ReorderLists();
            SendRebuildSettings();
        }

        #endregion



        /// <summary>
        /// Assigns Order from 1 within each list separately, then assigns UIDs. The base module,
        /// when present, takes UID 0 and the analog modules continue after it, while discrete
        /// modules restart at 1. For example, with a base module, two analog and three discrete
        /// modules, the UIDs are base 0, analog 1 and 2, and discrete 1, 2 and 3. Without a base
        /// module, the analog UIDs become 0 and 1.
        /// </summary>
        public void ReorderLists()
        {
            var x = 1;
            foreach (var module in model.ModuleDIN.AnalogModules)
            {
                module.Order = (byte)x;
                x++;
            }

            x = 1;
            foreach (var module in model.ModuleDIN.DiscreteModules)
            {
                module.Order = (byte)x;
                x++;
            }

            byte index = 0;
            if (model.ModuleDIN.BaseModule != null)
            {
                model.ModuleDIN.BaseModule.UID = index;
                index++;
            }

            foreach (var module in model.ModuleDIN.AnalogModules)
            {
                module.UID = index;
                index++;
            }

            index = 1;
            foreach (var module in model.ModuleDIN.DiscreteModules)
            {
                module.UID = index;
                index++;
            }

            // The model's lists and module variables are refreshed only after all numbers are set.
            model.ModuleDIN.UpdateLists();
            model.ModuleDIN.UpdateModuleVariables();
        }
    }
}
