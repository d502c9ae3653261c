/*
 * Encodes one input reference as a 4-byte id followed by two zero-terminated UTF-8 strings, fc and
 * then the full name. FromByteArray advances a caller-owned offset through a shared buffer and
 * throws InvalidOperationException when a field would cross the end bound. KiwiSection relies on
 * that exception to reject a truncated section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DeviceConfiguration.Utils;
using System.Text;

namespace Configuration.Sections
{
    /// <summary>
    /// Ссылка на входной сигнал: uId, fc и полное имя объекта.
    /// </summary>
    public class InputExtRef
    {
        public uint UId { get; set; }
        public string Fc { get; set; } = "";
        public string FullName { get; set; } = "";

        public InputExtRef() { }

        public InputExtRef(uint uId, string fc, string fullName)
        {
            UId = uId;
            // Null strings become empty, so serialisation always writes at least the terminator
            // for each.
            Fc = fc ?? "";
            FullName = fullName ?? "";
        }

        /// <summary>
        /// Output length is 4 + fc bytes + 1 + full-name bytes + 1. For example, fc "ST" with name
        /// "A" gives 9 bytes.
        /// </summary>
        public byte[] ToByteArray(uint version)
        {
            var list = new List<byte>();
            list.AddRange(BitConverter.GetBytes(UId));
            list.AddRange(System.Text.Encoding.UTF8.GetBytes(Fc + "\x00"));
            list.AddRange(System.Text.Encoding.UTF8.GetBytes(FullName + "\x00"));
            return list.ToArray();
        }

        /// <summary>
        /// end is exclusive. On success, offset is left just past the second terminator, ready for
        /// the next record; on a throw, it may already have moved past the id.
        /// </summary>
        public static InputExtRef FromByteArray(byte[] bytes, ref int offset, int end)
        {
            if (offset + 4 > end)
                throw new InvalidOperationException("InputExtRef: truncated uId");

            var uid = DeviceConfiguration.Utils.ArrayHelper.ReadUInt32(bytes, ref offset);

            int fcStart = offset;
            // The returned length counts the bytes before the terminator, which is why the offset
            // later skips one extra byte.
            int fcLen = DeviceConfiguration.Utils.ArrayHelper.CalculateStringLength(bytes, offset);
            // The check uses >= because the terminator itself must lie before end. For example,
            // fcStart 10, fcLen 2 and end 12 would put the terminator at 12, so this throws.
            if (fcStart + fcLen >= end)
                throw new InvalidOperationException("InputExtRef: truncated fc");

            string fc = fcLen > 0 ? System.Text.Encoding.UTF8.GetString(bytes, fcStart, fcLen) : "";
            offset = fcStart + fcLen + 1;

            int fnStart = offset;
            // The same length and terminator rules as for fc apply to the full name.
            int fnLen = DeviceConfiguration.Utils.ArrayHelper.CalculateStringLength(bytes, offset);
            if (fnStart + fnLen >= end)
                throw new InvalidOperationException("InputExtRef: truncated fullName");

            string fullName = fnLen > 0 ? System.Text.Encoding.UTF8.GetString(bytes, fnStart, fnLen) : "";
            offset = fnStart + fnLen + 1;

            return new InputExtRef(uid, fc, fullName);
        }
    }
}
