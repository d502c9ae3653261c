/*
 * Module kinds of the DIN device, stored as one byte in the module record. The base modules come
 * first: ElritorDINModule.Side treats every value below Analog_4AI4AO as the base.
 */
using System.ComponentModel;

namespace Configuration.Sections
{
    public enum ModuleType : byte
    {
        [Description("Базовый модуль 24V")] Base24V,
        [Description("Базовый модуль 220V")] Base220V,
        [Description("Базовый модуль 24V, 2 RS-485")] Base24V2RS,
        [Description("Базовый модуль 220V, 2 RS-485")] Base220V2RS,
        [Description("Базовый модуль 24V, 2 RS-485, TX")] Base24V2RSTX,
        [Description("Базовый модуль 220V, 2 RS-485, TX")] Base220V2RSTX,
        [Description("Базовый модуль 24V, 2 RS-485, 2 TX")] Base24V2RS2TX,
        [Description("Базовый модуль 220V, 2 RS-485, 2 TX")] Base220V2RS2TX,
        [Description("4AI/4AO")] Analog_4AI4AO,
        [Description("4AI/4AO KIS")] Analog_4AI4AO_KIS,
        [Description("8U")] Analog_8U,
        [Description("8DI 24V")] Discrete_8DI_24V,
        [Description("8DI 220V")] Discrete_8DI_220V,
        [Description("16DI 24V")] Discrete_16DI_24V,
        [Description("16DI 220V")] Discrete_16DI_220V,
        [Description("8DI/4DO 24V")] Discrete_8DI4DO_24V,
        [Description("8DI/4DO 220V")] Discrete_8DI4DO_220V,
        [Description("12DO")] Discrete_12DO,
        [Description("18DO")] Discrete_18DO,
    }

    /// <summary>
    /// Place of a module: the base, the analog modules on its left, the discrete ones on its right.
    /// The description starts the module's display name, followed by its order.
    /// </summary>
    public enum ModuleSide
    {
        [Description("Базовый модуль")] Base,
        [Description("Модуль А")] AnalogLeft,
        [Description("Модуль Д")] DiscreteRight,
    }
}
