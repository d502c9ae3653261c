/*
 * The device model of the family whose page is open: each family keeps one model at a time and
 * the main window drops all of them on its way back to the start page.
 */
namespace ELRITOR.Model.BaseModels
{
    public static class CurrentModel
    {
        public static IDeviceModel GetCurrentDeviceModel()
        {
            if (HibiscusModels.DeviceModel.GetActive())
                return HibiscusModels.DeviceModel.GetInstans();
            if (ElritorDIN_Models.DeviceModel.GetActive())
                return ElritorDIN_Models.DeviceModel.GetInstans();
            if (AdditionalModels.DeviceModel.GetActive())
                return AdditionalModels.DeviceModel.GetInstans();
            return null;
        }
    }
}
