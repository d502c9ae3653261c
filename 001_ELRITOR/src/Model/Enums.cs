/*
 * Codes the devices report and the pages show. Where the devices' numbers are not known the
 * members count up in the order of the code's checks; the comments say so.
 */
using System.ComponentModel;

namespace ELRITOR.Model.Enums
{
    /// <summary>
    /// Source of a remote-control command in the monitoring list; 0 means none. The numbers of the
    /// sources follow the order of the list's checks.
    /// </summary>
    public enum TuEventType : byte
    {
        IEC_101_EVENT = 1,
        IEC_104_EVENT,
        MODBUS_TCP_EVENT,
        MODBUS_RTU_EVENT,
        IEC_61850,
        FLES_LOGIC_EVENT
    }
}

namespace ELRITOR.Model
{
    /// <summary>
    /// Device type register 0x0107 of the ELRITOR device.
    /// </summary>
    public enum TypeDevice : ushort
    {
        Elritor = 0,
        iLink = 1
    }

    /// <summary>
    /// Channel through which the device sees the PC (register 0x01FF). Every value up to 5 is a
    /// serial port of the device, shown with the PC's COM port; ModbusTCP with the IP address; USB
    /// (7, the source id a time sync sends for it) with neither.
    /// </summary>
    public enum TypeConnection : ushort
    {
        [Description("RS-232")] RS232 = 0,
        [Description("RS-485 (1)")] RS485_CPU_1 = 1,
        [Description("RS-485 (2)")] RS485_CPU_2 = 2,
        [Description("RS-485 (7)")] RS485_CPU_7 = 3,
        [Description("USB")] USB = 7,
        [Description("Modbus TCP")] ModbusTCP = 6
    }

    /// <summary>
    /// How the PC is connected to the device.
    /// </summary>
    public enum TypeConnections
    {
        RS485,
        Ethernet
    }

    /// <summary>
    /// Signal kinds of the signal read/write requests, the kind byte of a signal id
    /// (1 discrete inputs, 2 discrete outputs, 7 analog inputs, 8 analog outputs).
    /// </summary>
    public enum TypeRange : ushort
    {
        RangeDOut = 2,
        RangeAOut = 8
    }

    /// <summary>
    /// Access levels that the device reports for the session (0 = not logged in).
    /// </summary>
    public static class AccessLevels
    {
        public const int Administrator = 3;
    }
}
