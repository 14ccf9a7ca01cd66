/*
 * Loads app settings from a key=value text file in isolated storage and writes the whole file back
 * whenever a property setter changes a value. The constructor builds the path and, on first run,
 * copies Settings.txt from the current directory there. It then parses each line, overriding the
 * field defaults for recognised keys and keeping lines that contain '#' as comment text. Setters
 * call serialize only on a real change, which rewrites every key followed by the kept comment
 * lines. Load and save failures go to debug output and are swallowed, leaving defaults or earlier
 * values in place.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace PlayToLibrary
{
    public class Settings
    {
        const string filename = "Settings.txt";
        
        const string imageScaling = "imageScaling";
        const string multipleRes = "multipleRes";
        const string checkProtocolInfo = "checkProtocolInfo";
        const string avTransportEvent = "avTransportEvent";
        const string pollingInterval = "pollingInterval";
        const string slideshowSpeedFast = "slideshowSpeedFast";
        const string slideshowSpeedInterval = "slideshowSpeedInterval";
        const string tvResolution = "tvResolution";
        const string oneDrive = "oneDrive";
        const string cloud = "cloud";
        const string music = "music";
        const string video = "video";
        const string scanFolder = "scanFolder";
        const string backgroundDownloadPref = "backgroundDownloadPref";
        const string sortOrder = "sortOrder";
        const string allowCellular = "allowCellular";
        const string lowSpace = "lowSpace";
        const string timeDelta = "timeDelta";

        /// <summary>
        /// Used both as a file system path by File.Exists and File.Copy and as a path inside the
        /// isolated store by OpenFile.
        /// </summary>
        string _isoFile;

        /// <summary>
        /// Defaults hold when the file lacks a key or loading stops early; keys parsed before a
        /// failing line keep their read values.
        /// </summary>
        bool _imageScaling = true;
        bool _multipleRes = true;
        bool _checkProtocolInfo = true;
        bool _avTransportEvent;
        int _pollingInterval = 5;
        int _slideshowSpeedFast = 3;
        int _slideshowSpeedInterval = 3;
        bool _tvResolution;
        bool _oneDrive;
        bool _cloud;
        bool _music;
        bool _video;
        string _backgroundDownloadPref = "None";
        bool _scanFolder;
        bool _allowCellular;
        string _sortOrder = "descending";
        int _lowSpace = 32;
        int _timeDelta = 21;
        /// <summary>
        /// Every line containing '#', each with a trailing \n, in file order; serialize appends it
        /// after the keys.
        /// </summary>
        string _comment;

        public Settings(string isoPath)
        {
            try
            {
                _isoFile = Path.Combine(isoPath, filename);
                if (!File.Exists(_isoFile))
                {
                    // An existing file is never overwritten, so keys missing from an older file
                    // fall back to the field defaults.
                    File.Copy(filename, _isoFile);
                }
                using (var storageFile = IsolatedStorageFile.GetUserStoreForApplication())
                { 
                    using (var stream = storageFile.OpenFile(_isoFile, FileMode.Open))
                    {
                        var readStream = new StreamReader(stream);
                        var output = readStream.ReadToEnd();
                        // Splitting on \n leaves a \r from \r\n endings, removed next, and a final
                        // \n yields an empty last piece.
                        var settings = output.Split('\n');

                        foreach (var line in settings)
                        {
                            // Drops the last character whenever the line contains \r; for a \r\n
                            // file that is the \r, so 'music=True\r' becomes 'music=True'.
                            var setting = line.Contains("\r") ? line.Substring(0, line.Length - 1) : line;
                            // A '#' anywhere makes the whole line comment text, so 'video=True #
                            // x' is kept as text, not parsed.
                            if (setting.Contains("#")) 
                            {
                                _comment += setting + "\n";
                                continue;
                            }
                            // Only the first two pieces are read, so 'a=b=c' gives the value 'b';
                            // an empty or unknown key, such as the empty last piece, reaches the
                            // default case.
                            var param = setting.Split('=');
                            switch(param[0])
                            {
                                case imageScaling:
                                    // A known key with no '=' throws IndexOutOfRangeException, and
                                    // bool.Parse rejects text other than True or False
                                    // (case-insensitive); either ends the whole load in the catch
                                    // below.
                                    _imageScaling = bool.Parse(param[1]);
                                    break;
                                case multipleRes:
                                    _multipleRes = bool.Parse(param[1]);
                                    break;
                                case checkProtocolInfo:
                                    _checkProtocolInfo = bool.Parse(param[1]);
                                    break;
                                case avTransportEvent:
                                    _avTransportEvent = bool.Parse(param[1]);
                                    break;
                                case pollingInterval:
                                    _pollingInterval = int.Parse(param[1]);
                                    break;
                                case slideshowSpeedFast:
                                    _slideshowSpeedFast = int.Parse(param[1]);
                                    break;
                                case slideshowSpeedInterval:
                                    _slideshowSpeedInterval = int.Parse(param[1]);
                                    break;
                                case tvResolution:
                                    _tvResolution = bool.Parse(param[1]);
                                    break;
                                case oneDrive:
                                    _oneDrive = bool.Parse(param[1]);
                                    break;
                                case cloud:
                                    _cloud = bool.Parse(param[1]);
                                    break;
                                case music:
                                    _music = bool.Parse(param[1]);
                                    break;
                                case video:
                                    _video = bool.Parse(param[1]);
                                    break;
                                case scanFolder:
                                    _scanFolder = bool.Parse(param[1]);
                                    break;
                                case backgroundDownloadPref:
                                    // String values are taken as is, with no check against a set
                                    // of allowed values.
                                    _backgroundDownloadPref = param[1];
                                    break; 
                                case sortOrder:
                                    _sortOrder = param[1];
                                    break;
                                case allowCellular:
                                    _allowCellular = bool.Parse(param[1]);
                                    break;
                                case lowSpace:
                                    _lowSpace = int.Parse(param[1]);
                                    break;
                                case timeDelta:
                                    _timeDelta = int.Parse(param[1]);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Error: Settings.Settings " + ex);
            }
        }

        /// <summary>
        /// Writes every key in a fixed order with \n endings; bools become True or False, which
        /// bool.Parse reads back on the next load, and the kept comment text follows at the end.
        /// </summary>
        private void serialize()
        {
            var setting =
            imageScaling + "=" + _imageScaling + "\n"
            + multipleRes + "=" + _multipleRes + "\n"
            + checkProtocolInfo + "=" + _checkProtocolInfo + "\n"
            + avTransportEvent + "=" + _avTransportEvent + "\n"
            + pollingInterval + "=" + _pollingInterval + "\n"
            + slideshowSpeedFast + "=" + _slideshowSpeedFast + "\n"
            + slideshowSpeedInterval + "=" + _slideshowSpeedInterval + "\n"
            + tvResolution + "=" + _tvResolution + "\n"
            + oneDrive + "=" + _oneDrive + "\n"
            + cloud + "=" + _cloud + "\n"
            + music + "=" + _music + "\n"
            + video + "=" + _video + "\n"
            + sortOrder + "=" + _sortOrder + "\n"
            + scanFolder + "=" + _scanFolder + "\n"
            + allowCellular + "=" + _allowCellular + "\n"
            + backgroundDownloadPref + "=" + _backgroundDownloadPref + "\n"
            + lowSpace + "=" + _lowSpace + "\n"
            + timeDelta + "=" + _timeDelta + "\n"
            + _comment;
            
            try
            {
                using (var storageFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // FileMode.Create replaces the existing contents, so the file afterwards holds
                    // only the text built above.
                    using (var stream = storageFile.OpenFile(_isoFile, FileMode.Create))
                    using(var writeStream = new StreamWriter(stream))
                    {
                        writeStream.Write(setting);
                        writeStream.Flush();
                    }
                }
            }

            catch (Exception ex)
            {
                Debug.WriteLine("Error: Settings.serialize " + ex);
            }
        }

        /// <summary>
        /// Each setter writes the whole file on a real change and nothing when given the current
        /// value, so setting several properties in a row rewrites the file once per change.
        /// </summary>
        public bool OneDrive { get { return _oneDrive; } set { if (value != _oneDrive) { _oneDrive = value; serialize(); } } }
        /// <summary>
        /// Cloud, Music and Video read false while OneDrive is off, yet their own stored values are
        /// kept and saved and show again once OneDrive is on.
        /// </summary>
        public bool Cloud { get { return _cloud && _oneDrive; } set { if (value != _cloud) { _cloud = value; serialize(); } } }
        public bool Music { get { return _music && _oneDrive; } set { if (value != _music) { _music = value; serialize(); } } }
        public bool Video { get { return _video && _oneDrive; } set { if (value != _video) { _video = value; serialize(); } } }
        public bool ScanFolder { get { return _scanFolder; } set { if (value != _scanFolder) { _scanFolder = value; serialize(); } } }
        public string BackgroundTransferPref { get { return _backgroundDownloadPref; } set { if (value != _backgroundDownloadPref) { _backgroundDownloadPref = value; serialize();} } }
        public string SortOrder { get { return _sortOrder; } set { if (value != _sortOrder) { _sortOrder = value; serialize(); } } }
        public bool TVResolution { get { return _tvResolution; } set { if(value != _tvResolution) { _tvResolution = value; serialize(); } } }
        public bool ImageScaling { get { return _imageScaling; } set { if (value != _imageScaling) { _imageScaling = value; serialize(); } } }
        public bool MultipleRes { get { return _multipleRes; } set { if (value != _multipleRes) { _multipleRes = value; serialize(); } } }
        public bool CheckProtocolInfo { get { return _checkProtocolInfo; } set { if (value != _checkProtocolInfo) { _checkProtocolInfo = value; serialize(); } } }
        public bool AVTransportEvent { get { return _avTransportEvent; } set { if (value != _avTransportEvent) { _avTransportEvent = value; serialize(); } } }
        /// <summary>
        /// No range check here or in the parser, so zero or negative values are stored and saved as
        /// given.
        /// </summary>
        public int PollingInterval { get { return _pollingInterval; } set { if (value != _pollingInterval) { _pollingInterval = value; serialize(); } } }
        public int LowSpace { get { return _lowSpace; } set { if (value != _lowSpace) { _lowSpace = value; serialize(); } } }
        public int TimeDelta { get { return _timeDelta; } set { if (value != _timeDelta) { _timeDelta = value; serialize(); } } }
        public int SlideshowSpeedFast { get { return _slideshowSpeedFast; } set { if (value != _slideshowSpeedFast) { _slideshowSpeedFast = value; serialize(); } } }
        public int SlideshowSpeedInterval { get { return _slideshowSpeedInterval; } set { if (value != _slideshowSpeedInterval) { _slideshowSpeedInterval = value; serialize(); } } }
        public bool AllowCellular { get { return _allowCellular; } set { if (value != _allowCellular) { _allowCellular = value; serialize();} } }

    }
}
