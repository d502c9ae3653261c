using System;

namespace ELRITOR.Infrastructure.Func0x41.UserTypes
{
    /// <summary>
    /// Plain values with no change notification; an unset field stays zero.
    /// </summary>
    public class GOOSEParameters : IParam
    {
        public Byte MACByte5 { get; set; }
        public Byte MACByte6 { get; set; }
        public UInt16 AppID { get; set; }
        public UInt16 VLANID { get; set; }
        public Byte VLANPriority { get; set; }
    }
}
