// Starts the device stand-in (see Device.cs): ModbusDevice [--tcp PORT] [--serial PORT_NAME] [--baud 9600] [--address 1]
using System;
using System.Threading;

namespace ModbusDevice
{
    /// <summary>
    /// Applies baud and address before starting any listener, regardless of argument order, then
    /// blocks forever.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var device = new Device();
            int baud = 9600;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--baud") baud = int.Parse(args[i + 1]);
                if (args[i] == "--address") device.Address = byte.Parse(args[i + 1]);
            }
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--tcp") device.ServeTcp(int.Parse(args[i + 1]));
                if (args[i] == "--serial") device.ServeSerial(args[i + 1], baud);
                if (args[i] == "--tcp" || args[i] == "--serial") Console.WriteLine($"Modbus device {device.Address} on {args[i]} {args[i + 1]}");
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
