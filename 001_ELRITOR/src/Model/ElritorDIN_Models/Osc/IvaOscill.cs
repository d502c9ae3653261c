/*
 * Parses a binary oscillogram buffer from one of several device types into public fields. Parse
 * chooses the table size, the data offset and the expected version from the device type. It then
 * reads a fixed header and the per-signal ID and coefficient tables, and validates the signature,
 * version, channel counts and frequency. Finally it copies the marker-terminated sample records
 * into slices. Fields that a call does not write keep their earlier values.
 */
using System;
using System.Collections.Generic;
using ELRITOR.Model.ElritorDIN_Models;

namespace ELRITOR.Model.ElritorDIN_Models.Osc

{
    /// <summary>
    /// Класс для работы с осциллограммами IVA.
    /// </summary>
    public class IvaOscill
    {
        /// <summary>
        /// Максимальное количество сигналов.
        /// </summary>
        private const int MAX_SIGNALS = 32;

        /// <summary>
        /// Максимальное количество сигналов для осциллограмм Ninja и Iris (ограничение может быть изменено).
        /// </summary>
        private const int MAX_SIGNALS_NINJA = 8;

        /// <summary>
        /// Максимальное количество сигналов для осциллограмм Iris120 (ограничение может быть изменено).
        /// </summary>
        private const int MAX_SIGNALS_IRIS120 = 8;

        /// <summary>
        /// Максимальное количество сигналов для осциллограмм Iris (ограничение может быть изменено).
        /// </summary>
        private const int MAX_SIGNALS_IRISSOPT = 16;

        /// <summary>
        /// Смещение данных осциллограммы.
        /// </summary>
        public const int OscillogramDataOffset = 512;

        /// <summary>
        /// Смещение данных осциллограммы Ninja.
        /// </summary>
        public const int OscillogramDataOffsetNinja = 256;

        /// <summary>
        /// Смещение данных осциллограммы Iris120.
        /// </summary>
        public const int OscillogramDataOffsetIris120 = 256;

        public DevicesIris TypeDevice;  // Тип устройства.
        public uint Signature;  // Сигнатура файла
        public uint Signature2;
        /// <summary>
        /// This is set from a 64-bit count times 10 ticks, that is, microseconds since 1970-01-01,
        /// with DateTime kind Unspecified. For example, a count of 1,500,000 gives 00:00:01.5 on
        /// that day.
        /// </summary>
        public DateTime StartTime;  // Дата/время срабатывания ОМП.
        public uint Version;  // Версия файла.
        public int AnalogCount;  // Количество сигналов для нормального режима.
        public int DigitalCount;  // Количество дискретных каналов.
        public int DiCount;
        public int DoCount;
        public int PredRecordCount;  // Количество предаварийных отсчетов.
        public int startSignalId;
        public int OscNum;
        public int RecordsCount;  // Всего записей.
        public int Frequency; // =1200      Частота дискретизации.
        /// <summary>
        /// Holds the sample records end to end, each without its trailing 2-byte marker, so each
        /// record takes size_records - 2 bytes.
        /// </summary>
        public byte[] slices;  // Срезы.
        /// <summary>
        /// These are read only for IrisNinja when Signature2 matches; otherwise Parse leaves them
        /// unchanged.
        /// </summary>
        public float k_transI;
        public float k_transU;

        /// <summary>
        /// All three arrays have 32 slots, but Parse fills only the first max_signals entries,
        /// which is 8, 16 or 32 depending on the device.
        /// </summary>
        public int[] signalIdList = new int[MAX_SIGNALS];  // Идентификаторы сигналов.
        public float[] signalK = new float[MAX_SIGNALS];  // Коэффициент преобразования измеряемых аналоговых величин в цифровой код.
        public float[] k_trans = new float[MAX_SIGNALS];

        /// <summary>
        /// Parse does not fill these name lists.
        /// </summary>
        public List<String> DiNames = new List<string>();
        public List<string> DoNames = new List<string>();
        public int UstTn = -1;

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        public IvaOscill() { }


        public void Parse(byte[] data, DevicesIris typeDevice, int ustTn = -1)
        {
            TypeDevice = typeDevice;
            UstTn = ustTn;

            // If TypeDevice matches no case, all three values stay 0: no signal tables are read
            // and only version 0 passes.
            int max_signals = 0;  // Максимальное количество сигналов.
            int off = 0;
            int VerCheck = 0;

            switch (TypeDevice)
            {
                case DevicesIris.IrisNinja:
                    max_signals = MAX_SIGNALS_NINJA;
                    off = OscillogramDataOffsetNinja;
                    VerCheck = 10;
                    break;
                case DevicesIris.IrisClassic:
                    max_signals = MAX_SIGNALS;
                    off = OscillogramDataOffset;
                    VerCheck = 2;
                    break;
                case DevicesIris.Iris120:
                case DevicesIris.IrisDin:
                case DevicesIris.ElritorDIN:
                    max_signals = MAX_SIGNALS_IRIS120;
                    off = OscillogramDataOffsetIris120;
                    VerCheck = 10;
                    break;
                case DevicesIris.IrisSopt:
                    max_signals = MAX_SIGNALS_IRISSOPT;
                    off = OscillogramDataOffsetIris120;
                    VerCheck = 20;
                    break;
            }

            // For the known devices the offset covers the whole header. For Iris120, for example,
            // the header is 28 + 8 × 6 + 4 + 32 = 112 bytes, which is under 256.
            if (data.Length < off)
                throw new Exception("Too little number of bytes.");

            // Header layout: signature at 0, version at 4, analog, DI and DO counts at 5 to 7,
            // time at 8, frequency at 16, pre-record count at 18, two unread bytes at 20,
            // startSignalId at 22, OscNum at 24, and the ID table from 28.
            int offset = 0;

            Signature = BitConverter.ToUInt32(data, offset);
            offset += 4;
            Version = data[offset++];
            AnalogCount = data[offset++];
            DiCount = data[offset++];
            // Replaces the current DoCount, so a second Parse on the same object takes the DO
            // count from the new data.
            DoCount = data[offset++];
            DigitalCount = DiCount + DoCount;

            DateTime origin = new DateTime(1970, 1, 1);
            StartTime = new DateTime(origin.Ticks + (BitConverter.ToInt64(data, offset) * 10));
            offset += 8;
            Frequency = BitConverter.ToUInt16(data, offset);
            offset += 2;
            PredRecordCount = BitConverter.ToUInt16(data, offset);
            offset += 2;
            offset += 2;
            startSignalId = BitConverter.ToUInt16(data, offset);
            offset += 2;
            OscNum = BitConverter.ToInt32(data, offset);
            offset += 4;

            // The table holds max_signals 16-bit IDs, followed by max_signals floats. For 8
            // signals the tables end at 28 + 16 + 32 = 76.
            for (int i = 0; i < max_signals; i++)
            {
                signalIdList[i] = BitConverter.ToUInt16(data, offset);
                offset += 2;
            }

            for (int i = 0; i < max_signals; i++)
            {
                signalK[i] = BitConverter.ToSingle(data, offset);
                offset += 4;
            }

            // The signature and version are checked only after the header and tables are read, so
            // a rejected buffer has already overwritten those fields.
            if (Signature != 0x05C17700U)
                throw new Exception("Incorrect signature.");

            if (Version != VerCheck)
                throw new Exception("File version not supported.");

            Signature2 = BitConverter.ToUInt32(data, offset);
            offset += 4;

            if ((TypeDevice == DevicesIris.IrisNinja) && Signature2 == 0x05C17701U)
            {
                k_transI = BitConverter.ToSingle(data, offset);
                offset += 4;
                k_transU = BitConverter.ToSingle(data, offset);
                offset += 4;
            }

            if (TypeDevice == DevicesIris.Iris120 || TypeDevice == DevicesIris.IrisDin)
            {
                if (Signature2 == 0x05C17701U)
                {
                    for (int i = 0; i < max_signals; i++)
                    {
                        k_trans[i] = BitConverter.ToSingle(data, offset);
                        offset += 4;
                    }
                }
            }

            // The analog limit is 16 for every device type, and the digital limit is 120.
            if (DigitalCount > 120 || AnalogCount > MAX_SIGNALS_IRISSOPT)
                throw new Exception("Too many channels count.");

            if (Frequency != 1000 && Frequency != 1200 && Frequency != 2000 && Frequency != 2400 && Frequency != 125 && Frequency != 250 && Frequency != 300 && Frequency != 500 && Frequency != 600)
                throw new Exception("Incorrect frequency.");

            // Records start at the device offset, not at the point where header parsing stopped.
            int begin = off;
            // The record size is digital bits packed into 16-bit words (rounded up), plus one word
            // per analog channel and one marker word, all times 2 bytes. For example, 18 digital
            // and 6 analog channels give 2 + 6 + 1 = 9 words, or 18 bytes.
            int size_records = (DigitalCount + 15) / 16 + AnalogCount + 1;
            size_records *= 2;

            RecordsCount = 0;

            // Counts whole records while each one ends in 0xABCD. The first record without the
            // marker, or a partial record at the end, stops the count.
            while (begin + size_records <= data.Length)
            {
                if (BitConverter.ToUInt16(data, begin + size_records - 2) != 0xABCD) break;
                RecordsCount++;
                begin += size_records;
            }

            // With zero records this is an empty array.
            slices = new byte[RecordsCount * (size_records - 2)];

            begin = off;

            for (int i = 0; i < RecordsCount; i++)
            {
                Array.Copy(data, begin, slices, (size_records - 2) * i, size_records - 2);
                begin += size_records;
            }
        }
    }
}
