/*
 * Declares an empty class with no members and no declared base type.
 */
namespace ELRITOR.Model.AdditionalModels.SettingsModels
{
    public class ModuleServer61850Model
    {
    }
}
