/*
 * Wraps the mute query as a command: Execute reads the mute flag through the UPnP client and
 * records the result code, and GetData returns the flag, which is false before Execute runs.
 */
namespace PlayToLibrary.DataModel
{
    using PlayToLibrary.Interface;

    public class GetMuteCommand : BaseCommand
    {
        private bool _mute;

         public GetMuteCommand(IUpnpClient upnpClient) 
            : base(upnpClient, null)
        {
            this._type = DMRCommand.GetMute;
        }

        public override void Execute()
        {
            _hResult = _upnpClient.GetMute(out _mute);
        }

        public override object GetData()
        {
            return _mute;
        }
    }
}
