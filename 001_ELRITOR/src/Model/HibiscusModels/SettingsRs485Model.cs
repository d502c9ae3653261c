/*
 * Empty settings model; it has only a parameterless constructor and holds no state.
 */
namespace ELRITOR.Model.HibiscusModels
{
    public class SettingsRs485Model
    {
        public SettingsRs485Model()
        {

        }
    }
}
