/*
 * Wraps a set-volume request: Execute takes the level from the item dictionary, passes it to the
 * UPnP client, and keeps the result code.
 */
namespace PlayToLibrary.DataModel
{
    using PlayToLibrary.Interface;
    using System.Collections.Generic;

    public class SetVolumeCommand : BaseCommand
    {
        public SetVolumeCommand(IUpnpClient upnpClient, IDictionary<string,object> itemParameters) 
            : base(upnpClient, itemParameters)
        {
            this._type = DMRCommand.SetVolume;
        }
        public override void Execute()
        {
            // "Volume" must hold a boxed int. A missing key or a value of another type throws
            // before the client is called.
            int volume = (int)_itemParameters["Volume"];
            _hResult = _upnpClient.SetVolume(volume);
        }
    }
}
