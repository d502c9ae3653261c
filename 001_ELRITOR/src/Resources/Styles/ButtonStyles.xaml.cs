using System.Windows;
namespace ELRITOR.Resources.Styles
{
    /// <summary>
    /// Собрание Стилей Кнопок
    /// </summary>
    public partial class ButtonStyles : ResourceDictionary
    {
    }
}
