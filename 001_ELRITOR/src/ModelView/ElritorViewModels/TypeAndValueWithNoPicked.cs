/*
 * Pairs a display string with an integer value, both freely settable.
 */
namespace ELRITOR.ModelView.ElritorViewModels
{
    public class TypeAndValueWithNoPicked
    {
        public string DisplayName { get; set; }
        public int Value { get; set; }
    }
}
