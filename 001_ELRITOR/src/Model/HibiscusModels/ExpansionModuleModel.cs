/*
 * Empty bindable model class deriving from Notifier, with no members.
 */
namespace ELRITOR.Model.HibiscusModels
{
    public class ExpansionModuleModel : Notifier
    {

    }
}
