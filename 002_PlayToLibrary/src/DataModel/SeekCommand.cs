/*
 * Wraps a seek request: Execute reads the target position from the item dictionary, passes it to
 * the client's Seek, and records the result code.
 */
namespace PlayToLibrary.DataModel
{
    using PlayToLibrary.Interface;
    using System.Collections.Generic;

    public class SeekCommand : BaseCommand
    {
        public SeekCommand(IUpnpClient upnpClient, IDictionary<string, object> itemParameters) 
            : base(upnpClient, itemParameters)
        {
            this._type = DMRCommand.SetMediaPosition;
        }
        public override void Execute()
        {
            // The value must be stored as a boxed int under "SeekPosition". A missing key or a
            // value of another type throws before the client is called.
            int seekPosition = (int)_itemParameters["SeekPosition"];
            _hResult = _upnpClient.Seek(seekPosition);
        }
    }
}
