using ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes;

namespace ELRITOR.Infrastructure.Protocol
{
}
