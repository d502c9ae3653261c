/*
 * Starts socat to link two raw pseudo-terminals and reads their paths from its stderr; disposing
 * kills socat, so the ports exist only while the instance lives.
 */
using System;
using System.Diagnostics;

namespace ModbusLib.Tests
{
    /// <summary>Two joined pseudo-terminals from socat, standing for a serial line between the client and a device.</summary>
    internal sealed class SerialPair : IDisposable
    {
        private readonly Process socat;
        public string ClientPort { get; }
        public string DevicePort { get; }

        public SerialPair()
        {
            socat = Process.Start(new ProcessStartInfo("socat", "-d -d pty,raw,echo=0 pty,raw,echo=0") { RedirectStandardError = true });
            string[] ports = new string[2];
            // The counter advances only on lines containing "PTY is ", so other log lines are
            // skipped, and the end of stderr throws.
            for (int found = 0; found < 2;)
            {
                string line = socat.StandardError.ReadLine() ?? throw new InvalidOperationException("socat gave no pty");
                int at = line.IndexOf("PTY is ", StringComparison.Ordinal);
                // Skips the seven characters of "PTY is " and trims, keeping only the device path.
                if (at >= 0) ports[found++] = line[(at + 7)..].Trim();
            }
            ClientPort = ports[0];
            DevicePort = ports[1];
        }

        public void Dispose()
        {
            socat.Kill();
            socat.Dispose();
        }
    }
}
