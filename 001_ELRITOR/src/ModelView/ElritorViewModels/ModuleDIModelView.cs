using System.Collections.ObjectModel;
using System.Windows;
using ELRITOR.Model;
using ELRITOR.Model.HibiscusModels;
using DeviceConfiguration.Sections;

namespace ELRITOR.ModelView.ElritorViewModels
{
    /// <summary>
    /// View model for the module's discrete input screen; it refreshes after each parsed
    /// configuration like the analog input screen.
    /// </summary>
    public class ModuleDIModelView : Notifier
    {
        
        public DeviceModel model { get { return DeviceModel.GetInstans(); } }
        public DInpExt DInpExt1 { get { return model.DInpExt1; } }


        #region Module DI list

        private ObservableCollection<ModuleDI> moduleDIList;
        public ObservableCollection<ModuleDI> ModuleDIList
        {
            get { return moduleDIList; }
            set
            {
                moduleDIList = value;
                NotifyPropertyChanged("ModuleDIList");
            }
        }

        #endregion


        public ModuleDIModelView()
        {
            ModuleDIList = new ObservableCollection<ModuleDI>
            {
                new ModuleDI("DI1",  "РПО",              0, 0,   true),
                new ModuleDI("DI2",  "РПВ",              0, 0,   false),
                new ModuleDI("DI3",  "Блокировка ВКЛ",   0.05, 0.1, true),
                new ModuleDI("DI4",  "Вход 4",       0, 0,   false),
                new ModuleDI("DI5",  "ДУ",           1, 2,   false),
                new ModuleDI("DI6",  "Разгрузка",    0, 0,   true),
                new ModuleDI("DI7",  "Вход 7",       0, 0,   false),
                new ModuleDI("DI8",  "Вход 8",       0, 0,   false),
                new ModuleDI("DI9",  "Вход 9",       0, 0,   false),
                new ModuleDI("DI10", "Вход 10",      0, 0,   false),
            };
            // This subscription lasts as long as the singleton model, so the model keeps this view
            // model alive.
            model.ParseConfigComplete += Model_ParseConfigComplete;
        }



        private void Model_ParseConfigComplete()
        {
            // Null raises change for all properties before the inputs are updated.
            NotifyPropertyChanged(null);
            DInpExt1.UpdateDInputs();
        }

        



    }
}
