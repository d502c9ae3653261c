/*
 * Pairs a display label with the code it stands for, as a byte in one class and as an int in the
 * other.
 */
namespace ELRITOR.Model.ElritorDIN_Models
{
    public class TypeAndValue
    {
        public string DisplayName { get; set; } // Отображаемое имя
        public byte Value { get; set; } // Фактический код
    }

    public class TypeAndValueWithNoPicked
    {
        public string DisplayName { get; set; } // Отображаемое имя
        public int Value { get; set; } // Фактический код
    }
}
