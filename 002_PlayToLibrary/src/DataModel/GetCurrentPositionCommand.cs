/*
 * Wraps the renderer's playback-position query as a command: Execute asks the UPnP client for the
 * position, keeps the returned result code in _hResult, and GetData returns the stored integer.
 */
namespace PlayToLibrary.DataModel
{
    using PlayToLibrary.Interface;

    public class GetCurrentPositionCommand : BaseCommand
    {
        int timePositioninSeconds;

        public GetCurrentPositionCommand(IUpnpClient upnpClient)
            : base(upnpClient, null)
        {
            this._type = DMRCommand.GetMediaPosition;
        }

        public override void Execute()
        {
            _hResult = _upnpClient.GetMediaPosition(out timePositioninSeconds);
        }

        public override object GetData()
        {
            return timePositioninSeconds;
        }
    }
}
