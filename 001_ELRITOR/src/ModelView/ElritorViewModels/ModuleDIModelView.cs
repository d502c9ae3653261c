/*
 * Refreshes the discrete input screen once the shared DeviceModel finishes parsing a
 * configuration: it first signals that all properties changed, then has DInpExt1 update its
 * inputs.
 */
using System.Collections.ObjectModel;
using System.Windows;
using ELRITOR.Model;
using ELRITOR.Model.HibiscusModels;
using DeviceConfiguration.Sections;

namespace ELRITOR.ModelView.ElritorViewModels
{
    public class ModuleDIModelView : Notifier
    {
        
        /// <summary>
        /// Public and read fresh on each access, so views can bind through it straight to the
        /// singleton's sections.
        /// </summary>
        public DeviceModel model { get { return DeviceModel.GetInstans(); } }
        public DInpExt DInpExt1 { get { return model.DInpExt1; } }


        public ModuleDIModelView()
        {
            model.ParseConfigComplete += Model_ParseConfigComplete;
        }



        private void Model_ParseConfigComplete()
        {
            NotifyPropertyChanged(null);
            DInpExt1.UpdateDInputs();
        }

        



    }
}
