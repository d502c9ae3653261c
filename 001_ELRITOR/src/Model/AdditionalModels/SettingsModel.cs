/*
 * Declares an empty internal model class with only a parameterless constructor and no state.
 */
namespace ELRITOR.Model.AdditionalModels
{
    class SettingsModel
    {
        public SettingsModel()
        {

        }
    }
}
