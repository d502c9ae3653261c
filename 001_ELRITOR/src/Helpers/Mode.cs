/*
 * Declares a two-state Mode, where zero is Disabled and one is Full; no logic here uses it.
 */
using ELRITOR;
using ELRITOR.Infrastructure.MemoryMaps;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;
using ELRITOR.Model;
using System.Windows;

namespace ELRITOR.Helpers
{
    public enum Mode  { Disabled = 0, Full = 1 }
}
