using ELRITOR.Control;
using ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;
using ELRITOR.Model;
using System.Windows;
using System.Windows.Controls;

namespace ELRITOR.Pages
{
}
