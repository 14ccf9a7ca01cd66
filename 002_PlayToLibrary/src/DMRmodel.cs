/*
 * Drives one UPnP media renderer for a caller: the class connects to it, queues play, pause, stop,
 * seek and volume commands on an event loop, and turns the results into property-change events.
 * Connect marks the device connecting, hooks UPnP events and OnComplete, and queues a
 * protocol-info read; when that read succeeds, OnComplete sets the state to connected. Disconnect
 * and Clear undo those hooks. StartSharingMedia checks the item's profile against the
 * protocol-info list, queues the set-URI and play sequence, and starts a timer whose ticks queue
 * transport, media-info and position reads. OnComplete handles each finished command and feeds
 * SetDMRState, volume, mute and position, and outward notifications go through
 * PropertyChangedEventGenerator to the DMREventHandler subscribers.
 */
namespace PlayToLibrary
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using DataModel;
    using Interface;
    using PlayToRT;
    using Utils;

    /// <summary>
    /// DMR mode
    /// </summary>
    public sealed class DMRmodel : IDMR, IDisposable
    {
        /// <summary>
        /// DMR event handler
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">arguments</param>
        public delegate void ConnectionEventHandler(object sender, PropertyChangedEventArgs e);

        /// <summary>
        /// result codes
        /// </summary>
        private const int ErrOk = 0;
        /// <summary>
        /// Failure codes that OnComplete compares with the completion code cast to int. The
        /// disconnected and service-crashed codes end handling before the command type is examined,
        /// and the in-progress code triggers the set-URI retry.
        /// </summary>
        private const int ErrDisconnected = -2147220975;
        private const int ErrServiceCrashed = -2147023169;
        private const int ErrPreviousInvocationInProgress = -2147220799;

        /// <summary>
        /// local variables
        /// </summary>
        private Settings _settings;
        private IUpnpClient _upnpClient;
        private string _name;
        private string _deviceUDN;
        private ConnectionStateType _connectionState;
        private DMRState _state = DMRState.Stopped;
        private IEventLoop _dmrActionLoop;
        private Timer _dmrInfoTimer;
        /// <summary>
        /// Set by SetDMRState when a song or video reports playing, and cleared on pause, on stop
        /// and at each new share; it gates position polling in the timer callback.
        /// </summary>
        private bool _positionEnabled;
        /// <summary>
        /// Each toggle flips on every tick it is checked, so the media-info read and the position
        /// read are each queued on every second tick rather than on every tick.
        /// </summary>
        private bool _dmrInfotoggle = true;
        private bool _positiontoggle = true;
        private Uri _currentMediaUri;
        /// <summary>
        /// Empty means the renderer's supported actions have not been read for the current item;
        /// SetDMRState queues GetSupportedAction only while it is empty.
        /// </summary>
        private string _supportedActions = string.Empty;
        private IDictionary<string, IList<string>> _supportedProtocolInfoList = new Dictionary<string, IList<string>>();
        /// <summary>
        /// Parameters of the last item handed to the renderer. The set-URI retry in OnComplete
        /// resends them, and SetDMRState and IsDMRConnected read them to learn the media type.
        /// </summary>
        private IDictionary<string, object> _setAVTransportUriParameter = new Dictionary<string, object>();
        /// <summary>
        /// Count of SetVolume calls whose renderer volume echo is still expected; OnUpnpEvent
        /// consumes one per volume event.
        /// </summary>
        private int _volumeChangedByMeCount;
        private int _volume;
        private bool _isVolumeSupported;
        private bool _isMute;
        private DMRStatus _dmrStatus;
        private ConnectionEventHandler DmrEventHandler;

        /// <summary>
        /// synchronization lock object
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="DMRmodel" /> class.
        /// </summary>
        /// <param name="upnpClient">upnp Client</param>
        /// <param name="eventLoop">Dmr event loop</param>
        /// <param name="settings">The settings.</param>
        /// <param name="name">Name</param>
        /// <param name="deviceUDN">UDN</param>
        public DMRmodel(IUpnpClient upnpClient, IEventLoop eventLoop, Settings settings, string name, string deviceUDN)
        {
            _upnpClient = upnpClient;
            _dmrActionLoop = eventLoop;
            _settings = settings;
            Name = name;
            DeviceUDN = deviceUDN;
            _connectionState = ConnectionStateType.disconnected;
            // The single-argument Timer constructor leaves the timer unstarted; it fires only
            // after StartSharingMedia or SetCurrentSharedInfo calls Change. Each tick queues a
            // transport-info read, so with a 2 second interval transport info is read every 2 s,
            // media info every 4 s, and position every 4 s while position is enabled.
            _dmrInfoTimer = new Timer((arg) =>
            {
                // update transport info
                _dmrActionLoop.Enqueue(CommandFactory.CreateCommand(DMRCommand.GetTransportInfo, _upnpClient));

                // update media info every other
                if (_dmrInfotoggle)
                {
                    _dmrActionLoop.Enqueue(CommandFactory.CreateCommand(DMRCommand.GetMediaInfo, _upnpClient));
                }

                _dmrInfotoggle = !_dmrInfotoggle;

                // update media position every other
                if (_positionEnabled)
                {
                    if (_positiontoggle)
                    {
                        _dmrActionLoop.Enqueue(CommandFactory.CreateCommand(DMRCommand.GetMediaPosition, _upnpClient));
                    }

                    _positiontoggle = !_positiontoggle;
                }
            }
            );
        }

        /// <summary>
        /// Gets or sets current share media Uri
        /// </summary>
        private Uri CurrentMediaUri
        {
            get
            {
                return _currentMediaUri;
            }

            set
            {
                _currentMediaUri = value;
                // Each media-info result re-checks the link. If the device is not connected, or
                // its current URI host is not this machine's address, and cloud mode is off, the
                // device is disconnected without sending a stop. Example: the renderer reports a
                // URI from another host, the host comparison fails, and Disconnect(false) runs.
                if (!IsDMRConnected() && !_settings.Cloud)
                {
                    Disconnect(false);
                }
            }
        }

        /// <summary>
        /// Gets or sets device name
        /// </summary>
        public string Name { get => _name; set => _name = value; }

        /// <summary>
        /// Gets or sets device UDN
        /// </summary>
        public string DeviceUDN { get => _deviceUDN; set => _deviceUDN = value; }

        /// <summary>
        /// Gets or sets connection State
        /// </summary>
        public ConnectionStateType ConnectionState
        {
            get => _connectionState;
            set
            {
                // The event is raised inside the lock, so handlers run while _lock is held, and
                // only a real change of value produces an event.
                lock (_lock)
                {
                    if (_connectionState != value)
                    {
                        _connectionState = value;
                        DMREvent eventData = new DMREvent(this.DeviceUDN, this.Name, this.ConnectionState);
                        this.PropertyChangedEventGenerator(eventData, new PropertyChangedEventArgs("DMRConnection"));
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets DMR state
        /// </summary>
        public DMRState State
        {
            get => _state;
            set
            {
                lock (_lock)
                {
                    // Writes are dropped unless the device is connected, so transport info that
                    // completes after a disconnect does not overwrite the state Clear left.
                    if (ConnectionState == ConnectionStateType.connected)
                    {
                        _state = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets supported protocolInfo list
        /// </summary>
        public IDictionary<string, IList<string>> SupportedProtocolInfoList
        {
            get => _supportedProtocolInfoList;
            set
            {
                lock (_lock)
                {
                    // The whole dictionary is replaced with the GetProtocolInfo result in
                    // OnComplete; Clear empties whichever dictionary is current at that moment.
                    _supportedProtocolInfoList = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets volume
        /// </summary>
        public int Volume { get => _volume; set { _volume = value; DMREvent eventData = new DMREvent(this.DeviceUDN, this.Name, _volume); PropertyChangedEventGenerator(eventData, new PropertyChangedEventArgs("Volume")); } }

        /// <summary>
        /// Gets or sets a value indicating whether VolumeSupported
        /// </summary>
        public bool IsVolumeSupported { get => _isVolumeSupported; set => _isVolumeSupported = value; }

        /// <summary>
        /// Gets or sets mute
        /// </summary>
        public bool IsMute { get => _isMute; set { _isMute = value; DMREvent eventData = new DMREvent(this.DeviceUDN, this.Name, _isMute); PropertyChangedEventGenerator(eventData, new PropertyChangedEventArgs("Mute")); } }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Disposal disconnects without sending a stop to the renderer, then releases the
            // polling timer.
            this.Destroy(false);
        }

        /// <summary>
        /// destroy
        /// </summary>
        /// <param name="stop">stop status</param>
        public void Destroy(bool stop)
        {
            // Disconnect runs first because its Clear calls Change on the timer, which throws once
            // the timer is disposed.
            this.Disconnect(stop);
            this._dmrInfoTimer.Dispose();
        }

        /// <summary>
        /// Connect a specify DMR device
        /// </summary>
        /// <returns>connect result</returns>
        public bool Connect()
        {
            // Only a disconnected device starts a connect. The caller learns the real outcome
            // later, through a DMRConnection event when OnComplete sets connected or through a
            // DMRConnectionError event.
            bool result = false;

            // async connect
            if (ConnectionState == ConnectionStateType.disconnected)
            {
                // Setting connecting first makes a second Connect, made before the protocol-info
                // reply arrives, return false instead of hooking the handlers twice.
                ConnectionState = ConnectionStateType.connecting;
                _upnpClient.SetSelectedRenderer(_deviceUDN);
                _upnpClient.AddUpnpEventHandler(this.OnUpnpEvent);

                // The subscription runs on its own long-running task so Connect does not block. If
                // it fails, only the UPnP event handler is removed; the connect still proceeds
                // through the command queue.
                Task.Factory.StartNew(
                    () =>
                    {
                        if (_upnpClient.SubscribeUpnpEvent(_settings.AVTransportEvent) != ErrOk)
                        {
                            _upnpClient.RemoveUpnpEventHandler(this.OnUpnpEvent);
                        }
                    },
                    TaskCreationOptions.LongRunning);

                // OnComplete must be attached before GetProtocolInfo is queued, because the
                // completion of that command is what moves the state to connected.
                _dmrActionLoop.CommandCompletedEvent += this.OnComplete;

                // The result is true only when the queue accepted both the protocol-info read and
                // the volume-support check; it says nothing about whether the renderer answers.
                if (_dmrActionLoop.Enqueue(CommandFactory.CreateCommand(DMRCommand.GetProtocolInfo, _upnpClient)))
                {
                    if (_dmrActionLoop.Enqueue(CommandFactory.CreateCommand(DMRCommand.IsVolumeSupported, _upnpClient)))
                    {
                        result = true;
                    }
                }
            }
            else
            {
                // A renderer already connected or connecting keeps its state and subscriptions.
                result = false;
            }

            return result;
        }

        /// <summary>
        /// disconnect current UPnP device
        /// </summary>
        /// <param name="forceStop">indicate whether force stop DMR</param>
        /// <returns>disconnection status</returns>
        public bool  Disconnect(bool forceStop = true)
        {
            // Only a connected device is torn down; a device still connecting or already
            // disconnected is left as it is, and true is returned in every case.
            if (this.ConnectionState == ConnectionStateType.connected)
            {
                // Disconnecting is set here and Clear later sets disconnected, so subscribers see
                // both transitions in that order.
                this.ConnectionState = ConnectionStateType.disconnecting;

                if (forceStop)
                {
                    // The stop runs directly on a background task instead of through the queue,
                    // because Clear below empties the queue at once and would discard a queued
                    // stop.
                    Task.Factory.StartNew(
                        () =>
                        {
                            ICommand command = CommandFactory.CreateCommand(DMRCommand.StopWithoutWait, _upnpClient);
                            command.Execute();
                        },
                        TaskCreationOptions.LongRunning);
                }

                this._upnpClient.RemoveUpnpEventHandler(this.OnUpnpEvent);
                // Unsubscribing also runs on a background task, so Disconnect returns without
                // waiting on the network.
                Task.Factory.StartNew(
                    () =>
                    {
                        this._upnpClient.UnSubscribeUpnpEvent();
                    },
                    TaskCreationOptions.LongRunning);
                Clear();
            }

            return true;
        }

        /// <summary>
        /// Stop Sharing Media
        /// </summary>
        /// <returns>operation result</returns>
        public DMROperationResult StopSharing()
        {
            // Success means only that the queue accepted the stop; OnComplete does nothing with
            // Stop results.
            if (_dmrActionLoop.Enqueue(CommandFactory.CreateCommand(DMRCommand.Stop, _upnpClient)))
            {
                return DMROperationResult.Success;
            }
            else
            {
                return DMROperationResult.Fail;
            }
        }

        /// <summary>
        /// initiates share media
        /// </summary>
        /// <param name="itemParameters">media file information</param>
        /// <returns>operation result</returns>
        public DMROperationResult StartSharingMedia(IDictionary<string, object> itemParameters)
        {
            var dlnaCheck = true;
            // Position polling and the cached action list reset for every new item; SetDMRState
            // turns polling back on and re-reads the actions once the renderer reports playing.
            this._positionEnabled = false;
            this._supportedActions = string.Empty;
            if (this._settings.CheckProtocolInfo)
            {
                // With protocol checking off, every item is attempted. With it on, an item whose
                // DLNA profile the renderer did not list is rejected before any command is queued.
                dlnaCheck = this.IsProfileSupported(itemParameters);
            }

            if (dlnaCheck)
            {
                // The indexer throws if Type is missing, and the unboxing cast throws if the
                // stored value is not a MediaType.
                var type = (MediaType)itemParameters["Type"];

                // A stop is queued before every non-picture item, and before a picture only when
                // the previous item was not a picture. Example: a photo after a video queues Stop;
                // a photo after a photo does not.
                if ((type != MediaType.Picture) ||
                ((type == MediaType.Picture) && this._setAVTransportUriParameter != null && this._setAVTransportUriParameter.ContainsKey("Type") && (MediaType)this._setAVTransportUriParameter["Type"] != MediaType.Picture))
                {
                    this._dmrActionLoop.Enqueue(CommandFactory.CreateCommand(DMRCommand.Stop, this._upnpClient));
                }

                // Settings are copied into the item parameters so the set-URI command can read
                // them; image scaling and TV resolution are added for pictures only.
                itemParameters["multiRes"] = this._settings.MultipleRes;
                if (type == MediaType.Picture)
                {
                    itemParameters["imageScaling"] = this._settings.ImageScaling;
                    itemParameters["4KHD"] = this._settings.TVResolution;
                }

                // Cloud delivery is requested only when the setting is on and the item also
                // carries a DownloadUri.
                itemParameters["Cloud"] = this._settings.Cloud && itemParameters.ContainsKey("DownloadUri");
                this._dmrActionLoop.Enqueue(CommandFactory.CreateCommand(DMRCommand.SetTransportUri, this._upnpClient, itemParameters));
                // FilePath is read only when the name and video checks both pass, because &&
                // short-circuits. When all three hold, Play is executed directly after a 3 second
                // sleep on a background task; otherwise Play is queued behind SetTransportUri.
                var xbox360ChangeStatus = this.Name == "Xbox 360" && type == MediaType.Video && ((string)itemParameters["FilePath"]).Contains("mp4");
                if (!xbox360ChangeStatus)
                {
                    // for Xbox360. MUST Stop, SetAVTransportURI, change the status to STOP, then Play
                    this._dmrActionLoop.Enqueue(CommandFactory.CreateCommand(DMRCommand.Play, this._upnpClient));
                }
                else
                {
                    Task.Factory.StartNew(
                        () =>
                        {
                            Thread.Sleep(3000);
                            ICommand command = CommandFactory.CreateCommand(DMRCommand.Play, this._upnpClient);
                            command.Execute();
                        },
                        TaskCreationOptions.LongRunning);
                }

                // The parameters are saved after queuing, so the busy retry and the type checks in
                // SetDMRState refer to this item. The timer then fires at once and every
                // PollingInterval seconds; for example, 3 gives a 3000 ms period.
                this._setAVTransportUriParameter = itemParameters;
                this._dmrInfoTimer.Change(0, this._settings.PollingInterval * 1000);
            }
            else
            {
                // A rejected item produces a DMRMediaNotSupported event carrying its Id (null when
                // Id is not a string), together with a Fail result.
                DMREvent eventData = new DMREvent(this.DeviceUDN, this.Name, itemParameters["Id"] as string);
                this.PropertyChangedEventGenerator(eventData, new PropertyChangedEventArgs("DMRMediaNotSupported"));
            }

            if (dlnaCheck)
            {
                return DMROperationResult.Success;
            }
            else
            {
                return DMROperationResult.Fail;
            }
        }

        /// <summary>
        /// Pause sharing
        /// </summary>
        /// <returns>operation result</returns>
        public DMROperationResult Pause()
        {
            // The queue's answer is not checked, so Pause returns Success in every case.
            this._dmrActionLoop.Enqueue(CommandFactory.CreateCommand(DMRCommand.Pause, this._upnpClient));
            return DMROperationResult.Success;
        }

        /// <summary>
        /// Continue sharing
        /// </summary>
        /// <returns>operation result</returns>
        public DMROperationResult Continue()
        {
            // A Play the queue refuses is reported as Busy, not Fail.
            if (this._dmrActionLoop.Enqueue(CommandFactory.CreateCommand(DMRCommand.Play, this._upnpClient)))
            {
                return DMROperationResult.Success;
            }
            else
            {
                return DMROperationResult.Busy;
            }
        }

        /// <summary>
        /// Set volume
        /// </summary>
        /// <param name="volume">setting volume</param>
        /// <returns>operation result</returns>
        public DMROperationResult SetVolume(int volume)
        {
            IDictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("Volume", volume);
            // Incremented before queuing so the renderer's echo of this change is absorbed in
            // OnUpnpEvent rather than reported as an outside volume change.
            this._volumeChangedByMeCount++;
            if (this._dmrActionLoop.Enqueue(CommandFactory.CreateCommand(DMRCommand.SetVolume, this._upnpClient, dict)))
            {
                return DMROperationResult.Success;
            }
            else
            {
                return DMROperationResult.Busy;
            }
        }

        /// <summary>
        /// Set Media Position
        /// </summary>
        /// <param name="position">setting position</param>
        /// <returns>operation result</returns>
        public DMROperationResult SetMediaPosition(int position)
        {
            IDictionary<string, object> dict = new Dictionary<string, object>();
            // The target is passed as an int under the SeekPosition key for the SetMediaPosition
            // command to read.
            dict.Add("SeekPosition", position);
            if (this._dmrActionLoop.Enqueue(CommandFactory.CreateCommand(DMRCommand.SetMediaPosition, this._upnpClient, dict)))
            {
                return DMROperationResult.Success;
            }
            else
            {
                return DMROperationResult.Busy;
            }
        }

        /// <summary>
        /// Set current sharing information
        /// </summary>
        /// <param name="itemParameters">Current sharing item parameters</param>
        public void SetCurrentSharedInfo(IDictionary<string, object> itemParameters)
        {
            // No command is sent: the parameters drive later type checks and host checks, and the
            // timer restarts polling immediately.
            _setAVTransportUriParameter = itemParameters;
            _dmrInfoTimer.Change(0, this._settings.PollingInterval * 1000);
        }

        /// <summary>
        /// Dmr event handler
        /// </summary>
        public event ConnectionEventHandler DMREventHandler
        {
            add
            {
                // Lock-free add: combine a new delegate from the snapshot and publish it only if
                // the field still holds that snapshot. If another thread changed the field,
                // CompareExchange returns the newer value and the loop retries with it.
                var original = this.DmrEventHandler;
                ConnectionEventHandler current;
                do
                {
                    current = original;
                    var updated = (ConnectionEventHandler)Delegate.Combine(current, value);
                    original = Interlocked.CompareExchange(
                        ref this.DmrEventHandler,
                        updated,
                        current);
                }
                while (original != current);
            }

            remove
            {
                // Remove uses the same compare-and-retry loop; removing a handler that was never
                // added leaves the delegate as it was.
                var original = this.DmrEventHandler;
                ConnectionEventHandler current;
                do
                {
                    current = original;
                    var updated = (ConnectionEventHandler)Delegate.Remove(current, value);
                    original = Interlocked.CompareExchange(
                        ref this.DmrEventHandler,
                        updated,
                        current);
                }
                while (original != current);
            }
        }

        /// <summary>
        /// Property Changed Event Generator
        /// </summary>
        /// <param name="dmrEvent">DMR event</param>
        /// <param name="args">Property Changed Event Args</param>
        private void PropertyChangedEventGenerator(DMREvent dmrEvent, PropertyChangedEventArgs args)
        {
            // Events with null data are dropped. The handler is read once, so a concurrent remove
            // cannot leave it null between the check and the call.
            var handler = this.DmrEventHandler;
            if (handler != null && dmrEvent != null)
            {
                // The DMREvent is passed as the sender argument, not this model, so handlers read
                // the device UDN, the name and the value from it.
                handler(dmrEvent, args);
            }
        }

        /// <summary>
        /// UPnP event handler
        /// </summary>
        /// <param name="eventType">event type</param>
        /// <param name="data">event arguments</param>
        private void OnUpnpEvent(UPnpEventType eventType, int data)
        {
            switch (eventType)
            {
                case UPnpEventType.UpnpEventDmrMute:
                    // Any non-zero data means muted.
                    this.IsMute = Convert.ToBoolean(data);
                    break;
                case UPnpEventType.UpnpEventDmrVolume:
                    // ignore volume changed event if the volume is changed by us
                    if (_volumeChangedByMeCount > 0)
                    {
                        _volumeChangedByMeCount--;
                    }

                    // Trace: after two quick SetVolume calls the count is 2. The first volume
                    // event lowers it to 1 and is skipped; the second lowers it to 0 and its value
                    // is applied and reported.
                    if (_volumeChangedByMeCount == 0)
                    {
                        this.Volume = data;
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// ICommand complete handler
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">command complete event arguments</param>
        private void OnComplete(object sender, CommandCompleteArgs e)
        {
            // Completions whose sender is not an ICommand are ignored.
            var command = sender as ICommand;
            if (command == null)
            {
                return;
            }

            // These two codes are checked before the command type, so on any command, a timer poll
            // included, they raise their event and skip that command's own handling.
            if (ErrDisconnected == (int)e.Code)
            {
                this.PropertyChangedEventGenerator(new DMREvent(this.DeviceUDN, this.Name, "DMRConnectionLost"), new PropertyChangedEventArgs("DMRConnectionLost"));
                return;
            }

            if (ErrServiceCrashed == (int)e.Code)
            {
                this.PropertyChangedEventGenerator(new DMREvent(this.DeviceUDN, this.Name, "serviceCrashed"), new PropertyChangedEventArgs("serviceCrashed"));
                return;
            }

            switch (command.GetCommandType())
            {
                case DMRCommand.GetProtocolInfo:
                    if (e.Code == ErrOk)
                    {
                        // The dictionary becomes the basis for IsProfileSupported, and setting
                        // connected raises DMRConnection, which tells Connect's caller that the
                        // connect succeeded.
                        SupportedProtocolInfoList = (IDictionary<string, IList<string>>)command.GetData();
                        ConnectionState = ConnectionStateType.connected;
                    }
                    else
                    {
                        // A failed protocol-info read rolls back to disconnected, detaching
                        // OnComplete and the UPnP events and stopping polling.
                        this._upnpClient.RemoveUpnpEventHandler(this.OnUpnpEvent);
                        // Here the unsubscribe runs synchronously inside the completion handler,
                        // unlike the background task used in Disconnect.
                        this._upnpClient.UnSubscribeUpnpEvent();
                        this.Clear();
                        // The error event follows Clear, so subscribers see disconnected before
                        // DMRConnectionError.
                        this.PropertyChangedEventGenerator(new DMREvent(this.DeviceUDN, this.Name, "DMRConnectionError"), new PropertyChangedEventArgs("DMRConnectionError"));
                    }

                    break;

                case DMRCommand.SetTransportUri:

                    // try to set Transport Uri again if DMRServiceBusy
                    if (ErrPreviousInvocationInProgress == (int)e.Code)
                    {
                        // Nexus 7 does not response SetTransportUri if it indicates a DMR(Nokia Lumia 920 Series) DMR busy error and then continuously indicates DMR busy error.
                        // The solution is
                        // 1. Enqueue a Stop command
                        // 2. Re-enqueue SetTransportUri command
                        // 3. Enqueue Play command
                        this._dmrActionLoop.Enqueue(CommandFactory.CreateCommand(DMRCommand.Stop, this._upnpClient));
                        // The retry resends the saved parameters, which StartSharingMedia stored
                        // for the item it had just queued.
                        this._dmrActionLoop.Enqueue(CommandFactory.CreateCommand(DMRCommand.SetTransportUri, this._upnpClient, _setAVTransportUriParameter));
                        this._dmrActionLoop.Enqueue(CommandFactory.CreateCommand(DMRCommand.Play, this._upnpClient));
                    }

                    break;

                case DMRCommand.GetMediaInfo:

                    if (e.Code == ErrOk)
                    {
                        string source = command.GetData() as string;
                        // A renderer with no current media reports an empty URI, which is not kept.
                        if (!string.IsNullOrEmpty(source))
                        {
                            // Assigning the property runs the host check in its setter, which may
                            // disconnect the device; new Uri throws on a string it cannot parse.
                            this.CurrentMediaUri = new Uri(source);
                        }
                    }

                    break;

                case DMRCommand.GetTransportInfo:

                    if (e.Code == ErrOk)
                    {
                        var transportInfo = command.GetData() as Dictionary<string, object>;
                        // The data must hold Status and State entries. Status is stored, and State
                        // goes through SetDMRState, which may enable position polling and raises
                        // DMRState.
                        _dmrStatus = (DMRStatus)transportInfo["Status"];
                        SetDMRState((DMRState)transportInfo["State"]);

                        // If an error occurs, try to resume once
                        if ((DMRStatus)transportInfo["Status"] == DMRStatus.Error)
                        {
                            this._dmrActionLoop.Enqueue(CommandFactory.CreateCommand(DMRCommand.Play, this._upnpClient));
                        }
                    }

                    break;

                case DMRCommand.GetVolume:
                    if (e.Code == ErrOk)
                    {
                        this.Volume = (int)command.GetData();
                    }

                    break;

                case DMRCommand.GetMute:
                    if (e.Code == ErrOk)
                    {
                        this.IsMute = (bool)command.GetData();
                    }

                    break;

                case DMRCommand.IsVolumeSupported:
                    if (e.Code == ErrOk)
                    {
                        this.IsVolumeSupported = (bool)command.GetData();
                    }

                    break;

                case DMRCommand.GetMediaPosition:
                    if (ErrOk == e.Code)
                    {
                        // The position is forwarded as a MediaPositionInSecs event and is not
                        // stored here.
                        var seekPosition = (int)command.GetData();
                        PropertyChangedEventGenerator(new DMREvent(this.DeviceUDN, this.Name, seekPosition), new PropertyChangedEventArgs("MediaPositionInSecs"));
                    }

                    break;

                case DMRCommand.GetSupportedAction:
                    if (ErrOk == e.Code)
                    {
                        // Cached so that SetDMRState queues the action query only once per item.
                        _supportedActions = (string)command.GetData();
                        PropertyChangedEventGenerator(new DMREvent(this.DeviceUDN, this.Name, _supportedActions), new PropertyChangedEventArgs("SupportedActions"));
                    }

                    break;

                // These results carry nothing to store, and their failure codes, apart from the
                // two checked above, are not acted on.
                case DMRCommand.Play:
                case DMRCommand.Stop:
                case DMRCommand.SetVolume:
                case DMRCommand.Pause:
                case DMRCommand.StopWithoutWait:
                case DMRCommand.SetMute:
                default:
                    break;
            }
        }

        /// <summary>
        /// Clear sharing information
        /// </summary>
        private void Clear()
        {
            // Change(-1, -1) stops the timer without disposing it, so a later share can start it
            // again.
            this._dmrInfoTimer.Change(-1, -1);
            // Written directly, bypassing the State setter, which accepts writes only while
            // connected.
            this._state = DMRState.Unknown;
            if (_dmrActionLoop != null)
            {
                _dmrActionLoop.ClearCommands();
            }

            // With OnComplete detached, completions of commands that finish after teardown are not
            // handled.
            this._dmrActionLoop.CommandCompletedEvent -= this.OnComplete;
            _supportedProtocolInfoList.Clear();
            _supportedActions = string.Empty;
            _volume = 0;
            _isMute = false;
            _isVolumeSupported = false;
            // Set last so the DMRConnection event fires only after every field is reset; if the
            // state is already disconnected, no event fires.
            ConnectionState = ConnectionStateType.disconnected;
        }

        /// <summary>
        /// set DMR state
        /// </summary>
        /// <param name="state">DMR state</param>
        private void SetDMRState(DMRState state)
        {
            // The switch acts on the reported value even when the setter dropped it, while the
            // event below sends the stored _state.
            this.State = state;
            switch (state)
            {
                case DMRState.Playing:

                    // Position polling and the action query start only for songs and videos;
                    // pictures never enable them.
                    if (this._setAVTransportUriParameter.ContainsKey("Type"))
                    {
                        if ((MediaType)this._setAVTransportUriParameter["Type"] == MediaType.Song || (MediaType)this._setAVTransportUriParameter["Type"] == MediaType.Video)
                        {
                            if (_supportedActions == string.Empty)
                            {
                                _dmrActionLoop.Enqueue(CommandFactory.CreateCommand(DMRCommand.GetSupportedAction, _upnpClient));
                            }

                            // The toggle is reset so the first tick after playback starts queues a
                            // position read.
                            if (_positionEnabled == false)
                            {
                                _positionEnabled = true;
                                _positiontoggle = true;
                            }
                        }
                    }

                    break;

                case DMRState.Paused:
                    if (_positionEnabled)
                    {
                        // On pause, one last position read is queued so the paused position is
                        // still reported after polling stops.
                        this._dmrActionLoop.Enqueue(CommandFactory.CreateCommand(DMRCommand.GetMediaPosition, this._upnpClient));
                    }

                    _positionEnabled = false;
                    break;

                case DMRState.Stopped:
                    _positionEnabled = false;
                    break;

                case DMRState.Unknown:
                    break;

                case DMRState.NoMediaPresent:
                    break;
                default:
                    break;
            }

            // don't send stopped state if stop was cause by next item play event
            if (DMRState.Stopped != State || (DMRState.Stopped == State && this._setAVTransportUriParameter != null && this._setAVTransportUriParameter.ContainsKey("Type") && ((MediaType)this._setAVTransportUriParameter["Type"] == MediaType.Song || (MediaType)this._setAVTransportUriParameter["Type"] == MediaType.Video)))
            {
                // Every state other than Stopped is reported. Stopped is reported only while the
                // saved item is a song or video, so stops while a picture or an untyped item is
                // current stay silent.
                DMREvent eventData = new DMREvent(this.DeviceUDN, this.Name, this._state);
                this.PropertyChangedEventGenerator(eventData, new PropertyChangedEventArgs("DMRState"));
            }
        }

        /// <summary>
        /// Determine whether specify DMR is connected
        /// </summary>
        /// <returns>true if connected</returns>
        private bool IsDMRConnected()
        {
            // Connected means the device is connected and, once item parameters exist, the host of
            // the current media URI equals the local IP address from GetConfig; a renderer playing
            // a URI from another host counts as not connected.
            if (this.ConnectionState == ConnectionStateType.connected)
            {
                if (this._setAVTransportUriParameter == null)
                {
                    return true;
                }

                string ipAddr;
                string port;
                if (_upnpClient.GetConfig(out port, out ipAddr) == ErrOk && ipAddr == this.CurrentMediaUri.Host)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// check whether Media Profile is supported by current DMR device
        /// </summary>
        /// <param name="itemParameters">playToItem Object</param>
        /// <returns>profile support</returns>
        private bool IsProfileSupported(IDictionary<string, object> itemParameters)
        {
            bool result = false;
            // Width and Height default to 0 when absent. When present they must be stored as uint,
            // because unboxing requires the exact type.
            uint resourceWidth = itemParameters.ContainsKey("Width") ? (uint)itemParameters["Width"] : 0;
            uint resourceHeight = itemParameters.ContainsKey("Height") ? (uint)itemParameters["Height"] : 0;

            string dlnaProfile;
            string dlnaMimeString;

            // The profile and MIME strings can each hold several values separated by '|'. The item
            // passes if any of its MIME types is listed by the renderer and that type's profile
            // list is empty, meaning any profile, or contains one of the item's profiles. Example:
            // for 'a|b' with only 'b' listed and its list empty, the check passes.
            if (Metadata.GetMediaDLNAProfileName((MediaType)itemParameters["Type"], (FormatCode)itemParameters["FileType"], resourceWidth, resourceHeight, out dlnaProfile, out dlnaMimeString))
            {
                string[] dlnaMimetypes = dlnaMimeString.Split('|');

                foreach (string dlnaMime in dlnaMimetypes)
                {
                    if (SupportedProtocolInfoList.ContainsKey(dlnaMime))
                    {
                        var profileArray = dlnaProfile.Split('|');
                        // The cast requires the stored list to be a List<string>.
                        var validProfiles = (List<string>)SupportedProtocolInfoList[dlnaMime];

                        if ((from o in profileArray
                             where validProfiles.Count == 0 || validProfiles.Any(v => v.CompareTo(o) == 0)
                             select o).Any())
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }

            return result;
        }
    }
}
