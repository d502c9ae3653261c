using DeviceConfiguration.Sections;
using ELRITOR.Model;
using ELRITOR.Model.HibiscusModels;
using System.Collections.ObjectModel;

namespace ELRITOR.ModelView.ElritorViewModels
{
    /// <summary>
    /// View-model for the Modbus server's input/output table; the rows are a fixed in-code list and
    /// are not read from the device model.
    /// </summary>
    public class ModuleServerModbusModelView : Notifier
    {
        DeviceModel model
        {
            // Resolved on every access, so the channel properties below always read the current
            // DeviceModel instance rather than one captured at construction.
            get => DeviceModel.GetInstans();
        }

        public DInpExt DInpExt1
        {
            get => model.DInpExt1;
        }

        public DOutExt DOutExt1
        {
            get => model.DOutExt1;
        }

        public AInpExt AInpExt1
        {
            get => model.AInpExt1;
        }

        public AOutExt AOutExt1
        {
            get => model.AOutExt1;
        }

        ObservableCollection<ModuleModbusInputOutput> modbusInputOutputList;

        public ObservableCollection<ModuleModbusInputOutput> ModuleModbusInputOutputList
        {
            get => modbusInputOutputList;
            set
            {
                modbusInputOutputList = value;
                NotifyPropertyChanged(nameof(ModuleModbusInputOutputList));
            }
        }

        public ModuleServerModbusModelView()
        {

            ModuleModbusInputOutputList = new ObservableCollection<ModuleModbusInputOutput>()
            {
                new ModuleModbusInputOutput("Дискретные входы", new ObservableCollection<InputOutput> { new InputOutput("DI1", "РПО", 11), new InputOutput("DI2", "РПВ", 12), }),
                new ModuleModbusInputOutput("Дискретные выходы", new ObservableCollection<InputOutput> { new InputOutput("DO1", "РПО", 21), new
                        InputOutput("DO2", "РПВ", 22), }),
                new ModuleModbusInputOutput("Аналоговые входы", new ObservableCollection<InputOutput> { new InputOutput("AI1", "птурб осн", 31), new
                        InputOutput("AI2", "птурб рез", 32), }),
                new ModuleModbusInputOutput("Аналоговые выходы", new ObservableCollection<InputOutput> { new InputOutput("AO1", "птурб осн", 41), new
                        InputOutput("AO2", "птурб рез", 42), }),
            };

            // The table itself never changes on reload, so the handler only has to refresh
            // bindings to the channel properties.
            model.ParseConfigComplete += Model_ParseConfigComplete;
        }

        private void Model_ParseConfigComplete()
        {
            // A null property name tells WPF/WinForms binding that all properties changed,
            // re-reading every DInpExt1/DOutExt1/AInpExt1/AOutExt1 binding.
            NotifyPropertyChanged(null);
        }
    }
}
