/*
 * Wraps the query that asks whether the renderer supports volume control: Execute stores the
 * client's answer and result code, and GetData returns the flag.
 */
namespace PlayToLibrary.DataModel
{
    using PlayToLibrary.Interface;

    public class IsVolumeSupportedCommand : BaseCommand
    {
        private bool _isSupported;

        public IsVolumeSupportedCommand(IUpnpClient upnpClient)
            : base(upnpClient, null)
        {
            this._type = DMRCommand.IsVolumeSupported;
        }
        public override void Execute()
        {
            _hResult = _upnpClient.IsVolumeSupported(out _isSupported);
        }

        public override object GetData()
        {
            return _isSupported;
        }
    }
}
