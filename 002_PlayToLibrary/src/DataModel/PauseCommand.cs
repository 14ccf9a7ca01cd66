/*
 * Wraps a pause request: Execute calls the UPnP client's Pause and keeps its result code; GetData
 * is not overridden here.
 */
namespace PlayToLibrary.DataModel
{
    using PlayToLibrary.Interface;

    public class PauseCommand : BaseCommand
    {
        public PauseCommand(IUpnpClient upnpClient) 
            : base(upnpClient, null)
        {
            this._type = DMRCommand.Pause;
        }
        public override void Execute()
        {
            _hResult = _upnpClient.Pause();
        }
    }
}
