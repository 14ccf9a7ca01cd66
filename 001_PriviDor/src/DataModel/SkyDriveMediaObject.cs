/*
 * Cloud file entry whose format code is derived from its name's extension and whose metadata is
 * filled in through setters after construction. FormItemParameters adds the path and download link
 * to the base dictionary, then adds only the fields that fit the media type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PriviDor.Utils;
using PlayToLibrary.Utils;

namespace PriviDor.DataModel
{
    public class SkyDriveMediaObject : SkyDriveObjectModel
    {
        private uint width_;
        private uint height_;
        private string downloadUri_;

        private string title_;
        private string album_;
        private string artist_;
        private string genre_;
        private int bitrate_;

        /// <summary>
        /// Only id, name, thumbnail, download link, size and type come from the constructor; Width,
        /// Height, Title, Album, Artist, Genre, Bitrate and Duration keep their defaults (0 or
        /// null) until set.
        /// </summary>
        public SkyDriveMediaObject(string id, string name, string thumbnailUri, string downloaduri, int filesize, MediaType type)
            : base(id, name, type)
        {
            this.ThumbnailPath = thumbnailUri;
            this.DownloadUri = downloaduri;
            this.Size = filesize;
        }

        public override int FileType
        {
            get
            {
                return this.getFiletype(Name);
            }
        }

        /// <summary>
        /// Takes the text after the last dot and lowercases it, so "Photo.JPG" gives "jpg" and maps
        /// to EXIF. A name with no dot makes LastIndexOf return -1, so the whole name is compared.
        /// Only the eight listed extensions are known: "jpeg", for example, falls to UNDEFINED.
        /// </summary>
        private int getFiletype(string name)
        {
            string extension = name.Substring(name.LastIndexOf('.') + 1).ToLower();
 
            FormatCode formatCode;
            switch (extension)
            {
                case "jpg":
                    formatCode = FormatCode.EXIF;
                    break;
                case "png":
                    formatCode = FormatCode.PNG;
                    break;
                case "gif":
                    formatCode = FormatCode.GIF;
                    break;
                case "avi":
                    formatCode = FormatCode.AVI;
                    break;
                case "mp3":
                    formatCode = FormatCode.MP3;
                    break;
                case "wma":
                    formatCode = FormatCode.WMA;
                    break;
                case "aac":
                    formatCode = FormatCode.AAC;
                    break;
                case "mp4":
                    formatCode = FormatCode.MP4_CONTAINER;
                    break;
                default:
                    formatCode = FormatCode.UNDEFINED;
                    break;
            }
                
               
            return (int)formatCode;
        }

        public uint Width
        {
            get
            {
                return this.width_;
            }
            set
            {
                this.width_ = value;
            }
        }

        public uint Height
        {
            get
            {
                return this.height_;
            }
            set
            {
                this.height_ = value;
            }
        }

        public string DownloadUri
        {
            get { return this.downloadUri_; }
            set { this.downloadUri_ = value; }
        }

        /// <summary>
        /// Starts from the five base entries. Pictures add Width and Height; songs add Title,
        /// Album, Artist, Genre and Duration; videos add Bitrate, Duration, Width and Height. Any
        /// other type, such as a folder typed ALBUM, gets only FilePath and DownloadUri.
        /// </summary>
        public override System.Collections.Generic.IDictionary<string, object> FormItemParameters()
        {
            System.Collections.Generic.IDictionary<string, object> result = base.FormItemParameters();
            result.Add("FilePath", this.FilePath);
            result.Add("DownloadUri", this.DownloadUri);

            switch (this.Type)
            {
                case MediaType.PICTURE:
                    result.Add("Width", this.Width);
                    result.Add("Height", this.Height);
                    break;
                case MediaType.SONG:
                    result.Add("Title", this.Title);
                    result.Add("Album", this.Album);
                    result.Add("Artist", this.Artist);
                    result.Add("Genre", this.Genre);
                    result.Add("Duration", this.Duration);
                    break;
                case MediaType.VIDEO:
                    result.Add("Bitrate", this.Bitrate);
                    result.Add("Duration", this.Duration);
                    result.Add("Width", this.Width);
                    result.Add("Height", this.Height);
                    break;
            }
            return result;
        }

        public string Title
        {
            get { return this.title_; }
            set { this.title_ = value; }
        }

        public string Album
        {
            get { return this.album_; }
            set { this.album_ = value; }
        }

        public string Artist
        {
            get { return this.artist_; }
            set { this.artist_ = value; }
        }

        public string Genre
        {
            get { return this.genre_; }
            set { this.genre_ = value; }
        }

        public int Bitrate
        {
            get { return this.bitrate_; }
            set { this.bitrate_ = value; }
        }


    }
}
