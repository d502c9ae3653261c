/*
 * The device families the installer knows; DeviceModel fixes the one it installs for.
 */
namespace install.Models
{
    internal enum DeviceType
    {
        Melissa,
        Kiwi,
        Repey,
        Kaktus,
        Iris,
        Elritor,
        KiwiViewer,
        KiwiMonitor,
        Kiwi61850,
    }
}
