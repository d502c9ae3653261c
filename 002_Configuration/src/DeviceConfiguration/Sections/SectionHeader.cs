/*
 * Reads and writes the header at the start of every section. It holds a 4-byte signature at offset
 * 0, the version at 4, the total section length at 8, a 16-byte name at 12 and a compression flag
 * at 28. The version given by the caller only picks the header size from a table, which is 29
 * bytes for each listed version. SectionLength counts the whole section including its 4-byte CRC,
 * and BaseSection uses it to locate and verify that CRC.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DeviceConfiguration.Sections;

public class SectionHeader
{
    /// <summary>
    /// Сигнатура секции
    /// </summary>
    public string Signature { get; private set; } = SignatureSection;

    /// <summary>
    /// Версия секции
    /// </summary>
    public UInt32 Version { get; set; } = 1;

	/// <summary>
	/// Размер секции (включая поле CRC)
	/// </summary>
	public UInt32 SectionLength;

	/// <summary>
	/// Имя секции
	/// </summary>
	public string? SectionName { get; set; }

	/// <summary>
	/// Признак упаковки
	/// </summary>
	public byte Compress { get; set; }

	/// <summary>
	/// Размер CRC
	/// </summary>
	private const int CrcSize = 4;

	/// <summary>
	/// Сигнатура секции
	/// </summary>
	private const string SignatureSection = "CSec";

	/// <summary>
	/// Словарь хранит размеры заголовка секции для поддерживаемых версий
	/// </summary>
	private static readonly Dictionary<uint, int> HeaderSizeByVersion = new()
	{
		{1, 29},
		{2, 29},
        {3, 29}
	};

    /// <summary>
    /// Проверка поддерживается ли версия
    /// </summary>
    /// <param name="version">Версия</param>
    /// <returns>Результат проверки</returns>
    public static bool IsSupportedVersion(uint version)
    {
        return HeaderSizeByVersion.ContainsKey(version);
    }

    /// <summary>
    /// Получение размера структуры заголвока секции
    /// </summary>
    /// <param name="version">Версия</param>
    public static int Size(uint version)
    {
        // Unlisted versions give 0, the same versions IsSupportedVersion rejects.
        return HeaderSizeByVersion.TryGetValue(version, out int size) ? size : 0;
    }

	/// <summary>
	/// Инициализация из буфера
	/// </summary>
	/// <param name="version">Версия секции</param>
	/// <param name="bytes">Буфер данных</param>
	/// <param name="offset">Смещение в буфере</param>
	/// <returns>Результат инициализации</returns>
	public CfgResultCode FromByteArray(UInt32 version, byte[] bytes, int offset)
    {
        if (!IsSupportedVersion(version))
        {
            return CfgResultCode.UNSUPPORTED_FILE_STRUCTURE;
        }

        int sizeOfVersion = Size(version);

        // The buffer must hold the header plus the 4-byte CRC from offset, which is 33 bytes for a
        // 29-byte header.
        if (bytes == null || bytes.Length < sizeOfVersion + CrcSize + offset)
        {
            return CfgResultCode.INVALID_ARGUMENTS;
        }

        Signature = System.Text.Encoding.UTF8.GetString(bytes, offset, 4).Trim('\0');
        if (!Signature.Equals(SignatureSection))
        {
            return CfgResultCode.INVALID_SECTION_SIGNATURE;
        }

        // The version stored in the bytes replaces the property; BaseSection passes it on to the
        // body parser.
        Version = BitConverter.ToUInt32(bytes, 4 + offset);
        SectionLength = BitConverter.ToUInt32(bytes, 8 + offset);
        // The shortest valid section is a header and CRC with an empty body, 29 + 4 = 33 bytes.
        if (SectionLength < sizeOfVersion + CrcSize)
        {
            return CfgResultCode.INVALID_SECTION_SIZE;
        }

        // Null padding is trimmed so BaseSection can match the name against its table.
        SectionName = Encoding.UTF8.GetString(bytes, 12 + offset, 16).Trim('\0');
        Compress = bytes[28 + offset];

        return CfgResultCode.SUCCESS;
    }

	/// <summary>
	/// Сохранение в буфер
	/// </summary>
	/// <param name="version">Версия секции</param>
	/// <returns>Результат</returns>
	public byte[] ToByteArray(UInt32 version)
    {
        // The array starts zeroed, so unused signature and name bytes are written as null padding.
        byte[] bytes = new byte[Size(version)];

        byte[] signature = System.Text.Encoding.UTF8.GetBytes(Signature);
        Array.Copy(signature, 0, bytes, 0, Math.Min(signature.Length, 4));
        //Версия секции
        Array.Copy(BitConverter.GetBytes(Version), 0, bytes, 4, 4);
        // SectionLength is written as currently set, so it must be final before this call.
        Array.Copy(BitConverter.GetBytes(SectionLength), 0, bytes, 8, 4);

        // Encoding.GetBytes throws on a null string, so SectionName must be set before writing;
        // names longer than 16 bytes are cut.
        signature = System.Text.Encoding.UTF8.GetBytes(SectionName!);
        Array.Copy(signature, 0, bytes, 12, Math.Min(signature.Length, 16));

        bytes[28] = Compress;

        return bytes;
    }
}
