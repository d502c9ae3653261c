/*
 * One record of a device's card data (TS, TI, TU or TS2 element): it writes itself and makes a
 * copy of itself for CardDataDevice.CloneCardData.
 */
namespace Configuration.Sections
{
    public interface ICardDataElement
    {
        byte[] ToByteArray(uint version = 1);

        ICardDataElement CopyElement();
    }
}
