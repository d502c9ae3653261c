using Tumbleweed.Controls;

namespace ELRITOR.Model.ElritorDIN_Models
{
    public partial class DeviceModel
    {
        /// <summary>
        /// The flexible-logic editor of this device, made by the flexible-logic page.
        /// </summary>
        public ProjectEditorPage ProjectEditorPage { get; set; } = null;
    }
}
