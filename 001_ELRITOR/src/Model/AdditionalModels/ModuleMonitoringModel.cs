/*
 * Declares an empty model with only a parameterless constructor; it keeps no state and raises no
 * notifications.
 */
namespace ELRITOR.Model.AdditionalModels
{
    public class ModuleMonitoringModel
    {
        public ModuleMonitoringModel()
        {

        }
    }
}
