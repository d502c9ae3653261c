/*
 * One row pairing FlId and FlName with a selected binary output and a selected analog output. The
 * lists of choosable outputs live in static fields, so every row shares the same two lists while
 * each row keeps its own selection. Setters store values and call NotifyPropertyChangedNew with
 * the property name.
 */
using System.Collections.ObjectModel;

namespace ELRITOR.ModelView
{
    public class FlOutputBindingModel : Model.Notifier
    {
        private uint flId;
        private string flName;

        /// <summary>
        /// This field is static and public, so setting it through any row changes it for all rows.
        /// Only the row whose setter ran raises the notification; FlModelView.NotifyDataChanged
        /// reassigns it on each binary row to notify the rest.
        /// </summary>
        public static ObservableCollection<NameIdViewModel> DeviceBinaryOutputList_;
        /// <summary>
        /// The selection is per row, and nothing checks that it is an item of the shared list.
        /// </summary>
        private NameIdViewModel devSelectedBinaryOutput_;


        public static ObservableCollection<NameIdViewModel> DeviceAnalogOutputList_;
        private NameIdViewModel devSelectedAnalogOutput_;

        public uint FlId
        {
            get => flId;
            set
            {
                flId = value;
                NotifyPropertyChangedNew("FlId");
            }
        }

        public string FlName
        {
            get => flName;
            set
            {
                flName = value;
                NotifyPropertyChangedNew("FlName");
            }
        }

        public ObservableCollection<NameIdViewModel> DeviceBinaryOutputList
        {
            get => DeviceBinaryOutputList_;
            set
            {
                DeviceBinaryOutputList_ = value;
                NotifyPropertyChangedNew("DeviceBinaryOutputList");
            }
        }

        public NameIdViewModel DevSelectedBinaryOutput
        {
            get => devSelectedBinaryOutput_;
            set
            {
                devSelectedBinaryOutput_ = value;
                NotifyPropertyChangedNew("DevSelectedBinaryOutput");
            }
        }

        public ObservableCollection<NameIdViewModel> DeviceAnalogOutputList
        {
            get => DeviceAnalogOutputList_;
            set
            {
                DeviceAnalogOutputList_ = value;
                NotifyPropertyChangedNew("DeviceAnalogOutputList");
            }
        }

        public NameIdViewModel DevSelectedAnalogOutput
        {
            get => devSelectedAnalogOutput_;
            set
            {
                devSelectedAnalogOutput_ = value;
                NotifyPropertyChangedNew("DevSelectedAnalogOutput");
            }
        }
    }
}
