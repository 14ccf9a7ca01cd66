/*
 * Sends one media item to the renderer, and first shrinks large local JPEG images when scaling is
 * requested. Execute reads all inputs from the item dictionary. A local EXIF image larger than a
 * 1920x1080 box (3840x2160 when "4KHD" is set) gets a scaled copy, either reused or newly made, in
 * the client's scaled-image folder, and the item's path, size and dimensions are rewritten to
 * match. Execute then chooses the server address, builds the URI, metadata and header through
 * Metadata.GetMetadata, and passes them to SendMediaToRenderer. GetData returns the updated
 * dictionary.
 */
namespace PlayToLibrary.DataModel
{
    using Nokia.Graphics.Imaging;
    using PlayToLibrary.Interface;
    using PlayToLibrary.Utils;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Threading.Tasks;
    using Windows.Foundation;
    using Windows.Storage;
    using Windows.Storage.Streams;

    public class SetTransportUriCommand : BaseCommand
    {
        public SetTransportUriCommand(IUpnpClient upnpClient, IDictionary<string, object> itemParameters) 
            : base(upnpClient, itemParameters)
        {
            this._type = DMRCommand.SetTransportUri;
        }

        public override void Execute()
        {
            try
            {   
                    // Every call needs "FileType" and "Cloud", because Cloud is read again below.
                    // "imageScaling" is read only for EXIF items, and the size keys only inside
                    // this branch.
                    if ((FormatCode.PTP_FORMATCODE_IMAGE_EXIF == (FormatCode)_itemParameters["FileType"]) &&
                        ((bool)_itemParameters["imageScaling"] == true) &&
                        ((bool)_itemParameters["Cloud"] == false))
                    {
                        uint targetWidth, targetHeight;
                        uint width = (uint)_itemParameters["Width"];
                        uint height = (uint)_itemParameters["Height"];
                        bool is4K = (bool)_itemParameters["4KHD"];
                        targetWidth = (is4K ? (uint)3840 : (uint)1920);
                        targetHeight = (is4K ? (uint)2160 : (uint)1080);
                        // Either side exceeding the box triggers scaling. For example, 1600x1200
                        // with "4KHD" false is scaled because 1200 exceeds 1080, while an image of
                        // exactly 1920x1080 is sent as it is.
                        if ((width > targetWidth) || (height > targetHeight))
                        {
                            string path;
                            // The name depends only on the item id and the target box. For
                            // example, id "42" with the HD box gives "42_HD.jpg", so later sends
                            // of the same item find the same scaled copy.
                            string scaledFileName = (_itemParameters["Id"] as string) + (is4K ? "_4K" : "_HD") + ".jpg";

                            // Get this directly from Client.
                            _upnpClient.GetScaledImagePath(out path);
                            string originalFile = (string)_itemParameters["FilePath"];
                            string scaledFile = Path.Combine(path, scaledFileName);
                            int fileSize = 0;
                            bool success = false;
                            // If the scaled file already exists it is reused: its length becomes
                            // the file size and the rescaling below is skipped.
                            using (var stfile = IsolatedStorageFile.GetUserStoreForApplication())
                            {
                                if (stfile.FileExists(scaledFile))
                                {
                                    using (var ifile = stfile.OpenFile(scaledFile, FileMode.Open))
                                    {
                                        fileSize = (int)ifile.Length;
                                        success = true;
                                    }
                                }
                            }
                            // Otherwise the original file is read whole into one buffer, resized
                            // by JpegTools to fit the box, and written over any existing file of
                            // the same name.
                            if (!success)
                            {
                                Func<Task> task = async () =>
                                {
                                    try
                                    {
                                        StorageFile r = await StorageFile.GetFileFromPathAsync(originalFile);
                                        using (var fileStream = await r.OpenReadAsync())
                                        {
                                            // Read from file.
                                            var buffer = new Windows.Storage.Streams.Buffer((uint)fileStream.Size);
                                            IBuffer readBuffer = await fileStream.ReadAsync(buffer, (uint)fileStream.Size, InputStreamOptions.None);

                                            // Scale from buffer
                                            var scaledBuffer = await JpegTools.AutoResizeAsync(readBuffer, new AutoResizeConfiguration(
                                                        uint.MaxValue,
                                                        new Size(targetWidth, targetHeight),
                                                        new Size(0, 0),
                                                        AutoResizeMode.UseDimensionThatFits,
                                                        0.0,
                                                        ColorSpace.Yuv420));

                                            // This is the size of the scaled JPEG. It reaches the
                                            // dictionary only if success ends up true.
                                            fileSize = (int)scaledBuffer.Length;

                                            // Write to file.
                                            var folder = await StorageFolder.GetFolderFromPathAsync(path);
                                            StorageFile savedfile = await folder.CreateFileAsync(scaledFileName, CreationCollisionOption.ReplaceExisting);
                                            using (IRandomAccessStream stream = await savedfile.OpenAsync(FileAccessMode.ReadWrite))
                                            {
                                                using (DataWriter dw = new DataWriter(stream.GetOutputStreamAt(0)))
                                                {
                                                    dw.WriteBuffer(scaledBuffer);
                                                    // Store the data to stream
                                                    await dw.StoreAsync();
                                                    // success comes from FlushAsync. Any exception
                                                    // inside the lambda is swallowed by its empty catch,
                                                    // which leaves success false and the item unchanged.
                                                    success = await dw.FlushAsync();
                                                }
                                            }
                                        }
                                    }
                                    catch { }
                                };
                                // Blocks Execute until the thread-pool task finishes, so the code
                                // after it sees the final success and fileSize values.
                                Task.Run(task).Wait();
                            }
                            if (success)
                            {
                                // From here on the item points at the scaled copy, so
                                // Metadata.GetMetadata and the renderer receive that file instead
                                // of the original.
                                _itemParameters["FilePath"] = scaledFile;
                                int scaledWidth = 1920;
                                int scaledHeight = 1080;
                                // Reads the real dimensions of the scaled JPEG. If that fails, the
                                // bounding-box size is stored instead, for example 1920 by 1080 in
                                // HD mode.
                                success = Metadata.GetJpegDimensions(scaledFile, out scaledWidth, out scaledHeight);
                                _itemParameters["Width"] = success ? (uint)scaledWidth : targetWidth;
                                _itemParameters["Height"] = success ? (uint)scaledHeight : targetHeight;
                                _itemParameters["FileSize"] = fileSize;
                            }
                        }
                    }

                    string port;
                    string ip;
                    string mediaUri;
                    string metadata;
                    string httpHeader;
                    // For cloud items the "DownloadUri" value goes into the ip argument and "0"
                    // goes into port, and both are passed to GetMetadata.
                    bool isCloudContent = (bool)_itemParameters["Cloud"];
                    // Local items need the HTTP server address and port from the client. A nonzero
                    // result from that call stops the send.
                    if (isCloudContent == false)
                    {
                        // Media is NOT remote, get Http server address.
                        _hResult = _upnpClient.GetConfig(out port, out ip);
                    }
                    else
                    {
                        // Remote, no need to save file. 
                        port = "0";
                        // The cloud branch does not assign _hResult, so the check below tests
                        // whatever value it already holds.
                        ip = _itemParameters["DownloadUri"] as string;
                    }

                    // Do not proceeed if Http server address is not found.
                    if (_hResult == 0)
                    {
                        // Get media URI & metadata from device. 
                        Metadata.GetMetadata(_upnpClient, _itemParameters, ip, port, out mediaUri, out metadata, out httpHeader, isCloudContent);
                        _itemParameters["MediaUri"] = mediaUri; // The URI might have changed if the upnp client moved/renamed the file.
                        // Send media URI to DMR.
                        _hResult = _upnpClient.SendMediaToRenderer(mediaUri, metadata, httpHeader);
                    }
            }
            catch (Exception ex)
            {
                // A failure is reported through the result code, not as a sent item.
                _hResult = ex.HResult;
            }
        }

        /// <summary>
        /// Returns the item dictionary. Execute has added "MediaUri" to it and, when a scaled copy
        /// was used, replaced "FilePath", "Width", "Height" and "FileSize".
        /// </summary>
        public override object GetData()
        {
            return this._itemParameters;
        }
    }
}
