/*
 * What the editor is doing with the scheme: editing it, showing the device's running state
 * (monitoring) or running it in the simulator.
 */
namespace Tumbleweed
{
    public enum TypeOfOperationMode
    {
        Editor,
        Monitoring,
        Simulation
    }
}
