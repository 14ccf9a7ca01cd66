/*
 * Wraps the transport-info query as a command: Execute reads the renderer's state and status, and
 * on success stores them under "State" and "Status" in the dictionary that GetData returns.
 */
namespace PlayToLibrary.DataModel
{
    using PlayToLibrary.Interface;
    using PlayToRT;
    using System.Collections.Generic;

    public class GetTransportInfoCommand : BaseCommand
    {
        public GetTransportInfoCommand(IUpnpClient upnpClient)
            : base(upnpClient, null)
        {
            this._type = DMRCommand.GetTransportInfo;
            _itemParameters = new Dictionary<string, object>();
        }
        public override void Execute()
        {
            DMRState dmrState = DMRState.Stopped;
            DMRStatus dmrStatus = DMRStatus.OK;
            _hResult = _upnpClient.GetTransportInfo(out dmrState, out dmrStatus);
            // Entries are added only when the result is zero, so after a failure GetData returns
            // an empty dictionary. Add throws on a key that is already present, so each instance
            // fills these entries once.
            if( _hResult == 0 )
            {
                _itemParameters.Add("State", dmrState );
                _itemParameters.Add("Status", dmrStatus);            
            }
        }

        public override object GetData()
        {
            // add a dictionary of dmrState,and dmrStatus.
            return _itemParameters;
        }
    }
}
