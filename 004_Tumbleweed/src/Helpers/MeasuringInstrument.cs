/*
 * An instrument whose numbered channels take probes attached to connections on the sheets. A probe
 * takes the lowest free channel unless it asks for a given one.
 */
using System.Collections.Generic;
using System.Linq;
using Tumbleweed.ViewModels;

namespace Tumbleweed.Helpers
{
    internal abstract class MeasuringInstrument
    {
        public class Channel
        {
            public Channel(int index)
            {
                Index = index;
            }

            public int Index { get; }
            public DiagramProbeViewModel Probe { get; set; }
        }

        private readonly List<Channel> channels = new List<Channel>();

        /// <summary>
        /// Attaches a probe to the lowest free channel, numbered from 1.
        /// </summary>
        public Channel Attach(DiagramProbeViewModel probe)
        {
            int index = 1;
            while (channels.Any(c => c.Index == index))
                index++;
            return Attach(probe, index);
        }

        /// <summary>
        /// Attaches a probe to a given channel, taking it from the probe that held it.
        /// </summary>
        public Channel Attach(DiagramProbeViewModel probe, int index)
        {
            Detach(probe);
            channels.RemoveAll(c => c.Index == index);
            var channel = new Channel(index) { Probe = probe };
            channels.Add(channel);
            return channel;
        }

        public void Detach(DiagramProbeViewModel probe)
        {
            channels.RemoveAll(c => ReferenceEquals(c.Probe, probe));
        }

        public Channel FindAttachedChannel(DiagramProbeViewModel probe)
        {
            return channels.FirstOrDefault(c => ReferenceEquals(c.Probe, probe));
        }
    }

    /// <summary>
    /// Осциллограф: records the values at its probes.
    /// </summary>
    internal sealed class Oscillograph : MeasuringInstrument
    {
    }
}
