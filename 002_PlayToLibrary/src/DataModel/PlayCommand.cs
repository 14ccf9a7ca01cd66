/*
 * Wraps a play request: Execute calls the UPnP client's Play and keeps its result code; GetData is
 * not overridden here.
 */
namespace PlayToLibrary.DataModel
{
    using PlayToLibrary.Interface;

    public class PlayCommand : BaseCommand
    {
        public PlayCommand(IUpnpClient upnpClient)
            : base(upnpClient, null)
        {
            this._type = DMRCommand.Play;
        }
        public override void Execute()
        {
            _hResult = _upnpClient.Play();
        }
    }
}
