/*
 * Base for probes that link a diagram connection to a channel of a measuring instrument chosen by
 * the subclass. Attach records the connection, takes a channel and positions the probe, and Detach
 * releases the channel. ToXElement stores the connection id, channel index and position.
 * FromXElement rebuilds the link from them: it looks the connection up in the diagram and then in
 * the paste list, and re-attaches to the saved channel.
 */
using System.Xml.Linq;
using System;
using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Представление щупа осциллографа или фиксатора
    /// </summary>
    internal abstract class DiagramProbeViewModel : DiagramEntityViewModel
    {
        private const string PositionAttributeName = "Position";

        private const string ConnectionIdAttributeName = "ConnectionID";

        private const string ChannelIndexAttributeName = "ChannelIndex";

        /// <summary>
        /// Public and settable from outside; the Attach methods and FromXElement also assign it.
        /// </summary>
        public DiagramConnectionViewModel Connection;

        protected abstract MeasuringInstrument Instrument { get; }

        public abstract void UpdatePosition();

        public double Position { get; private set; }

        /// <summary>
        /// Follows the source connector of the measured connection, so it is Unknown while no
        /// connection is set.
        /// </summary>
        public FunctionalElement.DataType DataType
        {
            get
            {
                if (Connection != null)
                {
                    return Connection.SourceConnector.DataType;
                }

                return FunctionalElement.DataType.Unknown;
            }
        }

        public DiagramProbeViewModel(DiagramViewModel parentDiagram)
            : base(parentDiagram)
        {
        }

        protected override EntityAttributesViewModel CreateAttributes() => new ProbeAttributesViewModel(this);

        protected override XElement ToXElement(XElement xelement)
        {
            Attributes.ToXElement(xelement);

            // With no connection Guid.Empty is stored, and a probe not attached to any channel
            // stores -1.
            Guid connectionId = Connection == null ? Guid.Empty : Connection.Id;
            MeasuringInstrument.Channel channel = Instrument.FindAttachedChannel(this);
            int channelIndex = channel == null ? -1 : channel.Index;

            // добавляем Id соединения и индекс канала щупа осциллографа, чтобы иметь возможность
            // восстанавливать из диаграммы измерительные приборы
            xelement.SetAttributeValue(ConnectionIdAttributeName, connectionId.ToString());
            xelement.SetAttributeValue(ChannelIndexAttributeName, channelIndex.ToString());
            xelement.SetAttributeValue(PositionAttributeName, XmlNumber.Format(Position));

            return base.ToXElement(xelement);
        }

        public override void FromXElement(XElement xelement)
        {
            base.FromXElement(xelement);
            
            XAttribute xattribute = xelement.Attribute(ConnectionIdAttributeName);
            if (xattribute != null)
            {
                // new Guid throws FormatException if the attribute is not a valid Guid string. A
                // connection not found among diagram items is looked up among the items being
                // pasted.
                Connection = Diagram.GetItem(new Guid(xattribute.Value)) as DiagramConnectionViewModel;
                if (Connection == null)
                {
                    Connection = Diagram.GetItemFromPasteList(new Guid(xattribute.Value))
                                                    as DiagramConnectionViewModel;
                }
            }

            xattribute = xelement.Attribute(ChannelIndexAttributeName);
            if (xattribute != null)
            {
                int channelIndex;
                // Any integer, including a stored -1, is passed to Instrument.Attach; text that is
                // not an integer skips attaching.
                if (int.TryParse(xattribute.Value, out channelIndex))
                {
                    Instrument.Attach(this, channelIndex);
                }
            }

            xattribute = xelement.Attribute(PositionAttributeName);
            if (xattribute != null)
            {
                double position;
                // The device culture may be null here. An unparsable value leaves Position
                // unchanged, and with a private setter this load is the only place Position
                // changes.
                if (XmlNumber.TryParse(xattribute.Value, Diagram?.Device?.Culture, out position))
                {
                    Position = position;
                }
            }
        }

        public void Attach(DiagramConnectionViewModel connection, int channelIndex)
        {
            // Connection is set first because UpdatePosition reads it.
            Connection = connection;
            Instrument.Attach(this, channelIndex);
            UpdatePosition();
        }

        public void Attach(DiagramConnectionViewModel connection)
        {
            Connection = connection;
            // The instrument picks the channel, and the probe is named from its index: channel 2
            // gives "Щуп 2".
            MeasuringInstrument.Channel channel = Instrument.Attach(this);
            ((ProbeAttributesViewModel)Attributes).Name = string.Format("Щуп {0}", channel.Index);
            UpdatePosition();
        }

        public void Detach()
        {
            // Only the channel is released; Connection is left as it was.
            Instrument.Detach(this);
        }
    }
}
