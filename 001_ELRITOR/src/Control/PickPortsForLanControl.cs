/*
 * Lets the user assign four physical ports, two SFP and two Ethernet, to the LAN points of a bound
 * EthernetInterface and, for paired group modes, give each port a role such as A or B. The working
 * layout lives in _ports, indexed by button position. It is read from each point's packed
 * PickedPorts bits, trimmed to the limits set by InterfaceCount and each LAN's GroupWorkMode,
 * written back, and painted onto the four buttons. Loading, a new Ethernet value and relevant
 * changes to the interface, its point collection or a point all run that same read, normalize,
 * write and repaint sequence. A left click moves a port to its next owner, then normalizes, writes
 * and repaints; a right click swaps roles inside one LAN, then writes and repaints. While writing,
 * _isInternalUpdate is raised so the control's own writes do not restart the sequence.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DeviceConfiguration.Sections;

namespace ELRITOR.Control
{
    public partial class PickPortsForLanControl : UserControl
    {
        /// <summary>
        /// GroupWorkMode byte values compared against each LAN's mode. IsPairMode treats 1, 2 and 3
        /// as paired, so 0 and any unlisted value fall into the single-state path, where every port
        /// gets Active_A.
        /// </summary>
        private const byte GroupModeIndependent = 0;
        private const byte GroupModeRSTP = 1;
        private const byte GroupModePRP = 2;
        private const byte GroupModeHSR = 3;

        /// <summary>
        /// Shared fill for ports of a non-paired LAN when InterfaceCount is 0. It is built from the
        /// same color string GetLanBrush uses for LAN 1, so such ports look like LAN 1 without a
        /// new brush being made on each repaint.
        /// </summary>
        private static readonly Brush IndependentBrush =
            new SolidColorBrush((Color)ColorConverter.ConvertFromString("#7FFF9B"));

        // Visual index:
        // 0 = SFP1
        // 1 = SFP2
        // 2 = ETH1
        // 3 = ETH2
        private static readonly int[] VisualToConfig = { 2, 3, 0, 1 };

        /// <summary>
        /// Bound EthernetInterface, null by default; when null, every port is cleared and no LAN
        /// can take a port. OnEthernetChanged moves the event subscriptions from the old value to
        /// the new one and rebuilds the layout.
        /// </summary>
        public static readonly DependencyProperty EthernetProperty =
            DependencyProperty.Register(
                nameof(Ethernet),
                typeof(EthernetInterface),
                typeof(PickPortsForLanControl),
                new FrameworkPropertyMetadata(
                    null,
                    OnEthernetChanged));

        /// <summary>
        /// Raised by ApplyToModel while it writes PickedPorts. The change notifications those
        /// writes trigger then return early instead of re-running the sync sequence against a
        /// half-written model.
        /// </summary>
        private bool _isInternalUpdate;

        /// <summary>
        /// Every point whose PropertyChanged this control is subscribed to. A Reset collection
        /// change carries no OldItems, so this list is the only way to find those points and
        /// unsubscribe them.
        /// </summary>
        private readonly List<EthernetPoint> _attachedPoints = new List<EthernetPoint>();

        /// <summary>
        /// Working layout indexed by visual port (0 SFP1, 1 SFP2, 2 ETH1, 3 ETH2). The four objects
        /// are mutated in place, never replaced, and a null LanNumber means the port is unused.
        /// </summary>
        private readonly PortAssignment[] _ports =
        {
            new PortAssignment(), // SFP1
            new PortAssignment(), // SFP2
            new PortAssignment(), // ETH1
            new PortAssignment()  // ETH2
        };

        public PickPortsForLanControl()
        {
            InitializeComponent();

            // Subscriptions follow the loaded lifetime. Unloaded drops them so the model's events
            // no longer hold references to this control, and Loaded restores them.
            Loaded += PickPortsForLanControl_Loaded;
            Unloaded += PickPortsForLanControl_Unloaded;
        }

        private void PickPortsForLanControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Detach comes before attach because this instance may already be attached by
            // OnEthernetChanged or an earlier Loaded. Adding the handlers again would run the
            // sequence twice per notification and put duplicate entries in _attachedPoints.
            DetachFromEthernet(Ethernet);
            AttachToEthernet(Ethernet);

            // Refresh order used throughout: read the bits into _ports, drop or repair assignments
            // the current limits reject, write the cleaned layout back so model and view agree,
            // then repaint.
            SyncFromModel();
            NormalizePortsByCurrentMode();
            ApplyToModel();
            UpdateView();
        }

        private void PickPortsForLanControl_Unloaded(object sender, RoutedEventArgs e)
        {
            DetachFromEthernet(Ethernet);
        }

        public EthernetInterface Ethernet
        {
            get => (EthernetInterface)GetValue(EthernetProperty);
            set => SetValue(EthernetProperty, value);
        }

        private static void OnEthernetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is PickPortsForLanControl control))
            {
                return;
            }

            // The old value is detached first so a replaced interface stops driving this control.
            // Either value may be null, which both helpers ignore.
            control.DetachFromEthernet(e.OldValue as EthernetInterface);
            control.AttachToEthernet(e.NewValue as EthernetInterface);

            control.SyncFromModel();
            control.NormalizePortsByCurrentMode();
            control.ApplyToModel();
            control.UpdateView();
        }

        /// <summary>
        /// Subscribes to interface changes, to membership changes of EthernetPoints and to each
        /// existing point. A null EthernetPoints collection gets only the interface subscription.
        /// </summary>
        private void AttachToEthernet(EthernetInterface ethernet)
        {
            if (ethernet == null)
            {
                return;
            }

            ethernet.PropertyChanged += Ethernet_PropertyChanged;

            if (ethernet.EthernetPoints != null)
            {
                ethernet.EthernetPoints.CollectionChanged += EthernetPoints_CollectionChanged;

                foreach (EthernetPoint point in ethernet.EthernetPoints)
                {
                    AttachToPoint(point);
                }
            }
        }

        /// <summary>
        /// Mirror of AttachToEthernet that walks the given interface's collection.
        /// OnEthernetChanged passes the old value because, inside the callback, the Ethernet
        /// property already returns the new one.
        /// </summary>
        private void DetachFromEthernet(EthernetInterface ethernet)
        {
            if (ethernet == null)
            {
                return;
            }

            ethernet.PropertyChanged -= Ethernet_PropertyChanged;

            if (ethernet.EthernetPoints != null)
            {
                ethernet.EthernetPoints.CollectionChanged -= EthernetPoints_CollectionChanged;

                foreach (EthernetPoint point in ethernet.EthernetPoints)
                {
                    DetachFromPoint(point);
                }
            }
        }

        /// <summary>
        /// Null points are skipped here and in DetachFromPoint, matching GetOrderedLans, which also
        /// ignores null entries.
        /// </summary>
        private void AttachToPoint(EthernetPoint point)
        {
            if (point == null)
            {
                return;
            }

            point.PropertyChanged += Point_PropertyChanged;
            _attachedPoints.Add(point);
        }

        private void DetachFromPoint(EthernetPoint point)
        {
            if (point == null)
            {
                return;
            }

            point.PropertyChanged -= Point_PropertyChanged;
            // List.Remove drops only one occurrence, so attaching and detaching in pairs keeps
            // this list in step with the subscriptions.
            _attachedPoints.Remove(point);
        }

        private void Ethernet_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_isInternalUpdate)
            {
                return;
            }

            // Only the lane count and the LAN point properties trigger a refresh. InterfaceCount
            // changes the per-LAN port limits, so assignments that no longer fit are dropped
            // during normalization and the trimmed layout is written back.
            if (e.PropertyName == nameof(EthernetInterface.InterfaceCount)
                || e.PropertyName == nameof(EthernetInterface.Lan1Point)
                || e.PropertyName == nameof(EthernetInterface.Lan2Point)
                || e.PropertyName == nameof(EthernetInterface.Lan3Point)
                || e.PropertyName == nameof(EthernetInterface.Lan4Point))
            {
                SyncFromModel();
                NormalizePortsByCurrentMode();
                ApplyToModel();
                UpdateView();
            }
        }

        private void EthernetPoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reset gives no old items, so every tracked point is unsubscribed and the sender's
            // current contents are attached afresh. ToList takes a copy because DetachFromPoint
            // removes entries from _attachedPoints during the loop.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (EthernetPoint point in _attachedPoints.ToList())
                {
                    DetachFromPoint(point);
                }

                if (sender is System.Collections.IEnumerable currentPoints)
                {
                    foreach (EthernetPoint point in currentPoints.OfType<EthernetPoint>())
                    {
                        AttachToPoint(point);
                    }
                }
            }

            // Subscriptions are updated before the _isInternalUpdate check, so the tracked set
            // stays correct even for collection changes raised during ApplyToModel.
            if (e.OldItems != null)
            {
                foreach (EthernetPoint point in e.OldItems)
                {
                    DetachFromPoint(point);
                }
            }

            if (e.NewItems != null)
            {
                foreach (EthernetPoint point in e.NewItems)
                {
                    AttachToPoint(point);
                }
            }

            if (_isInternalUpdate)
            {
                return;
            }

            SyncFromModel();
            NormalizePortsByCurrentMode();
            ApplyToModel();
            UpdateView();
        }

        private void Point_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_isInternalUpdate)
            {
                return;
            }

            // Outside changes to a LAN's mode or its packed port bits re-run the refresh. Writes
            // made by ApplyToModel itself are filtered out by the flag check above.
            if (e.PropertyName == nameof(EthernetPoint.GroupWorkMode)
                || e.PropertyName == nameof(EthernetPoint.PickedPorts))
            {
                SyncFromModel();
                NormalizePortsByCurrentMode();
                ApplyToModel();
                UpdateView();
            }
        }

        /// <summary>
        /// Non-null points sorted by InterfaceNumber. A fresh list is built on every call, so
        /// GetLan and GetActiveLanNumbers see the collection's current contents. A missing
        /// interface or collection yields an empty list, which leaves no LAN to assign.
        /// </summary>
        private List<EthernetPoint> GetOrderedLans()
        {
            if (Ethernet == null || Ethernet.EthernetPoints == null)
            {
                return new List<EthernetPoint>();
            }

            return Ethernet.EthernetPoints
                .Where(p => p != null)
                .OrderBy(p => p.InterfaceNumber)
                .ToList();
        }

        /// <summary>
        /// The ascending order here sets the order in which left clicks cycle a port through
        /// owners.
        /// </summary>
        private List<byte> GetActiveLanNumbers()
        {
            return GetOrderedLans()
                .Select(x => x.InterfaceNumber)
                .ToList();
        }

        /// <summary>
        /// Returns null when no point has that number; callers treat that as grounds to refuse or
        /// clear the port.
        /// </summary>
        private EthernetPoint GetLan(byte lanNumber)
        {
            return GetOrderedLans().FirstOrDefault(x => x.InterfaceNumber == lanNumber);
        }

        /// <summary>
        /// RSTP counts as a pair mode here, so callers that test this also check IsRstpMode to
        /// route RSTP to the single-state path.
        /// </summary>
        private bool IsPairMode(byte groupWorkMode)
        {
            return groupWorkMode == GroupModePRP
                || groupWorkMode == GroupModeRSTP
                || groupWorkMode == GroupModeHSR;
        }

        /// <summary>
        /// Each config port owns three bits of PickedPorts, with port n at bits 3n to 3n+2.
        /// Example: config port 2 with pickedPorts 0x0080 gives (0x0080 &gt;&gt; 6) &amp; 7 = 2.
        /// </summary>
        private ModeWorkPort GetPortState(ushort pickedPorts, int configPortIndex)
        {
            return (ModeWorkPort)((pickedPorts >> (configPortIndex * 3)) & 0x07);
        }

        private bool IsRstpMode(byte groupWorkMode) => groupWorkMode == GroupModeRSTP;

        /// <summary>
        /// Clears the port's three bits and ORs in the new value, leaving the other ports' bits
        /// intact. Example: for config port 1 the mask is 0x07 &lt;&lt; 3 = 0x0038, so pickedPorts
        /// 0x00FF with value 2 becomes (0x00FF &amp; ~0x0038) | (2 &lt;&lt; 3) = 0x00C7 | 0x0010 =
        /// 0x00D7.
        /// </summary>
        private ushort SetPortState(ushort pickedPorts, int configPortIndex, ModeWorkPort value)
        {
            int shift = configPortIndex * 3;
            ushort mask = (ushort)(0x07 << shift);
            return (ushort)((pickedPorts & ~mask) | (((ushort)value & 0x07) << shift));
        }

        /// <summary>
        /// Inverse of VisualToConfig, and the two tables must change together; otherwise
        /// SyncFromModel and ApplyToModel read and write different bits for the same button. An
        /// index outside 0..3 gives -1, which SyncFromModel skips.
        /// </summary>
        private int ConfigToVisual(int configPortIndex)
        {
            switch (configPortIndex)
            {
                case 0: return 2; // ETH1
                case 1: return 3; // ETH2
                case 2: return 0; // SFP1
                case 3: return 1; // SFP2
                default: return -1;
            }
        }

        /// <summary>
        /// Resets the four shared PortAssignment objects in place rather than replacing them.
        /// </summary>
        private void ClearPorts()
        {
            for (int i = 0; i < _ports.Length; i++)
            {
                _ports[i].LanNumber = null;
                _ports[i].State = ModeWorkPort.Unactive;
            }
        }
        /// <summary>
        /// List order matters because GetNextFreeStateForLan hands out the first entry no other
        /// port of the LAN holds, so A comes before B, then A1 and B1. Non-paired and RSTP LANs get
        /// only A, and InterfaceCount 0 allows just A and B. An unknown LAN gets an empty list.
        /// </summary>
        private List<ModeWorkPort> GetAllowedStatesForLan(byte lanNumber)
        {
            EthernetPoint lan = GetLan(lanNumber);
            if (lan == null)
            {
                return new List<ModeWorkPort>();
            }

            if (!IsPairMode(lan.GroupWorkMode))
            {
                return new List<ModeWorkPort>
        {
            ModeWorkPort.Active_A
        };
            }

            // Для RSTP ограничение на занятость A не нужно.
            // Ограничиваем только количество портов.
            if (IsRstpMode(lan.GroupWorkMode))
            {
                return new List<ModeWorkPort>
        {
            ModeWorkPort.Active_A
        };
            }

            if (Ethernet != null && Ethernet.InterfaceCount == 0)
            {
                return new List<ModeWorkPort>
        {
            ModeWorkPort.Active_A,
            ModeWorkPort.Active_B
        };
            }

            return new List<ModeWorkPort>
    {
        ModeWorkPort.Active_A,
        ModeWorkPort.Active_B,
        ModeWorkPort.Active_A1,
        ModeWorkPort.Active_B1
    };
        }


        /// <summary>
        /// Rebuilds _ports from every LAN's bits, and any non-Unactive field claims that port. If
        /// two LANs set the same port, the LAN with the higher InterfaceNumber is read last and
        /// wins; ApplyToModel later clears the other LAN's bits.
        /// </summary>
        private void SyncFromModel()
        {
            ClearPorts();

            foreach (EthernetPoint lan in GetOrderedLans())
            {
                for (int configPortIndex = 0; configPortIndex < 4; configPortIndex++)
                {
                    ModeWorkPort state = GetPortState(lan.PickedPorts, configPortIndex);
                    if (state == ModeWorkPort.Unactive)
                    {
                        continue;
                    }

                    int visualPortIndex = ConfigToVisual(configPortIndex);
                    if (visualPortIndex < 0)
                    {
                        continue;
                    }

                    _ports[visualPortIndex].LanNumber = lan.InterfaceNumber;
                    _ports[visualPortIndex].State = state;
                }
            }
        }

        private int GetAssignedCount(byte lanNumber)
        {
            int count = 0;
            for (int i = 0; i < _ports.Length; i++)
            {
                if (_ports[i].LanNumber.HasValue && _ports[i].LanNumber.Value == lanNumber)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Leaves out the port being evaluated, so checking a port the LAN already owns does not
        /// count that port against the limit.
        /// </summary>
        private int GetAssignedCount(byte lanNumber, int exceptVisualPortIndex)
        {
            int count = 0;
            for (int i = 0; i < _ports.Length; i++)
            {
                if (i == exceptVisualPortIndex)
                {
                    continue;
                }

                if (_ports[i].LanNumber.HasValue && _ports[i].LanNumber.Value == lanNumber)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// True when some other active LAN already holds two ports, not counting the excluded port.
        /// This backs the InterfaceCount 2 rule that only one LAN may have two ports.
        /// </summary>
        private bool AnyOtherLanAlreadyHasTwoPorts(byte exceptLanNumber, int exceptVisualPortIndex)
        {
            foreach (byte otherLanNumber in GetActiveLanNumbers())
            {
                if (otherLanNumber == exceptLanNumber)
                {
                    continue;
                }

                if (GetAssignedCount(otherLanNumber, exceptVisualPortIndex) >= 2)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The port cap for an RSTP LAN is 4 minus InterfaceCount: 4, 3, 2 or 1 for counts 0 to 3.
        /// A missing interface or any other count gives 0, which blocks every assignment.
        /// </summary>
        private int GetMaxPortsForRstpLan()
        {
            if (Ethernet == null)
            {
                return 0;
            }

            switch (Ethernet.InterfaceCount)
            {
                case 0:
                    return 4;
                case 1:
                    return 3;
                case 2:
                    return 2;
                case 3:
                    return 1;
                default:
                    return 0;
            }
        }
       
        

        /// <summary>
        /// Decides whether lanNumber may take this visual port, given the other entries now in
        /// _ports. RSTP limits apply first, otherwise the limits for the InterfaceCount. Example
        /// with InterfaceCount 2: LAN1 holds SFP1 and SFP2 and LAN2 holds ETH2; LAN2 asking for
        /// ETH1 sees assignedCount 1 while LAN1 has two ports, so it is refused.
        /// </summary>
        private bool CanAssignPortToLan(byte lanNumber, int visualPortIndex)
        {
            if (Ethernet == null)
            {
                return false;
            }

            int assignedCount = GetAssignedCount(lanNumber, visualPortIndex);
            EthernetPoint lan = GetLan(lanNumber);
            if (lan == null)
            {
                return false;
            }

            // RSTP/STP-like mode:
            // ALL, must map to real LAN1 model in this configurator.
            // On ALL only LAN1 exists, max 4 ports; RSTP does not need A/B states.
            if (IsRstpMode(lan.GroupWorkMode))
            {
                // With InterfaceCount 0, only LAN 1 may hold RSTP ports; other counts rely only on
                // the size cap.
                if (Ethernet.InterfaceCount == 0 && lanNumber != 1)
                {
                    return false;
                }

                return assignedCount < GetMaxPortsForRstpLan();
            }

            switch (Ethernet.InterfaceCount)
            {
                // ALL:
                // one physical LAN with up to 2 ports
                case 0:
                    if (lanNumber != 1)
                    {
                        return false;
                    }

                    // A non-paired LAN has no port cap here, so LAN 1 can take all four ports.
                    if (!IsPairMode(lan.GroupWorkMode))
                    {
                        return true;
                    }

                    return assignedCount < 2;

                // Dual:
                // LAN1 -> 2 ports, LAN2 -> 2 ports
                case 1:
                    return assignedCount < 2;

                // 2 LAN:
                // LAN_n -> 2
                // LAN_other -> max 1
                case 2:
                    // The first port is always allowed, a second only while no other LAN already
                    // has two, and a third never.
                    if (assignedCount == 0)
                    {
                        return true;
                    }

                    if (assignedCount == 1)
                    {
                        return !AnyOtherLanAlreadyHasTwoPorts(lanNumber, visualPortIndex);
                    }

                    return false;

                // 3 LAN:
                // each LAN -> 1 port
                case 3:
                    return assignedCount < 1;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Tells whether another port of the same LAN already holds this role, which keeps each
        /// role unique within a LAN.
        /// </summary>
        private bool IsStateUsedByLan(byte lanNumber, ModeWorkPort state, int exceptVisualPortIndex)
        {
            for (int i = 0; i < _ports.Length; i++)
            {
                if (i == exceptVisualPortIndex)
                {
                    continue;
                }

                if (_ports[i].LanNumber.HasValue &&
                    _ports[i].LanNumber.Value == lanNumber &&
                    _ports[i].State == state)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns Unactive when the LAN's other ports hold every allowed role. Example: a third
        /// port for a PRP LAN on InterfaceCount 0 whose two ports hold A and B. Callers then leave
        /// the port unused.
        /// </summary>
        private ModeWorkPort GetNextFreeStateForLan(byte lanNumber, int exceptVisualPortIndex)
        {
            EthernetPoint lan = GetLan(lanNumber);
            if (lan == null)
            {
                return ModeWorkPort.Unactive;
            }

            if (!IsPairMode(lan.GroupWorkMode))
            {
                return ModeWorkPort.Active_A;
            }

            // RSTP/STP-like mode:
            // всем портам LAN даётся Active_A.
            // A/B не нужны, ограничение только на общее количество портов.
            if (IsRstpMode(lan.GroupWorkMode))
            {
                return ModeWorkPort.Active_A;
            }

            var allowedStates = GetAllowedStatesForLan(lanNumber);
            foreach (ModeWorkPort candidate in allowedStates)
            {
                if (!IsStateUsedByLan(lanNumber, candidate, exceptVisualPortIndex))
                {
                    return candidate;
                }
            }

            return ModeWorkPort.Unactive;
        }

        /// <summary>
        /// Keeps the current role when it is allowed and no other port of the LAN holds it,
        /// otherwise falls back to the first free role. With InterfaceCount 0, A1 and B1 fold to A
        /// and B first, so those ports keep their side instead of being reassigned.
        /// </summary>
        private ModeWorkPort NormalizeStateForLan(byte lanNumber, ModeWorkPort currentState, int visualPortIndex)
        {
            EthernetPoint lan = GetLan(lanNumber);
            if (lan == null)
            {
                return ModeWorkPort.Unactive;
            }

            if (!IsPairMode(lan.GroupWorkMode))
            {
                return ModeWorkPort.Active_A;
            }

            // RSTP/STP-like mode:
            // игнорируем A/B, всем портам назначаем Active_A,
            // лишнее режется ограничением по количеству портов.
            if (IsRstpMode(lan.GroupWorkMode))
            {
                return ModeWorkPort.Active_A;
            }

            if (Ethernet != null && Ethernet.InterfaceCount == 0)
            {
                if (currentState == ModeWorkPort.Active_A1) currentState = ModeWorkPort.Active_A;
                if (currentState == ModeWorkPort.Active_B1) currentState = ModeWorkPort.Active_B;
            }

            if (GetAllowedStatesForLan(lanNumber).Contains(currentState) &&
                !IsStateUsedByLan(lanNumber, currentState, visualPortIndex))
            {
                return currentState;
            }

            return GetNextFreeStateForLan(lanNumber, visualPortIndex);
        }

        /// <summary>
        /// Copies the layout, clears _ports, then re-adds each old assignment in visual order, so
        /// each limit check sees only the ports already re-added. Lower visual indices win when a
        /// limit is exceeded. Example with InterfaceCount 3 and LAN 2 on SFP1 and ETH1: SFP1 is
        /// kept, and ETH1 is dropped because LAN 2 already has one port.
        /// </summary>
        private void NormalizePortsByCurrentMode()
        {
            if (Ethernet == null)
            {
                ClearPorts();
                return;
            }

            List<byte> activeLanNumbers = GetActiveLanNumbers();
            // Copies are needed because ClearPorts resets the same objects that _ports still
            // holds.
            PortAssignment[] oldPorts = new PortAssignment[_ports.Length];

            for (int i = 0; i < _ports.Length; i++)
            {
                oldPorts[i] = new PortAssignment
                {
                    LanNumber = _ports[i].LanNumber,
                    State = _ports[i].State
                };
            }

            ClearPorts();

            for (int visualPortIndex = 0; visualPortIndex < oldPorts.Length; visualPortIndex++)
            {
                PortAssignment oldPort = oldPorts[visualPortIndex];

                if (!oldPort.LanNumber.HasValue)
                {
                    continue;
                }

                // Ports of LANs no longer in the collection are dropped.
                if (!activeLanNumbers.Contains(oldPort.LanNumber.Value))
                {
                    continue;
                }

                if (!CanAssignPortToLan(oldPort.LanNumber.Value, visualPortIndex))
                {
                    continue;
                }

                ModeWorkPort normalizedState = NormalizeStateForLan(
                    oldPort.LanNumber.Value,
                    oldPort.State,
                    visualPortIndex);

                // Unactive means no role is free for this LAN, so the port is left unused.
                if (normalizedState == ModeWorkPort.Unactive)
                {
                    continue;
                }

                _ports[visualPortIndex].LanNumber = oldPort.LanNumber.Value;
                _ports[visualPortIndex].State = normalizedState;
            }
        }

        /// <summary>
        /// Picks the next owner for a left click from a cycle of unused followed by the active LAN
        /// numbers in ascending order, starting after the current owner. Reaching the unused slot
        /// ends the search. Example with LANs 1, 2, 3 and the port on LAN 2: LAN 3 is tried and, if
        /// refused, the port becomes unused rather than wrapping to LAN 1.
        /// </summary>
        private byte? GetNextOwner(int visualPortIndex)
        {
            List<byte> orderedLanNumbers = GetActiveLanNumbers();
            List<byte?> cycle = new List<byte?>();

            cycle.Add(null); // Unused

            foreach (byte lanNumber in orderedLanNumbers)
            {
                cycle.Add(lanNumber);
            }

            byte? current = _ports[visualPortIndex].LanNumber;

            int currentIndex = cycle.FindIndex(x =>
                x.HasValue == current.HasValue &&
                x.GetValueOrDefault() == current.GetValueOrDefault());

            // An owner that is no longer active is treated as unused, so the search starts at the
            // first LAN.
            if (currentIndex < 0)
            {
                currentIndex = 0;
            }

            for (int step = 1; step <= cycle.Count; step++)
            {
                byte? candidate = cycle[(currentIndex + step) % cycle.Count];

                if (!candidate.HasValue)
                {
                    return null; // Unused
                }

                if (CanAssignPortToLan(candidate.Value, visualPortIndex))
                {
                    return candidate.Value;
                }
            }

            return current;
        }

        private List<int> GetVisualPortsForLan(byte lanNumber)
        {
            List<int> result = new List<int>();

            for (int i = 0; i < _ports.Length; i++)
            {
                if (_ports[i].LanNumber.HasValue && _ports[i].LanNumber.Value == lanNumber)
                {
                    result.Add(i);
                }
            }

            return result;
        }

        private int FindPortWithState(byte lanNumber, ModeWorkPort state, int exceptVisualPortIndex)
        {
            for (int i = 0; i < _ports.Length; i++)
            {
                if (i == exceptVisualPortIndex)
                {
                    continue;
                }

                if (_ports[i].LanNumber.HasValue &&
                    _ports[i].LanNumber.Value == lanNumber &&
                    _ports[i].State == state)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Partner role for a right click: A and B swap, and A1 and B1 swap. Anything else yields
        /// Unactive, which stops the toggle.
        /// </summary>
        private ModeWorkPort GetSwapState(ModeWorkPort currentState)
        {
            switch (currentState)
            {
                case ModeWorkPort.Active_A: return ModeWorkPort.Active_B;
                case ModeWorkPort.Active_B: return ModeWorkPort.Active_A;
                case ModeWorkPort.Active_A1: return ModeWorkPort.Active_B1;
                case ModeWorkPort.Active_B1: return ModeWorkPort.Active_A1;
                default: return ModeWorkPort.Unactive;
            }
        }

        /// <summary>
        /// Rebuilds every LAN's PickedPorts from scratch: all are zeroed, then each assigned port's
        /// role is written into its owner's bits. Zeroing first removes the bits of ports that lost
        /// or changed owner. The finally block lowers the flag even if a setter throws.
        /// </summary>
        private void ApplyToModel()
        {
            List<EthernetPoint> lans = GetOrderedLans();

            _isInternalUpdate = true;
            try
            {
                foreach (EthernetPoint lan in lans)
                {
                    lan.PickedPorts = 0;
                }

                for (int visualPortIndex = 0; visualPortIndex < _ports.Length; visualPortIndex++)
                {
                    PortAssignment port = _ports[visualPortIndex];

                    if (!port.LanNumber.HasValue || port.State == ModeWorkPort.Unactive)
                    {
                        continue;
                    }

                    EthernetPoint lan = GetLan(port.LanNumber.Value);
                    if (lan == null)
                    {
                        continue;
                    }

                    // Visual positions map to config bit fields through VisualToConfig. Example:
                    // ETH1 at visual 2 lands in config port 0, bits 0 to 2.
                    int configPortIndex = VisualToConfig[visualPortIndex];
                    lan.PickedPorts = SetPortState(lan.PickedPorts, configPortIndex, port.State);
                }
            }
            finally
            {
                _isInternalUpdate = false;
            }
        }

        /// <summary>
        /// Builds a new brush on each call, with one fixed color for each of LANs 1 to 4; any other
        /// number gets white.
        /// </summary>
        private Brush GetLanBrush(byte lanNumber)
        {
            switch (lanNumber)
            {
                case 1:
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#7FFF9B"));
                case 2:
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#BD7FFF"));
                case 3:
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFCA7F"));
                case 4:
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#7FB2FF"));
                default:
                    return Brushes.White;
            }
        }

        private string GetStateText(ModeWorkPort state)
        {
            switch (state)
            {
                case ModeWorkPort.Active_A: return "A";
                case ModeWorkPort.Active_B: return "B";
                case ModeWorkPort.Active_A1: return "A1";
                case ModeWorkPort.Active_B1: return "B1";
                default: return "";
            }
        }

        /// <summary>
        /// Paints one button from its _ports entry. Unused or orphaned ports are white with a gray
        /// border, and a non-paired LAN on InterfaceCount 0 uses IndependentBrush. Otherwise the
        /// button takes the LAN's color and a LAN-n tooltip, with role text only for paired modes
        /// other than RSTP.
        /// </summary>
        private void ApplyButtonState(Button button, int visualPortIndex)
        {
            PortAssignment port = _ports[visualPortIndex];

            if (!port.LanNumber.HasValue || port.State == ModeWorkPort.Unactive)
            {
                button.Background = Brushes.White;
                button.BorderBrush = (Brush)new BrushConverter().ConvertFromString("#A0A0A0");
                button.Content = "";
                button.ToolTip = null;
                return;
            }

            EthernetPoint lan = GetLan(port.LanNumber.Value);
            if (lan == null)
            {
                button.Background = Brushes.White;
                button.BorderBrush = (Brush)new BrushConverter().ConvertFromString("#A0A0A0");
                button.Content = "";
                button.ToolTip = null;
                return;
            }

            if (!IsPairMode(lan.GroupWorkMode) && Ethernet != null && Ethernet.InterfaceCount == 0)
            {
                button.Background = IndependentBrush;
                button.BorderBrush = IndependentBrush;
                button.Content = "";
                button.ToolTip = $"LAN-{port.LanNumber.Value}";
                return;
            }

            Brush lanBrush = GetLanBrush(port.LanNumber.Value);
            button.Background = lanBrush;
            button.BorderBrush = lanBrush;
            button.ToolTip = $"LAN-{port.LanNumber.Value}";

            if (!IsPairMode(lan.GroupWorkMode))
            {
                button.Content = "";
                return;
            }

            // RSTP/STP-like mode:
            // A/B не показываем, потому что они не нужны для этого режима.
            if (IsRstpMode(lan.GroupWorkMode))
            {
                button.Content = "";
                return;
            }

            button.Content = GetStateText(port.State);
        }

        private void UpdateView()
        {
            // Named buttons are null until InitializeComponent has set them, so any call before
            // that skips the repaint.
            if (BtnSfp1 == null)
            {
                return;
            }

            // The button-to-index order here must match the visual order used by _ports and
            // VisualToConfig.
            ApplyButtonState(BtnSfp1, 0);
            ApplyButtonState(BtnSfp2, 1);
            ApplyButtonState(BtnEth1, 2);
            ApplyButtonState(BtnEth2, 3);
        }

        /// <summary>
        /// Moves the port to its next owner. The role is kept when the owner is unchanged and the
        /// role is active; otherwise the LAN's first free role is taken, and if none is free the
        /// port is left unused.
        /// </summary>
        private void TogglePortOwner(int visualPortIndex)
        {
            byte? nextOwner = GetNextOwner(visualPortIndex);

            if (!nextOwner.HasValue)
            {
                _ports[visualPortIndex].LanNumber = null;
                _ports[visualPortIndex].State = ModeWorkPort.Unactive;
            }
            else
            {
                bool sameOwner =
                    _ports[visualPortIndex].LanNumber.HasValue &&
                    _ports[visualPortIndex].LanNumber.Value == nextOwner.Value;

                _ports[visualPortIndex].LanNumber = nextOwner.Value;

                if (!sameOwner || _ports[visualPortIndex].State == ModeWorkPort.Unactive)
                {
                    _ports[visualPortIndex].State = GetNextFreeStateForLan(nextOwner.Value, visualPortIndex);
                }

                if (_ports[visualPortIndex].State == ModeWorkPort.Unactive)
                {
                    _ports[visualPortIndex].LanNumber = null;
                }
            }

            // ВАЖНО ДЛЯ ВАРИАНТА 2x2:
            // после ЛЮБОГО изменения владельца порта нужно полностью пересобрать раскладку.
            //
            // Эта нормализация:
            // 1. сначала подмешивает новый порт в UI-раскладку;
            // 2. затем уже применяет validate-логику;
            // 3. и только потом записывает результат обратно в EthernetInterface.
            NormalizePortsByCurrentMode();
            // Writing back only after normalization keeps the model from holding a layout that
            // breaks the limits.
            ApplyToModel();
            UpdateView();
        }

        /// <summary>
        /// Flips the port's role within its LAN and hands the old role to whichever other port of
        /// that LAN held the new one, so each role stays unique. Example: with SFP1 on A and ETH1
        /// on B for LAN 1, right-clicking SFP1 gives SFP1 B and ETH1 A. Unused ports, non-paired
        /// LANs and RSTP LANs are left unchanged.
        /// </summary>
        private void TogglePortStateByRightClick(int visualPortIndex)
        {
            PortAssignment port = _ports[visualPortIndex];
            if (!port.LanNumber.HasValue)
            {
                return;
            }

            EthernetPoint lan = GetLan(port.LanNumber.Value);
            if (lan == null || !IsPairMode(lan.GroupWorkMode))
            {
                return;
            }

            // RSTP/STP-like mode:
            // переключение A/B не используется.
            if (IsRstpMode(lan.GroupWorkMode))
            {
                return;
            }

            // On InterfaceCount 0 only A and B are toggled; a port in any other state is left as
            // it is.
            if (Ethernet != null && Ethernet.InterfaceCount == 0)
            {
                ModeWorkPort target = port.State == ModeWorkPort.Active_A
                    ? ModeWorkPort.Active_B
                    : port.State == ModeWorkPort.Active_B
                        ? ModeWorkPort.Active_A
                        : ModeWorkPort.Unactive;

                if (target == ModeWorkPort.Unactive)
                {
                    return;
                }

                int otherIndex = FindPortWithState(port.LanNumber.Value, target, visualPortIndex);
                if (otherIndex >= 0)
                {
                    ModeWorkPort current = _ports[visualPortIndex].State;
                    _ports[visualPortIndex].State = target;
                    _ports[otherIndex].State = current;
                }
                else
                {
                    _ports[visualPortIndex].State = target;
                }

                // The swap does not change owners, so the port counts the limits check stay as
                // they were, and the layout goes straight to the model.
                ApplyToModel();
                UpdateView();
                return;
            }

            ModeWorkPort swapState = GetSwapState(port.State);
            if (swapState == ModeWorkPort.Unactive)
            {
                return;
            }

            int otherPortIndex = FindPortWithState(port.LanNumber.Value, swapState, visualPortIndex);
            if (otherPortIndex >= 0)
            {
                ModeWorkPort current = _ports[visualPortIndex].State;
                _ports[visualPortIndex].State = swapState;
                _ports[otherPortIndex].State = current;
            }
            else
            {
                _ports[visualPortIndex].State = swapState;
            }

            ApplyToModel();
            UpdateView();
        }

        /// <summary>
        /// Left-click handlers; each argument is the button's visual index.
        /// </summary>
        private void BtnSfp1_Click(object sender, RoutedEventArgs e)
        {
            TogglePortOwner(0);
        }

        private void BtnSfp2_Click(object sender, RoutedEventArgs e)
        {
            TogglePortOwner(1);
        }

        private void BtnEth1_Click(object sender, RoutedEventArgs e)
        {
            TogglePortOwner(2);
        }

        private void BtnEth2_Click(object sender, RoutedEventArgs e)
        {
            TogglePortOwner(3);
        }

        /// <summary>
        /// Right-button preview handlers mark the event handled, so later handlers on the button or
        /// its ancestors do not process this right press.
        /// </summary>
        private void BtnSfp1_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TogglePortStateByRightClick(0);
            e.Handled = true;
        }

        private void BtnSfp2_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TogglePortStateByRightClick(1);
            e.Handled = true;
        }

        private void BtnEth1_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TogglePortStateByRightClick(2);
            e.Handled = true;
        }

        private void BtnEth2_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TogglePortStateByRightClick(3);
            e.Handled = true;
        }

        /// <summary>
        /// Mutable owner and role of one visual port; State has meaning only when LanNumber has a
        /// value.
        /// </summary>
        private class PortAssignment
        {
            public byte? LanNumber { get; set; } // null = Unused
            public ModeWorkPort State { get; set; }
        }
    }
}
