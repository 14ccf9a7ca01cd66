/*
 * Wraps the query for the renderer's currently available transport actions: Execute stores the
 * client's answer as one string along with the result code, and GetData returns that string.
 */
namespace PlayToLibrary.DataModel
{
    using PlayToLibrary.Interface;

    public class GetSupportedActionCommand : BaseCommand
    {
        /// <summary>
        /// Stays empty until Execute runs.
        /// </summary>
        private string _supportedAction = string.Empty;

        public GetSupportedActionCommand(IUpnpClient upnpClient)
            : base(upnpClient, null)
        {
            this._type = DMRCommand.GetSupportedAction;
        }
        public override void Execute()
        {          
            _hResult = _upnpClient.GetCurrentTransportActions(out _supportedAction);  
        }

        public override object GetData()
        {
            return _supportedAction;
        }
    }
}
