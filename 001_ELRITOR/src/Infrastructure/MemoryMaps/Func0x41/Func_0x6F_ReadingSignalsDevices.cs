/*
 * Sends subfunction 111 with a list of signal ranges and a layout version, then decodes the
 * device's reply into each range's SignalValueAndTypeList entries in place. The request is a count
 * byte, the version byte and each range's ToByteArray bytes. The reply is a count byte followed,
 * per range, by a big-endian UInt16 byte length and that many bytes holding one record per signal,
 * whose layout depends on TypeRange and version. Local helpers share the captured logger and
 * advance a ref offset; each read is bounds-checked first, and any failure ends the current range,
 * after which the offset is realigned to that range's end. Only the Modbus exchange code is
 * returned; decoding problems go to the log.
 */
using ELRITOR.Model;
using ELRITOR.Model.HibiscusModels;
using ModbusLib;
using ModbusLib.Utility;
using NLog;
using System;
using System.Collections.Generic;

namespace Infrastructure.MemoryMaps.Func0x41
{
    internal static class Func_0x6F_ReadingSignalsDevices
    {
        /// <summary>
        /// Mutates the passed SignalsToRead objects rather than returning values; version defaults
        /// to 1 and is both sent to the device and used locally to pick each record layout.
        /// </summary>
        internal static MB_ErrorCodes GetStateSignalsFromDevices(ModbusClient modbus, List<SignalsToRead> signals, byte version = 1)
        {
            // Captured by every local helper below, so all decoding errors land in this class's
            // log.
            var logger = LogManager.GetCurrentClassLogger();

            // Stores a decoded value and its quality in one step for entry idx; callers pass the
            // signal loop index j.
            void AssignDouble(SignalsToRead bcd, int idx, double value, byte quality)
            {
                bcd.SignalValueAndTypeList[idx].Value = value;
                bcd.SignalValueAndTypeList[idx].QualitySignal = quality;
            }

            // Checks against the whole buffer only, treating a null buffer as length 0. Example:
            // length 10, offs 9, need 2 gives 11 > 10, so it logs 1 byte available and returns
            // false.
            bool Need(byte[] buf, int offs, int need, string where)
            {
                if (offs + need > (buf?.Length ?? 0))
                {
                    logger.Error($"[Подф.111] Недостаточно данных ({where}): нужно {need}, доступно {Math.Max(0, (buf?.Length ?? 0) - offs)}");
                    return false;
                }
                return true;
            }
            // Checks against both the current range end and the buffer, though the logged
            // remainder counts only the range. Example: rangeEnd 20, offs 18, need 5 fails with 2
            // reported.
            bool NeedInRange(byte[] buf, int offs, int need, int rangeEnd, string where)
            {
                if (offs + need > rangeEnd || offs + need > (buf?.Length ?? 0))
                {
                    logger.Error($"[Подф.111] Переполнение диапазона ({where}): нужно {need}, осталось {Math.Max(0, rangeEnd - offs)}");
                    return false;
                }
                return true;
            }

            // Безопасный ReadNumeric (только числовая часть; метки времени — ниже)
            bool ReadNumeric(byte[] buf, ref int offs, SignalsToRead s, int idx)
            {
                // Widths are 2, 4 or 8 bytes by TypeData, the same table GetTypeSizeSafe returns
                // so callers can bounds-check first; offs moves only after a conversion succeeds,
                // so a throwing conversion leaves it where it was.
                try
                {
                    switch (s.SignalValueAndTypeList[idx].TypeData)
                    {
                        case 0: s.SignalValueAndTypeList[idx].Value = ModbusConvert.ToUInt16(buf, offs, SwapFormat.BigEndian); offs += 2; break;
                        case 1: s.SignalValueAndTypeList[idx].Value = ModbusConvert.ToInt16(buf, offs, SwapFormat.BigEndian); offs += 2; break;
                        case 2: s.SignalValueAndTypeList[idx].Value = ModbusConvert.ToUInt32(buf, offs, SwapFormat.BigEndian); offs += 4; break;
                        case 3: s.SignalValueAndTypeList[idx].Value = ModbusConvert.ToInt32(buf, offs, SwapFormat.BigEndian); offs += 4; break;
                        case 4: s.SignalValueAndTypeList[idx].Value = ModbusConvert.ToUInt64(buf, offs, SwapFormat.BigEndian); offs += 8; break;
                        case 5: s.SignalValueAndTypeList[idx].Value = ModbusConvert.ToInt64(buf, offs, SwapFormat.BigEndian); offs += 8; break;
                        case 6: s.SignalValueAndTypeList[idx].Value = ModbusConvert.ToSingle(buf, offs, SwapFormat.BigEndian); offs += 4; break;
                        case 7: s.SignalValueAndTypeList[idx].Value = ModbusConvert.ToDouble(buf, offs, SwapFormat.BigEndian); offs += 8; break;
                        default:
                            logger.Error($"[Подф.111] Неизвестный TypeData={s.SignalValueAndTypeList[idx].TypeData}");
                            return false;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    logger.Error($"[Подф.111] Ошибка чтения числового значения (TypeData={s.SignalValueAndTypeList[idx].TypeData}): {ex.Message}");
                    return false;
                }
            }

            // Метки времени (ELRITOR + 101)
            bool ReadTimestamps(byte[] buf, ref int offs, SignalsToRead s, int idx)
            {
                // Reads a fixed 17-byte block: two big-endian UInt64 values and a one-byte reason
                // code. If the second conversion throws, offs has already moved 8 bytes, but every
                // caller then ends the range and the offset is realigned afterwards.
                try
                {
                    s.SignalValueAndTypeList[idx].TimeStampElritor = ModbusConvert.ToUInt64(buf, offs, SwapFormat.BigEndian); offs += 8;
                    s.SignalValueAndTypeList[idx].TimeStamp101 = ModbusConvert.ToUInt64(buf, offs, SwapFormat.BigEndian); offs += 8;
                    s.SignalValueAndTypeList[idx].ReasonCode = buf[offs++];
                    return true;
                }
                catch (Exception ex)
                {
                    logger.Error("[Подф.111] Ошибка чтения меток времени: " + ex.Message);
                    return false;
                }
            }

            // Безопасное чтение доп. полей для v5 (время события + тип события) — по типу сигнала
            bool ReadGlExtra(byte[] buf, ref int offs, SignalsToRead s, int idx, int rangeEnd, byte ver, int rangeIndex, int signalIndex)
            {
                // Before version 5 no extra bytes exist, so success is reported without reading.
                if (ver < 5) return true;

                bool isTarget = HasExtTsAndEvent(s.TypeRange);
                if (!isTarget) return true;

                // 9 bytes are 8 for the event time and 1 for the event type.
                if (!NeedInRange(buf, offs, 9, rangeEnd, $"диапазон {rangeIndex}, сигнал {signalIndex} (ГЛ v5, время + тип события)"))
                    return false;

                try
                {
                    // The cases that call this helper never call ReadTimestamps, so within this
                    // method this is the only write to TimeStampElritor for those ranges.
                    s.SignalValueAndTypeList[idx].TimeStampElritor = ModbusConvert.ToUInt64(buf, offs, SwapFormat.BigEndian); offs += 8;
                    s.SignalValueAndTypeList[idx].EventType = buf[offs++];
                    return true;
                }
                catch (Exception ex)
                {
                    logger.Error("[Подф.111] Ошибка чтения полей события ГЛ: " + ex.Message);
                    return false;
                }
            }

            // Безопасное чтение "источника"/типа управления (для ТУ, v4+) — по типу сигнала
            bool ReadProcSource(byte[] buf, ref int offs, SignalsToRead s, int idx, int rangeEnd, byte ver, int rangeIndex, int signalIndex)
            {
                // Fills the same EventType field as ReadGlExtra; the two TypeRange sets do not
                // overlap, so no entry gets both.
                if (ver < 4) return true;
                if (!HasControlSrcType(s.TypeRange)) return true;

                if (!NeedInRange(buf, offs, 1, rangeEnd, $"диапазон {rangeIndex}, сигнал {signalIndex} (ТУ, источник события)"))
                    return false;

                s.SignalValueAndTypeList[idx].EventType = buf[offs++];
                return true;
            }

            // ориентировочный размер TypeData для оценки минимально необходимого XL
            int GetTypeSizeSafe(byte typeData)
            {
                // Mirrors the widths in ReadNumeric; -1 lets callers reject an unknown TypeData
                // before touching the buffer.
                switch (typeData)
                {
                    case 0: case 1: return 2;
                    case 2: case 3: return 4;
                    case 4: case 5: return 8;
                    case 6: return 4;
                    case 7: return 8;
                    default: return -1; // неизвестный
                }
            }

            // время + тип события (v5+) присутствуют только у глубоких диапазонов
            bool HasExtTsAndEvent(ushort typeRange)
            {
                // Codes 32768 to 32772, including 32771, which has its own case in the main
                // switch.
                switch (typeRange)
                {
                    // глубокий аналог
                    case 32768:
                    case 32769:
                    case 32770:
                    case 32771:
                    case 32772:
                        return true;
                    default:
                        return false;
                }
            }

            // ТУ: источник/тип управления (1 байт) присутствует при version >= 4
            bool HasControlSrcType(ushort typeRange)
            {
                // Codes 19 and 21 also have version 3 or lower layouts without this byte; the
                // check on version in ReadProcSource covers that.
                switch (typeRange)
                {
                    case 19:
                    case 21:
                    case 22:
                    case 23:
                    case 24:
                        return true; // ТУ
                    default:
                        return false;
                }
            }

            // ---- построение запроса ----
            List<byte> bufData = new List<byte>(2 + signals.Count * 8);
            // The count travels as a single byte and the version tells the device which record
            // layout to answer with.
            bufData.Add((byte)signals.Count);
            bufData.Add(version);
            foreach (var s in signals)
                bufData.AddRange(s.ToByteArray());

            // Subfunction 111 is passed as a raw cast of the number rather than a named member.
            MB_ErrorCodes err = modbus.ExecuteUserFunction(
                (MB_SubFunctions)111,
                bufData.ToArray(),
                out byte[] bufDataRet);

            // A null or empty reply returns the exchange code unchanged, which can be NO_ERROR
            // with no signal updated.
            if (err != MB_ErrorCodes.NO_ERROR || bufDataRet == null || bufDataRet.Length == 0)
                return err;

            // ---- разбор ответа ----
            try
            {
                // One offset walks the whole reply across all ranges.
                int offs = 0;

                if (!Need(bufDataRet, offs, 1, "заголовок: количество диапазонов")) return err;
                byte responseRangeCount = bufDataRet[offs++];

                // Reply ranges are matched to input ranges by position, so range r decodes into
                // signals[r].
                for (int r = 0; r < responseRangeCount && r < signals.Count; r++) // <— не выходим за входной список
                {
                    // Stopping here leaves every later range's signals untouched.
                    if (!Need(bufDataRet, offs, 2, $"диапазон {r}: поле размера")) break;

                    ushort rangeByteSize;
                    try
                    {
                        // Example: a reply starting 02 00 0C reads count 2, then size 12 from
                        // offsets 1 and 2.
                        rangeByteSize = ModbusConvert.ToUInt16(bufDataRet, offs, SwapFormat.BigEndian);
                    }
                    catch (Exception ex)
                    {
                        logger.Error($"[Подф.111][Диапазон {r}] Ошибка чтения размера диапазона: {ex.Message}");
                        break;
                    }
                    offs += 2;

                    int rangeStart = offs;
                    // rangeEnd is exclusive; in the example above rangeStart is 3 and rangeEnd is
                    // 15.
                    int rangeEnd = rangeStart + rangeByteSize;

                    // защита от выхода за общий буфер
                    if (rangeEnd > bufDataRet.Length)
                    {
                        logger.Error($"[Подф.111][Диапазон {r}] Размер диапазона выходит за пределы буфера (start={rangeStart}, end={rangeEnd}, len={bufDataRet.Length})");
                        break;
                    }

                    var s = signals[r];
                    // A break inside the type switch only leaves the switch, so this flag is what
                    // stops the signal loop afterwards.
                    bool rangeOverflow = false;

                    // === строгий проход по сигналам диапазона ===
                    for (int j = 0; j < s.ValueCount; j++)
                    {
                        // Stops when the range's bytes are used up even if ValueCount says more
                        // signals remain.
                        if (offs >= rangeEnd)
                        {
                            logger.Error($"[Подф.111][Диапазон {r}][Сигнал {j}] Недостаточно данных в блоке диапазона");
                            rangeOverflow = true;
                            break;
                        }

                        // Each case checks that the whole record fits before reading its first
                        // byte.
                        switch (s.TypeRange)
                        {
                            // --- Дискреты ---
                            case 1: case 2: case 3: case 4: case 5: case 6:
                            case 32768: case 32770:
                                {
                                    // Version 3 and later send value and quality as two whole
                                    // bytes.
                                    if (version >= 3)
                                    {
                                        // The 9 extra bytes make this single check also cover what
                                        // ReadGlExtra will read.
                                        int minData = (version >= 5 && HasExtTsAndEvent(s.TypeRange)) ? 9 : 0;
                                        if (!NeedInRange(bufDataRet, offs, 2 + minData, rangeEnd, $"диапазон {r}, сигнал {j} (Дискрет v3)")) { rangeOverflow = true; break; }

                                        byte val3 = bufDataRet[offs++];
                                        byte sc3 = bufDataRet[offs++];
                                        AssignDouble(s, j, val3, sc3);
                                    }
                                    else
                                    {
                                        if (!NeedInRange(bufDataRet, offs, 1, rangeEnd, $"диапазон {r}, сигнал {j} (Дискрет v1/v2)")) { rangeOverflow = true; break; }

                                        // Value sits in the high nibble and quality in the low
                                        // one; example 0x31 gives value 3, quality 1.
                                        byte csc = bufDataRet[offs++];
                                        byte val = (byte)((csc >> 4) & 0x0F);
                                        byte sc = (byte)(csc & 0x0F);
                                        AssignDouble(s, j, val, sc);
                                    }

                                    // Доп. поля v5 для глубоких дискрет
                                    if (!ReadGlExtra(bufDataRet, ref offs, s, j, rangeEnd, version, r, j))
                                    { rangeOverflow = true; }
                                    // Reached also after a failed ReadGlExtra; the flag set above
                                    // ends the loop at the check after the switch.
                                    break;
                                }

                            // --- float-аналоги / AO ---
                            case 7: case 8: case 9: case 10:   // все float вида
                            case 32769: case 32772:            // глубокие AO/AI как float
                                {
                                    // Record is a 4-byte float plus 1 quality byte, 9 more for the
                                    // deep codes at version 5.
                                    int minData = (version >= 5 && HasExtTsAndEvent(s.TypeRange)) ? 9 : 0;
                                    if (!NeedInRange(bufDataRet, offs, 5 + minData, rangeEnd, $"диапазон {r}, сигнал {j} (FLOAT/AO)")) { rangeOverflow = true; break; }

                                    float fv;
                                    try { fv = ModbusConvert.ToSingle(bufDataRet, offs, SwapFormat.BigEndian); }
                                    catch (Exception ex)
                                    {
                                        logger.Error($"[Подф.111][Диапазон {r}][Сигнал {j}] Ошибка чтения float: {ex.Message}");
                                        // This break inside the catch leaves the switch with offs
                                        // still on the float.
                                        rangeOverflow = true; break;
                                    }
                                    offs += 4;
                                    byte q = bufDataRet[offs++];
                                    AssignDouble(s, j, fv, q);

                                    if (!ReadGlExtra(bufDataRet, ref offs, s, j, rangeEnd, version, r, j))
                                    { rangeOverflow = true; }
                                    break;
                                }

                            // --- ТС/ТУ (битовые) v1/v2/v3+ ---
                            case 17: case 19:
                                {
                                    // Versions 1 and 2 use the packed nibble byte; version 2 adds
                                    // a 17-byte timestamp block.
                                    if (version <= 2)
                                    {
                                        if (!NeedInRange(bufDataRet, offs, 1, rangeEnd, $"диапазон {r}, сигнал {j} (ТС/ТУ v1/v2)")) { rangeOverflow = true; break; }
                                        byte csc = bufDataRet[offs++];
                                        byte val = (byte)((csc >> 4) & 0x0F);
                                        byte scv = (byte)(csc & 0x0F);
                                        AssignDouble(s, j, val, scv);

                                        if (version == 2)
                                        {
                                            // v2: ещё 17 байт меток времени
                                            if (!NeedInRange(bufDataRet, offs, 17, rangeEnd, $"диапазон {r}, сигнал {j} (ТС/ТУ v2, метки времени)")) { rangeOverflow = true; break; }
                                            if (!ReadTimestamps(bufDataRet, ref offs, s, j)) { rangeOverflow = true; break; }
                                        }
                                    }
                                    else
                                    {
                                        // Example: code 19 at version 4 gives minData 18, so 20
                                        // bytes are required: value, quality, 17 timestamp bytes
                                        // and the source byte.
                                        int minData = 17 + ((version >= 4 && s.TypeRange == 19) ? 1 : 0); // +1 для ТУ
                                        if (!NeedInRange(bufDataRet, offs, 2 + minData, rangeEnd, $"диапазон {r}, сигнал {j} (ТС/ТУ v3+)")) { rangeOverflow = true; break; }

                                        byte val = bufDataRet[offs++];
                                        byte sc = bufDataRet[offs++];
                                        AssignDouble(s, j, val, sc);

                                        if (!ReadTimestamps(bufDataRet, ref offs, s, j)) { rangeOverflow = true; break; }

                                        if (!ReadProcSource(bufDataRet, ref offs, s, j, rangeEnd, version, r, j))
                                        { rangeOverflow = true; }
                                    }
                                    break;
                                }

                            // --- ТС2/ТУ2 (UInt16) ---
                            case 20: case 21:
                                {
                                    // Version 1 record is a big-endian UInt16 value plus a quality
                                    // byte, 3 bytes in all.
                                    if (version == 1)
                                    {
                                        if (!NeedInRange(bufDataRet, offs, 3, rangeEnd, $"диапазон {r}, сигнал {j} (ТС2/ТУ2 v1)")) { rangeOverflow = true; break; }
                                        ushort vv;
                                        try { vv = ModbusConvert.ToUInt16(bufDataRet, offs, SwapFormat.BigEndian); }
                                        catch (Exception ex)
                                        {
                                            logger.Error($"[Подф.111][Диапазон {r}][Сигнал {j}] Ошибка чтения UInt16: {ex.Message}");
                                            rangeOverflow = true; break;
                                        }
                                        offs += 2;
                                        byte ss = bufDataRet[offs++]; // quality
                                        AssignDouble(s, j, vv, ss);
                                    }
                                    else
                                    {
                                        // Example: code 21 at version 4 requires 3 + 18 = 21
                                        // bytes; code 20 at any version 2 or later requires 20.
                                        int minData = 17 + ((version >= 4 && s.TypeRange == 21) ? 1 : 0);
                                        if (!NeedInRange(bufDataRet, offs, 3 + minData, rangeEnd, $"диапазон {r}, сигнал {j} (ТС2/ТУ2 v2+)")) { rangeOverflow = true; break; }

                                        ushort vv;
                                        try { vv = ModbusConvert.ToUInt16(bufDataRet, offs, SwapFormat.BigEndian); }
                                        catch (Exception ex)
                                        {
                                            logger.Error($"[Подф.111][Диапазон {r}][Сигнал {j}] Ошибка чтения UInt16: {ex.Message}");
                                            rangeOverflow = true; break;
                                        }
                                        offs += 2;
                                        byte ss = bufDataRet[offs++];
                                        AssignDouble(s, j, vv, ss);

                                        if (!ReadTimestamps(bufDataRet, ref offs, s, j)) { rangeOverflow = true; break; }

                                        if (!ReadProcSource(bufDataRet, ref offs, s, j, rangeEnd, version, r, j))
                                        { rangeOverflow = true; }
                                    }
                                    break;
                                }

                            // --- ТУ numeric ---
                            case 22: case 23: case 24:
                                {
                                    // Example: at version 4 minData is 19, so 23 bytes are
                                    // required.
                                    int minData = 18 + (version >= 4 ? 1 : 0);
                                    // минимально: 4 (значение) + 1 (quality) + 17 (метки времени) + (controlSrc если v>=4)
                                    if (!NeedInRange(bufDataRet, offs, 4 + minData, rangeEnd, $"диапазон {r}, сигнал {j} (ТУ numeric)"))
                                    { rangeOverflow = true; break; }

                                    try
                                    {
                                        // The 4-byte field is read as a float for code 24, as
                                        // UInt32 for 23 and by TypeData for 22.
                                        switch (s.TypeRange)
                                        {
                                            case 24: { float v = ModbusConvert.ToSingle(bufDataRet, offs, SwapFormat.BigEndian); s.SignalValueAndTypeList[j].Value = v; break; }
                                            case 23: { uint v = ModbusConvert.ToUInt32(bufDataRet, offs, SwapFormat.BigEndian); s.SignalValueAndTypeList[j].Value = v; break; }
                                            default:
                                                // TypeData 1 takes only the last two bytes of the
                                                // big-endian field; example FF FF FF FE gives -2.
                                                if (s.SignalValueAndTypeList[j].TypeData == 1) { short v = ModbusConvert.ToInt16(bufDataRet, offs + 2, SwapFormat.BigEndian); s.SignalValueAndTypeList[j].Value = v; }
                                                else { int v = ModbusConvert.ToInt32(bufDataRet, offs, SwapFormat.BigEndian); s.SignalValueAndTypeList[j].Value = v; }
                                                break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        logger.Error($"[Подф.111][Диапазон {r}][Сигнал {j}] Ошибка чтения ТУ numeric: {ex.Message}");
                                        rangeOverflow = true; break;
                                    }

                                    // Advances the full 4 bytes whichever width was read above.
                                    offs += 4;
                                    byte q = bufDataRet[offs++];
                                    // Quality is set alone because Value was already written in
                                    // the inner switch.
                                    s.SignalValueAndTypeList[j].QualitySignal = q;

                                    if (!ReadTimestamps(bufDataRet, ref offs, s, j)) { rangeOverflow = true; break; }

                                    if (!ReadProcSource(bufDataRet, ref offs, s, j, rangeEnd, version, r, j))
                                    { rangeOverflow = true; }
                                    break;
                                }

                            // --- FLTC int ---
                            case 32771:
                                {
                                    // Always 9 at version 5, since 32771 is in the
                                    // HasExtTsAndEvent set, so ReadGlExtra will read them.
                                    int minData = (version >= 5) ? 9 : 0;
                                    if (!NeedInRange(bufDataRet, offs, 5 + minData, rangeEnd, $"диапазон {r}, сигнал {j} (FLTC int)")) { rangeOverflow = true; break; }

                                    int iv;
                                    try { iv = ModbusConvert.ToInt32(bufDataRet, offs, SwapFormat.BigEndian); }
                                    catch (Exception ex)
                                    {
                                        logger.Error($"[Подф.111][Диапазон {r}][Сигнал {j}] Ошибка чтения Int32: {ex.Message}");
                                        rangeOverflow = true; break;
                                    }
                                    offs += 4;
                                    byte q = bufDataRet[offs++];
                                    // The Int32 is widened to double through AssignDouble.
                                    AssignDouble(s, j, iv, q);

                                    if (!ReadGlExtra(bufDataRet, ref offs, s, j, rangeEnd, version, r, j))
                                    { rangeOverflow = true; }
                                    break;
                                }

                            // --- ТИ (UL) ---
                            case 18:
                                {
                                    // Width comes from each entry's own TypeData, so entries in
                                    // one range can differ in size.
                                    int minNum = GetTypeSizeSafe(s.SignalValueAndTypeList[j].TypeData);
                                    if (minNum <= 0)
                                    {
                                        logger.Error($"[Подф.111][Диапазон {r}][Сигнал {j}] Неизвестный тип данных {s.SignalValueAndTypeList[j].TypeData}");
                                        rangeOverflow = true; break;
                                    }

                                    // Version 2 and later add 17 timestamp bytes; example TypeData
                                    // 6 requires 4 + 1 + 17 = 22 bytes.
                                    if (version >= 2)
                                    {
                                        if (!NeedInRange(bufDataRet, offs, minNum + 1 + 17, rangeEnd, $"диапазон {r}, сигнал {j} (ТИ v2/v3)")) { rangeOverflow = true; break; }

                                        if (!ReadNumeric(bufDataRet, ref offs, s, j)) { rangeOverflow = true; break; }
                                        byte qq = bufDataRet[offs++];
                                        s.SignalValueAndTypeList[j].QualitySignal = qq;
                                        if (!ReadTimestamps(bufDataRet, ref offs, s, j)) { rangeOverflow = true; break; }
                                    }
                                    else
                                    {
                                        // Version 1 record is just the numeric value and a quality
                                        // byte.
                                        if (!NeedInRange(bufDataRet, offs, minNum + 1, rangeEnd, $"диапазон {r}, сигнал {j} (ТИ v1)")) { rangeOverflow = true; break; }

                                        if (!ReadNumeric(bufDataRet, ref offs, s, j)) { rangeOverflow = true; break; }
                                        byte qv = bufDataRet[offs++];
                                        s.SignalValueAndTypeList[j].QualitySignal = qv;
                                    }
                                    break;
                                }

                            // Any TypeRange not listed above is read as a TypeData-sized number
                            // plus quality, with no timestamps.
                            default:
                                {
                                    // fallback на numeric/quality
                                    int minNum = GetTypeSizeSafe(s.SignalValueAndTypeList[j].TypeData);
                                    if (minNum <= 0)
                                    {
                                        logger.Error($"[Подф.111][Диапазон {r}][Сигнал {j}] Неизвестный диапазон {s.TypeRange}, тип данных {s.SignalValueAndTypeList[j].TypeData}");
                                        rangeOverflow = true; break;
                                    }

                                    if (!NeedInRange(bufDataRet, offs, minNum + 1, rangeEnd, $"диапазон {r}, сигнал {j} (неизвестный тип)")) { rangeOverflow = true; break; }

                                    if (!ReadNumeric(bufDataRet, ref offs, s, j)) { rangeOverflow = true; break; }
                                    byte qz = bufDataRet[offs++];
                                    s.SignalValueAndTypeList[j].QualitySignal = qz;
                                    break;
                                }
                        }

                        // Stops decoding this range after the first failed record; later ranges
                        // still get a chance.
                        if (rangeOverflow) break;
                    }

                    // Строгое выравнивание смещения на конец диапазона
                    offs = Math.Min(rangeEnd, bufDataRet.Length); // если data short — избегаем дальнейшего выхода за буфер
                }
            }
            catch (Exception ex)
            {
                // Errors not caught by the helpers are logged, and entries already decoded keep
                // their new values.
                logger.Error("[Подф.111] Необработанная ошибка: " + ex.Message);
            }

            // This is the exchange code, so a reply that decoded badly still comes back as
            // NO_ERROR.
            return err;
        }
    }
}
