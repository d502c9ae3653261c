/*
 * Holds the fixed 230-byte header of a configuration file and converts it to and from bytes. The
 * layout is a 16-byte signature, a 4-byte version, an 8-byte count of Unix seconds, a 2-byte
 * first-section offset and two 100-byte UTF-8 text fields, with numbers in host byte order through
 * BitConverter. FromByteArray checks the signature and the version before reading the rest.
 * Property changes go out through INotifyPropertyChanged, and each handler runs on its own WPF
 * dispatcher when it has one.
 */
using DeviceConfiguration.Utils;
using System;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using System.Text;

namespace DeviceConfiguration
{
    /// <summary>
    /// Заголовок конфигурации модуля
    /// </summary>
    public class ConfigHeader : INotifyPropertyChanged
    {
        /// <summary>
        /// These are the three signatures accepted when reading, and the KIWI one is public so
        /// other code can compare against it.
        /// </summary>
        private const string SignatureFileCfg = "USPD Config";
        private const string SignatureDINFileCfg = "Elritor-din Config";
        public const string SignatureKiwiFileCfg = "KIWI Config";

        /// <summary>
        /// Поддерживаемые версии конфигурации
        /// </summary>
        private static readonly uint[] SupportedVersions = new uint[]
        {
            1
        };

        /// <summary>
        /// Matching is exact and case-sensitive, and the caller strips the NUL padding first.
        /// </summary>
        public static bool IsSupportedSignature(string signature)
        {
            if (string.IsNullOrEmpty(signature))
            {
                return false;
            }
            // The 16-byte field holds the ElritorDIN signature cut to its first 16 characters.
            return signature.Equals(SignatureFileCfg) || signature.Equals(SignatureDINFileCfg.Substring(0, 16)) || signature.Equals(SignatureKiwiFileCfg);
        }

        /// <summary>
        /// True only for an exact KIWI signature, and Config passes it to ConfigParseContext when
        /// parsing.
        /// </summary>
        public bool IsKiwiConfig => Signature == SignatureKiwiFileCfg;

        /// <summary>
        /// Обработчик событий изменения полей
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region propchanged handlers

        /// <summary>
        /// A handler whose target is a DispatcherObject runs synchronously on that object's
        /// dispatcher thread; any other handler runs on the calling thread through DynamicInvoke.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string PropertyName = null)
        {
            PropertyChangedEventHandler temp = PropertyChanged;
            if (temp == null)
                return;

            Delegate[] handlers = temp.GetInvocationList();
            PropertyChangedEventArgs args = new PropertyChangedEventArgs(PropertyName);
            foreach (Delegate handler in handlers)
            {
                DispatcherObject dispatcherObject = handler.Target as DispatcherObject;
                if (dispatcherObject != null)
                {
                    dispatcherObject.Dispatcher.Invoke(handler, this, args);
                }
                else
                {
                    handler.DynamicInvoke(this, args);
                }
            }
        }

        /// <summary>
        /// Returns false and raises nothing when the values are equal by Object.Equals, so only
        /// real changes are announced.
        /// </summary>
        protected virtual bool Set<T>(ref T field, T value, [CallerMemberName] string PropertyName = null)
        {
            if (Object.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(PropertyName);
            return true;
        }
        #endregion

        /// <summary>
        /// Текущее время(UTC)
        /// </summary>
        private ulong timestamp = (ulong)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;

        /// <summary>
        /// Смещение первой секции(Не знаю, пригодится ли)
        /// </summary>
        public ushort OffsetOfFirstSection { get; set; } = 230;

        /// <summary>
        /// Название программы(в будущем будет выдаваться сервером)
        /// </summary>
        public string NameProgram { get; set; } = "ELRITOR";

        /// <summary>
        /// Вспомогательный метод для времени
        /// </summary>
        public System.DateTime Timestamp
        {
            get
            {
                // Turns the stored Unix seconds back into a UTC DateTime.
                return DateTimeOffset.FromUnixTimeSeconds((long)timestamp).UtcDateTime;
            }
            set
            {
                // The cast drops fractional seconds, and the DateTime's Kind is not checked, so
                // the epoch is subtracted from the value exactly as given.
                var tmp = (UInt64)(value - new DateTime(1970, 1, 1)).TotalSeconds;
                Set(ref timestamp, tmp, nameof(Timestamp));
            }
        }

        private string projectName = "Название проекта.bin";

        public string ProjectName
        {
            get => projectName;
            set => Set(ref projectName, value);
        }

        /// <summary>
        /// Метод для парсинга заголовка из массива байт
        /// </summary>
        /// <param name="bytes">массив байт конфигурации</param>
        /// <returns>возвращает код операции</returns>
        public CfgResultCode FromByteArray(byte[] bytes)
        {
            // 230 bytes is the minimum length: 16 + 4 + 8 + 2 + 100 + 100.
            if ((bytes == null) || (bytes.Length < 16 + 4 + 8 + 2 + 100 + 100))
            {
                return CfgResultCode.INVALID_ARGUMENTS;
            }
            // The zero bytes that pad the 16-byte field are trimmed before the comparison.
            this.Signature = Encoding.UTF8.GetString(bytes, 0, 16).Trim((char)0);
            if (!ConfigHeader.IsSupportedSignature(Signature))
            {
                return CfgResultCode.INVALID_FILE_SIGNATURE;
            }
            this.Version = BitConverter.ToUInt32(bytes, 16);
            if (!SupportedVersions.Contains(Version))
            {
                return CfgResultCode.UNSUPPORTED_FILE_STRUCTURE;
            }
            // The field is set directly, skipping Set, so the Timestamp notification is raised
            // here by hand.
            this.timestamp = BitConverter.ToUInt64(bytes, 20);
            OnPropertyChanged(nameof(Timestamp));
            this.OffsetOfFirstSection = BitConverter.ToUInt16(bytes, 28);
            this.NameProgram = Encoding.UTF8.GetString(bytes, 30, 100).Trim((char)0);
            this.ProjectName = Encoding.UTF8.GetString(bytes, 130, 100).Trim((char)0);
            return CfgResultCode.SUCCESS;
        }

        /// <summary>
        /// Метод для конвертации заголовка конфигурации в массив байт
        /// </summary>
        /// <returns>массив байт конфигурации</returns>
        public byte[] ToByteArray()
        {
            // Unused bytes stay zero, which FromByteArray later trims, and a string longer than
            // its field is cut at the byte limit; the two text fields are cut on a whole character.
            byte[] buffer = new byte[230];
            var tmp = Encoding.UTF8.GetBytes(Signature);
            Array.Copy(tmp, 0, buffer, 0, Math.Min(tmp.Length, 16));
            Array.Copy(BitConverter.GetBytes(Version), 0, buffer, 16, 4);
            // Every call stamps the header with the current UTC time (Unix seconds) through the
            // setter, so the stored value and its notification change each time.
            Timestamp = DateTime.UtcNow;
            Array.Copy(BitConverter.GetBytes(timestamp), 0, buffer, 20, 8);
            Array.Copy(BitConverter.GetBytes(OffsetOfFirstSection), 0, buffer, 28, 2);
            tmp = Encoding.UTF8.GetBytes(NameProgram);
            Array.Copy(tmp, 0, buffer, 30, ArrayHelper.Utf8Length(tmp, 100));
            tmp = Encoding.UTF8.GetBytes(ProjectName);
            Array.Copy(tmp, 0, buffer, 130, ArrayHelper.Utf8Length(tmp, 100));
            return buffer;
        }

        /// <summary>
        /// Сигнатура(неизменен)
        /// </summary>
        public string Signature { get; set; } = "USPD Config";

        /// <summary>
        /// Версия(неизменна)
        /// </summary>
        public uint Version { get; set; } = 1;
    }
}
