/*
 * Wraps one configuration file, a name and its raw bytes, as a section of a 4-byte file length, a
 * 2-byte offset to the data, the NUL-terminated UTF-8 name, then the file bytes. The offset is
 * derived from the name rather than kept, so ToByteArray always puts the data right after the
 * name. The static GetDefaultConfig methods build instances from resources embedded in the entry
 * assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using DeviceConfiguration.Sections;

namespace Configuration.Sections
{
    public class Iec61850Cid : IBodySection
    {
        public uint Version { get; set; } = 1;

        public uint FileLength => (uint)FileData.Length;
        /// <summary>
        /// Six header bytes plus the encoded name and its NUL: the default name of 14 ASCII
        /// characters gives 6 + 15 = 21.
        /// </summary>
        public ushort FileOffset => (ushort)(6 + Encoding.UTF8.GetBytes(OriginalFileName + "\0").Length);
        public string OriginalFileName { get; set; } = "Hibiscus01.icd";

        /// <summary>
        /// Must be set before FileLength or ToByteArray are used, since both read its length.
        /// </summary>
        public byte[] FileData { get; set; }
        public Iec61850Cid(uint version)
        {
            Version = version;
            var disp = Version;
        }

        public uint GetVersion() => Version;
        public Iec61850Cid(uint address, uint version)
        {
            Version = version;
            var disp = Version;
        }

        public CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size)
        {
            // The 6-byte header must be present before its fields are read.
            if (bytes == null || offset < 0 || (long)offset + 6 > bytes.Length)
                return CfgResultCode.INVALID_ARGUMENTS;

            var floffset = BitConverter.ToUInt32(bytes, offset);
            var foffset = BitConverter.ToUInt16(bytes, offset+4);
            // An offset below 6 would overlap the header; the long sum keeps the bounds check from
            // overflowing.
            if (foffset < 6 || (long)offset + foffset + floffset > bytes.Length)
                return CfgResultCode.INVALID_ARGUMENTS;
            // The name is the span between the header and the data offset, with NUL padding
            // trimmed from both ends.
            OriginalFileName = Encoding.UTF8.GetString(bytes, 6+offset, foffset - 6).Trim('\0');
            FileData = new byte[floffset];
            Array.Copy(bytes, offset + foffset, FileData, 0, floffset);
            return CfgResultCode.SUCCESS;
        }

        public byte[] ToByteArray(uint version)
        {
            var bytes = new byte[6];
            Array.Copy(BitConverter.GetBytes(FileLength), 0, bytes, 0, 4);
            Array.Copy(BitConverter.GetBytes(FileOffset), 0, bytes, 4, 2);
            var originalName = Encoding.UTF8.GetBytes(OriginalFileName + "\0");
            bytes = bytes.Concat(originalName).ToArray();
            bytes = bytes.Concat(FileData).ToArray();
            return bytes;
        }

        /// <summary>
        /// Copies the named resource from the entry assembly into memory and returns it at version
        /// 1 with a fixed file name; any failure, such as a missing resource or no entry assembly,
        /// is caught and yields null, so callers must check the result.
        /// </summary>
        public static Iec61850Cid GetDefaultConfigEM(uint address=0)
        {
            // Получаем текущую сборку и ресурс
            try
            {
            var assembly = Assembly.GetEntryAssembly();
            var resourceName = "ELRITOR.Resources.USPDEM.cid";

        // Читаем ресурс в память
            var ms = new MemoryStream();
            using (Stream resource = assembly.GetManifestResourceStream(resourceName))
            {
                // A missing resource comes back as null and is turned into an exception so the
                // catch handles it like any other failure.
                if (resource == null)
                    throw new Exception("Could not find the specified resource.");
                
                resource.CopyTo(ms);
            }
            byte[] fbytes = ms.ToArray();
            return new Iec61850Cid(address, 1)
            {
                FileData = fbytes, OriginalFileName = "USPDEM.cid"
            };
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Same loading steps as GetDefaultConfigEM, with another resource and file name.
        /// </summary>
        public static Iec61850Cid GetDefaultConfigBase(uint address=0)
        {
            // Получаем текущую сборку и ресурс
            try
            {
                var assembly = Assembly.GetEntryAssembly();
                var resourceName = "ELRITOR.Resources.TemplateLD.cid";

                // Читаем ресурс в память
                var ms = new MemoryStream();
                using (Stream resource = assembly.GetManifestResourceStream(resourceName))
                {
                    if (resource == null)
                        throw new Exception("Could not find the specified resource.");
                
                    resource.CopyTo(ms);
                }
                byte[] fbytes = ms.ToArray();
                return new Iec61850Cid(address, 1)
                {
                    FileData = fbytes, OriginalFileName = "USPDServer.cid"
                };
            }
            catch (Exception)
            {
                return null;
            }
        }
        
        /// <summary>
        /// Same loading steps as GetDefaultConfigEM, with another resource and file name.
        /// </summary>
        public static Iec61850Cid GetDefaultConfigDIN(uint address=0)
        {
            // Получаем текущую сборку и ресурс
            try
            {
                var assembly = Assembly.GetEntryAssembly();
                var resourceName = "ELRITOR.Resources.ElritorDIN_01.cid";

                // Читаем ресурс в память
                var ms = new MemoryStream();
                using (Stream resource = assembly.GetManifestResourceStream(resourceName))
                {
                    if (resource == null)
                        throw new Exception("Could not find the specified resource.");
                
                    resource.CopyTo(ms);
                }
                byte[] fbytes = ms.ToArray();
                return new Iec61850Cid(address, 1)
                {
                    FileData = fbytes, OriginalFileName = "ElritorDIN_01.cid"
                };
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
