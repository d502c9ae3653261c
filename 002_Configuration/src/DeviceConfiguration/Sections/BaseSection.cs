/*
 * Joins a header, a body and a trailing CRC32 into one section. Reading parses the header and
 * checks that the buffer holds SectionLength bytes. It then verifies the CRC over everything
 * before it, creates a body from the section name and feeds it the body bytes, decompressing them
 * with ZLibHelper first when the flag is 1. Writing always compresses the body behind a 4-byte
 * uncompressed length, then sets the header length and appends the CRC. Change notifications go
 * through the dispatcher of each handler's target when that target is a WPF DispatcherObject.
 */
using DeviceConfiguration.Sections;
using DeviseConfiguration.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Threading;

namespace DeviceConfiguration.Sections;

public class BaseSection : INotifyPropertyChanged
{
    /// <summary>
    /// Holds the CRC read from the buffer after FromByteArray, or the one computed by GetByteArray.
    /// </summary>
    public uint Crc32Hash;
    public event PropertyChangedEventHandler? PropertyChanged;
    protected virtual void OnPropertyChanged([CallerMemberName] string? PropertyName = null)
    {
        // Copying the delegate first means handlers added or removed while dispatching don't
        // affect this round.
        var handlers = PropertyChanged;
        if (handlers == null)
        {
            return;
        }

        
        var invocationList = handlers.GetInvocationList();
        var eventArgs = new PropertyChangedEventArgs(PropertyName);
        foreach (var handler in invocationList)
        {
            // Dispatcher.Invoke blocks until the handler has run on the target's thread, and runs
            // it at once when already on that thread; other handlers run on the caller's thread
            // through DynamicInvoke.
            if(handler.Target is DispatcherObject dispatcherObject) dispatcherObject.Dispatcher.Invoke(handler, this, eventArgs);
            else
            {
                handler.DynamicInvoke(this, eventArgs);
            }
        }
    }

    protected virtual bool Set<T>(ref T field, T value, [CallerMemberName] string? PropertyName = null)
    {
        // No event is raised when the value is unchanged; the return value tells the caller
        // whether it changed.
        if (Equals(field, value)) { return false; }
        field = value;
        OnPropertyChanged(PropertyName);
        return true;
    }

    /// <summary>
    /// Раздел данных
    /// </summary>
    public IBodySection? Body { get; set; }

    /// <summary>
    /// Заголовок секции
    /// </summary>
    public SectionHeader Header { get; set; } = new SectionHeader();

    /// <summary>
    /// Инициализация конфигурации секции
    /// </summary>
    public BaseSection() { }

    /// <summary>
    /// Инициализация конфигурации секции
    /// </summary>
    /// <param name="name">Имя секции</param>
    public BaseSection(string name) { Header.SectionName = name; }

    /// <summary>
    /// Инициализации секции конфигурации из буфера
    /// </summary>
    /// <param name="version">Версия раздела данных</param>
    /// <param name="bytes">Буфер данных</param>
    /// <param name="offset">Смещение в буфере данных</param>
    public CfgResultCode FromByteArray(UInt32 version, byte[] bytes, int offset)
    {
        CfgResultCode result = Header.FromByteArray(version, bytes, offset);
        if (result == CfgResultCode.SUCCESS)
        {
            // SectionLength comes from the header, so this check waits for a valid header; the
            // whole section must lie in the buffer from offset.
            if (bytes == null || bytes.Length < Header.SectionLength + offset)
            {
                return CfgResultCode.INVALID_ARGUMENTS;
            }

            Crc32Hash = BitConverter.ToUInt32(bytes, (int)(Header.SectionLength + offset - 4));

            // The CRC covers header and body; for a 100-byte section it is computed over bytes
            // offset to offset+95 and compared with the 4 bytes at offset+96.
            if (Crc32Hash != ZlibCrc32.Crc32Result(bytes, offset, (int)(Header.SectionLength - 4)))
            {
                return CfgResultCode.INVALID_CRC_OF_SECTION;
            }

            Body = GetBodyByName(Header.SectionName);
            if (Body == null)
            {
                return CfgResultCode.UNKNOWN_SECTION_NAME;
            }

            // The header size here comes from the version argument, while the body gets the
            // version read from the header.
            offset += SectionHeader.Size(version);
            // Body length is the total minus the header minus the CRC, e.g. 100 - 29 - 4 = 67.
            int len = (int)(Header.SectionLength - SectionHeader.Size(version) - 4);
            // A compressed body must at least hold its 4-byte length prefix.
            if (len < 0 || (Header.Compress == 1 && len < 4))
            {
                return CfgResultCode.INVALID_SECTION_SIZE;
            }

            if (Header.Compress == 1)
            {
                // The first 4 bytes hold the uncompressed length written by GetByteArray; they are
                // skipped, and the decompressed array's own length is passed to the body.
                byte[] zippedData = new byte[len - 4];
                offset += 4;
                Array.Copy(bytes, offset, zippedData, 0, len - 4);
                byte[] unzippedData = Configuration.Utils.ZLibHelper.Decompress(zippedData);
                result = Body.FromByteArray(Header.Version, unzippedData, 0, unzippedData.Length);
            }
            else
            {
                result = Body.FromByteArray(Header.Version, bytes, offset, len);
            }
        }

        return result;
    }

    /// <summary>
    /// Запись секции в виде массива данных
    /// </summary>
    /// <returns>Массив данных для записи</returns>
	public byte[] GetByteArray(UInt32 version)
	{

		// Both the header version and the header size below follow the body's own version.
		Header.Version = Body.GetVersion();
		byte[] body = Body.ToByteArray(Header.Version);
		// With the flag set to 1 just before the test, the block below always runs, so every
		// section written is compressed, even one with an empty body.
		Header.Compress = 1;
		if (Header.Compress == 1 || body.Length != 0)
		{
			int bodyLen = body.Length;
			// создать сжатую копию упакованных данных
			byte[] packedData = Configuration.Utils.ZLibHelper.Compress(body);
			byte[] packedDataToSave = new byte[4 + packedData.Length];
			// The uncompressed length goes first, in the same 4 bytes FromByteArray skips.
			BitConverter.GetBytes((uint)bodyLen).CopyTo(packedDataToSave, 0);
			Buffer.BlockCopy(packedData, 0, packedDataToSave, 4, packedData.Length);
			body = packedDataToSave;
			Header.Compress = 1;
		}
		// Example: a 29-byte header and 54 bytes of prefix plus compressed data give 29 + 54 + 4 =
		// 87.
		Header.SectionLength = (uint)(SectionHeader.Size(Body.GetVersion()) + body.Length + 4);
		byte[] sectionSave = new byte[Header.SectionLength];
		// The header is written after SectionLength is set so it carries the final length.
		Header.ToByteArray(Body.GetVersion()).CopyTo(sectionSave, 0);
		body.CopyTo(sectionSave, SectionHeader.Size(Body.GetVersion()));
		//Заполнение crc32
		Crc32Hash = ZlibCrc32.Crc32Result(sectionSave, 0, sectionSave.Length - 4);
		BitConverter.GetBytes(Crc32Hash).CopyTo(sectionSave, sectionSave.Length - 4);

		return sectionSave;
	}

    /// <summary>
    /// Инициализация раздела данных
    /// </summary>
    /// <param name="name">Имя раздела</param>
    /// <returns>Раздел данных</returns>
	private static IBodySection? GetBodyByName(string? name)
    {
        // A null or empty name gives no body, which FromByteArray reports as UNKNOWN_SECTION_NAME.
        if (string.IsNullOrEmpty(name)) return null;
		// The match is case-sensitive. Plain names and names with a 0 or 1 suffix map to the same
		// body class, which is built with version 1 whatever the header says.
		switch (name)
        {
            case "DevInfo": return new DevInfo(1);
            //Settings
            case "Settings":
            case "SettingsExt0":
            case "SettingsExt1": return new Settings(1);
            //Ethernet
            case "Ethernet":
            case "Ethernet0":
            case "Ethernet1": return new Ethernet(1);
            case "ModbusSvr":
            case "ModbusSvr0":
            case "ModbusSvr1": return new Configuration.Sections.ModbusSvr(1);
            case "ModbusCli":
            case "ModbusCli0":
            case "ModbusCli1": return new Configuration.Sections.ModbusCli(1);
            case "Iec104Svr":
            case "Iec104Svr0":
            case "Iec104Svr1": return new Configuration.Sections.Iec104Svr(1);
            case "Iec101Svr":
            case "Iec101Svr0":
            case "Iec101Svr1": return new Configuration.Sections.Iec101Svr(1);
            case "Iec101Cli":
            case "Iec101Cli0":
            case "Iec101Cli1": return new Configuration.Sections.Iec101Cli(1);
            case "Iec61850Cid0":
            case "Iec61850Cid1":
            case "Iec61850Cid": return new Configuration.Sections.Iec61850Cid(1);
            case "Iec61850Cfg0":
            case "Iec61850Cfg1":
            case "Iec61850Cfg": return new Configuration.Sections.Iec61850Cfg();
            case "KiwiSection": return new Configuration.Sections.KiwiSection(1);
            //Конфигурация для типа устройства УСПД
            case "DevInfoExt0":
            case "DevInfoExt1": return new DevInfoExt(1, 1);
            case "DInpExt":
            case "DInpExt0":
            case "DInpExt1": return new DInpExt(1, 1);
            case "DOutExt":
            case "DOutExt0":
            case "DOutExt1": return new DOutExt(1, 1);
            case "AInpExt":
            case "AInpExt0":
            case "AInpExt1": return new AInpExt(1, 1);
            case "AOutExt":
            case "AOutExt0":
            case "AOutExt1": return new AOutExt(1, 1);

            //Конфигурация последовательных каналов
            case "SerialLines0":
            // The suffixed names create SerialLinesExt, while the plain name creates SerialLines.
            case "SerialLines1": return new SerialLinesExt(1, 1);
            case "SerialLines": return new SerialLines(1);
            //Конфигурация событий в ОЗУ(см.диаграмма на автоматах состояния)
            case "FLDiagram":
            case "FLDiagram0": return new Configuration.Sections.FLDiagram();
            //Байт-код запрограммированных действий на языке FLayout.
            case "FLByteCode":
            case "FLByteCode0": return new Configuration.Sections.FLByteCode();
            case "ModuleDIN": return new Configuration.Sections.ModuleDIN();

            case "Settings4G": return new Configuration.Sections.Settings4G();
            case "FtpServer": return new Configuration.Sections.FtpServer();
            //Конфигурация осцилограммы
            case "OscSettings": return new Configuration.Sections.OscSettings(1);
            case "TInpExt": return new TInpExt(1, 1);
			default: return null;
        }
    }
}
