/*
 * Keeps process-wide lists of the project's signals, one list per kind: binary inputs, analog
 * inputs, and boolean, integer and real remote-control signals. It also keeps the group names
 * found among them. Initialize clears the five signal lists and refills them from a loaded
 * project, giving each signal a running element index across all kinds. Every lookup searches the
 * five lists in that order and returns the shared DefaultSignal instead of null when nothing
 * matches. Each signal's project name is split at the first '@' into a group part and a name part.
 */
using Tumbleweed.FunctionalElements;
using Tumbleweed.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Tumbleweed.ViewModels
{
    /// <summary>
    /// Статический класс для хранения информации об имевшихся в проекте сигналах.
    /// Предоставляет методы для работы с этими сигналами.
    /// </summary>
    public static class SignalListViewModel
    {
        public const string DefaultSignalName = "";

        public static ObservableCollection<Signal> BinaryInputCollection { get; private set; } = new ObservableCollection<Signal>();
        public static ObservableCollection<Signal> AnalogInputCollection { get; private set; } = new ObservableCollection<Signal>();
        public static ObservableCollection<Signal> BooleanRemoteControlSignalCollection { get; private set; } = new ObservableCollection<Signal>();
        public static ObservableCollection<Signal> IntegerRemoteControlSignalCollection { get; private set; } = new ObservableCollection<Signal>();
        public static ObservableCollection<Signal> RealRemoteControlSignalCollection { get; private set; } = new ObservableCollection<Signal>();

        /// <summary>
        /// Имена групп сигналов, присутствующие в кофигурации; для заполнения ListBox-ов со всплывающими подсказками в формуллирдре поиска/установки сигналов.
        /// </summary>
        public static ObservableCollection<string> GroupNamesCollection { get; private set; } = new ObservableCollection<string>();

        /// <summary>
        /// Returned by every lookup that finds nothing, so callers never get null from them. It has
        /// element index and ID of -1 and type object, so a miss can be detected by comparing
        /// against this instance or the invalid constants.
        /// </summary>
        public static Signal DefaultSignal { get; private set; } = new Signal(Signal.InvalidElementIndex, typeof(object), String.Empty, Signal.InvalidSignalID);

        // Массив, содержащий все Signal'ы, имеющиеся в текущем проекте.
        private static readonly ObservableCollection<Signal>[] signalCollections = new ObservableCollection<Signal>[]
        {
            BinaryInputCollection, AnalogInputCollection, BooleanRemoteControlSignalCollection, IntegerRemoteControlSignalCollection, RealRemoteControlSignalCollection
        };

        /// <summary>
        /// Searches the lists in the fixed order binary, analog, boolean, integer, real. The array
        /// holds the same instances as the properties, and it must stay declared after them: static
        /// initializers run in text order, so an earlier position would capture nulls. Element
        /// indices are unique only because Initialize numbers all signals with one counter.
        /// </summary>
        public static Signal GetSignalByElementIndex(int elementIndex)
        {
            return signalCollections.SelectMany(element => element).FirstOrDefault(signal => signal.ElementIndex == elementIndex) ?? DefaultSignal;
        }

        /// <summary>
        /// Both ID and type must match. If several signals share them, the first in search order
        /// wins.
        /// </summary>
        public static Signal GetSignalByTypeAndID(int signalID, Type type)
        {
            return signalCollections.SelectMany(element => element).FirstOrDefault(signal => signal.SignalID == signalID && signal.SignalType == type) ?? DefaultSignal;
        }

        /// <summary>
        /// Compares against the part of the name after the group separator, so "Group@Pump" is
        /// found as "Pump". Same-named signals in different groups resolve to the first one found.
        /// </summary>
        public static Signal GetSignalByTypeAndName(string name, Type type)
        {
            return signalCollections.SelectMany(element => element).FirstOrDefault(signal => signal.Name == name && signal.SignalType == type) ?? DefaultSignal;
        }

        /// <summary>
        /// The match on type is exact. Any other type, including a base type or subtype of these,
        /// yields null rather than an empty list.
        /// </summary>
        public static ObservableCollection<Signal> GetSignalCollectionByType(Type type)
        {
            ObservableCollection<Signal> signalCollection = null;

            if (type == typeof(BinarySourceSignal))
            {
                signalCollection = BinaryInputCollection;
            }
            else if (type == typeof(AnalogSourceSignal))
            {
                signalCollection = AnalogInputCollection;
            }
            else if (type == typeof(BooleanOutputCommand))
            {
                signalCollection = BooleanRemoteControlSignalCollection;
            }
            else if (type == typeof(IntegerOutputCommand))
            {
                signalCollection = IntegerRemoteControlSignalCollection;
            }
            else if (type == typeof(RealOutputCommand))
            {
                signalCollection = RealRemoteControlSignalCollection;
            }

            return signalCollection;
        }

        /// <summary>
        /// Выполняет инициализацию этого класса на основе загруженного проекта.
        /// </summary>
        /// <param name="project">Текущий проект.</param>
        internal static void Initialize(Project project)
        {
            // One counter runs across all kinds, so element indices continue from list to list.
            // With 3 binary and 2 analog inputs, the first remote-control signal gets index 5.
            int signalCount = 0;

            GroupNamesCollection.Clear();
            BinaryInputCollection.Clear();
            
            // A null list in the project is skipped, which leaves that kind empty after the clear.
            if (project.DeviceBinaryInputSignals != null)
                 foreach (Project.DeviceBinaryInputSignal signal in project.DeviceBinaryInputSignals)
                {
                    BinarySignal binaryInputSignal = new BinarySignal(signalCount, typeof(BinarySourceSignal), signal.Name, (int)signal.ID);
                    BinaryInputCollection.Add(binaryInputSignal);

                    // Each group name is added once, in the order it is first met.
                    if (!GroupNamesCollection.Contains(binaryInputSignal.GroupName))
                        GroupNamesCollection.Add(binaryInputSignal.GroupName);

                    ++signalCount;

                    // The counter is logged after the increment, so the first signal logs
                    // signalCount=1 while its element index is 0.
                    Log.Logger.Debug(String.Format("DeviceBIS: signalCount={0},ID=0x{1:X8},Number={2},Name={3}", signalCount, signal.ID, signal.Number, signal.Name));
                }

            AnalogInputCollection.Clear();

            if (project.DeviceAnalogInputSignals != null)
                foreach (Project.DeviceAnalogInputSignal signal in project.DeviceAnalogInputSignals)
                {
                    AnalogSignal analogInputSignal = new AnalogSignal(signalCount, typeof(AnalogSourceSignal), signal.Name, (int)signal.ID);
                    AnalogInputCollection.Add(analogInputSignal);

                    if (!GroupNamesCollection.Contains(analogInputSignal.GroupName))
                        GroupNamesCollection.Add(analogInputSignal.GroupName);

                    ++signalCount;
                    Log.Logger.Debug(String.Format("DeviceAIS: signalCount={0},ID=0x{1:X8},Number={2},Name={3}", signalCount, signal.ID, signal.Number, signal.Name));
                }

            BooleanRemoteControlSignalCollection.Clear();
            IntegerRemoteControlSignalCollection.Clear();
            RealRemoteControlSignalCollection.Clear();

            if (project.RemoteControlSignals != null)
                foreach (Project.RemoteControlSignal signal in project.RemoteControlSignals)
                {
                    // A remote-control signal of any other subtype is skipped: it is not added,
                    // its group is not recorded and it takes no index.
                    RemoteControlSignal remoteControlSignal = null;

                    if (signal is Project.BooleanRemoteControlSignal)
                    {
                        remoteControlSignal = new RemoteControlSignal(signalCount, typeof(BooleanOutputCommand), signal.Name, (int)signal.ID);
                        BooleanRemoteControlSignalCollection.Add(remoteControlSignal);
                        Log.Logger.Debug(String.Format("BooleanRemoteControlSignal: signalCount={0},ID=0x{1:X8},Name={2}", signalCount, signal.ID, signal.Name));
                    }
                    else if (signal is Project.IntegerRemoteControlSignal)
                    {
                        remoteControlSignal = new RemoteControlSignal(signalCount, typeof(IntegerOutputCommand), signal.Name, (int)signal.ID);
                        IntegerRemoteControlSignalCollection.Add(remoteControlSignal);
                        Log.Logger.Debug(String.Format("IntegerRemoteControlSignal: signalCount={0},ID=0x{1:X8},Name={2}", signalCount, signal.ID, signal.Name));
                    }
                    else if (signal is Project.FloatRemoteControlSignal)
                    {
                        remoteControlSignal = new RemoteControlSignal(signalCount, typeof(RealOutputCommand), signal.Name, (int)signal.ID);
                        RealRemoteControlSignalCollection.Add(remoteControlSignal);
                        Log.Logger.Debug(String.Format("RealRemoteControlSignal: signalCount={0},ID=0x{1:X8},Name={2}", signalCount, signal.ID, signal.Name));
                    }

                    if (remoteControlSignal != null)
                    {
                        if (!GroupNamesCollection.Contains(remoteControlSignal.GroupName))
                            GroupNamesCollection.Add(remoteControlSignal.GroupName);

                        ++signalCount;
                    }
                }
            
            // An extra empty entry is appended after the group names collected above.
            GroupNamesCollection.Add(String.Empty);
        }

        public class Signal
        {
            public Signal(int elementIndex, Type type, string name, int signalID)
            {
                // Splits at the first '@'. "Feeders@Breaker 1" gives group "Feeders" and name
                // "Breaker 1", and "A@B@C" gives group "A" and name "B@C". A trailing '@', as in
                // "Feeders@", sets only the group and leaves the name empty. Without '@' the whole
                // text becomes the name and the group stays empty. A null name throws here.
                int groupSeparatorPosition = name.IndexOf(DelimiterCharacterInNames);

                if (groupSeparatorPosition >= 0)
                {
                    if (groupSeparatorPosition < name.Length - 1)
                        Name = name.Substring(groupSeparatorPosition + 1);
                    GroupName = name.Substring(0, groupSeparatorPosition);
                }
                else
                    Name = name;

                ElementIndex = elementIndex;
                SignalType = type;
                SignalID = signalID;
            }

            public int ElementIndex { get; private set; }

            public Type SignalType { get; private set; }

            public int SignalID { get; private set; }

            public string Name { get; private set; } = String.Empty;

            public string GroupName { get; private set; } = String.Empty;

            public const int InvalidElementIndex = -1;
            public const int InvalidSignalID = -1;
            public const char DelimiterCharacterInNames = '@';
        }

        /// <summary>
        /// This subclass and the two below add no members. They differ from Signal only in their
        /// runtime class.
        /// </summary>
        public class BinarySignal : Signal
        {
            public BinarySignal(int elementIndex, Type type, string name, int signalID) : base(elementIndex, type, name, signalID) { }
        }

        public class AnalogSignal : Signal
        {
            public AnalogSignal(int elementIndex, Type type, string name, int signalID) : base(elementIndex, type, name, signalID) { }
        }

        public class RemoteControlSignal : Signal
        {
            public RemoteControlSignal(int elementIndex, Type type, string name, int signalID) : base(elementIndex, type, name, signalID) { }
        }
    }
}
