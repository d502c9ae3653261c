/*
 * Codes of the user-function replies and requests. Where the devices' numbers are not known the
 * members count up in the order the code names them; the comments say so.
 */
using System.ComponentModel;

namespace ELRITOR.Infrastructure.MemoryMaps.Func0x41.UserTypes
{
    /// <summary>
    /// Journal code sent with the journal requests (0x17, 0x19).
    /// </summary>
    public enum TypeJournal : byte
    {
        JournalMessage = 0,
        SyncJournal = 1
    }

    /// <summary>
    /// Reason of the device's last restart, register read by GetCodeRestart. The restarts after
    /// which the session is logged in again: test mode asked for, project updated, test mode left.
    /// </summary>
    public enum RestartCode : ushort
    {
        Unknown = 0,
        SoftTestModeReq,
        SoftAfterProjectUpdate,
        SoftTestModeExit
    }

    /// <summary>
    /// State of the 4G module, byte 4 of the 0x83 reply.
    /// </summary>
    public enum State4G : byte
    {
    }

    /// <summary>
    /// State of the SIM connection, byte 21 of the 0x83 reply.
    /// </summary>
    public enum ConnectionSIM : byte
    {
        [Description("Нет соединения")] disconnect = 0
    }
}
