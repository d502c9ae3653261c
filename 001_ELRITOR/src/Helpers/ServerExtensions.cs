/*
 * Places an IEC data element into a server group chosen by a numeric type code. IEC 101 and IEC
 * 104 servers use the same mapping.
 */
using Configuration.Sections;

namespace ELRITOR.Helpers
{
    public static class ServerExtensions
    {
        public static void AddToGroup(this ServerIec101 server, byte type, CardDataElementIec el)
        {
            // Code 1 goes to TSGroup, 2 to TIGroup, and 3 or 5 to TUGroup. Any other code, 4
            // included, adds the element nowhere.
            switch (type)
            {
                case 1: server.TSGroup.Add(el); break;
                case 2: server.TIGroup.Add(el); break;
                case 3:
                case 5:
                    server.TUGroup.Add(el); break;
            }
        }

        public static void AddToGroup(this ServerIec104 server, byte type, CardDataElementIec el)
        {
            // Same mapping as the IEC 101 overload: 1 to TS, 2 to TI, 3 or 5 to TU, anything else
            // dropped.
            switch (type)
            {
                case 1: server.TSGroup.Add(el); break;
                case 2: server.TIGroup.Add(el); break;
                case 3:
                case 5:
                    server.TUGroup.Add(el); break;
            }
        }
    }
}
