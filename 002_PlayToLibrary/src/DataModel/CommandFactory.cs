/*
 * Builds DMR command objects from a DMRCommand value for a caller that holds an IUpnpClient. A
 * single switch picks the concrete command class, and every command receives the same client. The
 * optional parameter dictionary goes only to the commands that set something on the renderer. The
 * caller runs the returned ICommand itself, because the factory neither executes nor caches it.
 */
using System;
using System.Collections.Generic;
using PlayToLibrary.Interface;

namespace PlayToLibrary.DataModel
{
     public class CommandFactory
    {
         /// <summary>
         /// Returns null for any DMRCommand value without a case, so callers must check the result.
         /// cmdParams reaches only SetTransportUri, SetVolume, SetMute and SetMediaPosition, and
         /// every other type ignores it.
         /// </summary>
         public static ICommand CreateCommand(DMRCommand type, IUpnpClient upnpClient, IDictionary<String, Object> cmdParams = null)
        {
            ICommand cmd = null;

            switch (type)
            {
                case DMRCommand.GetProtocolInfo:
                    cmd = new GetProtocolInfoCommand(upnpClient);
                    break;

                case DMRCommand.SetTransportUri:
                    cmd = new SetTransportUriCommand(upnpClient, cmdParams);
                    break;

                case DMRCommand.Play:
                    cmd = new PlayCommand(upnpClient);
                    break;

                case DMRCommand.Stop:
                    cmd = new StopCommand(upnpClient);
                    break;

                case DMRCommand.StopWithoutWait:
                    cmd = new StopWithoutWaitCommand(upnpClient);
                    break;

                case DMRCommand.GetTransportInfo:
                    cmd = new GetTransportInfoCommand(upnpClient);
                    break;

                case DMRCommand.GetMediaInfo:
                    cmd = new GetMediaInfoCommand(upnpClient);
                    break;

                case DMRCommand.IsVolumeSupported:
                    cmd = new IsVolumeSupportedCommand(upnpClient);
                    break;

                case DMRCommand.GetVolume:
                    cmd = new GetVolumeCommand(upnpClient);
                    break;

                case DMRCommand.GetMute:
                    cmd = new GetMuteCommand(upnpClient);
                    break;

                case DMRCommand.SetVolume:
                    cmd = new SetVolumeCommand(upnpClient, cmdParams);
                    break;

                case DMRCommand.SetMute:
                    cmd = new SetMuteCommand(upnpClient, cmdParams);
                    break;

                // The enum name and the class differ here: SetMediaPosition builds a SeekCommand,
                // and GetMediaPosition below builds a GetCurrentPositionCommand.
                case DMRCommand.SetMediaPosition:
                    cmd = new SeekCommand(upnpClient, cmdParams);
                    break;

                case DMRCommand.Pause:
                    cmd = new PauseCommand(upnpClient);
                    break;

                case DMRCommand.GetMediaPosition:
                    cmd = new GetCurrentPositionCommand(upnpClient);
                    break;
                case DMRCommand.GetSupportedAction:
                    cmd = new GetSupportedActionCommand(upnpClient);
                    break;
            }

            return cmd;
        }
    }

}
