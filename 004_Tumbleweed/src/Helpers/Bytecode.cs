/*
 * Builds the controller bytecode in a growing byte list. Variable tables and function-block
 * records are appended through the Add overloads, and each block writes its own record through
 * ToBytecode. InsertHeading is then called once to put a 36-byte prefix in front: a 20-byte
 * heading followed by a 16-byte hash area. Initial values are collected by the Store methods and
 * written by AddVariables. The Get/Set variable methods later read or patch those values in place,
 * and the To* and From* methods read or overwrite fixed-size values at a caller-held offset,
 * moving it past each value.
 */
using Tumbleweed.FunctionalElements;
using Tumbleweed.ViewModels;
using NLog;
using System;
using System.Collections.Generic;
using System.IO.Hashing;
using System.Windows;
using System.Windows.Controls;

namespace Tumbleweed.Helpers
{
    class Bytecode
    {
        /// <summary>
        /// Holds the body in the order it was appended, and after InsertHeading also the 36-byte
        /// prefix at its start; every offset that the readers and writers take indexes into this
        /// list.
        /// </summary>
        private readonly List<byte> bytecodeBytes = new List<byte>();
        /// <summary>
        /// Initial values kept in the order Store was called; a value's position in its list is the
        /// variable ID that the Get/Set methods take for that type.
        /// </summary>
        private readonly IList<bool> arrayOfBoolVariables = new List<bool>();
        private readonly IList<int> arrayOfIntVariables = new List<int>();
        private readonly IList<float> arrayOfFloatVariables = new List<float>();
        /// <summary>
        /// Each entry is the offset an element record will have once InsertHeading has prepended
        /// the prefix, kept in the order the elements were added.
        /// </summary>
        private readonly IList<int> offsetsOfFunctionalElements = new List<int>();

        /// <summary>
        /// Written as the first four bytes of the heading.
        /// </summary>
        public const int StructureVersion = 2;
        /// <summary>
        /// 20 bytes: version (4), timestamp (8), heading CRC (4) and CRC of everything after the
        /// heading (4); the timestamp is a long, so the five uint-sized slots are filled as
        /// 4+8+4+4.
        /// </summary>
        public const int SizeOfHeading = sizeof(uint) * 5;
        public const int OffsetOfBytecodeHash = SizeOfHeading;
        /// <summary>
        /// 16 bytes; InsertHeading fills only the first four with the CRC32 of the body and leaves
        /// the other twelve zero.
        /// </summary>
        public const int SizeOfBytecodeHash = sizeof(ulong) * 2;
        /// <summary>
        /// InsertHeading uses this as the zero placeholder; InsertRange copies its bytes, so the
        /// later writes into the list leave this array unchanged.
        /// </summary>
        public static readonly byte[] EmptyBytecodeHash = new byte[SizeOfBytecodeHash];

        /// <summary>
        /// One-byte type codes stored in argument records; their numbers are separate from
        /// FunctionalElement.DataType, so ConvertDataType and ConvertBackDataType translate in both
        /// directions.
        /// </summary>
        private enum DataType
        {
            Int = 0x00,
            Float = 0x01,
            Bool = 0x02
        }

        /// <summary>
        /// Each value is written as the single byte that starts an element record (AddCommonPart),
        /// so renumbering changes the bytecode produced and what GetFunctionID reports for existing
        /// bytecode.
        /// </summary>
        public enum FunctionID
        {
            None = 0x00,

            BinarySourceSignal = 0x01,
            AnalogSourceSignal = 0x02,
            BinarySinkSignal = 0x03,
            AnalogSinkSignal = 0x04,

            And = 0x05,
            Or = 0x06,
            Xor = 0x07,
            Not = 0x08,

            RSFlipflop = 0x09,
            RSFlipflopNonVolatile = 0x0A,

            RisingEdgePulseShaper = 0x0B,
            FallingEdgePulseShaper = 0x0C,

            ActivationDelay = 0x0D,
            ReleaseDelay = 0x0E,
            PulseGenerator = 0x0F,

            NOSwitch = 0x10,
            NCSwitch = 0x11,

            RealConstant = 0x12,
            BooleanConstant = 0x13,
            IntegerConstant = 0x14,

            Addition = 0x15,
            Subtraction = 0x16,
            Division = 0x17,
            Multiplication = 0x18,
            Modulus = 0x19,

            Equal = 0x1A,
            NotEqual = 0x1B,
            Greater = 0x1C,
            GreaterOrEqual = 0x1D,
            Less = 0x1E,
            LessOrEqual = 0x1F,

            Selection = 0x20,

            MinMax = 0x21,
            Limits = 0x22,

            RealVariableValue = 0x23,
            BooleanVariableValue = 0x24,
            IntegerVariableValue = 0x25,

            RealVariable = 0x26,
            BooleanVariable = 0x27,
            IntegerVariable = 0x28,

            Counter = 0x29,
            UpCounter = 0x2A,
            DownCounter = 0x2B,

            AlarmClock = 0x2C,
            Stopwatch = 0x2D,

            PIDController = 0x2E,

            Clock = 0x2F,

            SubsystemInput = 0x30,
            SubsystemOutput = 0x31,
            Condition = 0x32,
            Subsystem = 0x33,

            GreaterWithHysteresis = 0x34,
            LessWithHysteresis = 0x35,

            BooleanInputCommand = 0x36,
            RealInputCommand = 0x37,
            IntegerInputCommand = 0x38,
            OutputCommand = 0x39,

            V1V23V0FilterByPhaseValues = 0x3A,
            U1U2FilterByPhaseToPhaseVoltages = 0x3B
        }
        /// <summary>
        /// Includes the 36-byte prefix only after InsertHeading has run.
        /// </summary>
        public int Size => bytecodeBytes.Count;

        /// <summary>
        /// Dumps the whole buffer with two upper-case hex digits per byte.
        /// </summary>
        public override string ToString()
        {
            return ToString("{0:X2}");
        }
        public string ToString(int index, int count)
        {
            return ToString("{0:X2}", index, count);
        }
        public string ToString(string format)
        {
            return ToString(format, 0, bytecodeBytes.Count);
        }
        /// <summary>
        /// Always copies the whole buffer first, then passes index and count on to Utils.DumpBytes.
        /// </summary>
        public string ToString(string format, int index, int count)
        {
            return Utils.DumpBytes(GetBytes(), format, index, count);
        }
        /// <summary>
        /// Returns a new array, so changes made to it don't reach the bytecode.
        /// </summary>
        public byte[] GetBytes()
        {
            return bytecodeBytes.ToArray();
        }
        /// <summary>
        /// GetRange throws when index and count reach past the end.
        /// </summary>
        public byte[] GetBytes(int index, int count)
        {
            return bytecodeBytes.GetRange(index, count).ToArray();
        }
        /// <summary>
        /// Does nothing when the buffer is shorter than 36 bytes, as it is before InsertHeading;
        /// hash must have room for 16 bytes.
        /// </summary>
        public void CopyBytecodeHashTo(byte[] hash)
        {
            if (bytecodeBytes.Count >= SizeOfHeading + SizeOfBytecodeHash)
            {
                for (int c = 0; c < SizeOfBytecodeHash; ++c)
                {
                    hash[c] = bytecodeBytes[OffsetOfBytecodeHash + c];
                }
            }
        }
        /// <summary>
        /// Only the source length is checked: a short source copies nothing, and to must have room
        /// for 16 bytes from to_offset.
        /// </summary>
        public static void CopyBytecodeHash(byte[] from, int from_offset, byte[] to, int to_offset)
        {
            if (from.Length >= from_offset + SizeOfBytecodeHash)
            {
                for (int c = 0; c < SizeOfBytecodeHash; ++c)
                {
                    to[c + to_offset] = from[c + from_offset];
                }
            }
        }
        /// <summary>
        /// Compares from the last byte to the first, so the 16 bytes act as a little-endian number:
        /// if they differ at both index 15 and index 0, index 15 decides. Returns 1, -1 or 0, and
        /// the buffer must already hold the hash area.
        /// </summary>
        public int CompareToBytecodeHash(byte[] hash)
        {
            int result = 0;
            for (int index = SizeOfBytecodeHash - 1; index >= 0 && result == 0; --index)
            {
                byte b1 = bytecodeBytes[OffsetOfBytecodeHash + index];
                byte b2 = hash[index];
                result = b1 > b2 ? 1 : b1 < b2 ? -1 : 0;
            }
            return result;
        }
        /// <summary>
        /// Uses the same last-to-first ordering as CompareToBytecodeHash, applied to two arrays at
        /// the given offsets, with no length checks.
        /// </summary>
        public static int CompareBytecodeHashes(byte[] data1, int offset1, byte[] data2, int offset2)
        {
            int result = 0;
            for (int index = SizeOfBytecodeHash - 1; index >= 0 && result == 0; --index)
            {
                byte b1 = data1[index + offset1];
                byte b2 = data2[index + offset2];
                result = b1 > b2 ? 1 : b1 < b2 ? -1 : 0;
            }
            return result;
        }
        /// <summary>
        /// Must run exactly once, after the whole body is written. The hash is taken over the body
        /// alone and the last CRC covers hash area plus body. Bytes added afterwards are covered by
        /// neither CRC, and a second call nests a second prefix.
        /// </summary>
        public void InsertHeading()
        {
            Crc32 crc32 = new Crc32();
            List<byte> heading = new List<byte>();
            long timestamp = Utils.GetCurTimeInUnix();

            crc32.Reset();
            crc32.Append(bytecodeBytes.ToArray());
            // CRC32 of the body alone, taken before anything is prepended.
            uint crc32OfData = crc32.GetCurrentHashAsUInt32();

            // Begin INSERT bytecodeHash to schema.

            bytecodeBytes.InsertRange(0, Bytecode.EmptyBytecodeHash);

            // Assuming CRC32 as a hash-function result is 0x12345678,
            // the first four bytes of the 16 bytes in a heading
            // will be { // little-endian format
            //     0x78
            //     0x56
            //     0x34
            //     0x12
            // }
            bytecodeBytes[0] = Convert.ToByte(crc32OfData & 0xFF);
            bytecodeBytes[1] = Convert.ToByte((crc32OfData >> 8) & 0xFF);
            bytecodeBytes[2] = Convert.ToByte((crc32OfData >> 16) & 0xFF);
            bytecodeBytes[3] = Convert.ToByte((crc32OfData >> 24) & 0xFF);

            // End of INSERT bytecodeHash to schema.

            heading.AddRange(BitConverter.GetBytes(Bytecode.StructureVersion));
            // Version (4 bytes) and Unix timestamp (8 bytes), in BitConverter's machine byte
            // order, make up the first 12 heading bytes.
            heading.AddRange(BitConverter.GetBytes(timestamp));

            crc32.Reset();
            crc32.Append(heading.ToArray());
            // CRC32 over just those 12 bytes; it is appended as heading bytes 12..15.
            uint crc32OfHeading = crc32.GetCurrentHashAsUInt32();
            heading.AddRange(BitConverter.GetBytes(crc32OfHeading));

            crc32.Reset();
            crc32.Append(bytecodeBytes.ToArray());
            // Taken after the hash area was inserted, so this CRC covers hash area and body; it
            // becomes heading bytes 16..19.
            uint CrcOfBytecode = crc32.GetCurrentHashAsUInt32();
            heading.AddRange(BitConverter.GetBytes(CrcOfBytecode));

            // Final layout: heading at 0..19, hash area at 20..35, body from 36.
            bytecodeBytes.InsertRange(0, heading);

            Log.Logger.Debug($"Bytecode: StructureVersion={Bytecode.StructureVersion}, " +
                $"timestamp={timestamp}, crc32OfHeading=0x{crc32OfHeading:X8}, " +
                $"crc32OfData=0x{CrcOfBytecode:X8}, byteCodeHash=0x{crc32OfData:X8}");
        }
        /// <summary>
        /// Writes three tables in the fixed order bool, int, float, each a UInt16 count followed by
        /// the values: one byte per bool, four per int or float. With 3 bools, the bool count sits
        /// at 36..37, the bools at 38..40 and the int count from 41. The variable getters and
        /// setters look for these tables right after the prefix, so this call comes after all Store
        /// calls and before any element is appended.
        /// </summary>
        public void AddVariables()
        {
            // boolean
            Add((UInt16)arrayOfBoolVariables.Count);
            foreach (bool var in arrayOfBoolVariables)
            {
                Add(var ? (byte)0x01 : (byte)0x00);
            }
            // integer
            Add((UInt16)arrayOfIntVariables.Count);
            foreach (int var in arrayOfIntVariables)
            {
                Add(var);
            }
            // float
            Add((UInt16)arrayOfFloatVariables.Count);
            foreach (float var in arrayOfFloatVariables)
            {
                Add(var);
            }
        }
        public void Add(byte[] values)
        {
            bytecodeBytes.AddRange(values);
        }
        /// <summary>
        /// Appends value numberOfBytes times; a count of zero or below appends nothing.
        /// </summary>
        public void Add(byte value, int numberOfBytes)
        {
            for (int cnt = 0; cnt < numberOfBytes; ++cnt)
            {
                Add(value);
            }
        }
        public void Add(byte value)
        {
            byte[] bytes = { value };
            Add(bytes);
        }
        /// <summary>
        /// Like the other multi-byte Add overloads, this uses BitConverter, so values are written
        /// in the machine byte order.
        /// </summary>
        public void Add(int value)
        {
            Add(BitConverter.GetBytes(value));
        }
        public void Add(UInt32 value)
        {
            Add(BitConverter.GetBytes(value));
        }
        public void Add(long value)
        {
            Add(BitConverter.GetBytes(value));
        }
        public void Add(UInt64 value)
        {
            Add(BitConverter.GetBytes(value));
        }
        public void Add(Int16 value)
        {
            Add(BitConverter.GetBytes(value));
        }
        public void Add(UInt16 value)
        {
            Add(BitConverter.GetBytes(value));
        }
        /// <summary>
        /// A boolean becomes one byte, 1 for true and 0 for false; ToBoolean reads any non-zero
        /// byte back as true.
        /// </summary>
        public void AddAsByte(bool value)
        {
            Add(value ? (byte)0x01 : (byte)0x00);
        }
        public void Add(float value)
        {
            Add(BitConverter.GetBytes(value));
        }
        /// <summary>
        /// The element index is written as a four-byte int.
        /// </summary>
        public void AddElementIndexForBytecode(int id)
        {
            Add(id);
        }
        public void AddCommonPart(FunctionID functionID)
        {
            Add((byte)functionID);
        }
        public void Add(FunctionalElement.DataType dataType)
        {
            Add((byte)ConvertDataType(dataType));
        }
        /// <summary>
        /// Writes a six-byte record: source element index (4), output index (1) and type code (1),
        /// in the order ToFunctionArgument reads it back.
        /// </summary>
        public void Add(FunctionalElement.FunctionArgument arg)
        {
            AddElementIndexForBytecode(arg.ElementIndexForBytecode);
            Add((byte)arg.OutputIndex);
            Add(arg.DataType);

            Log.Logger.Debug($"<-- source={arg.ElementIndexForBytecode}:{arg.OutputIndex} ({ConvertDataType(arg.DataType)})");
        }
        /// <summary>
        /// The count takes one byte, so ToListOfFunctionArguments can read back at most 255
        /// arguments.
        /// </summary>
        public void Add(IList<FunctionalElement.FunctionArgument> arguments)
        {
            Add((byte)arguments.Count);

            foreach (FunctionalElement.FunctionArgument arg in arguments)
            {
                Add(arg);
            }
        }
        /// <summary>
        /// Records the offset before the element writes anything, adding the 36-byte prefix that
        /// InsertHeading prepends later; the element then appends its record by calling back into
        /// this object.
        /// </summary>
        public void Add(FunctionalElement functionalElement, IList<FunctionalElement.FunctionArgument> arguments)
        {
            offsetsOfFunctionalElements.Add(bytecodeBytes.Count + SizeOfHeading + SizeOfBytecodeHash);
            functionalElement.ToBytecode(this, arguments);
        }
        /// <summary>
        /// Boolean.Parse accepts only "true" or "false" in any letter case and throws
        /// FormatException for anything else.
        /// </summary>
        public void Store(BooleanVariable variable)
        {
            arrayOfBoolVariables.Add(Boolean.Parse(variable.InitialValue));
        }
        public void Store(IntegerVariable variable)
        {
            // Int32.Parse uses the current culture and throws on non-numeric text or on values
            // outside the int range.
            arrayOfIntVariables.Add(Int32.Parse(variable.InitialValue));
        }
        /// <summary>
        /// The initial value goes through FloatingPointNumberStringConverter with the device
        /// culture, then is parsed with that culture's number format.
        /// </summary>
        public void Store(RealVariable variable)
        {
            string inValue = (string)Converters.FloatingPointNumberStringConverter.Instance.Convert(variable.InitialValue, null, null, variable.DiagramEntity.Diagram.Device.Culture);
            arrayOfFloatVariables.Add(Single.Parse(inValue, variable.DiagramEntity.Diagram.Device.Culture.NumberFormat));
        }
        /// <summary>
        /// Reads two bytes in machine byte order and moves offset past them; GetRange throws when
        /// fewer than two bytes remain.
        /// </summary>
        public UInt16 ToUInt16(ref int offset)
        {
            UInt16 result = BitConverter.ToUInt16(bytecodeBytes.GetRange(offset, sizeof(UInt16)).ToArray(), 0);
            offset += sizeof(UInt16);
            return result;
        }
        public Int16 ToInt16(ref int offset)
        {
            // In the default unchecked context the cast keeps the bits, so 0xFFFF becomes -1.
            return (Int16)ToUInt16(ref offset);
        }
        public UInt32 ToUInt32(ref int offset)
        {
            UInt32 result = BitConverter.ToUInt32(bytecodeBytes.GetRange(offset, sizeof(UInt32)).ToArray(), 0);
            offset += sizeof(UInt32);
            return result;
        }
        public Int32 ToInt32(ref int offset)
        {
            return (Int32)ToUInt32(ref offset);
        }
        /// <summary>
        /// The byte-sized readers index the list directly and throw past the end.
        /// </summary>
        public byte ToByte(ref int offset)
        {
            byte result = bytecodeBytes[offset];
            offset += sizeof(byte);
            return result;
        }
        public bool ToBoolean(ref int offset)
        {
            bool result = (bytecodeBytes[offset] != 0);
            offset += sizeof(byte);
            return result;
        }
        public float ToFloat(ref int offset)
        {
            float result = BitConverter.ToSingle(bytecodeBytes.GetRange(offset, sizeof(float)).ToArray(), 0);
            offset += sizeof(float);
            return result;
        }
        /// <summary>
        /// The From* writers overwrite existing bytes in place and advance offset; they never grow
        /// the buffer, so writing past the end throws.
        /// </summary>
        public void FromUInt16(UInt16 value, ref int offset)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            bytecodeBytes[offset++] = bytes[0];
            bytecodeBytes[offset++] = bytes[1];
        }
        public void FromInt16(Int16 value, ref int offset)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            bytecodeBytes[offset++] = bytes[0];
            bytecodeBytes[offset++] = bytes[1];
        }
        public void FromUInt32(UInt32 value, ref int offset)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            bytecodeBytes[offset++] = bytes[0];
            bytecodeBytes[offset++] = bytes[1];
            bytecodeBytes[offset++] = bytes[2];
            bytecodeBytes[offset++] = bytes[3];
        }
        public void FromInt32(Int32 value, ref int offset)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            bytecodeBytes[offset++] = bytes[0];
            bytecodeBytes[offset++] = bytes[1];
            bytecodeBytes[offset++] = bytes[2];
            bytecodeBytes[offset++] = bytes[3];
        }
        public void FromByte(byte value, ref int offset)
        {
            bytecodeBytes[offset++] = value;
        }
        public void FromBoolean(bool value, ref int offset)
        {
            bytecodeBytes[offset++] = value ? (byte)0x01 : (byte)0x00;
        }
        public void FromFloat(float value, ref int offset)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            bytecodeBytes[offset++] = bytes[0];
            bytecodeBytes[offset++] = bytes[1];
            bytecodeBytes[offset++] = bytes[2];
            bytecodeBytes[offset++] = bytes[3];
        }
        /// <summary>
        /// Reads the six-byte argument record in the order Add(FunctionArgument) wrote it; an
        /// unknown type byte throws NotImplementedException.
        /// </summary>
        public FunctionalElement.FunctionArgument ToFunctionArgument(ref int offset)
        {
            FunctionalElement.FunctionArgument result = new FunctionalElement.FunctionArgument
            {
                ElementIndexForBytecode = ToInt32(ref offset),
                OutputIndex = ToByte(ref offset),
                DataType = ConvertBackDataType((DataType)ToByte(ref offset))
            };
            return result;
        }
        public IList<FunctionalElement.FunctionArgument> ToListOfFunctionArguments(ref int offset)
        {
            IList<FunctionalElement.FunctionArgument> arguments = new List<FunctionalElement.FunctionArgument>();
            int argumentCount = ToByte(ref offset);
            for (int i = 0; i < argumentCount; i++)
            {
                arguments.Add(ToFunctionArgument(ref offset));
            }
            return arguments;
        }
        public FunctionID ToFunctionID(ref int offset)
        {
            return (FunctionID)ToByte(ref offset);
        }
        /// <summary>
        /// Reads the function byte without moving any offset, unlike ToFunctionID; used together
        /// with GetFunctionalElementOffset to inspect an element.
        /// </summary>
        public FunctionID GetFunctionID(int offset)
        {
            return (FunctionID)bytecodeBytes[offset];
        }
        /// <summary>
        /// The index is the order in which elements were added, and the offset matches the buffer
        /// only after InsertHeading.
        /// </summary>
        public int GetFunctionalElementOffset(int index)
        {
            return offsetsOfFunctionalElements[index];
        }
        /// <summary>
        /// The bool table comes first: its count sits at 36..37 and variable n at 38 + n. An ID at
        /// or beyond the count, such as 3 when there are 3, writes nothing.
        /// </summary>
        public void SetVariableValue(int variableID, bool value)
        {
            int offset = SizeOfHeading + SizeOfBytecodeHash;
            UInt16 count_of_bool_variables = ToUInt16(ref offset);
            if (variableID < count_of_bool_variables)
            {
                offset += variableID;
                FromBoolean(value, ref offset);
            }
        }
        /// <summary>
        /// An ID at or beyond the stored int count writes nothing.
        /// </summary>
        public void SetVariableValue(int variableID, int value)
        {
            int offset = SizeOfHeading + SizeOfBytecodeHash;
            // The count is read before offset is added to, so the sum starts after the count.
            offset = ToUInt16(ref offset) + offset;
            UInt16 count_of_int_variables = ToUInt16(ref offset);
            if (variableID < count_of_int_variables)
            {
                offset += variableID * sizeof(int);
                FromInt32(value, ref offset);
            }
        }
        /// <summary>
        /// An ID at or beyond the stored float count writes nothing.
        /// </summary>
        public void SetVariableValue(int variableID, float value)
        {
            int offset = SizeOfHeading + SizeOfBytecodeHash;
            // The count is read before offset is added to, so the sum starts after the count.
            offset = ToUInt16(ref offset) + offset;
            offset = ToUInt16(ref offset) * sizeof(int) + offset;
            UInt16 count_of_float_variables = ToUInt16(ref offset);
            if (variableID < count_of_float_variables)
            {
                offset += variableID * sizeof(float);
                FromFloat(value, ref offset);
            }
        }
        /// <summary>
        /// Returns false for an ID outside the table, which cannot be told apart from a stored
        /// false.
        /// </summary>
        public bool GetBooleanVariableValue(int variableID)
        {
            int offset = SizeOfHeading + SizeOfBytecodeHash;
            bool result = false;
            UInt16 count_of_bool_variables = ToUInt16(ref offset);
            if (variableID < count_of_bool_variables)
            {
                offset += variableID;
                result = ToBoolean(ref offset);
            }
            return result;
        }
        /// <summary>
        /// Returns 0 for an ID outside the table.
        /// </summary>
        public int GetIntegerVariableValue(int variableID)
        {
            int offset = SizeOfHeading + SizeOfBytecodeHash;
            int result = 0;
            // The count is read before offset is added to, so the sum starts after the count.
            offset = ToUInt16(ref offset) + offset;
            UInt16 count_of_int_variables = ToUInt16(ref offset);
            if (variableID < count_of_int_variables)
            {
                offset += variableID * sizeof(int);
                result = ToInt32(ref offset);
            }
            return result;
        }
        /// <summary>
        /// Returns 0 for an ID outside the table.
        /// </summary>
        public float GetRealVariableValue(int variableID)
        {
            int offset = SizeOfHeading + SizeOfBytecodeHash;
            float result = 0;
            // The count is read before offset is added to, so the sum starts after the count.
            offset = ToUInt16(ref offset) + offset;
            offset = ToUInt16(ref offset) * sizeof(int) + offset;
            UInt16 count_of_float_variables = ToUInt16(ref offset);
            if (variableID < count_of_float_variables)
            {
                offset += variableID * sizeof(float);
                result = ToFloat(ref offset);
            }
            return result;
        }
        /// <summary>
        /// Any other value throws NotImplementedException, which stops writing that argument.
        /// </summary>
        private DataType ConvertDataType(FunctionalElement.DataType dataType)
        {
            switch (dataType)
            {
                case FunctionalElement.DataType.Boolean: return DataType.Bool;
                case FunctionalElement.DataType.Integer: return DataType.Int;
                case FunctionalElement.DataType.Real: return DataType.Float;
            }
            throw new NotImplementedException();
        }
        private FunctionalElement.DataType ConvertBackDataType(DataType dataType)
        {
            switch (dataType)
            {
                case DataType.Bool: return FunctionalElement.DataType.Boolean;
                case DataType.Int: return FunctionalElement.DataType.Integer;
                case DataType.Float: return FunctionalElement.DataType.Real;
            }
            throw new NotImplementedException();
        }
    }
}
