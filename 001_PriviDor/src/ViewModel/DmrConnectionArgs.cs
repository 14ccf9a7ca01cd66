/*
 * Event data that carries a connection state and an error flag, both set once by the constructor
 * into public fields.
 */
using PlayToLibrary.Interface;
using System;

namespace PriviDor.ViewModel
{
    public class DmrConnectionArgs : EventArgs
    {
        public ConnectionStateType ConnectionState;
        public bool Error;

        public DmrConnectionArgs(bool error, ConnectionStateType state)
        {
            ConnectionState = state;
            Error = error;
        }
    }
}
