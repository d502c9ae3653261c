namespace ELRITOR.Model.CidParse
{
    /// <summary>
    /// Разбор CID файла в состояние сервера МЭК 61850
    /// </summary>
    public static class SCLParser
    {
        /// <summary>
        /// Читает SCL из содержимого CID файла; при ошибке разбора бросает исключение
        /// </summary>
        public static Iec61850State CreateTree(byte[] fileData)
        {
            return new Iec61850State() { SCL = SCL.Deserialize(fileData) };
        }
    }

    /// <summary>
    /// Состояние сервера МЭК 61850, прочитанное из CID файла
    /// </summary>
    public class Iec61850State
    {
        public SCL SCL { get; set; }
    }

    /// <summary>
    /// Общие настройки сервера МЭК 61850 на странице настроек
    /// </summary>
    public class CommonSetupServer61850
    {
    }
}
