/*
 * Carries a finished command's GetLastError code to CommandCompletedEvent handlers.
 */
using System;

namespace PlayToLibrary.Interface
{
    public class CommandCompleteArgs : EventArgs
    {
        public long Code { get; set; }
    }
}
