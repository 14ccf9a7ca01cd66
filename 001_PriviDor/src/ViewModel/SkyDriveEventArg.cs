/*
 * Event arguments that carry a status, either error, info or download completed, together with a
 * free-text Info message.
 */
using System;

namespace PriviDor.ViewModel
{
    public class SkyDriveEventArg : EventArgs
    {
        public enum State
        {
            Error,
            Info,
            DownloadCompleted
        }

        public string Info
        {
            get;
            set;
        }

        public SkyDriveEventArg.State Status
        {
            get;
            set;
        }
    }
}
