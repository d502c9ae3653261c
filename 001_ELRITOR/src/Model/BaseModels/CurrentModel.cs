/*
 * The device model of the family whose page is open: each family keeps one model at a time and
 * the main window drops all of them on its way back to the start page. The extension module's
 * model is looked up in CurrentModel.ExtensionModule.cs.
 */
namespace ELRITOR.Model.BaseModels
{
    public static partial class CurrentModel
    {
        public static IDeviceModel GetCurrentDeviceModel()
        {
            if (HibiscusModels.DeviceModel.GetActive())
                return HibiscusModels.DeviceModel.GetInstans();
            if (ElritorDIN_Models.DeviceModel.GetActive())
                return ElritorDIN_Models.DeviceModel.GetInstans();
            IDeviceModel model = null;
            GetActiveExtensionModuleModel(ref model);
            return model;
        }

        static partial void GetActiveExtensionModuleModel(ref IDeviceModel model);
    }
}
