/*
 * Holds the IP address, mask and gateway of four numbered interfaces as 32-bit numbers. The
 * setters raise no notifications, so after filling them a caller runs UpdateData, whose single
 * null-name notification refreshes all bindings.
 */
using ELRITOR.Model;

namespace ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;

public class NetInterfaces : Notifier
{
    public uint Ipaddres_1 { get; set; }
    public uint Mask_1 { get; set; }
    public uint GateWay_1 { get; set; }

    public uint Ipaddres_2 { get; set; }
    public uint Mask_2 { get; set; }
    public uint GateWay_2 { get; set; }

    public uint Ipaddres_3 { get; set; }
    public uint Mask_3 { get; set; }
    public uint GateWay_3 { get; set; }

    public uint Ipaddres_4 { get; set; }
    public uint Mask_4 { get; set; }
    public uint GateWay_4 { get; set; }

    public void UpdateData()
    {
        NotifyPropertyChanged(null);
    }
}
