using ELRITOR.Model;
using ELRITOR.Model.HibiscusModels;

namespace ELRITOR.ModelView.ElritorViewModels;

/// <summary>
/// Exposes the FTP section of the shared device model singleton; a parsed configuration brings a
/// new section, so the binding is told to read it again.
/// </summary>
public class SettignsFTPViewModel : Notifier
{
    public SettignsFTPViewModel()
    {
        model.ParseConfigComplete += () => NotifyPropertyChanged(nameof(FtpServer));
    }

    public DeviceModel model => DeviceModel.GetInstans();

    public Configuration.Sections.FtpServer FtpServer => model.FtpServer;

}
