/*
 * One TI signal of a TIElement: the same signal as TeleElement101 (identifier, name, Number as its
 * register address, set by TIElement.UpdateAddresses).
 */
namespace Configuration.Sections
{
    public class TeleElementI : TeleElement101
    {
        public TeleElementI(uint address, string name) : base(address, name)
        {
        }

        public TeleElementI()
        {
        }
    }
}
