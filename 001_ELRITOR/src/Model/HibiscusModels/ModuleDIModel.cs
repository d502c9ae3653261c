/*
 * Empty model class deriving from Notifier, with no members of its own.
 */
namespace ELRITOR.Model.HibiscusModels
{
    public class ModuleDIModel : Notifier
    {

    }
}
