using Configuration.Sections;
using DeviceConfiguration.Sections;
using ELRITOR.Model;
using ELRITOR.Model.HibiscusModels;
using System.Collections.ObjectModel;

namespace ELRITOR.ModelView.ElritorViewModels
{
    /// <summary>
    /// View-model for the Modbus server's input/output table; the rows are the signal lists of the
    /// module's Modbus server section.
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

        public ModbusSvr ModbusSvr1
        {
            get => model.ModbusSvr1;
        }

        public ModuleServerModbusModelView()
        {
            // A parsed configuration brings new sections, so the handler refreshes the bindings.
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
