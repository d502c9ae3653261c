/*
 * Drives a device search over the configured ports. Func_0x6D starts the search with per-port
 * address ranges or stops it, and Func_0x6E then asks for the devices found on the ports that took
 * part. A port takes part only when both IsClient and IsChecked are true, and both classes use
 * this same test, so the ports queried afterwards match the ports that were given real ranges.
 * Multi-byte values are reversed from BitConverter's output, which makes them big-endian on a
 * little-endian host.
 */
using ELRITOR.Model.HibiscusModels;
using ModbusLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;


namespace ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes
{
   internal class Func_0x6D_0x6E_SearchDevices
    {

       
    }
    public static class Func_0x6D

    {

        /// <summary>
        /// The start request is a two-byte header of port count and command, then one block of four
        /// values per port in list order. Ports that don't take part still get a block, so a
        /// block's position matches the port's position in the list.
        /// </summary>
        internal static MB_ErrorCodes StartStopSearchOnPorts(ModbusClient modbus, ObservableCollection<PortsAndRangeOfAdress> ports, bool commandSearch)
        {
            byte[] bytesSend = new byte[2];

            if (commandSearch)
            {

               

                // This is the count of every port in the list, not only the checked ones, matching
                // the number of blocks that follow; the byte cast keeps only the low eight bits.
                bytesSend[0] = (byte)ports.Count; 
                bytesSend[1] = 1; //commandstart

                foreach (PortsAndRangeOfAdress port in ports)
                {

                    if (port.IsClient == true && port.IsChecked == true)
                    {
                        bytesSend = bytesSend.Concat(BitConverter.GetBytes(port.minValue).Reverse()).ToArray();
                        bytesSend = bytesSend.Concat(BitConverter.GetBytes(port.maxValue).Reverse()).ToArray();
                        bytesSend = bytesSend.Concat(BitConverter.GetBytes(port.minValueASDU).Reverse()).ToArray();
                        bytesSend = bytesSend.Concat(BitConverter.GetBytes(port.maxValueASDU).Reverse()).ToArray();

                    }
                    else
                    {
                        // A port that doesn't take part gets four zero ushorts, eight bytes in
                        // all.
                        bytesSend = bytesSend.Concat(BitConverter.GetBytes((ushort)0).Reverse()).ToArray();
                        bytesSend = bytesSend.Concat(BitConverter.GetBytes((ushort)0).Reverse()).ToArray();
                        bytesSend = bytesSend.Concat(BitConverter.GetBytes((ushort)0).Reverse()).ToArray();
                        bytesSend = bytesSend.Concat(BitConverter.GetBytes((ushort)0).Reverse()).ToArray();
                       
                    }



                }

            }
            else
            {
                // Stop sends only the two-byte header with command 0 and no ranges.
                bytesSend = new byte[2];
                bytesSend[0] = (byte)ports.Count;
                bytesSend[1] = 0; //commandstop

            }



            MB_ErrorCodes errorCodes = modbus.ExecuteUserFunction(MB_SubFunctions.RECORDING_OF_DEVICE_SEARCH_PARAMETERS, bytesSend, out byte[] data);

            return errorCodes;
        }


        

    }

    public static class Func_0x6E

    {

        /// <summary>
        /// Builds [n, index1 … indexn] from the Index of each port that takes part; for example,
        /// two checked client ports with indexes 1 and 3 give {2, 1, 3}. The reply is handed back
        /// raw.
        /// </summary>
        internal static MB_ErrorCodes GetDevicesFromSearchedPorts(ModbusClient modbus, ObservableCollection<PortsAndRangeOfAdress> ports, out byte[] data)
        {
            

            List<byte> numPorts = new List<byte>();

            foreach (PortsAndRangeOfAdress port in ports)
            {

                if (port.IsClient == true && port.IsChecked == true)
                {
                    numPorts.Add(port.Index);

                }



            }

            byte[] bytesSend = new byte[numPorts.Count + 1];

            bytesSend[0] = (byte)numPorts.Count;

            for (byte i = 1; i <= numPorts.Count; i++)
            {
                bytesSend[i] = numPorts[i - 1];

            }
  

            MB_ErrorCodes errorCodes = modbus.ExecuteUserFunction(MB_SubFunctions.READING_INFORMATION_ABOUT_FOUND_DEVICES, bytesSend, out data);

            return errorCodes;
        }
    }


}
