/*
 * Plain data container for one project: names, a modification timestamp, the diagram and bytecode
 * as opaque byte arrays, typed lists of signals and remote commands, and limit settings with
 * defaults. Signal kinds are told apart only by their class, since most subclasses add no members;
 * device signals add a number and a usage flag. Commands form their own hierarchy beside signals
 * but carry the same ID and name. Nothing here validates anything or enforces the limits, and
 * every member is a public field.
 */
using System;
using System.Collections.Generic;

namespace Tumbleweed.Models
{
    /// <summary>
    /// Represents a data model (model of data) that contains data of the project.
    /// </summary>
    public class Project
    {
        // General purpose signals

        /// <summary>
        /// Abstract class of a signal which has an ID and name.
        /// </summary>
        public abstract class Signal
        {
            /// <summary>
            /// Identifies the signal; nothing in this class enforces unique IDs or names.
            /// </summary>
            public UInt32 ID;
            public string Name;
        }

        /// <summary>
        /// Abstract class of a device signal.
        /// </summary>
        public abstract class DeviceSignal : Signal
        {
            /// <summary>
            /// Number is kept apart from ID. IsUsed starts true, so a newly created device signal
            /// counts as used until it is cleared.
            /// </summary>
            public UInt32 Number;
            public bool IsUsed = true;
        }

        /// <summary>
        /// Abstract class of an algorithm signal.
        /// </summary>
        public abstract class AlgorithmSignal: Signal
        { }

        // Signals

        public class DeviceBinaryInputSignal : DeviceSignal
        { }

        public class DeviceAnalogInputSignal : DeviceSignal
        { }

        /// <summary>
        /// Output signals derive from AlgorithmSignal, which adds nothing to Signal, so unlike
        /// device signals they have no Number or IsUsed.
        /// </summary>
        public class AlgorithmBinaryOutputSignal : AlgorithmSignal
        { }

        public class AlgorithmAnalogOutputSignal : AlgorithmSignal
        { }

        // Remote Control signals

        /// <summary>
        /// Abstract class of a remote control signal which has an ID and name.
        /// </summary>
        public abstract class RemoteControlSignal : Signal
        { }

        public class FloatRemoteControlSignal : RemoteControlSignal
        { }

        public class BooleanRemoteControlSignal : RemoteControlSignal
        { }

        public class IntegerRemoteControlSignal : RemoteControlSignal
        { }

        // Remote Control commands

        /// <summary>
        /// Abstract class of a command that has an ID and name.
        /// </summary>
        public abstract class RemoteControlCommand
        {
            /// <summary>
            /// Same ID and Name shape as Signal, but commands do not derive from it, so code that
            /// handles Signal does not accept commands.
            /// </summary>
            public UInt32 ID;
            public string Name;
        }

        public class FloatRemoteControlCommand : RemoteControlCommand
        { }

        public class BooleanRemoteControlCommand : RemoteControlCommand
        { }

        /// <summary>
        /// Represents an integer remote control command.
        /// </summary>
        public class IntegerRemoteControlCommand : RemoteControlCommand
        { }

        // Data members

        /// <summary>
        /// Name of the project.
        /// </summary>
        public string ProjectName;
        /// <summary>
        /// Name of the device.
        /// </summary>
        public string DeviceName;
        /// <summary>
        /// Data and time of the latest modification of the project.
        /// </summary>
        public DateTime Timestamp;
        /// <summary>
        /// Structure of rectangles and lines that form a scheme.
        /// </summary>
        public byte[] Diagram;
        /// <summary>
        /// Structure of functional blocks and connections between them that execute an algorithm.
        /// </summary>
        public byte[] Bytecode;

        // Node signals
        public List<DeviceBinaryInputSignal> DeviceBinaryInputSignals;
        /// <summary>
        /// These lists start null and must be assigned before use.
        /// </summary>
        public List<DeviceAnalogInputSignal> DeviceAnalogInputSignals;
        /// <summary>
        /// Holds float, boolean and integer remote control signals together, told apart by runtime
        /// type.
        /// </summary>
        public List<RemoteControlSignal> RemoteControlSignals;
        public List<AlgorithmBinaryOutputSignal> AlgorithmBinaryOutputSignals;
        public List<AlgorithmAnalogOutputSignal> AlgorithmAnalogOutputSignals;
        /// <summary>
        /// Commands likewise mix float, boolean and integer kinds in one list.
        /// </summary>
        public List<RemoteControlCommand> RemoteControlCommands;

        // Diagram Set-up members

        /// <summary>
        /// Max number of functional elements in each page
        /// </summary>
        public uint MaxNumberOfFunctionalElementsPerSheet = 200;
        /// <summary>
        /// Max total number of functional elements in project
        /// </summary>
        public uint MaxTotalNumberOfFunctionalElements = 1000;

        // Device setup members

        /// <summary>
        /// Max number of analogue output signals received by remote control system
        /// </summary>
        public uint MaxNumberOfAnalogOutputSignals = 100;
        /// <summary>
        /// Max number of binary output signals received by remote control system
        /// </summary>
        public uint MaxNumberOfBinaryOutputSignals = 100;
        /// <summary>
        /// Max bytecode size in bytes
        /// </summary>
        public uint MaxBytecodeSize = 100000;
        /// <summary>
        /// Max diagram size in bytes
        /// </summary>
        public uint MaxDiagramSize = 100000;

        /// <summary>
        /// Indicates the minimal execution time of an algorithm in milliseconds.
        /// (Execution time of a single scan)
        /// </summary>
        public uint DeviceCycleMs = 4;
    };
}
