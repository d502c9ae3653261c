/*
 * Declares a bindable Modbus settings model whose only member is an empty constructor.
 */
using Configuration;
using Configuration.Sections;
using Helpers;

namespace ELRITOR.Model.HibiscusModels
{
    public class SettingsModbusModel : Notifier
    {
        public SettingsModbusModel()
        {

        }
    }
}
