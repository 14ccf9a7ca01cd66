/*
 * Wraps the volume query as a command: Execute reads the level through the UPnP client into
 * _volume and records the result code, and GetData returns that integer, which is zero before
 * Execute runs.
 */
namespace PlayToLibrary.DataModel
{
    using PlayToLibrary.Interface;
    using System.Collections.Generic;

    public class GetVolumeCommand : BaseCommand
    {
        private int _volume;

        public GetVolumeCommand(IUpnpClient upnpClient)
            : base(upnpClient, null) 
        {
            this._type = DMRCommand.GetVolume;
            _itemParameters = new Dictionary<string, object>();
        }
        public override void Execute()
        {
            _hResult = _upnpClient.GetVolume(out _volume);
        }

        public override object GetData()
        {
            return _volume;
        }
    }
}
