/*
 * An element whose value is one of the device's setpoints, chosen by the setpoint's ID.
 */
namespace Tumbleweed.FunctionalElements
{
    internal enum SetpointType
    {
        Binary
    }

    internal interface ISetpoint
    {
        uint GetSetpointID();
        void SetSetpointID(uint setpointID);
        SetpointType GetSetpointType();
    }
}

namespace Tumbleweed.FunctionalElements.SwitchTypes
{
    /// <summary>
    /// Kind of switch that a setpoint stands for; none is known yet.
    /// </summary>
    internal enum SwitchType
    {
        Unknown
    }
}
