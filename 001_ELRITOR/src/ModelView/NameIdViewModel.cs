/*
 * Pairs a display name with an unsigned numeric id. Each setter stores its value and then calls
 * NotifyPropertyChangedNew with the property's name.
 */
using ELRITOR.Model;

namespace ELRITOR.ModelView
{
    public class NameIdViewModel : Notifier
    {
        private string name;
        private uint id;

        public string Name
        {
            get => name;
            set
            {
                name = value;
                NotifyPropertyChangedNew("Name");
            }
        }

        public uint ID
        {
            get => id;
            set
            {
                id = value;
                NotifyPropertyChangedNew("ID");
            }
        }
    }
}
