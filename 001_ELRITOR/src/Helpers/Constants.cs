/*
 * Holds numeric limits for setpoints and settings, maps numeric type codes to names or compact
 * codes, and checks text typed into a TextBox against a range. CheckForRangeInt and
 * CheckForRangeDouble call CheckForRange with a parser. CheckForRange parses the box text and
 * hands the number to IsInRange, which clamps it and shows an error dialog whenever it clamps. The
 * limits are mutable static members shared by the whole program, so a change to one affects every
 * later check that reads it.
 */
using ELRITOR.Dialogs;
using System;
using System.Windows.Controls;

namespace ELRITOR.Helpers;

public static class Constants
{

    /// <summary>
    /// Has the same shape as int.TryParse and float.TryParse, so those method groups can be passed
    /// straight to CheckForRange.
    /// </summary>
    public delegate bool TryParseDelegate<T>(string input, out T output);




    /// <summary>
    /// The integer fields in this block repeat the full MinValue and MaxValue ranges of their
    /// types.
    /// </summary>
    public static byte byteValueMin = 0;
    public static byte byteValueMax = 255;

    public static sbyte sbyteValueMin = -128;
    public static sbyte sbyteValueMax = 127;

    public static ushort UInt16ValueMin = 0;
    public static ushort UInt16ValueMax = 65535;

    public static uint UInt32ValueMin = 0;
    public static uint UInt32ValueMax = 4294967295;

    /// <summary>
    /// Equals 2^24 − 1, the largest value an unsigned 24-bit number can hold.
    /// </summary>
    public static uint AddressIOAMax = 16777215;

    public static ulong UInt64ValueMin = 0;
    public static ulong UInt64ValueMax = 18446744073709551615;

    public static short Int16ValueMin = -32768;
    public static short Int16ValueMax = 32767;

    public static int Int32ValueMin = -2147483648;
    public static int Int32ValueMax = 2147483647;

    public static long Int64ValueMin = -9223372036854775808;
    public static long Int64ValueMax = 9223372036854775807;

    public static float floatValueMin = -3.402823466E+38F;
    public static float floatValueMax = 3.402823466E+38F;

    public static double doubleValueMin = -1.7976931348623157E+308;
    public static double doubleValueMax = 1.7976931348623157E+308;

    /// <summary>
    /// From here on the limits are auto-properties with setters, so other code can change a range
    /// at run time. Each pair is an inclusive lower and upper bound for IsInRange.
    /// </summary>
    public static ushort KW_Min { get; set; } = 1;
    public static ushort KW_Max { get; set; } = 32767;

    public static byte T0123_Min { get; set; } = 1;
    public static byte T0123_Max { get; set; } = 255;

    public static float TrespMin { get; set; } = 0;
    public static float TrespMax { get; set; } = 10;
    public static float TreturnMin { get; set; } = 0;
    public static float TreturnMax { get; set; } = 10;
    public static ushort TrespMSMin { get; set; } = 0;
    public static ushort TrespMSMax { get; set; } = 10000;
    public static ushort TreturnMSMin { get; set; } = 0;
    public static ushort TreturnMSMax { get; set; } = 10000;

    public static float TFilterMin { get; set; } = 0;
    public static float TFilterMax { get; set; } = 10;
    public static uint TFilterMSMin { get; set; } = 0;
    public static uint TFilterMSMax { get; set; } = 10000;

    public static byte ModbusAddressMin { get; set; } = 1;
    public static byte ModbusAddressMax { get; set; } = 247;

    public static int AwaitTimeSyncMin { get; set; } = 10;
    public static int AwaitTimeSyncMax { get; set; } = 600;

    public static int ImpulseMin { get; set; } = 1;
    public static int ImpulseMax { get; set; } = 600000;

    public static int ShiftMin { get; set; } = -600000;
    public static int ShiftMax { get; set; } = 600000;

    public static int SyncTimeSNTPMin { get; set; } = 60;
    public static int SyncTimeSNTPMax { get; set; } = 86400;

    public static ushort TimeoutMin { get; set; } = 0;
    public static ushort TimeoutMax { get; set; } = 500;

    public static ushort ResponseTimeoutMin { get; set; } = 0;
    public static ushort ResponseTimeoutMax { get; set; } = 30000;

    public static ushort ConfirmationTimeoutMin { get; set; } = 50;
    public static ushort ConfirmationTimeoutMax { get; set; } = 2000;

    public static ushort TimeoutRetryTransferMin { get; set; } = 250;
    public static ushort TimeoutRetryTransferMax { get; set; } = 10000;

    public static ushort RetransmissionTimeoutMin { get; set; } = 50;
    public static ushort RetransmissionTimeoutMax { get; set; } = 2000;

    public static ushort SessionBreakTimeoutMin { get; set; } = 50;
    public static ushort SessionBreakTimeoutMax { get; set; } = 60000;

    public static ushort ExpectedSyncTimeMin { get; set; } = 0;
    public static ushort ExpectedSyncTimeMax { get; set; } = 3600;

    public static byte IOAGeneralAddressMin { get; set; } = 1;
    public static byte IOAGeneralAddressMax { get; set; } = 254;

    public static ushort CyclicAndBackPeriodMin { get; set; } = 0;
    public static ushort CyclicAndBackPeriodMax { get; set; } = 3600;

    public static int AddressMin { get; set; } = 1;
    public static int AddressMax { get; set; } = 65535;

    public static int PortMin { get; set; } = 0;
    public static int PortMax { get; set; } = 65535;

    public static int PingPeriodMin { get; set; } = 1;
    public static int PingPeriodMax { get; set; } = 255;

    public static int PingTimeoutMin { get; set; } = 5;
    public static int PingTimeoutMax { get; set; } = 36;

    public static int PingRetryCountMin { get; set; } = 5;
    public static int PingRetryCountMax { get; set; } = 10;

    public static byte CountWrongPassMin { get; set; } = 5;
    public static byte CountWrongPassMax { get; set; } = 20;

    public static uint TimeOutWrongPassMin { get; set; } = 60;
    public static uint TimeOutWrongPassMax { get; set; } = 1800;

    public static byte TimeoutSessionMin { get; set; } = 5;
    public static byte TimeoutSessionMax { get; set; } = 60;

    public static int WaitTimeSyncMin { get; set; } = 10;
    public static int WaitTimeSyncMax { get; set; } = 600;

    /// <summary>
    /// The _double properties convert on every read, so they follow any later change to the
    /// matching int field.
    /// </summary>
    public static int MaxTS_SignalsCount = 10000;
    public static double MaxTS_SignalsCount_double => (double)MaxTS_SignalsCount;
    public static int MaxTI_SignalsCount = 10000;
    public static double MaxTI_SignalsCount_double => (double)MaxTI_SignalsCount;
    public static int MaxTU_SignalsCount = 10000;
    public static double MaxTU_SignalsCount_double => (double)MaxTU_SignalsCount;
    public static int MaxDevicesCount = 600;
    public static double MaxDevicesCount_double => (double)MaxDevicesCount;




    /// <summary>
    /// Several codes share one name; for example 9, 13, 34 and 36 all give "float". Any code not
    /// listed, including 0 and negative values, gives an empty string.
    /// </summary>
    public static string GetType(int type)
    {
        switch (type)
        {
            case 1:
            case 30:
            case 45: return "bool";
            case 3:
            case 31:
            case 46: return "2bool";
            case 11:
            case 35: return "Int16";
            case 9:
            case 13:
            case 36:
            case 34: return "float";
            case 7:
            case 33: return "UInt32";
            case 15:
            case 37: return "Int32";

            default: return "";
        }
    }



    /// <summary>
    /// Pairs of codes share a result; for example 13 and 36 both give 4. Codes that GetType knows
    /// but this switch does not (9, 11, 34, 35, 45 and 46) fall to the default and give 0, as do
    /// all unknown codes.
    /// </summary>
    public static byte GetTypeFromASDU(byte type)
    {
        switch (type)
        {
            case 1:
            case 30: return 1;
            case 3:
            case 31: return 2;
            case 7:
            case 33: return 3;
            case 13:
            case 36: return 4;
            case 15:
            case 37: return 6;
            default: return 0;
        }
    }

    /// <summary>
    /// A value equal to a bound is kept. Example with bounds 1 and 247: 0 returns 1 and 300 returns
    /// 247, each after an error dialog, while 100 returns 100 with no dialog.
    /// </summary>
    public static T IsInRange<T>(T value, T lowerBound, T upperBound) where T : IComparable<T>
    {
        if (value.CompareTo(lowerBound) < 0)
        {
            ShowErrorMessage(lowerBound, upperBound);
            return lowerBound;
        }
        else if (value.CompareTo(upperBound) > 0)
        {
            ShowErrorMessage(lowerBound, upperBound);
            return upperBound;
        }
        else return value;
    }

    private static void ShowErrorMessage<T>(T lowerBound, T upperBound) => ErrorModalDialog.ShowErrorMessage($"Введённое значение уставки находится вне допустимого диапазона\nот {lowerBound} до {upperBound}" +
            $"\nЕй присвоено ближайшее разрешённое значение.");

    /// <summary>
    /// sender must be a TextBox, since it is cast directly. Text the parser rejects leaves the box
    /// unchanged and returns true, so only a parsed out-of-range number returns false. Example with
    /// bounds 1 and 247: "300" becomes "247" and returns false, while "abc" and "5" both return
    /// true.
    /// </summary>
    public static bool CheckForRange<T>(object sender, T lowerBound, T upperBound, TryParseDelegate<T> tryParse) where T : IComparable<T>
    {
        bool result = true;
        if (tryParse(((TextBox)sender).Text, out T value))
        {
            var EvalutedValue = IsInRange(value, lowerBound, upperBound);
            // IsInRange returns a different value only when it clamped, so inequality here means
            // the input was out of range.
            if (!EvalutedValue.Equals(value))
            {
                result = false;
                ((TextBox)sender).Text = EvalutedValue.ToString();
            }

        }

        return result;
    }

    public static bool CheckForRangeInt(object sender, int lowerBound, int upperBound)
    {
        // int.TryParse allows a sign and surrounding white space; a number beyond the int range
        // fails to parse and is treated like rejected text.
        return CheckForRange(sender, lowerBound, upperBound, int.TryParse);
    }

    public static bool CheckForRangeDouble(object sender, float lowerBound, float upperBound)
    {
        // Parses and compares as float with the current culture's number format, so the decimal
        // separator that is accepted depends on system settings.
        return CheckForRange(sender, lowerBound, upperBound, float.TryParse);
    }
}
