/*
 * Wraps the media-info query as a command: Execute has the UPnP client fill _mediaUri and records
 * the result code, and GetData returns that URI string.
 */
namespace PlayToLibrary.DataModel
{
    using PlayToLibrary.Interface;
    using System.Collections.Generic;

    public class GetMediaInfoCommand : BaseCommand
    {
        /// <summary>
        /// Starts empty, so GetData returns an empty string if it is called before Execute.
        /// </summary>
        private string _mediaUri = string.Empty;

        public GetMediaInfoCommand(IUpnpClient upnpClient)
            : base(upnpClient, null)
        {
            this._type = DMRCommand.GetMediaInfo;
            _itemParameters = new Dictionary<string, object>();
        }
        public override void Execute()
        {
            _hResult = _upnpClient.GetMediaInfo(out _mediaUri);
        }

        public override object GetData()
        {
            return _mediaUri;
        }
    }
}
