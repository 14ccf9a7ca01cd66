/*
 * Defines the command base class and the protocol-info query. BaseCommand holds the UPnP client,
 * optional parameters, command type and last result code, with no-op defaults.
 * GetProtocolInfoCommand overrides Execute to call the client and GetData to return the parsed
 * list.
 */
using System;
using System.Collections.Generic;
using PlayToLibrary.Interface;

namespace PlayToLibrary.DataModel
{
    public class BaseCommand : ICommand
    {
        /// <summary>
        /// Result code of the last Execute; stays 0 until a subclass assigns it.
        /// </summary>
        protected long _hResult ;
        protected IUpnpClient _upnpClient;
        protected DMRCommand _type;
        protected IDictionary<String, Object> _itemParameters;

        public BaseCommand(IUpnpClient upnpClient, IDictionary<String, Object> itemParameters = null)
        {
            _upnpClient = upnpClient;
            _itemParameters = itemParameters;
        }

        public virtual void Execute()
        {

        }

        public virtual object GetData()
        {
            return null;
        }

        public virtual long GetLastError()
        {
              return _hResult;
        }

        public virtual DMRCommand GetCommandType()
        {
            return _type;
        }
    }

    public class GetProtocolInfoCommand : BaseCommand
    {
        IDictionary<String, IList<String>> _protocolInfoList;

        public GetProtocolInfoCommand(IUpnpClient upnpClient)
            : base(upnpClient)
        {
            _type = DMRCommand.GetProtocolInfo;
        }

        /// <summary>
        /// Records the client's result code and parses the protocol string only when that code is
        /// 0. On a non-zero code the list keeps whatever an earlier successful run stored, or null.
        /// </summary>
        public override void Execute()
        {
            string protoInfoString = String.Empty;

            _hResult = _upnpClient.GetDMRSupportedProtocolInfo(out protoInfoString);
            if (0 == _hResult)
            {
                _protocolInfoList = Utils.Metadata.ParseProtocolList(protoInfoString);
            }
        }

        public override object GetData()
        {
            return _protocolInfoList;
        }
    }
}
