/*
 * Plain empty class with no members and no Notifier base.
 */
namespace ELRITOR.Model.HibiscusModels
{
    public class ModuleDOModel
    {

    } 
}
