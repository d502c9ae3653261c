/*
 * Writes the U1/U2 filter block into device bytecode. After whatever the base class writes, it
 * copies the three phase-to-phase voltage inputs and a message-blocking input from the diagram's
 * argument list, then reserves two float output slots. The order of the Add calls is the layout
 * the device reads, so reordering or inserting a call shifts every later field.
 */
using System.Collections.Generic;
using System.Printing;
using System.Windows;

using Tumbleweed.Helpers;
using static Tumbleweed.Helpers.Bytecode;
using Tumbleweed.ViewModels;

namespace Tumbleweed.FunctionalElements
{
    [HelpTopic("")]
    internal sealed class U1U2FilterByPhaseToPhaseVoltages : FunctionalElement
    {
        #region Public
        #region Properties
        #region Static
        public static string TypeNameForLibrary => "Фильтр U1, U2";
        public static string TypeNameForPropertiesDialogTitle => "Фильтр U1, U2";
        public override FunctionID FunctionID => FunctionID.U1U2FilterByPhaseToPhaseVoltages;
        #endregion
        #endregion

        #region Methods
        #region Constructors
        public U1U2FilterByPhaseToPhaseVoltages(DiagramU1U2FilterByPhaseToPhaseVoltagesViewModel parent) : base(parent) { }
        #endregion

        /// <summary>
        /// Reads functionArguments by fixed indexes 0 to 3, so the list must hold at least four
        /// entries in the order U_AB, U_BC, U_CA, then blocking. With a shorter list the indexer
        /// fails partway, and the bytecode is left holding only the fields already added.
        /// </summary>
        public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
        {
            base.ToBytecode(bytecode, functionArguments);
            // [диаграммное_имя_входа_канала_4_где_отсутствует_ТС] float U_AB;
            bytecode.Add(functionArguments[0]);
            // [диаграммное_имя_входа_канала_5_где_отсутствует_ТС] float U_BC;
            bytecode.Add(functionArguments[1]);
            // [диаграммное_имя_входа_канала_6_где_отсутствует_ТС] float U_CA;
            bytecode.Add(functionArguments[2]);
            // [диаграммное_имя_входа_поканально_блокируют_сообщения_о_симметрии] int_bool message_block;
            bytecode.Add(functionArguments[3]);
            // float U1;
            bytecode.Add(0f);
            // float U2;
            bytecode.Add(0f);
        }
        #endregion
        #endregion
    }
}
