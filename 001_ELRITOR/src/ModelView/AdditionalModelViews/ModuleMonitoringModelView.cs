/*
 * Exposes the device model's extension input, output and flexible-logic bytecode sections to the
 * monitoring view, together with six bindable collections of discrete and analog channels. The
 * constructor fills the collections once with fixed literal entries, and nothing here derives them
 * from those sections. After each configuration parse, only a refresh of all bindings is raised.
 * That re-reads the section properties from the model, while the collections keep their entries.
 */
using System.Collections.ObjectModel;
using ELRITOR.Model;
using ELRITOR.Model.AdditionalModels;


namespace ELRITOR.ModelView.AdditionalModelViews
{
    public class ModuleMonitoringModelView : Notifier
    {
        public DeviceModel model => DeviceModel.GetInstans();

        /// <summary>
        /// Each section property reads the model on every access instead of caching, so a refresh
        /// after a parse returns the current sections.
        /// </summary>
        public DeviceConfiguration.Sections.DInpExt DInpExt0 => model.DInpExt0;

        public DeviceConfiguration.Sections.DOutExt DOutExt0 => model.DOutExt0;

        public DeviceConfiguration.Sections.AInpExt AInpExt0 => model.AInpExt0;

        public DeviceConfiguration.Sections.AOutExt AOutExt0 => model.AOutExt0;

        public Configuration.Sections.FLByteCode FLByteCode0 => model.FLByteCode0;

        /// <summary>
        /// Each collection property raises a notification only when a new collection is assigned.
        /// Entries added to or removed from a collection rely on the collection's own change
        /// events.
        /// </summary>
        private ObservableCollection<DiscreteInputOutput> discreteInputsList;
        public ObservableCollection<DiscreteInputOutput> DiscreteInputsList
        {
            get { return discreteInputsList; }
            set
            {
                discreteInputsList = value;
                NotifyPropertyChanged("DiscreteInputsList");
            }
        }

        private ObservableCollection<DiscreteInputOutput> discreteOutputsList;
        public ObservableCollection<DiscreteInputOutput> DiscreteOutputsList
        {
            get { return discreteOutputsList; }
            set
            {
                discreteOutputsList = value;
                NotifyPropertyChanged("DiscreteOutputsList");
            }
        }

        private ObservableCollection<AnalogInputOutput> analogInputsList;
        public ObservableCollection<AnalogInputOutput> AnalogInputsList
        {
            get { return analogInputsList; }
            set
            {
                analogInputsList = value;
                NotifyPropertyChanged("AnalogInputsList");
            }
        }

        private ObservableCollection<AnalogInputOutput> analogOutputsList;
        public ObservableCollection<AnalogInputOutput> AnalogOutputsList
        {
            get { return analogOutputsList; }
            set
            {
                analogOutputsList = value;

                NotifyPropertyChanged("AnalogOutputsList");
            }
        }

        private ObservableCollection<DiscreteInputOutput> discreteOutputsFliexibleLogicList;
        public ObservableCollection<DiscreteInputOutput> DiscreteOutputsFliexibleLogicList
        {
            get { return discreteOutputsFliexibleLogicList; }
            set
            {
                discreteOutputsFliexibleLogicList = value;
                NotifyPropertyChanged("DiscreteOutputsFliexibleLogicList");
            }
        }

        private ObservableCollection<AnalogInputOutput> analogOutputsFliexibleLogicList;
        public ObservableCollection<AnalogInputOutput> AnalogOutputsFliexibleLogicList
        {
            get { return analogOutputsFliexibleLogicList; }
            set
            {
                analogOutputsFliexibleLogicList = value;
                NotifyPropertyChanged("AnalogOutputsFliexibleLogicList");
            }
        }

        public ModuleMonitoringModelView()
        {
            // Ten discrete inputs numbered 1 to 10. DiscreteInputOutput takes a flag, a prefix, a
            // number and a text, in that order.
            DiscreteInputsList = new ObservableCollection<DiscreteInputOutput>()
            {
                new DiscreteInputOutput(true, "DI", 1, "РПО"),
                new DiscreteInputOutput(false, "DI", 2, "РПВ"),
                new DiscreteInputOutput(true, "DI", 3, "Блокировка ВКЛ"),
                new DiscreteInputOutput(false, "DI", 4, "Вход 4"),
                new DiscreteInputOutput(false, "DI", 5, "ДУ"),
                new DiscreteInputOutput(false, "DI", 6, "Разгрузка"),
                new DiscreteInputOutput(false, "DI", 7, "Вход 7"),
                new DiscreteInputOutput(false, "DI", 8, "Вход 8"),
                new DiscreteInputOutput(false, "DI", 9, "Вход 9"),
                new DiscreteInputOutput(false, "DI", 10, "Вход 10")
            };

            // Nine discrete outputs numbered 1 to 9 with the DO prefix.
            DiscreteOutputsList = new ObservableCollection<DiscreteInputOutput>()
            {
                new DiscreteInputOutput(false, "DO", 1, "РПО"),
                new DiscreteInputOutput(true, "DO", 2, "РПВ"),
                new DiscreteInputOutput(false, "DO", 3, "Включить"),
                new DiscreteInputOutput(true, "DO", 4, "Выход 4"),
                new DiscreteInputOutput(false, "DO", 5, "Отключить"),
                new DiscreteInputOutput(false, "DO", 6, "Приключить"),
                new DiscreteInputOutput(false, "DO", 7, "Вход 7"),
                new DiscreteInputOutput(false, "DO", 8, "Вход 8"),
                new DiscreteInputOutput(false, "DO", 9, "Вход 9")
            };

            // Six analog inputs. AnalogInputOutput takes a prefix, a number, a numeric value and a
            // text, in that order.
            AnalogInputsList = new ObservableCollection<AnalogInputOutput>()
            {
                new AnalogInputOutput("AI", 1, 7.215, "птурб осн"),
                new AnalogInputOutput("AI", 2, 7.195, "птурб рез"),
                new AnalogInputOutput("AI", 3, 7.278, "птурб авар"),
                new AnalogInputOutput("AI", 4, 0, "Вход 4"),
                new AnalogInputOutput("AI", 5, 14.175, "положение НА осн"),
                new AnalogInputOutput("AI", 6, 14.211, "положение НА рез")
            };

            // Four analog outputs that reuse the values and texts of the first four analog inputs.
            AnalogOutputsList = new ObservableCollection<AnalogInputOutput>()
            {
                new AnalogInputOutput("AO", 1, 7.215, "птурб осн"),
                new AnalogInputOutput("AO", 2, 7.195, "птурб рез"),
                new AnalogInputOutput("AO", 3, 7.278, "птурб авар"),
                new AnalogInputOutput("AO", 4, 0, "Вход 4"),
            };

            // Six flexible-logic discrete outputs whose flags alternate, starting with true.
            DiscreteOutputsFliexibleLogicList = new ObservableCollection<DiscreteInputOutput>()
            {
                new DiscreteInputOutput(true, "FLDO", 1, "Iсраб"),
                new DiscreteInputOutput(false, "FLDO", 2, "Iсраю"),
                new DiscreteInputOutput(true, "FLDO", 3, "Iсраб"),
                new DiscreteInputOutput(false, "FLDO", 4, "Iсраю"),
                new DiscreteInputOutput(true, "FLDO", 5, "Iсраб"),
                new DiscreteInputOutput(false, "FLDO", 6, "Iсраю")
            };

            // Six flexible-logic analog outputs that repeat the analog input values and texts
            // under the FLAO prefix.
            AnalogOutputsFliexibleLogicList = new ObservableCollection<AnalogInputOutput>()
            {
                new AnalogInputOutput("FLAO", 1, 7.215, "птурб осн"),
                new AnalogInputOutput("FLAO", 2, 7.195, "птурб рез"),
                new AnalogInputOutput("FLAO", 3, 7.278, "птурб авар"),
                new AnalogInputOutput("FLAO", 4, 0, "Вход 4"),
                new AnalogInputOutput("FLAO", 5, 14.175, "положение НА осн"),
                new AnalogInputOutput("FLAO", 6, 14.211, "положение НА рез")
            };
            // Subscribed last, after every collection has been assigned.
            model.ParseConfigComplete += Model_ParseConfigComplete;
        }

        private void Model_ParseConfigComplete()
        {
            // A null name refreshes every binding. The collections are not rebuilt, so their
            // entries stay as set above.
            NotifyPropertyChanged(null);
        }
    }
}
