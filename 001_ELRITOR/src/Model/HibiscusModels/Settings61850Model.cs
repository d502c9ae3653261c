/*
 * Declares a settings model class with no members or behavior.
 */
namespace ELRITOR.Model.HibiscusModels
{
    public class Settings61850Model
    {
    }
}
