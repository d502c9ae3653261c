using System.ComponentModel;
using Helpers;

namespace ELRITOR.Model.HibiscusModels
{
    /// <summary>
    /// Класс для комбо списков, отображает имя и выдает значение
    /// </summary>
    public class TypeAndValue
    {

        /// <summary>
        /// The byte value is the command or group code stored in the configuration.
        /// </summary>
        public string DisplayName { get; set; }
        public byte Value { get; set; }

    }

    /// <summary>
    /// Класс для комбо списков, отображает имя и выдает значение
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class TypeAndValue<T>
    {
        public string DisplayName { get; set; } = "";

        /// <summary>
        /// The generic form is for combo lists whose values are not bytes.
        /// </summary>
        public T Value { get; set; }
    }
}
