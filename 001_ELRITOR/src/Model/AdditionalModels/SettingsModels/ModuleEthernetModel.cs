/*
 * An empty Notifier subclass with no fields, properties or logic of its own.
 */
namespace ELRITOR.Model.AdditionalModels.SettingsModels
{
    public class ModuleEthernetModel : Notifier
    {
        public ModuleEthernetModel()
        {    
        }
    }
}
