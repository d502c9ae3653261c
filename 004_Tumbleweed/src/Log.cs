/*
 * The library's NLog logger; the host program's NLog configuration decides where it writes.
 */
using NLog;

namespace Tumbleweed
{
    internal static class Log
    {
        public static readonly Logger Logger = LogManager.GetLogger("Tumbleweed");
    }
}
