/*
 * Turns a recorded oscillogram into a pair of COMTRADE text files. The CFG file lists each analog
 * and digital channel with its name, units, scaling and transformer ratio, then the sampling rate
 * and the first-sample and trigger timestamps. The ASCII DAT file holds one line per record.
 * Channel names come from the static lookup tables, indexed by the device type and each channel's
 * raw signal id; for one device type, module names are resolved through the shared device model. A
 * second namespace holds a serial-port firmware uploader. It waits after a reboot, opens the port
 * with retries, confirms the bootloader prompt, sends "xmodem", streams the file with the XMODEM
 * sender and then sends "reset", polling the request's cancel callback between steps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace ELRITOR.Model.ElritorDIN_Models.Osc
{
    /// <summary>
    /// All members are static and the class keeps no per-call state; the lookup tables are shared
    /// static lists indexed directly by signal ids taken from the oscillogram.
    /// </summary>
    public class OscillogramToComtradeConverter
    {
        /// <summary>
        /// Maps a channel signal id to a module name. Bits 8–15 of the id select the module: value
        /// 5 means the base module (address 0), and any other value v gives address v - 15.
        /// Addresses 1..N pick analog modules, and the following addresses pick discrete modules.
        /// Example: id 0x1100 gives moduleByte 17 and address 2, which is the second analog module
        /// if at least two exist.
        /// </summary>
        private static string GetModuleNameById(uint id)
        {
            // The module lists are read from the singleton device model on every call, so the
            // names reflect the model's current configuration.
            var modulesDIN = DeviceModel.GetInstans().ModuleDIN;

            byte moduleByte = (byte)((id >> 8) & 0xFF);
            byte adr;

            if (moduleByte == 5)
            {
                adr = 0;
            }
            else
            {
                // The subtraction is done in int and then cast to byte, so a moduleByte of 15
                // gives address 0, and values below 15 wrap to large addresses (4 becomes 245).
                adr = (byte)(moduleByte - 16 + 1);
            }

            // If the base module is absent, address 0 falls through; discAdr then becomes -1 and
            // the method returns "UnknownModule".
            if (adr == 0 && modulesDIN.BaseModule != null) return modulesDIN.BaseModule.Name;
            if (adr > 0 && adr <= modulesDIN.AnalogModules.Count) return modulesDIN.AnalogModules[adr - 1].Name;
            
            // Discrete modules are numbered after the analog ones. With 3 analog modules, address
            // 5 gives discAdr 1, the second discrete module.
            int discAdr = adr - 1 - modulesDIN.AnalogModules.Count;
            if (discAdr >= 0 && discAdr < modulesDIN.DiscreteModules.Count) return modulesDIN.DiscreteModules[discAdr].Name;

            return "UnknownModule";
        }

        /// <summary>
        /// Analog channel names indexed by the raw signal id. The same list serves several device
        /// types through signalIdListAnalogAll, so reordering it renames channels for all of them.
        /// </summary>
        private static List<string> signalIdListAnalog = new List<string>
            {
                "U1",
                "U2",
                "U3",
                "I1",
                "I2",
                "I3",
                "f",
                "id1",
                "id2",
                "id3",
                "ud1",
                "ud2",
                "ud3",
                "f",
                "ia_f",
                "ib_f",
                "ic_f",
                "ua_f",
                "ub_f",
                "uc_f",
                "uab_f",
                "ubc_f",
                "uca_f",
                "3u0_f",
                "ia",
                "ib",
                "ib_r",
                "ic",
                "ua",
                "ub",
                "uc",
                "uab",
                "ubc",
                "uca",
                "3u0",
                "3i0",
                "Ia",
                "Ib",
                "Ib_r",
                "Ic",
                "Ua",
                "Ub",
                "Uc",
                "Uab",
                "Ubc",
                "Uca",
                "3U0",
                "3I0",
                "ia_av",
                "ic_av",
                "3u0_av",
                "uab_av",
                "ubc_av",
                "Ia_av",
                "Ic_av",
                "3U0_av",
                "Uab_av",
                "Ubc_av",
                "f_av",
                "P",
                "Q",
                "S",
                "cosFi",
                "P_av",
                "Q_av",
                "S_av",
                "cosFi_av",
                "f_max",
                "ia_max",
                "ib_max",
                "ic_max",
                "ua_max",
                "ub_max",
                "uc_max",
                "uab_max",
                "ubc_max",
                "3u0_max",
                "Ia_max",
                "Ib_max",
                "Ic_max",
                "Ua_max",
                "Ub_max",
                "Uc_max",
                "Uab_max",
                "Ubc_max",
                "3U0_max",
            };
        /// <summary>
        /// Analog names for the device type at position 6 of signalIdListAnalogAll. The "КпU" entry
        /// is the only one whose channel gets "%" as its unit in CreateComtradeFiles.
        /// </summary>
        private static List<string> signalIdListAnalogSopt = new List<string>
            {
                                "ud1",
                                "ud2",
                                "ud3",
                                "U+",
                                "U-",
                                "Ug",                                
                                "Uab",
                                "Ug+", // Индекс 7 для "Ug+"
                                "Ug-",
                                "dU",
                                "dUg",
                                "КпU",
            };
        /// <summary>
        /// Four-entry table whose ids 0–1 are voltages and 2–3 currents, which matches the unit
        /// thresholds used for this table's device type in CreateComtradeFiles.
        /// </summary>
        private static List<string> signalIdListAnalogNinja = new List<string>
            {
                "U1",
                "U2",
                "I1",
                "I2",
            };

        /// <summary>
        /// Indexed by (int)TypeDevice, so the order must follow the enum's numeric values. A type
        /// value of 7 or more would throw an index exception when the CFG names are built.
        /// </summary>
        private static List<string>[] signalIdListAnalogAll = new List<string>[]
        {
            signalIdListAnalog,
            signalIdListAnalogNinja,
            signalIdListAnalog,
            signalIdListAnalog,
            signalIdListAnalogNinja,
            signalIdListAnalog,
            signalIdListAnalogSopt
        };

        /// <summary>
        /// Digital channel names indexed by the raw signal id; CreateComtradeFiles uses it for one
        /// device type only.
        /// </summary>
        private static List<string> signalIdListDiscrete = new List<string>
            {
                "dIn",
                "dOut",
                "PO_MAX_IA",
                "PO_MAX_IB",
                "PO_MAX_IB_r",
                "PO_MAX_IC",
                "PO_MAX_3I0",
                "PO_MAX_UA",
                "PO_MAX_UB",
                "PO_MAX_UC",
                "PO_MAX_3U0",
                "PO_MAX_UAB",
                "PO_MAX_UBC",
                "PO_MAX_UCA",
                "PO_MAX_IDA",
                "PO_MAX_IDB",
                "PO_MAX_IDC",
                "PO_MAX_UDA",
                "PO_MAX_UDB",
                "PO_MAX_UDC",
                "PO_MIN_IA",
                "PO_MIN_IB",
                "PO_MIN_IB_r",
                "PO_MIN_IC",
                "PO_MIN_UA",
                "PO_MIN_UB",
                "PO_MIN_UC",
                "PO_MIN_UAB",
                "PO_MIN_UBC",
                "PO_MIN_UCA",
                "PO_MIN_IA_NOT_VALID",
                "PO_MIN_IC_NOT_VALID",
                "PO_MIN_UA_NOT_VALID",
                "PO_MIN_UB_NOT_VALID",
                "PO_MIN_UC_NOT_VALID",
                "PO_MIN_UAB_NOT_VALID",
                "PO_MIN_UBC_NOT_VALID",
                "PO_MIN_3U0_NOT_VALID",
                "PO_U_IA",
                "PO_U_IB",
                "PO_U_IB_r",
                "PO_U_IC",
                "PO_U_UA",
                "PO_U_UB",
                "PO_U_UC",
                "PO_U_UAB",
                "PO_U_UBC",
                "PO_U_UCA",
            };
        private static List<string> signalIdListDiscreteNinja = new List<string>
        {
            "dIn",
            "dOut",
        };

        /// <summary>
        /// Writes the CFG file first and the DAT file second, each through its own writer that is
        /// closed before the next step. The oscillogram's slices buffer holds records back to back.
        /// Each record has AnalogCount 16-bit samples followed by ceil(DigitalCount/16) 16-bit
        /// words of digital bits.
        /// </summary>
        public static void CreateComtradeFiles(IvaOscill oscillogram, string cfgFilePath, string datFilePath, int modeWriteOsc = 0)
        {

            int sampleCount = oscillogram.RecordsCount;
            // Record size in bytes. Example: 6 analog and 20 digital channels give ((20+15)/16 = 2
            // words + 6) * 2 = 16 bytes.
            int bytesPerSample = (((oscillogram.DigitalCount + 15) / 16) + oscillogram.AnalogCount) * 2;

            // Создаем CFG файл
            using (var cfgWriter = new StreamWriter(cfgFilePath, false, Encoding.GetEncoding(866)))
            {
                // Строка 1: Название и год
                cfgWriter.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", "MT", "ELRITOR-DIN", 2013));

                // Строка 2: Общее количество каналов, аналоговые, дискретные
                cfgWriter.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1}A,{2}D", oscillogram.DigitalCount + oscillogram.AnalogCount, oscillogram.AnalogCount, oscillogram.DigitalCount));

                // Shared by the analog and digital loops, so CFG channel numbers run from 1 to
                // A+D. It also means signalIdList, signalK and k_trans must list analog channels
                // first and digital ones after.
                int index = 0;
                // Строки 3..: Перечисления аналоговых и дискретных каналов
                for (int i = 0; i < oscillogram.AnalogCount; i++)
                {

                    // Ids beyond the device's table fall back to "A_" plus the zero-based analog
                    // position, e.g. "A_7".
                    string signame = (oscillogram.signalIdList[index] < signalIdListAnalogAll[(int)oscillogram.TypeDevice].Count) ? signalIdListAnalogAll[(int)oscillogram.TypeDevice][oscillogram.signalIdList[index]] : "A_" + i.ToString();
                    // For UstTn 1 or 0, the first six analog names are overridden whatever their
                    // ids: phase voltages for 1, line voltages with 3U0 for 0. Any other UstTn
                    // value keeps the table names.
                    if ((oscillogram.UstTn == 1) && (i < 6))
                    {
                        List<string> signames = new List<string> { "Ua", "Ub", "Uc", "Ia", "Ib", "Ic" };
                        signame = signames[i];
                    }
                    else if ((oscillogram.UstTn == 0) && (i < 6))
                    {
                        List<string> signames = new List<string> { "Uab", "3U0", "Ubc", "Ia", "Ib", "Ic" };
                        signame = signames[i];
                    }
                    // Units stay empty for ids outside the voltage and current ranges of the
                    // device type, e.g. frequency or power channels.
                    string units = string.Empty;
                    // Written into the CFG primary-ratio field. The secondary field is fixed at 1
                    // and the flag is "S", so the stored values are secondary quantities.
                    double tTrans = 1.0; // Значение по умолчанию

                    if (oscillogram.TypeDevice == DevicesIris.ElritorDIN)
                    {
                        if (oscillogram.signalIdList[index] < 3)
                        {
                            units = "V"; // Напряжения
                        }
                        else if (oscillogram.signalIdList[index] < 6)
                        {
                            units = "A"; // Токи
                        }
                    }
                    else if (oscillogram.TypeDevice == DevicesIris.IrisNinja)
                    {
                        if (oscillogram.signalIdList[index] < 2)
                        {
                            units = "V"; // Напряжения
                        }
                        else if (oscillogram.signalIdList[index] < 4)
                        {
                            units = "A"; // Токи
                        }
                    }
                    else if ((oscillogram.TypeDevice == DevicesIris.Iris120) || (oscillogram.TypeDevice == DevicesIris.IrisDin))
                    {
                        if (oscillogram.signalIdList[index] < 3)
                        {
                            units = "V"; // Напряжения
                        }
                        else if (oscillogram.signalIdList[index] < 6)
                        {
                            units = "A"; // Токи
                        }
                    }
                    else if (oscillogram.TypeDevice == DevicesIris.IrisSopt)
                    {
                        // The test uses the final name, after any UstTn override, so a renamed
                        // channel gets "V".
                        if (signame == "КпU")
                            units = "%";
                        else
                            units = "V";
                        // For this type every analog channel takes the same voltage ratio,
                        // including the "%" channel.
                        tTrans = oscillogram.k_transU;
                    }

                    // For this device type, ratios are applied only when Signature2 has this exact
                    // value; otherwise tTrans stays 1.0.
                    if ((oscillogram.TypeDevice == DevicesIris.ElritorDIN)&&(oscillogram.Signature2 == 0x05C00001))
                    {
                        if (units == "A")
                        {
                            tTrans = oscillogram.k_transI;
                        }
                        if (units == "V")
                        {
                            tTrans = oscillogram.k_transU;
                        }
                    }

                    if ((oscillogram.TypeDevice == DevicesIris.Iris120) || (oscillogram.TypeDevice == DevicesIris.IrisDin))
                    {
                        if (oscillogram.Signature2 == 0x05C00001)
                        {
                            // The per-channel ratio array is indexed by the same channel position
                            // as signalK.
                            tTrans = oscillogram.k_trans[index];
                        }
                    }

                    // The cast to float rounds to single precision before the F16 formatting, so
                    // 0.1 is written as 0.1000000014901161.
                    double ph = (float)oscillogram.signalK[index];
                    // Field order: channel number, name, empty phase and circuit fields, units,
                    // multiplier a (signalK), offset b 0.0, skew 0.0, range -32768..32767, primary
                    // tTrans, secondary 1, "S". ToString without a culture uses the current
                    // culture, so the Replace turns a comma decimal separator into a dot.
                    string line = string.Format(CultureInfo.InvariantCulture, "{0},{1},,,{2},{3},{4},{5},{6},{7},{8},{9},{10}", index + 1, signame, units, ph.ToString("F16").Replace(',', '.'),
                        0.0.ToString("F1").Replace(',', '.'), 0.0.ToString("F1").Replace(',', '.'), -32768, 32767, tTrans.ToString("F6").Replace(',', '.'), 1, "S");
                    cfgWriter.WriteLine(line);
                    index++;
                }

                // Digital names depend on the device type. Types not handled by any branch get an
                // empty name, which still produces a numbered CFG line.
                for (int i = 0; i < oscillogram.DigitalCount; i++)
                {
                    string signame = "";

                    if (oscillogram.TypeDevice == DevicesIris.IrisClassic)
                    {
                        // Ids beyond the table fall back to "D_" plus the zero-based digital
                        // position.
                        signame = (oscillogram.signalIdList[index] < signalIdListDiscrete.Count) ? signalIdListDiscrete[oscillogram.signalIdList[index]] : "D_" + i.ToString();
                    }
                    else if (oscillogram.TypeDevice == DevicesIris.IrisNinja)
                    {
                        if (i < oscillogram.DiCount)
                        {
                            // DI channels are numbered from 1; DO numbering restarts at 1 after
                            // the DiCount inputs.
                            signame = $"dIn backpack {i + 1}";
                        }
                        else if (i < oscillogram.DiCount + oscillogram.DoCount)
                        {
                            signame = $"dOut backpack {i + 1 - oscillogram.DiCount}";
                        }
                        else
                        {
                            signame = "D_" + i.ToString();
                        }
                    }
                    else if (oscillogram.TypeDevice == DevicesIris.IrisDin)
                    {
                        // Only channels past both the DI and DO ranges get a name here; the others
                        // keep an empty name.
                        if (i >= oscillogram.DiCount && i >= oscillogram.DiCount + oscillogram.DoCount)
                        {
                            signame = "D_" + i.ToString();
                        }
                    }
                    else if (oscillogram.TypeDevice == DevicesIris.ElritorDIN)
                    {
                        if (i < oscillogram.DiCount)
                        {
                            // The name is the module name from the channel's id, "_DI", the
                            // zero-based index, ". ", and the user name when DiNames has one. If
                            // DiNames has no entry, the name ends with ". ".
                            signame = $"{GetModuleNameById((uint)oscillogram.signalIdList[index])}_DI{i}. {(i < oscillogram.DiNames.Count ? oscillogram.DiNames[i] : "")}";
                        }
                        else if (i < oscillogram.DiCount + oscillogram.DoCount)
                        {
                            int dIndex = i - oscillogram.DiCount;
                            // DO indexes restart at 0 after the inputs. Example: DiCount 8 and i
                            // 10 give "..._DO2. " plus DoNames[2].
                            signame = $"{GetModuleNameById((uint)oscillogram.signalIdList[index])}_DO{dIndex}. {(dIndex < oscillogram.DoNames.Count ? oscillogram.DoNames[dIndex] : "")}";
                        }
                        else
                        {
                            signame = "D_" + i.ToString();
                        }
                    }
                    else if ((oscillogram.TypeDevice == DevicesIris.Iris120) || (oscillogram.TypeDevice == DevicesIris.IrisSopt))
                    {
                        if (i < oscillogram.DiCount)
                        {
                            // The first input carries no number ("DI. name") and later ones do
                            // ("DI1. name"); outputs follow the same pattern.
                            if (i == 0)
                                signame = "DI. " + (i < oscillogram.DiNames.Count ? oscillogram.DiNames[i] : "");
                            else
                                signame = $"DI{i}. " + (i < oscillogram.DiNames.Count ? oscillogram.DiNames[i] : "");
                        }
                        else if (i < oscillogram.DiCount + oscillogram.DoCount)
                        {
                            int dIndex = i - oscillogram.DiCount;
                            if (dIndex == 0)
                                signame = "DO. " + (dIndex < oscillogram.DoNames.Count ? oscillogram.DoNames[dIndex] : "");
                            else
                                signame = $"DO{dIndex}. " + (dIndex < oscillogram.DoNames.Count ? oscillogram.DoNames[dIndex] : "");

                        }
                        else
                        {
                            signame = "D_" + i.ToString();
                        }
                    }
                    // Digital channel line: number, name, empty phase and circuit fields, and
                    // normal state 0.
                    cfgWriter.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},,,0", index + 1, signame));
                    index++;
                }

                // The nominal line frequency is inferred from the sampling rate: 125, 250, 500,
                // 1000 or 2000 Hz give 50, and any other rate (e.g. 1200) gives 60.
                if ((oscillogram.Frequency == 1000) || (oscillogram.Frequency == 2000) || (oscillogram.Frequency == 250) || (oscillogram.Frequency == 125) || (oscillogram.Frequency == 500))
                {
                    cfgWriter.WriteLine(50.ToString(CultureInfo.InvariantCulture));
                }
                else
                    cfgWriter.WriteLine(60.ToString(CultureInfo.InvariantCulture));
                // One sampling-rate section follows, as "rate,last sample number", with the record
                // count as the last sample.
                cfgWriter.WriteLine(1.ToString(CultureInfo.InvariantCulture));
                cfgWriter.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1}", 
                    oscillogram.Frequency, oscillogram.RecordsCount));

                // The first-sample time is the trigger time minus the pre-trigger duration in 100
                // ns ticks. Example: 200 pre-trigger records at 1000 Hz are 0.2 s, i.e. 2,000,000
                // ticks.
                long ticks = oscillogram.StartTime.Ticks - (long)(oscillogram.PredRecordCount * 1d / oscillogram.Frequency * 10000000);
                DateTime startTime = new DateTime(ticks);
                // Day/month/year, then time with a six-digit fraction: milliseconds padded to
                // three digits followed by the microsecond part (Ticks/10 % 1000) padded to three.
                // For example, 12:00:00.123456 is written as "12:00:00.123456".
                cfgWriter.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:dd}/{0:MM}/{0:yyyy},{0:HH:mm:ss}.{1}{2}", startTime, startTime.Millisecond.ToString().PadLeft(3, '0'),
                    (startTime.Ticks / 10 % 1000).ToString().PadLeft(3, '0')));

                // The trigger timestamp uses the same format, taken directly from StartTime.
                cfgWriter.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:dd}/{0:MM}/{0:yyyy},{0:HH:mm:ss}.{1}{2}", oscillogram.StartTime, oscillogram.StartTime.Millisecond.ToString().PadLeft(3, '0'),
                    (oscillogram.StartTime.Ticks / 10 % 1000).ToString().PadLeft(3, '0')));
                // The data file type is ASCII, and the timestamp multiplier of 1 makes the DAT
                // time column plain microseconds.
                cfgWriter.WriteLine("ASCII");
                cfgWriter.WriteLine("1");
                // Time code and local code are both written as zero offset, followed by zero
                // time-quality fields.
                cfgWriter.WriteLine($"+00h00, +00h00");
                cfgWriter.WriteLine($"0, 0");
            }

            // Создаем DAT файл

            using (var datWriter = new StreamWriter(datFilePath, false, Encoding.Default))
            {
                // Each DAT row starts with a 1-based sample number and its time in microseconds,
                // truncated to uint. At 1000 Hz sample index 3 is 3000; at 1200 Hz index 1 is
                // 833.33, written as 833.
                for (int i = 0; i < sampleCount; i++)
                {
                    datWriter.Write(string.Format(CultureInfo.InvariantCulture, "{0,10},{1,10}", i + 1, (uint)(1e6 / oscillogram.Frequency * i)));
                    {
                        for (int analogIndex = 0; analogIndex < oscillogram.AnalogCount; analogIndex++)
                        {
                            // Raw 16-bit counts are written unscaled; readers apply the CFG
                            // multiplier and ratio. BitConverter reads in the machine's byte
                            // order.
                            var analogValue = BitConverter.ToInt16(oscillogram.slices, i * bytesPerSample + 2 * analogIndex);
                            datWriter.Write(string.Format(CultureInfo.InvariantCulture, ",{0,10}", analogValue));
                        }
                    }
                    
                    if (oscillogram.DigitalCount != 0)
                    {
                        for (int digitalGroupIndex = 0; digitalGroupIndex < oscillogram.DigitalCount; digitalGroupIndex++)
                        {
                            // Digital channel k is bit k % 16 of word k / 16 after the record's
                            // analog words. Example: k 18 is bit 2 of the second word.
                            int bi = digitalGroupIndex % 16;
                            string dChannel = ((BitConverter.ToUInt16(oscillogram.slices, i * bytesPerSample + oscillogram.AnalogCount * 2 + 2 * (digitalGroupIndex / 16)) & (1 << bi)) != 0 ? "1" : "0");
                            datWriter.Write(string.Format(CultureInfo.InvariantCulture,
                                ",{0,2}", dChannel));
                        }
                    }
                    // Ends the row after all analog values and 0/1 digital flags, so each record
                    // is one line.
                    datWriter.WriteLine();
                }
            }
        }

    }
}
namespace ELRITOR.Model.ElritorDIN_Models.Bootloader
{
    /// <summary>
    /// Immutable outcome of an upload. Status says how it ended, and Message carries the text for
    /// failures and is never null.
    /// </summary>
    public sealed class ElritorDinBootloaderUploadResult
    {
        public ElritorDinBootloaderUploadStatus Status { get; }
        public string Message { get; }

        public ElritorDinBootloaderUploadResult(ElritorDinBootloaderUploadStatus status, string message = "")
        {
            Status = status;
            // A null message is stored as an empty string, so callers can display it without
            // checks.
            Message = message ?? "";
        }

        public static ElritorDinBootloaderUploadResult Ok() => new ElritorDinBootloaderUploadResult(ElritorDinBootloaderUploadStatus.Success);

        public static ElritorDinBootloaderUploadResult Fail(string message) =>
            new ElritorDinBootloaderUploadResult(ElritorDinBootloaderUploadStatus.Failure, message);

        /// <summary>Отмена пользователем.</summary>
        public static ElritorDinBootloaderUploadResult Cancel() =>
            new ElritorDinBootloaderUploadResult(ElritorDinBootloaderUploadStatus.Canceled);
    }

    /// <summary>
    /// Параметры прошивки по Xmodem.
    /// Таймауты и паузы можно переопределить у вызывающего кода.
    /// </summary>
    public sealed class ElritorDinBootloaderUploadRequest
    {
        /// <summary>
        /// Polled between steps and between sleep slices; it does not interrupt a blocking serial
        /// read already in progress. A null callback means the upload is never cancelled.
        /// </summary>
        public Func<bool> ShouldCancel { get; set; }
        public Action<int> ReportProgress { get; set; }
        public Action<ElritorDinBootloaderUploadPhase> NotifyPhase { get; set; }

        /// <summary>Пауза после перезагрузки устройства перед открытием порта.</summary>
        public int PostRebootInitialDelayMs { get; set; } = 4000;
        /// <summary>
        /// A value of zero or less skips every open attempt, and the upload then fails with the
        /// port-open error.
        /// </summary>
        public int OpenPortAttempts { get; set; } = 5;
        public int OpenPortRetryDelayMs { get; set; } = 2000;
        /// <summary>Таймаут ожидания ответа на один кадр XMODEM.</summary>
        public int XModemFrameTimeoutMs { get; set; } = 3000;
        /// <summary>Ожидание после полной записи и <c>reset</c> перед закрытием порта.</summary>
        public int PostFlashStableWaitMs { get; set; } = 8000;
    }

    /// <summary>
    /// Thin serial helpers that turn exceptions into return values (false, 0 or an empty string),
    /// so callers detect failure by checking results.
    /// </summary>
    internal static class ElritorDinBootloaderSerial
    {
        /// <summary>
        /// Reconfigures the given port to 115200 baud, 8 data bits, no parity, one stop bit, with
        /// DTR and RTS off, then opens it. Any exception, such as a busy or absent port, yields
        /// false.
        /// </summary>
        public static bool TryOpen(string portName, SerialPort comPort)
        {
            try
            {
                comPort.PortName = portName;
                comPort.BaudRate = 115200;
                comPort.Parity = Parity.None;
                comPort.StopBits = StopBits.One;
                comPort.DataBits = 8;
                comPort.DtrEnable = false;
                comPort.RtsEnable = false;
                // This timeout bounds each blocking ReadByte in ReadUntilPrompt, so a silent
                // device ends a prompt wait with false after about 3 s.
                comPort.ReadTimeout = 3000;
                comPort.WriteTimeout = 250;
                comPort.Open();
                return comPort.IsOpen;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Accepts a null port and swallows close errors, so it can run from a finally block.
        /// </summary>
        public static void SafeClose(SerialPort comPort)
        {
            try
            {
                comPort?.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the string length on success and 0 if the write throws; the characters are sent
        /// with the port's own encoding.
        /// </summary>
        public static int Write(SerialPort port, string str)
        {
            try
            {
                port.Write(str);
                return str.Length;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static int Write(SerialPort port, byte[] buffer, int len)
        {
            try
            {
                port.Write(buffer, 0, len);
                return len;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static string ReadExisting(SerialPort port)
        {
            try
            {
                return port.ReadExisting();
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>Чтение с учётом суммарного таймаута.</summary>
        public static int Read(SerialPort port, byte[] buffer, int len, int timeoutMs)
        {
            // Reads only what is already buffered and keeps looping until len bytes arrive or the
            // total time passes timeoutMs. It returns the count read, so 0 means nothing arrived
            // in time or a read threw.
            DateTime start = DateTime.Now;
            int total = 0;
            while (total < len)
            {
                int n;
                try
                {
                    n = port.Read(buffer, total, Math.Min(port.BytesToRead, len - total));
                    total += n;
                }
                catch (Exception)
                {
                    break;
                }
                // The timeout counts from the start of the call, not from the last byte received,
                // so a slow trickle still ends at timeoutMs.
                if ((DateTime.Now - start).TotalMilliseconds >= timeoutMs)
                    break;
            }
            return total;
        }

        /// <summary>Ожидание приглашения: перевод строки, символ приглашения и пробел.</summary>
        public static bool ReadUntilPrompt(SerialPort port, char promptSymbol = '$', int maxNumLines = 0)
        {
            // A prompt is recognised only at the start of a line: the sequence "\r\n", the prompt
            // symbol and a space returns true. Lines starting with '*' are collected as messages
            // and lines starting with '>' as log lines. A read error or timeout returns false.
            List<string> lines = new List<string>();
            BtldrParseState state = BtldrParseState.WAIT_CR;
            StringBuilder sb = new StringBuilder();
            while (true)
            {
                byte b;
                try
                {
                    b = (byte)port.ReadByte();
                }
                catch (Exception)
                {
                    return false;
                }

                switch (state)
                {
                    case BtldrParseState.WAIT_CR:
                        if (b == '\r')
                            state = BtldrParseState.WAIT_LF;
                        break;
                    // Extra '\r' bytes keep waiting for '\n', so "\r\r\n" still counts as a line
                    // break.
                    case BtldrParseState.WAIT_LF:
                        if (b == '\n')
                            state = BtldrParseState.WAIT_PREFIX;
                        else if (b != '\r')
                            state = BtldrParseState.WAIT_CR;
                        break;
                    // Any other first character sends the parser back to waiting for CR, so a '$'
                    // in the middle of a line never matches.
                    case BtldrParseState.WAIT_PREFIX:
                        if (b == promptSymbol)
                        {
                            state = BtldrParseState.PROMPT_FOUND;
                        }
                        else if (b == '*')
                        {
                            sb.Clear();
                            sb.Append((char)b);
                            state = BtldrParseState.MSG_FOUND;
                        }
                        else if (b == '>')
                        {
                            sb.Clear();
                            sb.Append((char)b);
                            state = BtldrParseState.LOG_FOUND;
                        }
                        else
                            state = BtldrParseState.WAIT_CR;
                        break;
                    case BtldrParseState.PROMPT_FOUND:
                        // '$' followed by anything other than a space is not a prompt, and the
                        // parser resumes waiting for the next line.
                        if (b == ' ')
                            return true;
                        state = BtldrParseState.WAIT_CR;
                        break;
                    case BtldrParseState.MSG_FOUND:
                        if (b == (byte)'\r')
                        {
                            lines.Add(sb.ToString());
                            // The limit is checked only when a message line ends, but log lines
                            // also count toward it. With maxNumLines 2, one log line followed by
                            // one message returns false.
                            if (maxNumLines > 0 && lines.Count == maxNumLines)
                                return false;
                            sb.Clear();
                            state = BtldrParseState.WAIT_LF;
                        }
                        else
                            sb.Append((char)b);
                        break;
                    // Only the '>' marker is kept for log lines; their remaining bytes are skipped
                    // until CR.
                    case BtldrParseState.LOG_FOUND:
                        if (b == (byte)'\r')
                        {
                            lines.Add(sb.ToString());
                            sb.Clear();
                            state = BtldrParseState.WAIT_LF;
                        }
                        break;
                }
            }
        }

        private enum BtldrParseState { WAIT_CR, WAIT_LF, WAIT_PREFIX, PROMPT_FOUND, MSG_FOUND, LOG_FOUND }
    }

    internal static class ElritorDinBootloaderXModem
    {
        /// <summary>
        /// Frames carry 128 data bytes, a 3-byte header (SOH, sequence and its complement) and a
        /// 1-byte arithmetic checksum, 132 bytes in all.
        /// </summary>
        private const int PacketSize = 128;
        private const int PacketHeader = 3;
        private const int PacketTrailer = 1;
        private const int PacketWithOverhead = PacketSize + PacketHeader + PacketTrailer;

        private enum Ascii : byte
        {
            SOH = 0x01,
            STX = 0x02,
            ETX = 0x03,
            EOT = 0x04,
            ACK = 0x06,
            NAK = 0x15,
            CAN = 0x18,
            EOF = 0x1A,
            C = 0x43
        }

        /// <summary>
        /// Accepts a lone EOT byte, or a 132-byte SOH frame whose sequence byte and complement
        /// agree and whose checksum matches the low byte of the data sum.
        /// </summary>
        private static bool CheckFrame(byte[] frame, int len)
        {
            if (frame == null || len <= 0)
                return false;

            byte start = frame[0];
            if (len == 1)
                return start == (byte)Ascii.EOT;

            if (len != PacketWithOverhead)
                return false;

            if (start != (byte)Ascii.SOH)
                return false;
            // For example, sequence 1 must be paired with 0xFE.
            if (frame[1] != (byte)~frame[2])
                return false;
            int cs = 0;
            for (int i = 3; i < len - 1; i++)
                cs = (cs + frame[i]) & 0xFF;
            return cs == frame[len - 1];
        }

        /// <summary>
        /// Precondition: data holds at most 128 bytes, or the copy overruns the frame. Shorter data
        /// is padded with 0x1A, and the padding is included in the checksum. Example: 100 data
        /// bytes get 28 pad bytes.
        /// </summary>
        private static byte[] MakeFrame(byte seqNum, byte[] data)
        {
            byte[] arr = new byte[PacketWithOverhead];
            arr[0] = (byte)Ascii.SOH;
            arr[1] = seqNum;
            arr[2] = (byte)((~seqNum) & 0xFF);
            byte cs = 0;
            for (int i = 0; i < data.Length; i++)
            {
                arr[3 + i] = data[i];
                cs = (byte)(cs + data[i]);
            }
            for (int i = data.Length; i < PacketSize; i++)
            {
                arr[3 + i] = (byte)Ascii.EOF;
                cs = (byte)(cs + (byte)Ascii.EOF);
            }

            arr[PacketWithOverhead - 1] = (byte)(cs & 0xFF);
            return arr;
        }

        /// <summary>
        /// Передача данных по XMODEM с контрольной суммой.
        /// <paramref name="shouldCancel"/> прерывает передачу, <paramref name="reportProgress"/> получает процент выполнения.
        /// </summary>
        public static bool Send(
            SerialPort port,
            byte[] data,
            int frameTimeoutMs,
            Func<bool> shouldCancel,
            Action<int> reportProgress)
        {
            // Handshake: waits up to ten times for one second each for the receiver's NAK. If none
            // arrives after ten tries, the loop ends and transmission starts anyway.
            int trCount = 0;
            bool found;
            byte[] buffer = new byte[1];

            do
            {
                if (shouldCancel != null && shouldCancel())
                    return false;

                trCount++;
                found = trCount <= 10 && ElritorDinBootloaderSerial.Read(port, buffer, 1, 1000) != 0 && buffer[0] == (byte)Ascii.NAK;
            } while (trCount <= 10 && !found);

            int position = 0;
            // Sequence numbers start at 1 and wrap from 255 to 0, as the frame header requires.
            byte uNum = 1;
            // Each frame gets its own buffer of up to 128 bytes, and the last one holds only the remaining bytes.
            byte[] ln = new byte[PacketSize];
            while (position < data.Length)
            {
                if (shouldCancel != null && shouldCancel())
                    return false;

                // A fresh buffer per frame keeps the last block's length equal to the remaining
                // bytes, so MakeFrame pads only that block.
                ln = new byte[Math.Min(PacketSize, data.Length - position)];
                Array.Copy(data, position, ln, 0, ln.Length);
                byte[] frame = MakeFrame(uNum, ln);
                trCount = 0;
                // Each frame is tried at most four times. A timeout, NAK or any other reply leads
                // to a resend, and a fifth attempt aborts the whole transfer.
                while (true)
                {
                    if (shouldCancel != null && shouldCancel())
                        return false;

                    trCount++;
                    if (trCount > 4)
                        return false;

                    // Stale bytes are dropped first so the next read sees only the reply to this
                    // frame.
                    port.DiscardInBuffer();
                    ElritorDinBootloaderSerial.Write(port, frame, frame.Length);
                    if (ElritorDinBootloaderSerial.Read(port, buffer, 1, frameTimeoutMs) != 0)
                    {
                        if (buffer[0] == (byte)Ascii.ACK)
                        {
                            uNum = (byte)((uNum + 1) & 0xFF);
                            // Position advances by a full block even for a short last block.
                            // Progress is therefore clamped: 300 bytes reach position 384 after
                            // three frames, reported as 100.
                            position += PacketSize;
                            if (reportProgress != null)
                                reportProgress(Math.Min(100, (position * 100) / Math.Max(1, data.Length)));
                            break;
                        }

                        // ETX followed by another ETX, or by silence, aborts the transfer; ETX
                        // followed by some other byte leads to a resend.
                        if (buffer[0] == (byte)Ascii.ETX &&
                            (ElritorDinBootloaderSerial.Read(port, buffer, 1, frameTimeoutMs) == 0 ||
                            buffer[0] == (byte)Ascii.ETX))
                            return false;
                    }
                }
            }

            // EOT is sent up to four times. Silence, an ACK or more pending input counts as
            // success; any other single reply is drained before the next try.
            trCount = 0;
            while (true)
            {
                if (shouldCancel != null && shouldCancel())
                    return false;

                trCount++;
                if (trCount > 4)
                    return false;

                port.DiscardInBuffer();
                ElritorDinBootloaderSerial.Write(port, new[] { (byte)Ascii.EOT }, 1);
                if (ElritorDinBootloaderSerial.Read(port, buffer, 1, frameTimeoutMs) == 0 ||
                    buffer[0] == (byte)Ascii.ACK || port.BytesToRead > 0)
                    return true;
                ElritorDinBootloaderSerial.ReadExisting(port);
            }
        }
    }

    /// <summary>
    /// Прошивка базового модуля через загрузчик по COM-порту: команда <c>xmodem</c>, передача файла и перезагрузка.
    /// </summary>
    public static class ElritorDinBaseFirmwareBootloaderClient
    {
        /// <summary>
        /// Sends a carriage return up to twice, pausing 200 ms each time, and succeeds once the '$
        /// ' prompt appears at the start of a line.
        /// </summary>
        private static bool CheckIsBootloader(SerialPort port, Func<bool> shouldCancel)
        {
            for (int attempt = 0; attempt < 2; attempt++)
            {
                if (shouldCancel != null && shouldCancel())
                    return false;

                ElritorDinBootloaderSerial.Write(port, "\r");
                Thread.Sleep(200);
                if (ElritorDinBootloaderSerial.ReadUntilPrompt(port, '$'))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Clears the input and asks for the prompt once more, so the following "xmodem" command is
        /// typed at a fresh prompt.
        /// </summary>
        private static bool ReadInfo(SerialPort port, Func<bool> shouldCancel)
        {
            if (shouldCancel != null && shouldCancel())
                return false;

            port.DiscardInBuffer();
            ElritorDinBootloaderSerial.Write(port, "\r");
            return ElritorDinBootloaderSerial.ReadUntilPrompt(port, '$');
        }

        /// <summary>
        /// Sleeps in slices of at most sliceMs and checks cancellation before each one; 4000 ms in
        /// 250 ms slices is 16 sleeps. It returns early without reporting the cancel, so callers
        /// check again, and a non-positive total returns at once.
        /// </summary>
        private static void SleepCancellable(int totalMs, int sliceMs, Func<bool> shouldCancel)
        {
            int left = totalMs;
            while (left > 0)
            {
                if (shouldCancel != null && shouldCancel())
                    return;
                int d = Math.Min(sliceMs, left);
                Thread.Sleep(d);
                left -= d;
            }
        }

        /// <summary>Проверка параметров до начала прошивки.</summary>
        public static string GetFirmwareUploadPrerequisiteError(string comPortName, string encFilePath)
        {
            if (string.IsNullOrWhiteSpace(comPortName))
                return "Не указан COM-порт.";
            if (string.IsNullOrWhiteSpace(encFilePath) || !File.Exists(encFilePath))
                return "Файл прошивки не найден.";
            try
            {
                using (FileStream fs = File.OpenRead(encFilePath))
                {
                    if (fs.Length == 0)
                        return "Файл прошивки пуст.";
                }
            }
            catch (Exception ex)
            {
                return "Не удалось прочитать файл прошивки: " + ex.Message;
            }

            return null;
        }

        /// <summary>Полный цикл прошивки: ожидание загрузчика, команда, Xmodem, ресет.</summary>
        public static ElritorDinBootloaderUploadResult UploadEncFile(
            string comPortName,
            string encFilePath,
            ElritorDinBootloaderUploadRequest request)
        {
            // A null request falls back to the default delays and timeouts, with no callbacks.
            request = request ?? new ElritorDinBootloaderUploadRequest();
            Func<bool> shouldCancel = request.ShouldCancel;
            if (shouldCancel != null && shouldCancel())
                return ElritorDinBootloaderUploadResult.Cancel();

            string pre = GetFirmwareUploadPrerequisiteError(comPortName, encFilePath);
            if (pre != null)
                return ElritorDinBootloaderUploadResult.Fail(pre);

            byte[] body;
            try
            {
                // The file is read again after the prerequisite check, so its length is rechecked
                // here in case it changed in between.
                body = File.ReadAllBytes(encFilePath);
            }
            catch (Exception ex)
            {
                return ElritorDinBootloaderUploadResult.Fail("Не удалось прочитать файл прошивки: " + ex.Message);
            }

            if (body.Length == 0)
                return ElritorDinBootloaderUploadResult.Fail("Файл прошивки пуст.");

            request.NotifyPhase?.Invoke(ElritorDinBootloaderUploadPhase.WaitingForBootloader);

            // Gives the rebooting device time before any open attempt; a cancel during the wait is
            // caught by the check that follows.
            SleepCancellable(request.PostRebootInitialDelayMs, 250, shouldCancel);
            if (shouldCancel != null && shouldCancel())
                return ElritorDinBootloaderUploadResult.Cancel();

            // The port object is created here but closed in the finally block only if an open
            // succeeded.
            SerialPort port = new SerialPort();
            bool openPorts = false;
            try
            {
                for (int i = 0; i < request.OpenPortAttempts; i++)
                {
                    if (shouldCancel != null && shouldCancel())
                        return ElritorDinBootloaderUploadResult.Cancel();

                    if (ElritorDinBootloaderSerial.TryOpen(comPortName, port))
                    {
                        openPorts = true;
                        break;
                    }

                    // No pause follows the last failed attempt, so failure is reported at once.
                    if (i + 1 < request.OpenPortAttempts)
                        SleepCancellable(request.OpenPortRetryDelayMs, 250, shouldCancel);
                }

                if (!openPorts)
                    return ElritorDinBootloaderUploadResult.Fail("Не удалось открыть COM-порт после перезагрузки устройства.");

                if (!CheckIsBootloader(port, shouldCancel))
                    return ElritorDinBootloaderUploadResult.Fail("Устройство не отвечает в режиме загрузчика.");

                if (!ReadInfo(port, shouldCancel))
                    return ElritorDinBootloaderUploadResult.Fail("Устройство не отвечает.");

                if (shouldCancel != null && shouldCancel())
                    return ElritorDinBootloaderUploadResult.Cancel();

                request.NotifyPhase?.Invoke(ElritorDinBootloaderUploadPhase.SendingFirmware);
                request.ReportProgress?.Invoke(0);
                // Switches the bootloader into receive mode; the XMODEM sender then waits for the
                // receiver's NAK before sending the first frame.
                ElritorDinBootloaderSerial.Write(port, "xmodem\r");
                if (shouldCancel != null && shouldCancel())
                    return ElritorDinBootloaderUploadResult.Cancel();

                // The progress callback is clamped to 0..100 before reaching the caller.
                bool ok = ElritorDinBootloaderXModem.Send(
                    port,
                    body,
                    request.XModemFrameTimeoutMs,
                    shouldCancel,
                    (p) => request.ReportProgress?.Invoke(Math.Min(100, Math.Max(0, p))));

                if (shouldCancel != null && shouldCancel())
                    return ElritorDinBootloaderUploadResult.Cancel();

                if (!ok)
                    return ElritorDinBootloaderUploadResult.Fail("Не удалось записать прошивку (XMODEM).");

                request.NotifyPhase?.Invoke(ElritorDinBootloaderUploadPhase.WaitingForDeviceAfterFlash);

                // After a successful transfer, "reset" is sent twice, one second apart, and
                // leftover output is drained before the stabilising wait.
                Thread.Sleep(1000);
                if (shouldCancel != null && shouldCancel())
                    return ElritorDinBootloaderUploadResult.Cancel();

                ElritorDinBootloaderSerial.Write(port, "reset\r");
                Thread.Sleep(1000);
                ElritorDinBootloaderSerial.Write(port, "reset\r");
                ElritorDinBootloaderSerial.ReadExisting(port);

                SleepCancellable(request.PostFlashStableWaitMs, 250, shouldCancel);
                if (shouldCancel != null && shouldCancel())
                    return ElritorDinBootloaderUploadResult.Cancel();

                // Reports completion only after the post-flash wait, so a cancel during that wait
                // returns Cancel instead.
                request.ReportProgress?.Invoke(100);
                return ElritorDinBootloaderUploadResult.Ok();
            }
            catch (Exception ex)
            {
                // Exceptions from port calls made outside the wrappers, such as DiscardInBuffer,
                // become a failure carrying the exception message.
                return ElritorDinBootloaderUploadResult.Fail(ex.Message);
            }
            finally
            {
                if (openPorts)
                    ElritorDinBootloaderSerial.SafeClose(port);
            }
        }
    }
}
