/*
 * Holds the editable fields of a new device. Protocol text, the address limit and the IEC-101 flag
 * all come from the serial line whose InstanceNumber equals IndentificatorClient. That line is
 * looked up again in the shared DeviceModel singleton on every read. Setting IndentificatorClient
 * raises change notifications for every value that depends on it. It also lowers DeviceAddress to
 * 0xF7 when the line's protocol code is 1.
 */
using DeviceConfiguration.Sections;
using ELRITOR.Helpers;
using ELRITOR.Model;
using ELRITOR.Model.HibiscusModels;
using Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ELRITOR.Dialogs
{
    public class DeviceModelNew : Notifier
    {
        public DeviceModel model => DeviceModel.GetInstans();
        /// <summary>
        /// The list is rebuilt on each read from the ProtocolString texts of the Modbus-RTU master
        /// and IEC-101 master lines; lines with any other protocol are left out. Value carries
        /// InstanceNumber, the same key that serialLinesConfig compares with IndentificatorClient.
        /// </summary>
        public List<TypeAndValue> ListProtocols
        {
            get
            {
                List<TypeAndValue> namesProtocol = new List<TypeAndValue>();
                foreach (var item in model.SerialLines.SerialLineConfigs)
                {
                    if (item.ProtocolString == "Modbus-RTU (master)")
                    {
                        namesProtocol.Add(new TypeAndValue { DisplayName = item.Name, Value = item.InstanceNumber });
                    }
                    //если протокол 101(for i-link)
                    if (item.ProtocolString == "IEC-101 (master)")
                    {
                        namesProtocol.Add(new TypeAndValue { DisplayName = item.Name, Value = item.InstanceNumber });
                    }
                }
                return namesProtocol;
            }
        }

        /// <summary>
        /// Gives 0xF7 (247) when no line matches or the line's protocol code is 1, and 0xFFFF for
        /// any other code. For example, code 3 gives 65535.
        /// </summary>
        public ushort MaxValueAddress
        {
            get
            {
                if (serialLinesConfig == null)
                    return 0xF7;
                return (ushort)(serialLinesConfig.ApplicationProtocolCode == 1 ? 0xF7 : 0xFFFF);
            }
        }
        public ushort DeviceAddress { get; set; } = 0x01;
        public ushort DeviceAddressASDU { get; set; } = 0x01;
        public string DeviceName { get; set; } = "Имя устройства";
        public string ObjectName { get; set; } = "Объект";
        public ObservableCollection<string> DeviceDescriptions { get; set; }
        /// <summary>
        /// Lists the description of every DeviceIds value, in enum order.
        /// </summary>
        public DeviceModelNew() => DeviceDescriptions = new ObservableCollection<string>(Enum.GetValues(typeof(DeviceIds))
                             .Cast<DeviceIds>()
                             .Select(e => e.GetDescription()));

        private byte indentificatorClient;
        public byte IndentificatorClient
        {
            get { return indentificatorClient; }
            set
            {
                indentificatorClient = value;
                NotifyPropertyChanged("IndentificatorClient");
                // Protocol, MaxValueAddress and Is101SerialLine are computed from this value, so
                // they have no notifying setters of their own and are announced here.
                NotifyPropertyChanged("Protocol");
                // serialLinesConfig is null when no line matches the new value, and the clamp is
                // then skipped.
                if (serialLinesConfig != null && serialLinesConfig.ApplicationProtocolCode == 1 && DeviceAddress > 0xF7)
                {
                    // For example, switching to a code-1 line while DeviceAddress is 300 sets it
                    // to 247; addresses of 247 or below are kept.
                    DeviceAddress = 0xF7;
                    NotifyPropertyChanged("DeviceAddress");
                }
                NotifyPropertyChanged("MaxValueAddress");
                NotifyPropertyChanged("Is101SerialLine");
            }
        }
        /// <summary>
        /// True only for protocol code 3, which Protocol shows as "IEC-101".
        /// </summary>
        public bool Is101SerialLine
        {
            get
            {
                if (serialLinesConfig == null)
                    return false;
                return serialLinesConfig.ApplicationProtocolCode == 3;
            }
        }
        private ushort deviceID;
        /// <summary>
        /// The enum number is stored and exposed as its description. The setter maps the
        /// description back to the number, and the default 0 is shown as the description of
        /// DeviceIds value 0.
        /// </summary>
        public string DeviceID
        {
            get { return ((DeviceIds)deviceID).GetDescription(); }
            set
            {
                deviceID = (ushort)EnumHelper.GetEnumValueFromDescription<DeviceIds>(value);
                NotifyPropertyChanged("DeviceID");
            }

        }
        /// <summary>
        /// Turns the description from DeviceID back into its enum number.
        /// </summary>
        public ushort DeviceIdShort
        {
            get { return (ushort)EnumHelper.GetEnumValueFromDescription<DeviceIds>(DeviceID); }
        }
        /// <summary>
        /// Returns the first line whose InstanceNumber equals IndentificatorClient, or null. A byte
        /// is compared here, so only instance numbers 0–255 can match.
        /// </summary>
        public SerialLinesConfig serialLinesConfig
        {
            get
            {
                return model.SerialLines.SerialLineConfigs.FirstOrDefault(r => r.InstanceNumber == IndentificatorClient);
            }
        }
        /// <summary>
        /// Returns "-" when no line matches and "Нет" for code 0 or any unknown code. The add
        /// dialog rejects both. The empty setter ignores writes coming from a binding.
        /// </summary>
        public string Protocol
        {
            get
            {
                if (serialLinesConfig != null)
                    switch (serialLinesConfig.ApplicationProtocolCode)
                    {
                        case 0:
                            return "Нет";
                        case 1:
                            return "Modbus-RTU";
                        case 2:
                            return "Modbus-RTU (slave)";
                        case 3:
                            return "IEC-101";
                        case 4:
                            return "IEC-101 (slave)";
                        case 5:
                            return $"IEC-103 (master)";
                        case 6:
                            return $"Канал в TCP";

                        default: return "Нет";
                    }
                return "-";
            }
            set
            {
            }
        }

    }
}
