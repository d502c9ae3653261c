/*
 * Names the device's fourteen discrete outputs; each value is the zero-based output index, so DO_1
 * is 0x00 and DO_14 is 0x0D.
 */
using ELRITOR.Control;
using ELRITOR.Model;

namespace ELRITOR.Infrastructure.MemoryMaps
{
    /// Дискретные выходы
    public enum DiscreteOutput
    {
        DO_1  = 0x00,
        DO_2  = 0x01,
        DO_3  = 0x02,
        DO_4  = 0x03,
        DO_5  = 0x04,
        DO_6  = 0x05,
        DO_7  = 0x06,
        DO_8  = 0x07,
        DO_9  = 0x08,
        DO_10 = 0x09,
        DO_11 = 0x0A,
        DO_12 = 0x0B,
        DO_13 = 0x0C,
        DO_14 = 0x0D
    }


}
