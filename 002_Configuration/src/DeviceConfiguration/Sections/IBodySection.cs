/*
 * The body of a section: BaseSection creates one from the section name, hands it the (unpacked)
 * body bytes and asks it for its bytes and version when writing.
 */
namespace DeviceConfiguration.Sections
{
    public interface IBodySection
    {
        uint GetVersion();

        CfgResultCode FromByteArray(uint version, byte[] bytes, int offset, int size);

        byte[] ToByteArray(uint version);
    }
}
