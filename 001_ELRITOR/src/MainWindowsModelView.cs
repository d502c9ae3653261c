/*
 * Holds the window's version text and raises a change notification each time it is set.
 */
using ELRITOR.Model;

namespace ELRITOR
{
    public class MainWindowsModelView : Notifier
    {
        string version;

        public string Version
        {
            get { return version; }
            set
            {
                version = value;
                NotifyPropertyChanged("Version");
            }
        }
    }
}
