/*
 * Holds two lists of output-binding rows, binary and analog, for a view to bind to. It also offers
 * a refresh that re-raises the shared binary output list notification on each binary row. Setters
 * replace whole lists and call NotifyPropertyChangedNew.
 */
using System.Collections.ObjectModel;
using ELRITOR.Model;

namespace ELRITOR.ModelView
{
    public class FlModelView : Notifier
    {
        private ObservableCollection<FlOutputBindingModel> flBinaryOutputsBindindList = new ObservableCollection<FlOutputBindingModel>();
        private ObservableCollection<FlOutputBindingModel> flAnalogOutputsBindindList = new ObservableCollection<FlOutputBindingModel>();

        public FlModelView()
        {
            flBinaryOutputsBindindList = new ObservableCollection<FlOutputBindingModel>();
        }

        public void NotifyDataChanged()
        {
            // Assigning the property to itself runs its setter, which stores the same static list
            // and raises the change notification for that row. Analog rows are not touched by this
            // loop.
            foreach (var param in FlBinaryOutputsBindindList)
            {
                param.DeviceBinaryOutputList = param.DeviceBinaryOutputList;
            }
        }

        public ObservableCollection<FlOutputBindingModel> FlBinaryOutputsBindindList
        {
            get => flBinaryOutputsBindindList;
            set
            {
                flBinaryOutputsBindindList = value;
                NotifyPropertyChangedNew("FlBinaryOutputsBindindList");
            }
        }

        public ObservableCollection<FlOutputBindingModel> FlAnalogOutputsBindindList
        {
            get => flAnalogOutputsBindindList;
            set
            {
                flAnalogOutputsBindindList = value;
                NotifyPropertyChangedNew("FlAnalogOutputsBindindList");
            }
        }
    }
}
