/*
 * Writes debug trace lines to the PlayToRT native log, each prefixed with the time to the
 * millisecond and the managed thread id.
 */
namespace PlayToLibrary.Utils
{
    using System;
    using System.Diagnostics;
    using System.Threading;

    public class Log
    {
        /// <summary>
        /// Calls to Write are removed at compile time unless DEBUG is defined, and the work of
        /// building their arguments goes with them.
        /// </summary>
        [ConditionalAttribute("DEBUG")]
        [System.Security.SecuritySafeCritical]
        public static void Write(string str)
        {
            string time;
            int tid;

            time = DateTime.Now.ToString("HH:mm:ss:fff");
            tid = Thread.CurrentThread.ManagedThreadId;
            PlayToRT.Logs.DebugPrint(time + "-TID:" + tid + " " + str + "\n");
        }
    }
}
