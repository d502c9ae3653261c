/*
 * Snapshot handed to UpdateAlgorithmState: a timestamp and the raw bytecode bytes, both plain
 * public fields with no checks.
 */
using System;

namespace Tumbleweed.Models
{
    /// <summary>
    /// Contains the state of the algorithm relevant to the user. Does not include monitoring data.
    /// </summary>
    public class AlgorithmState
    {
        public DateTime Timestamp;
        public byte[] BytecodeData;
    }
}
