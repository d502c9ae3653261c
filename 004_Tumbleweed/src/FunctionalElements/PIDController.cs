/*
 * Holds the settings of a PID controller element: three coefficients that start at 1.0, a control
 * cycle, a setpoint and lower and upper output limits. Each setter raises NotifyPropertyChanged
 * only when the value actually changes. Unlike the setters in InputCommand, these do not call
 * DiagramEntity.NotifyPropertyChanging first. ToBytecode writes the base part, eight function
 * arguments, the data type of the output connector and three zero floats, in that order.
 */
using System.Collections.Generic;
using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    /// <summary>
    /// ПИД-регулятор.
    /// </summary>
    [HelpTopic("blok__pid_regulyator_.htm")]
    internal sealed class PIDController : FunctionalElement
    {
        #region Свойства


        /// <summary>
        /// Имя типа элемента для отображения в библиотеке.
        /// </summary>
        static public string TypeNameForLibrary
        {
            // The library name and the dialog title name are the same text.
            get { return "ПИД-регулятор"; }
        }

        /// <summary>
        /// Имя типа элемента для отображения в заголовке диалога настройки.
        /// </summary>
        static public string TypeNameForPropertiesDialogTitle
        {
            get { return "ПИД-регулятор"; }
        }

        /// <summary>
        /// Код функционального элемента для байт-кода.
        /// </summary>
        public override FunctionID FunctionID
        {
            get { return FunctionID.PIDController; }
        }

        /// <summary>
        /// Unit gains are the starting values for a new controller.
        /// </summary>
        private double proportionalCoefficient = 1.0;
        /// <summary>
        /// Коэффициент пропорционального регулирования.
        /// </summary>
        public double ProportionalCoefficient
        {
            get { return proportionalCoefficient; }
            set
            {
                // Exact double comparison. Writing NaN always passes the check, because NaN !=
                // NaN, so each such write raises a notification.
                if (proportionalCoefficient != value)
                {
                    // Only the change notification is raised here; no NotifyPropertyChanging call
                    // precedes the store.
                    proportionalCoefficient = value;
                    NotifyPropertyChanged("ProportionalCoefficient");
                }
            }
        }

        private double integralCoefficient = 1.0;
        /// <summary>
        /// Коэффициент интегрального регулирования.
        /// </summary>
        public double IntegralCoefficient
        {
            get { return integralCoefficient; }
            set
            {
                if (integralCoefficient != value)
                {
                    integralCoefficient = value;
                    NotifyPropertyChanged("IntegralCoefficient");
                }
            }
        }

        private double derivativeCoefficient = 1.0;
        /// <summary>
        /// Коэффициент дифференциального регулирования.
        /// </summary>
        public double DerivativeCoefficient
        {
            get { return derivativeCoefficient; }
            set
            {
                if (derivativeCoefficient != value)
                {
                    derivativeCoefficient = value;
                    NotifyPropertyChanged("DerivativeCoefficient");
                }
            }
        }

        /// <summary>
        /// Starts at 0.0 seconds until set.
        /// </summary>
        private double controlCycle;
        /// <summary>
        /// Цикл регулирования (управления) T (с).
        /// </summary>
        public double ControlCycle
        {
            get { return controlCycle; }
            set
            {
                if (controlCycle != value)
                {
                    controlCycle = value;
                    NotifyPropertyChanged("ControlCycle");
                }
            }
        }

        /// <summary>
        /// Starts at 0.0. The setter accepts any double.
        /// </summary>
        private double setpoint;
        /// <summary>
        /// Заданное значение (уставка регулятора) eH.
        /// </summary>
        public double Setpoint
        {
            get { return setpoint; }
            set
            {
                if (setpoint != value)
                {
                    setpoint = value;
                    NotifyPropertyChanged("Setpoint");
                }
            }
        }

        /// <summary>
        /// The limits start at 0.0 and each setter accepts any value; nothing in this class orders
        /// Ymin against Ymax.
        /// </summary>
        private double ymin;
        /// <summary>
        /// Нижний предел выходного значения (регулируемой величины).
        /// </summary>
        public double Ymin
        {
            get { return ymin; }
            set
            {
                if (ymin != value)
                {
                    ymin = value;
                    NotifyPropertyChanged("Ymin");
                }
            }
        }

        private double ymax;
        /// <summary>
        /// Верхний предел выходного значения (регулируемой величины).
        /// </summary>
        public double Ymax
        {
            get { return ymax; }
            set
            {
                if (ymax != value)
                {
                    ymax = value;
                    NotifyPropertyChanged("Ymax");
                }
            }
        }


        #endregion Свойства


        #region Конструктор

        /// <summary>
        /// ПИД-регулятор.
        /// </summary>
        /// <param name="parent">Предок.</param>
        public PIDController(DiagramPIDControllerViewModel parent)
            : base(parent)
        {
        }

        #endregion Конструктор


        #region Байт-код


        /// <summary>
        /// Добавить параметры.
        /// </summary>
        /// <param name="bytecode">байт-код.</param>
        /// <param name="functionArguments">Список аргументов функционального элемента.</param>
        public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
        {
            // The base part is written first, and the fields below follow it in a fixed order.
            base.ToBytecode(bytecode, functionArguments);
            // functionArguments must hold at least eight entries; fewer make the indexer throw.
            for (var i = 0; i < 8; i++)
            {
                bytecode.Add(functionArguments[i]);
            }
            // The data type of output connector 0 is read from the diagram view model, which is
            // cast to DiagramFunctionalElementViewModel.
            bytecode.Add(((DiagramFunctionalElementViewModel)DiagramEntity).GetConnectorDataType(ConnectorViewModel.ConnectorType.Output, 0));
            // Three float zeros complete the block after the connector data type.
            bytecode.Add(0.0f);
            bytecode.Add(0.0f);
            bytecode.Add(0.0f);
        }


        #endregion Байт-код
    }
}
