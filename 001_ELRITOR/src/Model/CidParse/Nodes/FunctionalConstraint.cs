/*
 * Each constraint is the two letters after IEC61850_FC_, numbered 0 to 18 in order without gaps,
 * e.g. MX is 1 and GO is 18.
 */
namespace ELRITOR.Model.CidParse.Nodes
{
    /// <summary>
    /// Функциональные связи в нумерации файла конфигурации сервера
    /// </summary>
    public enum FunctionalConstraint
    {
        IEC61850_FC_ST = 0,
        IEC61850_FC_MX = 1,
        IEC61850_FC_SP = 2,
        IEC61850_FC_SV = 3,
        IEC61850_FC_CF = 4,
        IEC61850_FC_DC = 5,
        IEC61850_FC_SG = 6,
        IEC61850_FC_SE = 7,
        IEC61850_FC_SR = 8,
        IEC61850_FC_OR = 9,
        IEC61850_FC_BL = 10,
        IEC61850_FC_EX = 11,
        IEC61850_FC_CO = 12,
        IEC61850_FC_US = 13,
        IEC61850_FC_MS = 14,
        IEC61850_FC_RP = 15,
        IEC61850_FC_BR = 16,
        IEC61850_FC_LG = 17,
        IEC61850_FC_GO = 18
    }
}
