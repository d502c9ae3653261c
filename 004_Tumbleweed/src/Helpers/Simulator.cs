/*
 * Settings of an offline run of the scheme: the file the oscillogram is written to.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Tumbleweed.Helpers
{
    internal sealed class Simulator : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        private string oscillogramFilename = string.Empty;
        public string OscillogramFilename
        {
            get => oscillogramFilename;
            set
            {
                // PropertyChanged is raised only on a real change, and CallerMemberName supplies
                // "OscillogramFilename" as its name. Assigning the same file name again raises
                // nothing.
                if (oscillogramFilename != value)
                {
                    oscillogramFilename = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private void NotifyPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
