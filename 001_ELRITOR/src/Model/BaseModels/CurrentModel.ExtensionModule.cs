namespace ELRITOR.Model.BaseModels
{
    public static partial class CurrentModel
    {
        static partial void GetActiveExtensionModuleModel(ref IDeviceModel model)
        {
            if (AdditionalModels.DeviceModel.GetActive())
                model = AdditionalModels.DeviceModel.GetInstans();
        }
    }
}
