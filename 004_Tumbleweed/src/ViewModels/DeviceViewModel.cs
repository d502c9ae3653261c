/*
 * Keeps one device's function-block diagram as a list of sheets, along with its limits, its
 * remaining capacity, and the device type and version read from its name. Typed queries over the
 * sheet items always span every sheet at once. A new device starts with one empty sheet. The
 * loading constructor decodes a checksummed byte block into XML and builds sheets from its Diagram
 * elements. It then links internal signals, checks all signals, binds variable values and recounts
 * usage; Import follows the same order after updating sheets in place. XmlDataToBytes writes the
 * block that BytesToXElement reads, and the HasUnsavedChanges and OperationMode setters write
 * through to the parent project, so Project must be set before either is used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml.Linq;
using System.Globalization;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.IO.Hashing;
using Tumbleweed.Models;
using Tumbleweed.FunctionalElements;
using Tumbleweed.Helpers;
using static Tumbleweed.Models.AlgorithmEditor;

namespace Tumbleweed.ViewModels {

    /// <summary>
    /// Класс, который содержит, хранит, и сохраняет данные об устройстве и схеме ФБС
    /// </summary>
    internal class DeviceViewModel:INotifyPropertyChanged {

        #region PROPERTIES
   

        /// <summary>
        /// Уникальный идентификатор схемы
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Время последнего сохранения схемы (нужно для сравнения версий "файл в памяти" - с "файл в файловой системе")
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Raised by NotifyPropertyChanged; every setter below fires it only when the stored value
        /// really changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private string _name;
        /// <summary>
        /// Имя устройства на которое настроена схема
        /// </summary>
        public string Name {
            get => _name;
            set {
                // Parsing runs only on a real change, so assigning the same name again leaves
                // Type, Subtype and Version as they are.
                if (_name != value) {
                    _name = value;
                    // The derived type, subtype and version are refreshed before the notification,
                    // so listeners see them already matching the new name.
                    ParseDeviceName( _name );
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Ссылка на проект к которому принадлежит схема
        /// </summary>
        public ProjectViewModel Project { get; private set; }

        /// <summary>
        /// Тип устройства на которое настранивается схема
        /// </summary>
        public DeviceType Type { get; private set; }

        /// <summary>
        /// Подтип устройства
        /// </summary>
        public DeviceSubtype Subtype { get; private set; }

        /// <summary>
        /// Версия ПО на которую настранивается схема 
        /// </summary>
        public SoftwareVersion Version { get; private set; }

        /// <summary>
        /// Максимально допустимое кол-во диаграмм
        /// </summary>
        private uint maxNumberOfDiagrams = 32;
        public uint MaxNumberOfDiagrams {
            get => maxNumberOfDiagrams;
            set {
                if (maxNumberOfDiagrams != value) {
                    maxNumberOfDiagrams = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Максимально допустимое кол-во ФЭ
        /// </summary>
        private uint maxTotalNumberOfFunctionalElements = 120;
        /// <summary>
        /// Element limit that UpdateUsageStatistics subtracts current use from; the loading
        /// constructor replaces the default with the project's value.
        /// </summary>
        public uint MaxTotalNumberOfFunctionalElements {
            get => maxTotalNumberOfFunctionalElements;
            set {
                if (maxTotalNumberOfFunctionalElements != value) {
                    maxTotalNumberOfFunctionalElements = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Максимальное количество функциональных элементов на одном листе
        /// </summary>
        public static uint MaxNumberOfFunctionalElementsPerDiagram = 200;

        /// <summary>
        /// Максимально допустимое кол-во выходных дискретных/аналоговых сигналов
        /// </summary>
        private uint maxNumberOfOutputSignals = 64;
        /// <summary>
        /// Binary and analog outputs share this one limit; InitializeSinkSignal compares a kind's
        /// current count against it before numbering a new output.
        /// </summary>
        public uint MaxNumberOfOutputSignals {
            get => maxNumberOfOutputSignals;
            set {
                if (maxNumberOfOutputSignals != value) {
                    maxNumberOfOutputSignals = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Remaining capacity starts at the maximum in both constructors and is then recomputed by
        /// UpdateUsageStatistics as maximum minus current use.
        /// </summary>
        private uint numberOfAvailableFunctionalElements;
        public uint NumberOfAvailableFunctionalElements {
            get => numberOfAvailableFunctionalElements;
            set {
                if (numberOfAvailableFunctionalElements != value) {
                    numberOfAvailableFunctionalElements = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Remaining output capacity, kept the same way as the element counter above but from the
        /// output limit.
        /// </summary>
        private uint numberOfAvailableOutputSignals;
        public uint NumberOfAvailableOutputSignals {
            get => numberOfAvailableOutputSignals;
            set {
                if (numberOfAvailableOutputSignals != value) {
                    numberOfAvailableOutputSignals = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Максимально допустимый размер диаграммы и байт-кода
        /// </summary>
        static public uint MaxAFSWSize = 60000;
        
        
        private TypeOfOperationMode operationMode;
        public TypeOfOperationMode OperationMode {
            get => operationMode;
            set {
                if (operationMode != value) {
                    operationMode = value;
                    // Writes through to the parent project before notifying, so Project must
                    // already be assigned; marking the device dirty also reaches this setter.
                    Project.OperationMode = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Default language of the sheets; ToXElement stores its IETF tag, and loading or Import
        /// replaces it when a Language attribute is present.
        /// </summary>
        private System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("ru-RU");
        public System.Globalization.CultureInfo Culture {
            get => culture;
            set {
                // Cultures are compared by reference, so assigning an equal but distinct
                // CultureInfo object still raises a change notification.
                if (!ReferenceEquals(culture, value)) {
                    culture = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The duration of byte codes execution in seconds
        /// </summary>
        public double BytecodeTimeFactor => 0.000001d;

        /// <summary>
        /// Содержит ли схема не сохраненные в файл-проекта изменения
        /// </summary>
        private bool hasUnsavedChanges = false;
        public bool HasUnsavedChanges {
            get => hasUnsavedChanges;
            set {
                if (hasUnsavedChanges != value) {
                    // Marking the device dirty also flags the whole project and forces editor mode
                    // through OperationMode, so any edit switches the project back to editing.
                    if (value == true) {
                        Project.HasUnsavedChanges = true;
                        OperationMode = TypeOfOperationMode.Editor;
                    }
                    // Если пользователь делает Undo к сохраненной последней версии, то сбрасываем признак unsaved
                    else {
                        // Clearing propagates downward instead: every sheet is marked clean, for
                        // example after undo back to the saved state, while the project flag is
                        // left untouched.
                        foreach (DiagramViewModel d in DiagramCollection) {
                            d.HasUnsavedChanges = false;
                        }
                    }
                    hasUnsavedChanges = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Aggregate result of all sheets' signal checks; only CheckAllSignals recomputes it, so it
        /// can lag behind edits until that runs.
        /// </summary>
        private bool hasInvalidSignals = false;
        public bool HasInvalidSignals {
            get {
                return hasInvalidSignals;
            }
            set {
                if (hasInvalidSignals != value) {
                    hasInvalidSignals = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public Oscillograph Oscillograph { get; private set; } = new Oscillograph();

        public Simulator Simulator { get; private set; } = new Simulator();

        /// <summary>
        /// Readonly cycle length in milliseconds; only the loading constructor replaces the
        /// default, taking the value from the project model.
        /// </summary>
        public readonly uint DeviceCycleMs = 0x01;//1ms

        #endregion

        #region AUXILIARY_CONSTS

        /// <summary>
        /// Root element name and its language attribute, shared by ToXElement, Import and the
        /// loading constructor so that saved and read XML match.
        /// </summary>
        public const string XMLElementName = "Device";

        public const string XMLLanguageAttributeName = "Language";

        /// <summary>
        /// Written as the first four bytes of every saved block; BytesToXElement rejects a block
        /// whose first four bytes hold any other value.
        /// </summary>
        private const uint StructureVersion = 1;

        #endregion

        #region CTORS

        /// <summary>
        /// Создает новый экземпляр класса DeviceVeiwModel (новое устройство)
        /// </summary>
        /// <param name="projectVM">Проект-родитель, к которому будет принадлежать 
        /// созданное диаграмма</param>
        public DeviceViewModel( ProjectViewModel projectVM ) {
            // Name is assigned before Project, so ParseDeviceName runs while Project is still
            // null; only setters that reach into Project would fail at this point.
            Id = Guid.NewGuid();
            Name = "Новое устройство";
            Project = projectVM;
            var diagram = new DiagramViewModel( this );
            DiagramCollection = new ObservableCollection<DiagramViewModel>() { diagram };
            // Both counters start at the maxima, and UpdateUsageStatistics then subtracts whatever
            // the first sheet already holds.
            NumberOfAvailableOutputSignals = MaxNumberOfOutputSignals;
            NumberOfAvailableFunctionalElements = MaxTotalNumberOfFunctionalElements;
            UpdateUsageStatistics();
        }

        /// <summary>
        /// Создает новый экземпляр класса DeviceVeiwModel (загрузка существующего устройства)
        /// </summary>
        /// <param name="projectVM">Проект-родитель, к которому будет принадлежать 
        /// созданное устройство</param>
        /// <param name="project">Модель проекта</param>
        public DeviceViewModel( ProjectViewModel projectVM, Project project ) {
            Id = new Guid();// default value
            Name = project.DeviceName ?? string.Empty;
            Project = projectVM;
            DiagramCollection = new ObservableCollection<DiagramViewModel>();
            // The device-wide output limit is the sum of the analog and binary limits from the
            // project model.
            MaxNumberOfOutputSignals = project.MaxNumberOfAnalogOutputSignals + project.MaxNumberOfBinaryOutputSignals;
            MaxTotalNumberOfFunctionalElements = project.MaxTotalNumberOfFunctionalElements;
            // These two limits are static fields, so loading any device changes them for every
            // DeviceViewModel in the process, not just this one.
            MaxNumberOfFunctionalElementsPerDiagram = project.MaxNumberOfFunctionalElementsPerSheet;
            MaxAFSWSize = project.MaxDiagramSize + project.MaxBytecodeSize;
            NumberOfAvailableOutputSignals = MaxNumberOfOutputSignals;
            NumberOfAvailableFunctionalElements = MaxTotalNumberOfFunctionalElements;
            DeviceCycleMs = project.DeviceCycleMs;

            DiagramCollection.Clear();
            // Null or empty project data, or a block whose XML section has zero length, yields
            // null; a fresh Device element with one default sheet is then built so at least one
            // sheet is always loaded.
            XElement devXElement = BytesToXElement( project.Diagram );
            if (devXElement == null) {
                DiagramViewModel diagram = new DiagramViewModel( this );
                devXElement = new XElement( XMLElementName, diagram.ToXElement() );
            }
            var language = devXElement.Attribute( XMLLanguageAttributeName );
            if (language != null) {
                Culture = new CultureInfo( language.Value );
            }
            // Only direct Diagram children become sheets, added in document order; any other child
            // elements are ignored.
            IEnumerable<XElement> diagramXelements = devXElement.Elements( "Diagram" );
            foreach (var diagramXElem in diagramXelements) {
                DiagramViewModel diagram = new DiagramViewModel( this, diagramXElem );
                DiagramCollection.Add( diagram );
            }
            // Linking, checking and value binding run only after every sheet is loaded, because a
            // source and its sink, or a variable and its value, may sit on different sheets, and
            // these queries span all sheets.
            InitializeLinksBetweenInternalSignals();
            CheckAllSignals();
            InitializeVariableValues();
            // Recomputed last so the remaining-capacity counters reflect the items just loaded.
            UpdateUsageStatistics();
            // The whole decoded XML is written to the debug log on every load.
            Log.Logger.Debug("DeviceViewModel():\n" +
$"{devXElement.ToString()}"
             );
        }

        #endregion

        #region CONVERSION

        /// <summary>
        /// Преобразует модель диаграмм в XML формат
        /// </summary>
        /// <returns>XML представление устройства со всеми диаграммами</returns>
        public XElement ToXElement() {
            XElement devXElement = new XElement( XMLElementName );
            // The culture's IETF tag, for example ru-RU, is stored so that loading can rebuild the
            // same CultureInfo from it.
            devXElement.SetAttributeValue( XMLLanguageAttributeName, Culture.IetfLanguageTag);
            // Sheets are serialized in collection order, which is the order Import and the loading
            // constructor restore them in.
            devXElement.Add(
                from diagram in DiagramCollection
                select diagram.ToXElement()
                );

            return devXElement;
        }

        /// <summary>
        /// Обновляет модель диаграмм из XML представления
        /// </summary>
        /// <param name="deviceXElement">XML представление</param>
        public void Import( XElement deviceXElement ) {

            var language = deviceXElement.Attribute( XMLLanguageAttributeName );
            if (language != null) {
                Culture = new CultureInfo( language.Value );
            }

            // обновляем модель диаграм (связи между элементами-функциональными блоками [ФБ])
            IEnumerable<XElement> diagramXelements = deviceXElement.Elements( "Diagram" );
            // j counts processed Diagram elements, and existing sheets are reused by position so
            // their view-model objects survive. Importing two elements into three sheets updates
            // the first two and removes the third; importing four elements into three sheets adds
            // one new sheet.
            int j = 0;
            foreach (XElement diagramXElem in diagramXelements) {
                DiagramViewModel diagramVeiwModel;
                if (j >= DiagramCollection.Count) {
                    diagramVeiwModel = new DiagramViewModel( this );
                    DiagramCollection.Add( diagramVeiwModel );
                }
                else {
                    diagramVeiwModel = DiagramCollection[j];
                }
                diagramVeiwModel.Update( diagramXElem );
                j++;
            }

            while (DiagramCollection.Count > j) {
                DiagramCollection.RemoveAt( j );
            }

            // Same post-load sequence as the loading constructor; the usage counters are not
            // recomputed here.
            InitializeLinksBetweenInternalSignals();
            CheckAllSignals();
            InitializeVariableValues();
        }

        #endregion
  
        #region INITIALIZATION_OF_SIGNAL_INDICES_AND_NAMES

        /// <summary>
        /// Устанавливает индекс и имя (короткое и полное) для нового сигнала (типа Sink)
        /// </summary>
        /// <param name="signal">Сигнал</param>
        /// <returns>Получилось ли установить свойства для сигнала</returns>
        public bool InitializeSinkSignal( DiagramSinkSignalViewModel signal ) {
            // Returns false after showing an error box when the count of same-kind outputs has
            // reached MaxNumberOfOutputSignals. Otherwise it assigns the lowest free index and the
            // matching short and full names, and returns true.
            bool initialized = true;
            // получаем индекс сигнала и его имена
            string shortBaseName;
            string fullBaseName;
            IEnumerable<DiagramSinkSignalViewModel> sinkSignals;
            // Binary sink view models use the binary pool and names; every other sink is treated
            // as analog.
            if (signal is DiagramBinarySinkSignalViewModel) {
                sinkSignals = BinarySinkSignals;
                shortBaseName = "ДВых";
                fullBaseName = "Дискретный выход";
            }
            else {
                sinkSignals = AnalogSinkSignals;
                shortBaseName = "АВых";
                fullBaseName = "Аналоговый выход";
            }
            // The count and the index searches below cover sinks of this kind on all sheets, not
            // just the sheet holding the new signal.
            int count = sinkSignals.Count();
            // Если кол-во фукнц. сигналов типа Sink на схеме больше или равно максимально дозволенному кол-ву
            if (count >= MaxNumberOfOutputSignals) {
                MessageBox.Show( "Достигнуто максимальное количество выходов на схеме", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error );
                initialized = false;
            }
            else {
                // получаем сигнал на уровне устройства и вычисляем его номер из пула номеров
                // выходных сигналов для устройства и его имена
                Tumbleweed.FunctionalElements.SinkSignal deviceSinkSignal = signal.Attributes as Tumbleweed.FunctionalElements.SinkSignal;
                // When same-kind outputs exist, the lowest index not used by any existing sink of
                // that kind is taken, so gaps left by deleted outputs are refilled first.
                if (count > 0 && count  < MaxNumberOfOutputSignals) {
                    int numberOfSinkSignals = sinkSignals.Max( s => ( s.Attributes as Tumbleweed.FunctionalElements.SinkSignal ).ElementIndex );
                    // Scanning up to max plus one always finds a free index. With indices 0, 1 and
                    // 3 in use the max is 3 and i = 2 is chosen; with 0, 1 and 2 in use the scan
                    // reaches 3.
                    for (int i = 0; i <= numberOfSinkSignals + 1; i++) {
                        if (!sinkSignals.Where( s => ( s.Attributes as Tumbleweed.FunctionalElements.SinkSignal ).ElementIndex == i ).Any()) {
                            deviceSinkSignal.ElementIndex = i;
                            break;
                        }
                    }
                }
                else {
                    // With no output of this kind yet, numbering starts at index 0.
                    deviceSinkSignal.ElementIndex = 0;
                }
                // Displayed numbers are one-based, so index 2 produces names ending in 3.
                int signalNumberOutput = deviceSinkSignal.ElementIndex + 1;
                deviceSinkSignal.ShortName = $"{shortBaseName} {signalNumberOutput}";
                deviceSinkSignal.FullName = $"{fullBaseName} {signalNumberOutput}";
            }
            return initialized;
        }


        /// <summary>
        /// Инициализирует связи между фукц. сигналами
        /// </summary>
        public void InitializeLinksBetweenInternalSignals() {
            // Each internal source looks up, across all sheets, the internal sink whose Id equals
            // its AssociatedOutputId; a source with no match stays unlinked and no error is
            // raised.
            foreach (var diagramOutputsCircuitSignalVM in InternalSourceSignals ) {

                var diagramInputsCircuitSignalVM = InternalSinkSignals.FirstOrDefault( sink => sink.Id == ( diagramOutputsCircuitSignalVM.Attributes as InternalSourceSignal ).AssociatedOutputId );

                if (diagramInputsCircuitSignalVM != null) {
                    Tumbleweed.FunctionalElements.InternalSourceSignal outputCircuitSignal = diagramOutputsCircuitSignalVM.Attributes as Tumbleweed.FunctionalElements.InternalSourceSignal;
                    (diagramInputsCircuitSignalVM.Attributes as InternalSinkSignal).AssociateWithInput( outputCircuitSignal );
                }
            }
        }

        /// <summary>
        /// Binds each variable value to the variable whose Id equals its GuidOfReferencedVariable;
        /// a value that names no existing variable stays unbound.
        /// </summary>
        public void InitializeVariableValues() {
            
            foreach (var varValueVM in VariableValues) {
                
                var var = Variables.FirstOrDefault( item => item.Id == ( varValueVM.Attributes as VariableValue ).GuidOfReferencedVariable );
                
                if (var != null) {
                    ( var.Attributes as Variable ).AssociateWithValue( varValueVM.Attributes as VariableValue );
                }
            }

        }

        #endregion

        #region DIAGRAMS(SHEETS)_MANAGEMENT
        /// <summary>
        /// Коллекция диаграмм-листов, из которых состоит схема
        /// </summary>
        public ObservableCollection<DiagramViewModel> DiagramCollection { get; }

        private DiagramViewModel selectedDiagram;
        public DiagramViewModel SelectedDiagram {
            get => selectedDiagram;
            set {
                // Reference comparison means that selecting the same sheet object again raises no
                // notification.
                if (!ReferenceEquals( selectedDiagram, value )) {
                    selectedDiagram = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Flattened view over every sheet, re-enumerated on each access, so every typed query
        /// below reflects current contents and costs a walk over all items.
        /// </summary>
        public IEnumerable<DiagramItemViewModelBase> Items => DiagramCollection.SelectMany( ( diagram ) => diagram.Items );
        public IEnumerable<DiagramConnectionViewModel> Connections => Items.OfType<DiagramConnectionViewModel>();

        public IEnumerable<DiagramFunctionalElementViewModel> FunctionalElements =>
            Items.OfType<DiagramFunctionalElementViewModel>();

        public IEnumerable<DiagramSignalViewModel> Signals => Items.OfType<DiagramSignalViewModel>();
        public IEnumerable<DiagramBinarySinkSignalViewModel> BinarySinkSignals => Items.OfType<DiagramBinarySinkSignalViewModel>();
        public IEnumerable<DiagramBinarySourceSignalViewModel> BinarySourceSignals => Items.OfType<DiagramBinarySourceSignalViewModel>();
        public IEnumerable<DiagramAnalogSinkSignalViewModel> AnalogSinkSignals => Items.OfType<DiagramAnalogSinkSignalViewModel>();
        public IEnumerable<DiagramAnalogSourceSignalViewModel> AnalogSourceSignals => Items.OfType<DiagramAnalogSourceSignalViewModel>();
        public IEnumerable<DiagramInternalSinkSignalViewModel> InternalSinkSignals => Items.OfType<DiagramInternalSinkSignalViewModel>();
        public IEnumerable<DiagramInternalSourceSignalViewModel> InternalSourceSignals => Items.OfType<DiagramInternalSourceSignalViewModel>();
        public IEnumerable<DiagramBooleanVariableViewModel> BooleanVariables => Items.OfType<DiagramBooleanVariableViewModel>();
        public IEnumerable<DiagramIntegerVariableViewModel> IntegerVariables => Items.OfType<DiagramIntegerVariableViewModel>();
        public IEnumerable<DiagramRealVariableViewModel> RealVariables => Items.OfType<DiagramRealVariableViewModel>();
        public IEnumerable<DiagramVariableViewModel> Variables => Items.OfType<DiagramVariableViewModel>();
        public IEnumerable<DiagramVariableValueViewModel> VariableValues => Items.OfType<DiagramVariableValueViewModel>();
        public IEnumerable<DiagramBooleanVariableValueViewModel> BooleanVariableValues => Items.OfType<DiagramBooleanVariableValueViewModel>();
        public IEnumerable<DiagramIntegerVariableValueViewModel> IntegerVariableValues => Items.OfType<DiagramIntegerVariableValueViewModel>();
        public IEnumerable<DiagramRealVariableValueViewModel> RealVariableValues => Items.OfType<DiagramRealVariableValueViewModel>();
        public IEnumerable<DiagramInputCommandViewModel> InputCommands => Items.OfType<DiagramInputCommandViewModel>();
        public IEnumerable<DiagramBooleanInputCommandViewModel> BooleanInputCommands => Items.OfType<DiagramBooleanInputCommandViewModel>();
        public IEnumerable<DiagramIntegerInputCommandViewModel> IntegerInputCommands => Items.OfType<DiagramIntegerInputCommandViewModel>();
        public IEnumerable<DiagramRealInputCommandViewModel> RealInputCommands => Items.OfType<DiagramRealInputCommandViewModel>();

        /// <summary>
        /// Returns the first boolean variable with the given bytecode index, or null when none has
        /// it; the integer and real versions below work the same way.
        /// </summary>
        public DiagramBooleanVariableViewModel GetBooleanVariable( int indexOfVariableForBytecode ) {
            return BooleanVariables.FirstOrDefault(vm => ( vm.Attributes as Variable ).IndexOfVariableForBytecode == indexOfVariableForBytecode );
        }
        public DiagramIntegerVariableViewModel GetIntegerVariable( int indexOfVariableForBytecode ) {
            return IntegerVariables.FirstOrDefault( vm => ( vm.Attributes as Variable ).IndexOfVariableForBytecode == indexOfVariableForBytecode );
        }
        public DiagramRealVariableViewModel GetRealVariable( int indexOfVariableForBytecode ) {
            return RealVariables.FirstOrDefault( vm => ( vm.Attributes as Variable ).IndexOfVariableForBytecode == indexOfVariableForBytecode );
        }

        /// <summary>
        /// Counts variables on all sheets whose name matches exactly with the case-sensitive
        /// ordinal string comparison; a result above one means several variables share the name,
        /// and zero means none has it.
        /// </summary>
        public int GetVariableCount(string name) {
            return Variables.Count( vm => ( vm.Attributes as Variable ).Name == name );
        }

        public int GetInputCommandCount( string name ) {
            return InputCommands.Count( vm => ( vm.Attributes as InputCommand ).Name == name );
        }

        public DiagramFunctionalElementViewModel GetFunctionalElement( int indexForBytecode ) {
            return FunctionalElements.FirstOrDefault( vm => ( vm.Attributes as FunctionalElement ).IndexForBytecode == indexForBytecode );
        }
        #endregion

        #region INTERVIEW_DIAGRAM_INTERFACE

        public DiagramViewModel GetDiagram( Guid diagramId ) {
            return DiagramCollection.FirstOrDefault( d => d.Id == diagramId );
        }

        /// <summary>
        /// Sheet numbers are one-based and follow collection order, so a sheet added to three
        /// existing ones gets number 4; an empty or null name is replaced by the sheet's default
        /// name.
        /// </summary>
        public void AddDiagram( DiagramViewModel diagram ) {
            diagram.Number = DiagramCollection.Count + 1;
            if ( String.IsNullOrEmpty( diagram.Name ) ) {
                diagram.Name = diagram.DefaultName; 
            }
            DiagramCollection.Add( diagram );
            // Goes through HasUnsavedChanges, which also flags the project and switches to editor
            // mode.
            HasUnsavedChanges = true;
        }

        public void RemoveDiagram( DiagramViewModel diagram ) {
            // The position is taken before removal so that the sheets after it can be renumbered.
            int diagramindex = DiagramCollection.IndexOf( diagram );
            
            // Selecting and deleting all items first runs the sheet's own item-removal logic for
            // each item before the sheet leaves the collection.
            diagram.SelectAllItemsCommand.Execute( null );
            diagram.RemoveSelectedItemsCommand.Execute( null );
            
            DiagramCollection.Remove( diagram );
            if ( diagramindex < DiagramCollection.Count ) {
                // Each later sheet moves down by one: removing sheet 2 of 4 turns sheets 3 and 4
                // into 2 and 3.
                for ( int i = diagramindex; i < DiagramCollection.Count; i++ ) {
                    DiagramCollection[ i ].Number--;
                }
            }
            HasUnsavedChanges = true;
        }

        /// <summary>
        /// Every sheet runs CheckSignals with no early exit, even after one has failed; the device
        /// flag becomes true when any sheet reports invalid signals.
        /// </summary>
        public void CheckAllSignals() {
            bool invalidExist = false;
            foreach ( var diagram in DiagramCollection ) {
                if ( !diagram.CheckSignals() ) {
                    invalidExist = true;
                }
            }
            HasInvalidSignals = invalidExist;
        }

        /// <summary>
        /// Collects sheets holding a binary source, other than the given instance, that shares its
        /// ElementIndex; each sheet appears at most once, however many matches it holds.
        /// </summary>
        public List<DiagramViewModel> GetListOfDiagramsUsingBinaryInput( BinarySourceSignal currentSignal ) {
            List<DiagramViewModel> diagrams = new List<DiagramViewModel>();
            foreach ( var diagram in DiagramCollection ) {
                foreach ( var s in diagram.DigitalSourceSignals ) {
                    BinarySourceSignal s2 = ( s.Attributes as BinarySourceSignal );
                    // Reference comparison skips only the very object passed in, so another source
                    // with the same index on the same sheet still counts.
                    if ( s2 == currentSignal) continue;
                    if ( s2.ElementIndex == currentSignal.ElementIndex ) {
                        if (!diagrams.Contains(diagram))  diagrams.Add( diagram );
                    }
                }
            }
            return diagrams;
        }
   
        /// <summary>
        /// Remaining capacity is maximum minus current use; for example, 120 allowed elements with
        /// 45 in use leaves 75.
        /// </summary>
        public void UpdateUsageStatistics() {
            NumberOfAvailableFunctionalElements = MaxTotalNumberOfFunctionalElements - GetCountOfReallyFunctionalElements();
            NumberOfAvailableOutputSignals = MaxNumberOfOutputSignals - GetCountOfOutputSignals();
        }

        /// <summary>
        /// The internal sink and source signal counts are subtracted from the functional-element
        /// count, so they do not consume element capacity.
        /// </summary>
        public uint GetCountOfReallyFunctionalElements() {
            return (uint)(FunctionalElements.Count() 
                - InternalSinkSignals.Count() 
                - InternalSourceSignals.Count());
        }

        /// <summary>
        /// Binary and analog outputs count together, matching the single shared output limit.
        /// </summary>
        public uint GetCountOfOutputSignals() {
            return (uint) ( BinarySinkSignals.Count() + AnalogSinkSignals.Count() );
        }
  
        #endregion

        #region AUXILIARY_METHODS

        /// <summary>
        /// Builds the stored block: a 4-byte structure version, the timestamp, a CRC32 of those
        /// header bytes, a CRC32 covering the XML length field plus the XML, the 4-byte length, and
        /// then the UTF-8 XML, all in BitConverter's native byte order. With the 8-byte timestamp
        /// that BytesToXElement reads, 100 bytes of XML give a 124-byte block.
        /// </summary>
        public byte[] XmlDataToBytes() {

            List<byte> diagramData = new List<byte>();

            try {
                // Timestamp is refreshed on every save, so it records when this block was built.
                Timestamp = DateTime.UtcNow;

                Crc32 crc32 = new Crc32();

                // [ version of structure ]
                diagramData.AddRange( BitConverter.GetBytes( DeviceViewModel.StructureVersion ) );
                // [ sizeof( timestamp ) ]
                diagramData.AddRange( BitConverter.GetBytes( Helpers.Utils.DateTimeToUnixTime( Timestamp ) ) );
                // calculate CRC32 for attributes part of the header
                crc32.Append( diagramData.ToArray() );
                // [ sizeof( CRC32 for attributes) ]
                diagramData.AddRange( BitConverter.GetBytes( crc32.GetCurrentHashAsUInt32() ) );

                // Reset starts a fresh checksum so the data CRC does not include the header bytes.
                crc32.Reset();

                // [ content of the diagram in xml  ]  
                byte[] diagramXElement = System.Text.Encoding.UTF8.GetBytes( ToXElement().ToString() );
                // [ sizeof diagramXElement ]
                byte[] lengthOfXElement = BitConverter.GetBytes( diagramXElement.Length );
                // The length field is hashed before the XML bytes, matching the order in which
                // BytesToXElement appends them.
                crc32.Append( lengthOfXElement );
                crc32.Append( diagramXElement );
                
                // The data CRC is written ahead of the length field it covers, which is where the
                // reader expects to find it.
                diagramData.AddRange( BitConverter.GetBytes( crc32.GetCurrentHashAsUInt32() ) );
                diagramData.AddRange( lengthOfXElement );
                diagramData.AddRange( diagramXElement );

            }
            catch ( System.Text.DecoderFallbackException ) {
                // Decoder and argument errors raised while building the block are both reported as
                // ErrorInUTF8Encoding.
                throw new ErrorInUTF8Encoding();
            }
            catch ( ArgumentException ) {
                throw new ErrorInUTF8Encoding();
            }

            return diagramData.ToArray();
        }

        /// <summary>
        /// NotifyPropertyChanged() - generate an event when some property of this obj has been changed
        /// </summary>
        /// <param name="name">property name</param>
        public void NotifyPropertyChanged( [CallerMemberName] string name = null ) {
            // CallerMemberName fills in the calling property's name, so the setters call this
            // without arguments.
            if ( PropertyChanged != null )
                PropertyChanged.Invoke( this, new PropertyChangedEventArgs( name ) );
        }

        /// <summary>
        /// Reverses XmlDataToBytes step by step, with i as the read offset. It returns null for
        /// null or empty input and for a zero-length XML section, checks the version and both
        /// checksums before parsing with a distinct exception for each failure, and reports
        /// out-of-range or null argument errors from a truncated block as InvalidDiagramStructure.
        /// </summary>
        private XElement BytesToXElement( byte[] diagramData ) {
            XElement devXElement = null;

            if ( diagramData != null && diagramData.Length != 0 ) {
                
                try {
                    Crc32 crc32 = new Crc32();
                    int i = 0;

                    // check from 4-bytes structure "version of file/diagram structure" (the version when diagram has been formed)
                    uint v = BitConverter.ToUInt32( diagramData, i );
                    i += 4;
                    // Only the single current structure version is accepted; any other value stops
                    // the load.
                    if ( v != DeviceViewModel.StructureVersion ) {
                        throw new UnsupportedVersionOfDiagramStructure();
                    }

                    // check from 8-bytes structure "timestamp"
                    long dateLong = BitConverter.ToInt64( diagramData, i );
                    i += 8;
                    // Timestamp is assigned before any checksum is verified, so it changes even
                    // when the block is rejected further on.
                    Timestamp = Helpers.Utils.UnixTimeToDateTime( dateLong );

                    // check from 4 - bytes structure "crc32 of preCode" - crc32 of the header of file/diagram attrs
                    crc32.Append( new ReadOnlySpan<byte>(diagramData,0, i ) );
                    uint crc32bin = BitConverter.ToUInt32( diagramData, i );
                    i += 4;

                    if ( crc32bin != crc32.GetCurrentHashAsUInt32() ) {
                        throw new CRCMismatchForDiagramHeading();
                    }

                    // The data CRC is computed over the 4-byte length field and the XML bytes, not
                    // over the stored CRC itself, mirroring the writer.
                    crc32.Reset();
                    // check from 4-bytes structure "crc32 of contains of diagram"
                    uint crc32Data = BitConverter.ToUInt32( diagramData, i );
                    i += 4;

                    // check from 4-bytes structure "size of diagram xml" 

                    crc32.Append( new ReadOnlySpan<byte>( diagramData, i, 4 ));
                    int j = BitConverter.ToInt32( diagramData, i );
                    i += 4;

                    // calculate crc32 from data and compare checksums
                    crc32.Append( new ReadOnlySpan<byte>( diagramData, i, j ) );

                    if (crc32Data != crc32.GetCurrentHashAsUInt32() ) {
                        throw new CRCMismatchForDiagramData();
                    }

                    // A zero length passes the checksum but leaves the result null, which the
                    // loading constructor then replaces with a default sheet.
                    if ( j != 0 ) {
                        try { 
                        // размер блока с описанием диаграммы
                            devXElement = XElement.Parse( System.Text.Encoding.UTF8.GetString( diagramData, i, j ) );
                        }
                        catch ( System.Text.DecoderFallbackException ) {
                            throw new ErrorInUTF8Encoding();
                        }
                        catch ( ArgumentException ) {
                            throw new ErrorInUTF8Encoding();
                        }
                    }
                } 
                catch ( ArgumentOutOfRangeException ) {
                    throw new InvalidDiagramStructure();
                }
                catch ( ArgumentNullException ) {
                    throw new InvalidDiagramStructure();
                }
            }
            
            return devXElement;
        }

        /// <summary>
        /// Resets type, subtype and version, then matches the upper-cased first dash-separated
        /// token against known type names and the second token against subtype names, and reads the
        /// version from the last token when there are at least three tokens. When no type matched,
        /// it retries with underscore-separated tokens.
        /// </summary>
        private void ParseDeviceName( string name ) {
            Type = DeviceType.Unknown;
            Subtype = DeviceSubtype.Unknown;
            // The Version object is created once and then reused, with its fields reset on every
            // parse.
            if ( Version == null ) {
                Version = new SoftwareVersion();
            }
            Version.Major = 0;
            Version.Minor = 0;

            // "Altei-UZT-0.50"

            string[] tokens = name.Split( '-' );

            if ( tokens.Length >= 1)
            {
                string auxToken = tokens[0].ToUpper();
                if ( auxToken == "АЛТЕЙ" ) {
                    Type = DeviceType.Altei;
                    if ( tokens.Length >= 2) {
                        auxToken = tokens[1].ToUpper();
                        if ( auxToken == "БЗП" ) {
                            Subtype = DeviceSubtype.BZP;
                        }
                        if ( auxToken == "ОЗТ" ) {
                            Subtype = DeviceSubtype.OZT;
                        }
                        if ( auxToken == "УЗТ" ) {
                            Subtype = DeviceSubtype.UZT;
                        }
                        if ( auxToken == "ПЛК" ) {
                            Subtype = DeviceSubtype.PLK;
                        }
                    }
                }
                else if (auxToken == "LIME PLUS" || (auxToken == "ЛАЙМ" && tokens.Length >= 2 && tokens[1].ToUpper() == "ПЛЮС") ) {
                    Type = DeviceType.LimePlus;
                }
                else if ( auxToken == "АЛТЕЙ01" || (auxToken == "АЛТЕЙ" && tokens.Length >= 2 && tokens[1] == "01") ) {
                    Type = DeviceType.Altei01;
                }
                else if ( auxToken == "ИРИС" ) {
                    Type = DeviceType.Iris;
                    if ( tokens.Length >= 2 && tokens[1].ToUpper() == "DIN" ) {
                        Subtype = DeviceSubtype.DIN;
                    }
                }
            }
            // The version is read from the last token even when no type matched. For a name such
            // as A-B-2.07, Major is 2 and Minor is 7, so Value is 2.07; a part that fails to parse
            // stays 0.
            if (tokens.Length >= 3) {
                string[] temp = tokens[tokens.Length - 1].Split('.'); 
                if (temp.Length >= 1) {
                    Int32.TryParse( temp[0], out Version.Major );
                }
                if (temp.Length >= 2) {
                    Int32.TryParse( temp[1], out Version.Minor );
                }
            }
            // The underscore form is tried only when the dash form found no type, and it leaves
            // the version found above untouched.
            if ( Type == DeviceType.Unknown ) {
                tokens = name.Split( '_' );
                if ( tokens.Length >= 1 ) {
                    if ( tokens[0].ToUpper() == "ELRITOR" ) {
                        Type = DeviceType.Elritor;
                        if ( tokens.Length >= 2 ) {
                            string auxToken = tokens[1].ToUpper();
                            if ( auxToken == "USPD" ) {
                                Subtype = DeviceSubtype.USPD;
                            }
                            else if ( auxToken == "DIN" ) {
                                Subtype = DeviceSubtype.DIN;
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region AUXILIARY_TYPES
        /// <summary>
        /// Unknown is the first member, so it is also the default value of the enum.
        /// </summary>
        public enum DeviceType {
            Unknown,
            Altei,
            LimePlus,
            Altei01,
            Elritor,
            Iris
        }

        public enum DeviceSubtype {
            Unknown,
            UZT,
            OZT,
            BZP,
            PLK,
            DIN,
            USPD
        }

        public class SoftwareVersion {
            public int Major;
            public int Minor;
            /// <summary>
            /// Minor counts hundredths: Major 1 with Minor 50 gives 1.5, while Minor 5 gives 1.05.
            /// </summary>
            public double Value => Major + Minor / 100d;
        }

      #endregion

    }
}
