/*
 * Source group of a configuration signal, with fixed values 0 to 2.
 */
namespace ELRITOR.Control
{
    public enum TypeSignalOrigin
    {
        FliexibleLogic = 0,
        ExtModule = 1,
        SignalsFromDevices = 2
    }
}
