/*
 * Refreshes the analog input screen after each configuration parse: it tells bindings that every
 * property changed, then calls UpdateAOutputs on AInpExt1 from the shared DeviceModel.
 */
using System.Collections.ObjectModel;
using System.Windows;
using ELRITOR.Model;
using ELRITOR.Model.HibiscusModels;
using DeviceConfiguration.Sections;

namespace ELRITOR.ModelView.ElritorViewModels
{
    public class ModuleAIModelView : Notifier
    {

        /// <summary>
        /// Looked up on each access, so AInpExt1 always reflects the current singleton's section.
        /// </summary>
        private DeviceModel model { get { return DeviceModel.GetInstans(); } }
        public AInpExt AInpExt1 { get { return model.AInpExt1; } }


        public ModuleAIModelView()
        {
            model.ParseConfigComplete += Model_ParseConfigComplete;
        }



        private void Model_ParseConfigComplete()
        {
            NotifyPropertyChanged(null);
            AInpExt1.UpdateAOutputs();
        }



    }
}
