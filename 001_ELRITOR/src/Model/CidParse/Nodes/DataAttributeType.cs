/*
 * Codes run from 0 to 32 without gaps, and every name after TRGOPS is an alias that reuses one of
 * them, so parsing either spelling gives the same number.
 */
namespace ELRITOR.Model.CidParse.Nodes
{
    /// <summary>
    /// Коды типов атрибутов в файле конфигурации сервера. После основных имён - написания bType
    /// из SCL с теми же кодами.
    /// </summary>
    public enum DataAttributeType
    {
        BOOLEAN = 0,
        INT8 = 1,
        INT16 = 2,
        INT32 = 3,
        INT64 = 4,
        INT128 = 5,
        INT8U = 6,
        INT16U = 7,
        INT24U = 8,
        INT32U = 9,
        FLOAT32 = 10,
        FLOAT64 = 11,
        ENUMERATED = 12,
        OCTET_STRING_64 = 13,
        OCTET_STRING_6 = 14,
        OCTET_STRING_8 = 15,
        VISIBLE_STRING_32 = 16,
        VISIBLE_STRING_64 = 17,
        VISIBLE_STRING_65 = 18,
        VISIBLE_STRING_129 = 19,
        VISIBLE_STRING_255 = 20,
        UNICODE_STRING_255 = 21,
        TIMESTAMP = 22,
        QUALITY = 23,
        CHECK = 24,
        CODEDENUM = 25,
        GENERIC_BITSTRING = 26,
        CONSTRUCTED = 27,
        ENTRY_TIME = 28,
        PHYCOMADDR = 29,
        CURRENCY = 30,
        OPTFLDS = 31,
        TRGOPS = 32,

        /// <summary>
        /// Enum.Parse accepts the alias as well, e.g. "Enum" gives 12 like ENUMERATED; turning 12
        /// back into text may give either name.
        /// </summary>
        Enum = ENUMERATED,
        Octet64 = OCTET_STRING_64,
        VisString32 = VISIBLE_STRING_32,
        VisString64 = VISIBLE_STRING_64,
        VisString65 = VISIBLE_STRING_65,
        VisString129 = VISIBLE_STRING_129,
        /// <summary>
        /// ObjRef and VisString129 both equal 19, the value of VISIBLE_STRING_129.
        /// </summary>
        ObjRef = VISIBLE_STRING_129,
        VisString255 = VISIBLE_STRING_255,
        Unicode255 = UNICODE_STRING_255,
        Tcmd = CODEDENUM,
        Struct = CONSTRUCTED,
        EntryTime = ENTRY_TIME,
        PhyComAddr = PHYCOMADDR,
        OptFlds = OPTFLDS,
        TrgOps = TRGOPS
    }
}
