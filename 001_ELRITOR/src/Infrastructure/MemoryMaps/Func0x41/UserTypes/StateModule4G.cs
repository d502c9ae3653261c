/*
 * Reads the state of a 4G module from a device and exposes it for data binding. GetState4G sends
 * one Modbus user-function request and hands a 25-byte reply to FromByteArray, or calls
 * ResetToDefault on result code 0xEC. QualityLevel and ConnectionSIM report their stored values
 * only while InterfaceIsExist, IpIsEqual and IpIsReceived are all true; otherwise they report 99
 * and disconnect. The flag setters notify only their text properties, so both loaders end by
 * notifying every property.
 */
using ELRITOR.Model;
using ModbusLib;
using ModbusLib.Utility;
using System;
using System.Windows.Media;

namespace ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;
public static class Func_0x83
{
    public static MB_ErrorCodes GetState4G(ModbusClient modbus, StateModule4G stateModule4G)
    {
        MB_ErrorCodes result;
        result = modbus.ExecuteUserFunction(MB_SubFunctions.GET_STATE_MODULE_4G, new byte[0], out byte[] data);
        // A reply of any other length is ignored and the current state is kept; other error codes
        // also leave it unchanged.
        if (result == MB_ErrorCodes.NO_ERROR &&
            data.Length == 25)
        {
            stateModule4G.FromByteArray(data, 0);
        }
        else if ((int)result == 0xEC)
        {
            stateModule4G.ResetToDefault();
        }
        return result;
    }
}
public class StateModule4G : Notifier
{
    /// <summary>
    /// FromByteArray fills this array in place from bytes offset+5 to offset+20, and writing it
    /// raises no notification of its own.
    /// </summary>
    public byte[] IpSim = new byte[16];

    /// <summary>
    /// Уровень качества сигнала
    /// </summary>
    private uint qualityLevel;
    /// <summary>
    /// Example: a stored level of 15 reads as 15 only while all three flags are true. With any flag
    /// false it reads as 99, which puts StateBrush in its top band.
    /// </summary>
    public uint QualityLevel 
    {
        get 
        {
            if(InterfaceIsExist && IpIsEqual && IpIsReceived) 
            {
                return qualityLevel;
            }
            else return 99;
        } 
        set 
        {
            qualityLevel = value;
            NotifyPropertyChanged("QualityLevel");
            NotifyPropertyChanged("StateBrush");
        }
    }

    /// <summary>
    /// The bands are below 20, 20 to 69, and 70 or more, and each maps to one of three colors. A
    /// new brush is built on every read.
    /// </summary>
    public Brush StateBrush
    {
        get 
        {
            if(QualityLevel < 20)
            {
                return (SolidColorBrush)new BrushConverter().ConvertFrom("#22b14c");
            }
            else if(QualityLevel < 70)
            {
                return (SolidColorBrush)new BrushConverter().ConvertFrom("#FFF97F");
            }
            else
            {
                return (SolidColorBrush)new BrushConverter().ConvertFrom("#FF6B6B");
            }
        }
    }

    /// <summary>
    /// Состояние 4G модуля
    /// </summary>
    private State4G state4G;
    public State4G State4G 
    {
        get
        {
            return state4G;
        }
        set
        {
            state4G = value;
            NotifyPropertyChanged("State4G");
        }
    }

    /// <summary>
    /// Состояние соединения
    /// </summary>
    private ConnectionSIM сonnectionSIM;
    /// <summary>
    /// Reads as disconnect whenever any of the three flags is false, whatever value is stored.
    /// </summary>
    public ConnectionSIM ConnectionSIM
    {
        get
        {
            if(InterfaceIsExist && IpIsEqual && IpIsReceived)
            {
                return сonnectionSIM;
            }
            else
            {
                return ConnectionSIM.disconnect;
            }
        }
        set
        {
            сonnectionSIM = value;
            NotifyPropertyChanged("ConnectionSIM");
        }
    }

    /// <summary>
    /// Интерфейс WWAN6 существует
    /// </summary> 
    private bool interfaceIsExist;
    /// <summary>
    /// Notifies only InterfaceIsExistStr, yet QualityLevel, ConnectionSIM and StateBrush also
    /// depend on this flag and the other two. FromByteArray and ResetToDefault refresh those with a
    /// null-name notification.
    /// </summary>
    public bool InterfaceIsExist
    {
        get
        {
            return interfaceIsExist;
        }
        set
        {
            interfaceIsExist = value;
            NotifyPropertyChanged("InterfaceIsExistStr");
        }
    }

    /// <summary>
    /// IP-адрес получен (только для статического адреса)
    /// </summary> 
    private bool ipIsReceived;
    public bool IpIsReceived
    {
        get
        {
            return ipIsReceived;
        }
        set
        {
            ipIsReceived = value;
            NotifyPropertyChanged("IpIsReceivedStr");
        }
    }

    /// <summary>
    /// IP-адреса совпадают (только для статического адреса)
    /// </summary> 
    private bool ipIsEqual;
    public bool IpIsEqual
    {
        get
        {
            return ipIsEqual;
        }
        set
        {
            ipIsEqual = value;
            NotifyPropertyChanged("IpIsEqualStr");
        }
    }

    public string InterfaceIsExistStr
    {
        get
        {
            if(InterfaceIsExist)
            {
                return "Да";
            }
            else
            {
                return "Нет";
            }
        }
    }

    public string IpIsReceivedStr
    {
        get
        {
            if (IpIsReceived)
            {
                return "Да";
            }
            else
            {
                return "Нет";
            }
        }
    }

    public string IpIsEqualStr
    {
        get
        {
            if (IpIsEqual)
            {
                return "Да";
            }
            else
            {
                return "Нет";
            }
        }
    }

    /// <summary>
    /// Expects at least offset + 25 bytes: a 4-byte QualityLevel, one State4G byte, 16 IpSim bytes,
    /// one ConnectionSIM byte, then three flag bytes in which only 1 means true.
    /// </summary>
    public void FromByteArray(byte[] data, int offset = 0)
    {
        // QualityLevel is set before the flags, so its notification uses the old flag values;
        // all bindings are refreshed once the flags are in place.
        QualityLevel = ModbusConvert.ToUInt32(data, offset);
        State4G = (State4G)data[offset + 4];
        Array.Copy(data, offset + 5, IpSim, 0, 16);
        ConnectionSIM = (ConnectionSIM)data[offset + 21];
        InterfaceIsExist = data[offset + 22] == 1;
        IpIsReceived = data[offset + 23] == 1;
        IpIsEqual = data[offset + 24] == 1;
        NotifyPropertyChanged(null);
    }

    /// <summary>
    /// Clears only the three flags. The stored level, state and connection stay, but with the flags
    /// false QualityLevel reads 99 and ConnectionSIM reads disconnect.
    /// </summary>
    public void ResetToDefault()
    {
        InterfaceIsExist = false;
        IpIsReceived = false;
        IpIsEqual = false;
        NotifyPropertyChanged(null);
    }
}
