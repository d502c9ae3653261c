using ELRITOR.Model.HibiscusModels;

namespace ELRITOR.ModelView.ElritorViewModels;

/// <summary>
/// Exposes the FTP section of the shared device model singleton.
/// </summary>
public class SettignsFTPViewModel
{

    public DeviceModel model => DeviceModel.GetInstans();

    public Configuration.Sections.FtpServer FtpServer => model.FtpServer;

}
