/*
 * Writes the V1, V2, 3V0 filter block into device bytecode. After the base class's part, it copies
 * six diagram inputs, three phase currents followed by three phase-to-phase voltages, then appends
 * three float slots set to zero. The fixed order of the Add calls decides where each field sits,
 * so inserting or reordering a call shifts every later field and breaks the layout.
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
    internal sealed class V1V23V0FilterByPhaseValues : FunctionalElement
    {
        #region Public
        #region Properties
        #region Static
        public static string TypeNameForLibrary => "Фильтр V1, V2, 3V0";
        public static string TypeNameForPropertiesDialogTitle => "Фильтр V1, V2, 3V0";
        public override FunctionID FunctionID => FunctionID.V1V23V0FilterByPhaseValues;
        #endregion
        #endregion

        #region Methods
        #region Constructors
        public V1V23V0FilterByPhaseValues(DiagramV1V23V0FilterByPhaseValuesViewModel parent) : base(parent) { }
        #endregion

        /// <summary>
        /// Indexes functionArguments 0 to 5 directly, expecting currents first and voltages after
        /// them. With fewer than six entries the indexer fails partway, and the bytecode is left
        /// holding only the fields already added.
        /// </summary>
        public override void ToBytecode(Bytecode bytecode, IList<FunctionArgument> functionArguments)
        {
            base.ToBytecode(bytecode, functionArguments);
            // [диаграммное_имя_входа_канала_1_где_отсутствует_ТС] float I_A;
            bytecode.Add(functionArguments[0]);
            // [диаграммное_имя_входа_канала_2_где_отсутствует_ТС] float I_B;
            bytecode.Add(functionArguments[1]);
            // [диаграммное_имя_входа_канала_3_где_отсутствует_ТС] float I_C;
            bytecode.Add(functionArguments[2]);
            // [диаграммное_имя_входа_канала_4_где_отсутствует_ТС] float U_AB;
            bytecode.Add(functionArguments[3]);
            // [диаграммное_имя_входа_канала_5_где_отсутствует_ТС] float U_BC;
            bytecode.Add(functionArguments[4]);
            // [диаграммное_имя_входа_канала_6_где_отсутствует_ТС] float U_CA;
            bytecode.Add(functionArguments[5]);
            // [имя_входа_с_максимальным_модулем_тока] int_float Imax;
            bytecode.Add(0f);
            // [имя_входа_с_минимальным_модулем_тока] int_float Imin;
            bytecode.Add(0f);
            // [имя_входа_с_минимальным_линейным_напряжением] int_float Umin;
            bytecode.Add(0f);
        }
        #endregion
        #endregion
    }
}
