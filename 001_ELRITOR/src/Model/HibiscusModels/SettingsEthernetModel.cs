/*
 * Declares a notifying settings model class that has no members.
 */
namespace ELRITOR.Model.HibiscusModels
{
    public class SettingsEthernetModel: Notifier
    {
        
    }
}
