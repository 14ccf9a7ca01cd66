/*
 * Stops playback by asking the UPnP client to reset the renderer to its no-media-present state,
 * and records that call's result code.
 */
namespace PlayToLibrary.DataModel
{
    using PlayToLibrary.Interface;

    public class StopCommand : BaseCommand
    {
        public StopCommand(IUpnpClient upnpClient)
            : base(upnpClient, null)
        {
            this._type = DMRCommand.Stop;
        }
        public override void Execute()
        {
            _hResult = _upnpClient.ResetRendererToNoMediaPresent();
        }
    }
}
