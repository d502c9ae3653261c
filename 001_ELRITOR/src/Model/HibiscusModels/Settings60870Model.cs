/*
 * Declares a settings model class with no members or behavior.
 */
using System.Windows.Controls;
using System.Xml.Serialization;

namespace ELRITOR.Model.HibiscusModels
{
    public class Settings60870Model
    {
      
    }
}
