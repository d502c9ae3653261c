/*
 * The program's change-notification base. It is the configuration library's Notifier, which the
 * section classes already derive from, so both names stand for one class. Its own XML type name
 * keeps XmlSerializer from rejecting the SCL classes, which would otherwise meet two "Notifier" types.
 */
using System.Xml.Serialization;

namespace ELRITOR.Model
{
    [XmlType("ProgramNotifier")]
    public class Notifier : DeviceConfiguration.Utils.Notifier
    {
        public void NotifyPropertyChangedNew(string propertyName)
        {
            NotifyPropertyChanged(propertyName);
        }
    }
}
