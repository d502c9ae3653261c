/*
 * The device's setpoints that switch elements can stand for, by ID. Nothing in the program fills
 * Setpoints yet, so a switch keeps its own name.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace Tumbleweed.ViewModels
{
    internal static class SetpointCollectionViewModel
    {
        public static ObservableCollection<SetpointViewModel> Setpoints { get; } = new ObservableCollection<SetpointViewModel>();

        public static SetpointViewModel GetSetpointViewModelByID(uint id)
        {
            return Setpoints.FirstOrDefault(setpoint => setpoint.ID == id);
        }

        internal sealed class SetpointViewModel
        {
            public uint ID { get; set; }
            public string ShortName { get; set; }
            public string FullName { get; set; }
        }
    }
}
