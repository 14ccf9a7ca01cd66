/*
 * Wraps a set-mute request: Execute takes the flag from the item dictionary, passes it to the UPnP
 * client, and keeps the result code.
 */
namespace PlayToLibrary.DataModel
{
    using PlayToLibrary.Interface;
    using System.Collections.Generic;

    public class SetMuteCommand : BaseCommand
    {
        public SetMuteCommand(IUpnpClient upnpClient, IDictionary<string, object> itemParameters) 
            : base(upnpClient, itemParameters)
        {
            this._type = DMRCommand.SetMute;
        }
        public override void Execute()
        {
            // "Mute" must hold a boxed bool. A missing key or a value of another type throws.
            bool mute = (bool)_itemParameters["Mute"];
            _hResult = _upnpClient.SetMute(mute);
        }
    }
}
