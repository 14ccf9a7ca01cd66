// Stand-in for the Live SDK's sign-in (Microsoft.Live.LiveAuthClient and its results): a plain
// stand-in that signs the user in. The sign-in is kept for the process, as the phone keeps it
// (wl.offline_access), until Logout.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Live
{
    public enum LiveConnectSessionStatus
    {
        Unknown,
        Connected,
        NotConnected
    }

    /// <summary>A signed-in user's session.</summary>
    public sealed class LiveConnectSession
    {
        internal LiveConnectSession()
        {
        }
    }

    public sealed class LiveLoginResult
    {
        internal LiveLoginResult(LiveConnectSessionStatus status)
        {
            Status = status;
        }

        public LiveConnectSessionStatus Status { get; private set; }
    }

    /// <summary>A failed sign-in; ErrorCode is the OAuth error ("access_denied", ...).</summary>
    public class LiveAuthException : Exception
    {
        internal LiveAuthException(string errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; private set; }
    }

    public class LiveAuthClient
    {
        static LiveConnectSession _signedIn;

        public LiveAuthClient(string clientId)
        {
        }

        public LiveConnectSession Session { get; private set; }

        /// <summary>Restores the sign-in kept from an earlier login: Connected, else Unknown.</summary>
        public Task<LiveLoginResult> InitializeAsync(IEnumerable<string> scopes)
        {
            Session = _signedIn;
            return Task.FromResult(new LiveLoginResult(Session != null ? LiveConnectSessionStatus.Connected : LiveConnectSessionStatus.Unknown));
        }

        /// <summary>Signs the user in (the user always agrees).</summary>
        public Task<LiveLoginResult> LoginAsync(IEnumerable<string> scopes)
        {
            if (_signedIn == null)
            {
                _signedIn = new LiveConnectSession();
            }
            Session = _signedIn;
            return Task.FromResult(new LiveLoginResult(LiveConnectSessionStatus.Connected));
        }

        public void Logout()
        {
            _signedIn = null;
            Session = null;
        }
    }
}
