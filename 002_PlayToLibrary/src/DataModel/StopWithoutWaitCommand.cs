/*
 * Sends a stop through the client's StopWithoutWait, which is a separate call from the one
 * StopCommand uses.
 */
namespace PlayToLibrary.DataModel
{
    using PlayToLibrary.Interface;

    public class StopWithoutWaitCommand : BaseCommand
    {
        public StopWithoutWaitCommand(IUpnpClient upnpClient)
            : base(upnpClient, null)
        {
            this._type = DMRCommand.StopWithoutWait;
        }
        public override void Execute()
        {
            _upnpClient.StopWithoutWait();
            // The client call's return value, if any, is not read. The result code is set to zero
            // whenever the call returns.
            _hResult = 0;
        }
    }
}
