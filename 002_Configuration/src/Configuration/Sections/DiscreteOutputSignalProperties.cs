/*
 * Discrete output signal that adds an on/off State and raises a change notification each time it
 * is assigned.
 */
namespace Configuration.Sections
{
    public class DiscreteOutputSignalProperties : OutputSignalProperties
    {
        private bool state;
        public bool State
        {
            get => state;
            set
            {
                state = value;
                NotifyPropertyChanged(nameof(State));
            }
        }
    }
}
