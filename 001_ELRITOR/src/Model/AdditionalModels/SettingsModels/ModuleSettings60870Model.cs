/*
 * Declares an empty model with a parameterless constructor and no state.
 */
namespace ELRITOR.Model.AdditionalModels.SettingsModels
{
    public class ModuleSettings60870Model
    {
        public ModuleSettings60870Model()
        {

        }
    }
}
