/*
 * Static lookup tables for Elritor DIN modules, keyed by ModuleType. One map turns a base module's
 * voltage and serial-port option into its base type, one holds display text and image pack URIs,
 * and one holds I/O channel counts. Callers first resolve a ModuleType, using BaseTypeMap for a
 * base module, then read its image, description, channel counts or voltage label through the
 * helper methods. CreateModule builds a module from the image table, while CloneModule copies an
 * existing module and refills its short description and, for discrete types, its voltage from the
 * type.
 */
using System;
using System.Collections.Generic;
using DeviceConfiguration.Sections;

// ReSharper disable CheckNamespace

namespace Configuration.Sections
{
    public static class ElritorDinModuleInfo
    {
        /// <summary>
        /// The underlying byte values equal the nominal voltages, so casting V24 gives 24 and V220
        /// gives 220.
        /// </summary>
        public enum BaseVoltage : byte { V220 = 220, V24 = 24 }
        public enum BaseConn : byte { None = 0, RS2 = 1, RS2_TX = 2, RS2_TX2 = 3 }
        /// <summary>
        /// Covers all eight pairs of the two voltages and four connection options, so a lookup with
        /// any declared pair succeeds; for example, (V220, RS2_TX) yields Base220V2RSTX. A value
        /// cast from outside the declared enum members throws KeyNotFoundException on indexer
        /// access.
        /// </summary>
        public static readonly Dictionary<(BaseVoltage, BaseConn), ModuleType> BaseTypeMap = new Dictionary<(BaseVoltage, BaseConn), ModuleType>
        {
            [(BaseVoltage.V24,   BaseConn.None)]    = ModuleType.Base24V,
            [(BaseVoltage.V220,  BaseConn.None)]    = ModuleType.Base220V,
            [(BaseVoltage.V24,   BaseConn.RS2)]     = ModuleType.Base24V2RS,
            [(BaseVoltage.V220,  BaseConn.RS2)]     = ModuleType.Base220V2RS,
            [(BaseVoltage.V24,   BaseConn.RS2_TX)]  = ModuleType.Base24V2RSTX,
            [(BaseVoltage.V220,  BaseConn.RS2_TX)]  = ModuleType.Base220V2RSTX,
            [(BaseVoltage.V24,   BaseConn.RS2_TX2)] = ModuleType.Base24V2RS2TX,
            [(BaseVoltage.V220,  BaseConn.RS2_TX2)] = ModuleType.Base220V2RS2TX
        };

        /// <summary>
        /// Per-type display data kept private to this class; callers reach it only through
        /// GetImageKey, GetDescription and CreateModule.
        /// </summary>
        private class Info
        {
            public string Description { get; set; }
            public string ImageKey { get; set; }
        }

        /// <summary>
        /// GetImageKey, GetDescription and CreateModule use the dictionary indexer rather than
        /// TryGetValue, so any type missing here makes them throw KeyNotFoundException. The 24 V
        /// and 220 V variants of a discrete module share the same description text and differ only
        /// in their image.
        /// </summary>
        private static readonly Dictionary<ModuleType, Info> _info = new Dictionary<ModuleType, Info>
        {
            { ModuleType.Base24V, new Info
            {
                Description = "",
                ImageKey = "pack://application:,,,/Resources/Images/ElritorDIN/Base-24V.png"
            }},
            { ModuleType.Base220V, new Info
            {
                Description = "",
                ImageKey = "pack://application:,,,/Resources/Images/ElritorDIN/Base-220V.png"
            }},
            { ModuleType.Base24V2RS, new Info
            {
                Description = "",
                ImageKey = "pack://application:,,,/Resources/Images/ElritorDIN/Base-24V-2RS.png"
            }},
            { ModuleType.Base220V2RS, new Info
            {
                Description = "",
                ImageKey = "pack://application:,,,/Resources/Images/ElritorDIN/Base-220V-2RS.png"
            }},
            { ModuleType.Base24V2RSTX, new Info
            {
                Description = "",
                ImageKey = "pack://application:,,,/Resources/Images/ElritorDIN/Base-24V-2RSTX.png"
            }},
            { ModuleType.Base220V2RSTX, new Info
            {
                Description = "",
                ImageKey = "pack://application:,,,/Resources/Images/ElritorDIN/Base-220V-2RSTX.png"
            }},
            { ModuleType.Base24V2RS2TX, new Info
            {
                Description = "",
                ImageKey = "pack://application:,,,/Resources/Images/ElritorDIN/Base-24V-2RS2TX.png"
            }},
            { ModuleType.Base220V2RS2TX, new Info
            {
                Description = "",
                ImageKey = "pack://application:,,,/Resources/Images/ElritorDIN/Base-220V-2RS2TX.png"
            }},
            { ModuleType.Analog_4AI4AO, new Info
            {
                Description = "4AI/4AO",
                ImageKey = "pack://application:,,,/Resources/Images/ElritorDIN/4AI4AO.png"
            }},
            { ModuleType.Analog_4AI4AO_KIS, new Info
            {
                Description = "4AI/4AO KIS",
                ImageKey = "pack://application:,,,/Resources/Images/ElritorDIN/4AI4AO-KIS.png"
            }},
            { ModuleType.Analog_8U, new Info
            {
                Description = "8U",
                ImageKey = "pack://application:,,,/Resources/Images/ElritorDIN/8U.png"
            }},
            { ModuleType.Discrete_8DI4DO_24V, new Info
            {
                Description = "8DI/4DO",
                ImageKey = "pack://application:,,,/Resources/Images/ElritorDIN/8DI4DO-24V.png"
            }},
            { ModuleType.Discrete_16DI_220V, new Info
            {
                Description = "16DI",
                ImageKey = "pack://application:,,,/Resources/Images/ElritorDIN/16DI-220V.png"
            }},
            { ModuleType.Discrete_8DI4DO_220V, new Info
            {
                Description = "8DI/4DO",
                ImageKey = "pack://application:,,,/Resources/Images/ElritorDIN/8DI4DO-220V.png"
            }},
            { ModuleType.Discrete_18DO, new Info
            {
                Description = "18DO",
                ImageKey = "pack://application:,,,/Resources/Images/ElritorDIN/18DO.png"
            }},
            { ModuleType.Discrete_8DI_24V, new Info
            {
                Description = "8DI",
                ImageKey = "pack://application:,,,/Resources/Images/ElritorDIN/8DI-24V.png"
            }},
            { ModuleType.Discrete_12DO, new Info
            {
                Description = "12DO",
                ImageKey = "pack://application:,,,/Resources/Images/ElritorDIN/12DO.png"
            }},
            { ModuleType.Discrete_8DI_220V, new Info
            {
                Description = "8DI",
                ImageKey = "pack://application:,,,/Resources/Images/ElritorDIN/8DI-220V.png"
            }},
            { ModuleType.Discrete_16DI_24V, new Info
            {
                Description = "16DI",
                ImageKey = "pack://application:,,,/Resources/Images/ElritorDIN/16DI-24V.png"
            }},
        };

        /// <summary>
        /// Every base module carries 8 discrete inputs and 4 discrete outputs, whatever its voltage
        /// or connection option, which is the same as the 8DI/4DO modules. Any count not set in an
        /// initializer keeps the ModuleIOInfo default.
        /// </summary>
        private static readonly Dictionary<ModuleType, ModuleIOInfo> _ioInfo = new Dictionary<ModuleType, ModuleIOInfo>
        {
            {ModuleType.Base220V, new ModuleIOInfo{DO = 4, DI = 8}},
            {ModuleType.Base24V, new ModuleIOInfo{DO = 4, DI = 8}},
            {ModuleType.Base24V2RS, new ModuleIOInfo{DO = 4, DI = 8}},
            {ModuleType.Base220V2RS, new ModuleIOInfo{DO = 4, DI = 8}},
            {ModuleType.Base24V2RSTX, new ModuleIOInfo{DO = 4, DI = 8}},
            {ModuleType.Base220V2RSTX, new ModuleIOInfo{DO = 4, DI = 8}},
            {ModuleType.Base24V2RS2TX, new ModuleIOInfo{DO = 4, DI = 8}},
            {ModuleType.Base220V2RS2TX, new ModuleIOInfo{DO = 4, DI = 8}},

            {ModuleType.Analog_4AI4AO, new ModuleIOInfo{AI = 4, AO = 4}},
            {ModuleType.Analog_4AI4AO_KIS, new ModuleIOInfo{AI = 4, AO = 4}},
            {ModuleType.Analog_8U, new ModuleIOInfo{AI = 8}},

            {ModuleType.Discrete_8DI_24V, new ModuleIOInfo{DI = 8}},
            {ModuleType.Discrete_8DI_220V, new ModuleIOInfo{DI = 8}},
            {ModuleType.Discrete_16DI_24V, new ModuleIOInfo{DI = 16}},
            {ModuleType.Discrete_16DI_220V, new ModuleIOInfo{DI = 16}},
            {ModuleType.Discrete_12DO, new ModuleIOInfo{DO = 12}},
            {ModuleType.Discrete_18DO, new ModuleIOInfo{DO = 18}},
            {ModuleType.Discrete_8DI4DO_24V, new ModuleIOInfo{DI = 8, DO = 4}},
            {ModuleType.Discrete_8DI4DO_220V, new ModuleIOInfo{DI = 8, DO = 4}},
        };

        /// <summary>
        /// Unlike the image and description lookups, an unknown type does not throw here. It yields
        /// a newly constructed ModuleIOInfo that has only default values.
        /// </summary>
        public static ModuleIOInfo GetIOInfo(ModuleType type)
        {
            if(!_ioInfo.TryGetValue(type, out var result))
                return new ModuleIOInfo();

            return result;
        }

        /// <summary>
        /// Derives the label from the type alone. Base and discrete-input types map to "24V" or
        /// "220V", while analog and output-only types such as Discrete_12DO fall to the default and
        /// return null, so callers must handle null.
        /// </summary>
        public static string GetStringVoltage(ModuleType type)
        {
            switch (type)
            {
                case ModuleType.Base24V:
                case ModuleType.Base24V2RS:
                case ModuleType.Base24V2RSTX:
                case ModuleType.Base24V2RS2TX:
                case ModuleType.Discrete_8DI_24V:
                case ModuleType.Discrete_16DI_24V:
                case ModuleType.Discrete_8DI4DO_24V:
                    return "24V";

                case ModuleType.Base220V:
                case ModuleType.Base220V2RS:
                case ModuleType.Base220V2RSTX:
                case ModuleType.Base220V2RS2TX:
                case ModuleType.Discrete_8DI_220V:
                case ModuleType.Discrete_16DI_220V:
                case ModuleType.Discrete_8DI4DO_220V:
                    return "220V";
                default:
                    return null;
            }
        }

        public static string GetImageKey(ModuleType type) => _info[type].ImageKey;

        public static string GetDescription(ModuleType type) => _info[type].Description;

        /// <summary>
        /// Sets only Type and ImageKey from the info table, so every other property keeps the
        /// ElritorDINModule default. A type absent from the table throws before any module is
        /// built.
        /// </summary>
        public static ElritorDINModule CreateModule(ModuleType type, ModuleSide side)
        {
            Info info = _info[type];
            var module = new ElritorDINModule
            {
                Type = type,
                ImageKey = info.ImageKey
            };
            return module;
        }

        /// <summary>
        /// Copies Type, Voltage, Order, ImageKey and DeadRangePercent, then sets DescriptionShort
        /// from the type. For discrete types it also overwrites the copied Voltage; for example, a
        /// Discrete_16DI_220V source ends with Voltage 220 whatever its own value was.
        /// </summary>
        public static ElritorDINModule CloneModule(ElritorDINModule src)
        {
            ElritorDINModule dst = new ElritorDINModule
            {
                Type = src.Type,
                Voltage = src.Voltage,
                Order = src.Order,
                ImageKey = src.ImageKey,
                DeadRangePercent = src.DeadRangePercent,
            };

            // Base types match no case, so their clone keeps the default DescriptionShort and the
            // Voltage copied from the source.
            switch (src.Type)
            {
                // Analog types set only the description and keep the voltage copied from the
                // source.
                case ModuleType.Analog_4AI4AO:
                    dst.DescriptionShort = "4AI/4AO";
                    break;
                case ModuleType.Analog_4AI4AO_KIS:
                    dst.DescriptionShort = "4AI/4AO KIS";
                    break;
                case ModuleType.Analog_8U:
                    dst.DescriptionShort = "8U";
                    break;
                case ModuleType.Discrete_8DI_24V:
                    dst.DescriptionShort = "8DI";
                    dst.Voltage = 24;
                    break;
                case ModuleType.Discrete_8DI_220V:
                    dst.DescriptionShort = "8DI";
                    dst.Voltage = 220;
                    break;
                case ModuleType.Discrete_12DO:
                    dst.DescriptionShort = "12DO";
                    dst.Voltage = 24;
                    break;
                case ModuleType.Discrete_18DO:
                    dst.DescriptionShort = "18DO";
                    dst.Voltage = 24;
                    break;
                case ModuleType.Discrete_16DI_24V:
                    dst.DescriptionShort = "16DI";
                    dst.Voltage = 24;
                    break;
                case ModuleType.Discrete_16DI_220V:
                    dst.DescriptionShort = "16DI";
                    dst.Voltage = 220;
                    break;
                case ModuleType.Discrete_8DI4DO_24V:
                    dst.DescriptionShort = "8DI/4DO";
                    dst.Voltage = 24;
                    break;
                case ModuleType.Discrete_8DI4DO_220V:
                    dst.DescriptionShort = "8DI/4DO";
                    dst.Voltage = 220;
                    break;
            }

            return dst;
        }
    }
}
