/*
 * Turns a media item, passed as a string-keyed dictionary, into the DIDL-Lite metadata, the
 * resource URI and a custom HTTP header used to push it to a DLNA renderer. GetMetadata first
 * stores the UPnP client in a static field and then calls formMetadata and formHttpHeader. Both
 * read the same item keys and share static tables: one set maps FormatCode to file extension, MIME
 * type and DLNA profile names, another maps MediaType to upnp class and DLNA flags. Image profiles
 * are chosen by pixel size in getImageProfile, and cover art is sized by reading the file from
 * disk with GetJpegDimensions. ParseProtocolList separately turns a renderer's protocol-info
 * string into profile names grouped by MIME type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Windows;
using System.Text.RegularExpressions;
using PlayToLibrary.Interface;

namespace PlayToLibrary.Utils
{
    /// <summary>
    /// All members are static, and the only mutable state is _upnpClient, so cover-art lookups
    /// depend on the client passed to the most recent GetMetadata call.
    /// </summary>
    public class Metadata
    {
        private const string FORCED_JPEG_TN_SIZE = "160x160";
        private const string GET_REAL_JPEG_SIZE = "";

        private const string HTTP_HEADER = "mediaType=MEDIA&Id={0}&filename={1}";
        private const string PROFILE_ID = "profileId={0}";
        /// <summary>
        /// {0} receives a complete "DLNA.ORG_PN=...;" pair, so no separator precedes DLNA.ORG_OP.
        /// The flags print as eight uppercase hex digits followed by 24 zeros, 32 digits in all.
        /// </summary>
        private const string CONTENT_FEATURES = "&ContentFeatures.DLNA.ORG={0}DLNA.ORG_OP={1};DLNA.ORG_FLAGS={2:X8}000000000000000000000000";
        private const string CONTENT_TYPE = "&Content-Type={0}";
        private const string TRANSFER_MODE = "&TransferMode.DLNA.ORG={0}";

        private const string DIDL_OPEN = "<DIDL-Lite xmlns=\"urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns:upnp=\"urn:schemas-upnp-org:metadata-1-0/upnp/\">";
        private const string DIDL_CLOSE = "</DIDL-Lite>";
        /// <summary>
        /// Every item is written with parentID ROOT and restricted=1, whatever the input.
        /// </summary>
        private const string ITEM_OPEN = "<item id=\"{0}\" parentID=\"ROOT\" restricted=\"1\">";
        private const string ITEM_CLOSE = "</item>";
        private const string DC_TITLE = "<dc:title>{0}</dc:title>";
        private const string DC_DATE = "<dc:date>{0}</dc:date>";
        /// <summary>
        /// Formatted with the invariant culture at its only use, so the date reads like
        /// 2013-01-01T00:00:00 under any system locale.
        /// </summary>
        private const string DC_DATETIME = "<dc:date>{0:yyyy-MM-ddTHH:mm:ss}</dc:date>";
        private const string DC_ARTIST = "<dc:artist>{0}</dc:artist>";
        private const string DC_CREATOR = "<dc:creator>{0}</dc:creator>";
        private const string UPNP_CLASS = "<upnp:class>{0}</upnp:class>";
        /// <summary>
        /// The dlna prefix is declared on the element itself, because DIDL_OPEN declares only the
        /// default, dc and upnp namespaces.
        /// </summary>
        private const string UPNP_ALBUM_ART_OPEN = "<upnp:albumArtURI dlna:profileID=\"{0}\" xmlns:dlna=\"urn:schemas-dlna-org:metadata-1-0/\">";
        private const string UPNP_ALBUM_ART_CLOSE = "</upnp:albumArtURI>";
        private const string UPNP_ALBUM = "<upnp:album>{0}</upnp:album>";
        private const string UPNP_ARTIST = "<upnp:artist>{0}</upnp:artist>";
        private const string UPNP_GENRE = "<upnp:genre>{0}</upnp:genre>";
        /// <summary>
        /// {0} is the MIME type and {1} is either "*" or a PN pair. {2} to {4} are the OP, CI and
        /// FLAGS parts, {5} is the byte size and {6} is a preformatted resolution or duration
        /// attribute. Each of {1} to {3} carries its own trailing semicolon when present.
        /// </summary>
        private const string RES_OPEN = "<res protocolInfo=\"http-get:*:{0}:{1}{2}{3}{4}\" size=\"{5}\" {6}>";

        private const string DLNA_ORG_PN = "DLNA.ORG_PN={0};";
        private const string DLNA_ORG_OP = "DLNA.ORG_OP={0};";
        private const string DLNA_ORG_CI = "DLNA.ORG_CI={0};";
        /// <summary>
        /// With a flags value of 0x00D00000 this yields 00D00000 followed by 24 zeros.
        /// </summary>
        private const string DLNA_ORG_FLAGS = "DLNA.ORG_FLAGS={0:X8}000000000000000000000000";

        private const string URI_PARAMETERS = "http://{0}:{1}/MediaSharing/{2}?ID={3}";
        /// <summary>
        /// Used for pictures; songs and videos put a duration attribute in the same RES_OPEN slot
        /// instead.
        /// </summary>
        private const string RES_RESOLUTION = "resolution=\"{0}x{1}\"";
        private const string RES_DURATION = "duration=\"{0:hh\\:mm\\:ss\\.fff}\"";     // 0:03:05.480
        private const string RES_CLOSE = "</res>";

        /// <summary>
        /// Only checked for null, in getCoverImageProfile. It is overwritten on every GetMetadata
        /// call and, being static, is shared by all callers.
        /// </summary>
        private static IUpnpClient _upnpClient = null; // to find CoverArt on Pocket Media

        #region Dictionaries

        /// <summary>
        /// Extension used by GetFileExtension and in the media.&lt;ext&gt; name of the local
        /// resource URI; both 3GP codes map to 3gp.
        /// </summary>
        private static Dictionary<FormatCode, string> dicSuffix = new Dictionary<FormatCode, string>() 
        {
		    {FormatCode.PTP_FORMATCODE_IMAGE_EXIF,"jpeg"},
		    {FormatCode.PTP_FORMATCODE_IMAGE_GIF,"gif"},
		    {FormatCode.PTP_FORMATCODE_IMAGE_PNG,"png"},
		    {FormatCode.PTP_FORMATCODE_IMAGE_TIFF,"tif"},
		    {FormatCode.PTP_FORMATCODE_IMAGE_BMP,"bmp"},
		    
		    {FormatCode.MTP_FORMATCODE_AUDIO_WMA,"wma"},
		    {FormatCode.MTP_FORMATCODE_AUDIO_AAC,"aac"},
		    {FormatCode.PTP_FORMATCODE_MP3,"mp3"},
		    {FormatCode.MTPZ_FORMATCODE_AUDIO_M4A,"m4a"},
		    {FormatCode.TGPP_FORMATCODE_AUDIO_3GP,"3gp"},

		    {FormatCode.MTP_FORMATCODE_VIDEO_MP4,"mp4"},
		    {FormatCode.MTP_FORMATCODE_VIDEO_WMV,"wmv"},
		    {FormatCode.PTP_FORMATCODE_AVI,"avi"},
		    {FormatCode.PTP_FORMATCODE_MPEG,"mpg"},
		    {FormatCode.TGPP_FORMATCODE_VIDEO_3GP,"3gp"},
        };
        
        /// <summary>
        /// Where a value lists several types separated by '|', formMetadata writes only the first
        /// into protocolInfo, so AVI is announced as video/x-msvideo.
        /// </summary>
        private static Dictionary<FormatCode, string> dicMimetype = new Dictionary<FormatCode, string>() 
        {
		    {FormatCode.PTP_FORMATCODE_IMAGE_EXIF,"image/jpeg"},
		    {FormatCode.PTP_FORMATCODE_IMAGE_GIF,"image/gif"},
		    {FormatCode.PTP_FORMATCODE_IMAGE_PNG,"image/png"},
		    {FormatCode.PTP_FORMATCODE_IMAGE_TIFF,"image/tiff"},
		    {FormatCode.PTP_FORMATCODE_IMAGE_BMP,"image/bmp"},

		    {FormatCode.MTP_FORMATCODE_AUDIO_WMA,"audio/x-ms-wma"},
		    {FormatCode.MTP_FORMATCODE_AUDIO_AAC,"audio/vnd.dlna.adts"},
		    {FormatCode.PTP_FORMATCODE_MP3,"audio/mpeg"},
		    {FormatCode.MTPZ_FORMATCODE_AUDIO_M4A,"audio/mp4"},
		    {FormatCode.TGPP_FORMATCODE_AUDIO_3GP,"audio/3gpp"},

		    {FormatCode.MTP_FORMATCODE_VIDEO_MP4,"video/mp4"},
		    {FormatCode.MTP_FORMATCODE_VIDEO_WMV,"video/x-ms-wmv"},
		    {FormatCode.PTP_FORMATCODE_AVI,"video/x-msvideo|video/avi|video/msvideo|video/x-ms-avi|application/x-troff-msvideo"},
		    {FormatCode.PTP_FORMATCODE_MPEG,"video/mpeg"},
		    {FormatCode.TGPP_FORMATCODE_VIDEO_3GP,"video/3gpp"},
        };
        
        /// <summary>
        /// Each value is a '|'-separated list of DLNA profile names. For JPEG and PNG the order
        /// matters, because getImageProfile indexes the list by size level from smallest to
        /// largest. A value of "*" makes formMetadata write a wildcard protocolInfo with no OP, CI
        /// or FLAGS in the per-profile res.
        /// </summary>
        private static Dictionary<FormatCode, string> dicProfileID = new Dictionary<FormatCode, string>() 
        {
            // this is necessary if there are no such file type
            {FormatCode.PTP_FORMATCODE_UNDEFINED, "INVALIDProfileName"},

		    {FormatCode.PTP_FORMATCODE_IMAGE_EXIF,"JPEG_SM_ICO|JPEG_LRG_ICO|JPEG_TN|JPEG_SM|JPEG_MED|JPEG_LRG"},
		    {FormatCode.PTP_FORMATCODE_IMAGE_GIF,"GIF_LRG"},
		    {FormatCode.PTP_FORMATCODE_IMAGE_PNG,"PNG_SM_ICO|PNG_LRG_ICO|PNG_TN|PNG_LRG"},
		    {FormatCode.PTP_FORMATCODE_IMAGE_TIFF,"*"},
		    {FormatCode.PTP_FORMATCODE_IMAGE_BMP,"*"},

		    {FormatCode.MTP_FORMATCODE_AUDIO_WMA,"WMABASE|WMAFULL|WMAPRO"},
            {FormatCode.MTP_FORMATCODE_AUDIO_AAC, "AAC_ADTS|AAC_ISO"},
            {FormatCode.PTP_FORMATCODE_MP3,"MP3"},
            {FormatCode.MTPZ_FORMATCODE_AUDIO_M4A, "AAC_ADTS|AAC_ISO"},
            {FormatCode.TGPP_FORMATCODE_AUDIO_3GP,"HEAAC_L2_ISO|HEAAC_MULT5_ISO|AAC_MULT5_ISO|HEAAC_L3_ISO|AAC_ISO_192|HEAAC_L2_ISO_320|HEAAC_L2_ISO_128|AAC_ISO_320|AAC_ISO|AMR_3GPP|AMR_WBplus|AAC_LTP_ISO|AAC_LTP_MULT5_ISO|AAC_LTP_MULT7_ISO|HEAACv2_L2_128|BSAC_ISO|BSAC_MULT5_ISO|AAC_MPS|HEAAC_L4|HEAAC_MPS|HEAAC_MULT7|HEAACv2_L2|HEAACv2_L2_320|HEAACv2_L3|HEAACv2_L4|HEAACv2_MULT5|HEAACv2_MULT7|MPEG2_AAC_MPS"},

		    {FormatCode.MTP_FORMATCODE_VIDEO_MP4,"MPEG4_P2_MP4_SP_AAC|AVC_MP4_MP_SD_AC3|AVC_MP4_MP_SD_MPEG1_L3|AVC_MP4_MP_SD_AAC_LC|AVC_MP4_BL_CIF15_AAC_520"},
		    {FormatCode.MTP_FORMATCODE_VIDEO_WMV,"WMVMED_BASE|WMVMED_FULL|WMVMED_PRO|WMVHIGH_FULL|WMVHIGH_PRO|WMVSPML_BASE|WMVSPML_MP3"},
		    {FormatCode.PTP_FORMATCODE_AVI,"*"},
            {FormatCode.PTP_FORMATCODE_MPEG,"MPEG1|MPEG_PS_NTSC|MPEG_PS_NTSC_XAC3|MPEG_PS_PAL|MPEG_PS_PAL_XAC3|MPEG_TS_SD_NA_ISO|MPEG_TS_SD_EU_ISO|MPEG_TS_HD_NA_ISO"},
		    {FormatCode.TGPP_FORMATCODE_VIDEO_3GP,"MPEG4_H263_3GPP_P0_L10_AMR|MPEG4_H263_3GPP_P0_L45_AMR|MPEG4_H263_3GPP_P0_L45_AMR_WBplus|MPEG4_H263_MP4_P0_L10_AAC|MPEG4_H263_MP4_P0_L10_AAC_LTP|MPEG4_H263_3GPP_P0_L10_AMR_WBplus|MPEG4_P2_3GPP_SP_L0B_AAC|MPEG4_P2_3GPP_SP_L0B_AMR|MPEG4_H263_3GPP_P3_L10_AMR|MPEG4_P2_3GPP_SP_L0B_AMR_WBplus|MPEG4_P2_3GPP_SP_L3_AMR_WBplus|AVC_3GPP_BL_CIF30_AMR_WBplus|AVC_3GPP_BL_CIF15_AMR_WBplus|AVC_3GPP_BL_QCIF15_AAC|AVC_3GPP_BL_QCIF15_AAC_LTP|AVC_3GPP_BL_QCIF15_HEAAC|AVC_3GPP_BL_QCIF15_AMR_WBplus|AVC_3GPP_BL_QCIF15_AMR|AVC_3GPP_BL_CIF15_AMR_WBplus_res|AVC_3GPP_BL_CIF30_AMR_WBplus_res|AVC_3GPP_BL_L1B_QCIF15_AMR|AVC_3GPP_BL_L1B_QCIF15_AMR_WBplus|AVC_3GPP_BL_L12_CIF15_AMR_WBplus|AVC_3GPP_BL_L1B_QCIF15_AMR_WBplus"},
        };

        /// <summary>
        /// Supplies the upnp:class text. An item whose MediaType is not one of these three makes
        /// formMetadata throw KeyNotFoundException from the indexer, outside its try block.
        /// </summary>
        private static Dictionary<MediaType, string> dicContentDirectory = new Dictionary<MediaType, string>() 
        {
            // <upnp:class>object.item. 
            {MediaType.Picture, "object.item.imageItem.photo"},
            {MediaType.Song, "object.item.audioItem.musicTrack"},
            {MediaType.Video, "object.item.videoItem.movie"},
        };

        /// <summary>
        /// Written unmodified into the DLNA.ORG_FLAGS field of both the res protocolInfo and the
        /// album-art header; audio and video share one value.
        /// </summary>
        private static Dictionary<MediaType, uint> dicDlnaFlags = new Dictionary<MediaType, uint>() 
        {
            { MediaType.Picture, 0x00D00000 },
            { MediaType.Song, 0x01100000 },
            { MediaType.Video, 0x01100000 },
        };

        #endregion

        /// <summary>
        /// Produces uri, metadata and httpHeader in one pass. For cloud items, ip is taken as the
        /// finished URI and the header is the literal text "empty". Otherwise a local URI is built
        /// from ip and port, and the header carries file paths. Throws Exception when required item
        /// keys are missing or mistyped.
        /// </summary>
        public static void GetMetadata(IUpnpClient upnpClient, IDictionary<string, object> itemParameters, string ip, string port, out string uri, out string metadata, out string httpHeader, bool fromCloud)
        {
            // Must be assigned before the two builders run, because their cover-art lookups return
            // nothing while this field is null.
            _upnpClient = upnpClient;
            // Newlines and tabs are stripped, so the indenting added through CR disappears and the
            // DIDL comes out as one line. Titles, artists, ids and URIs are XML-escaped where
            // formMetadata inserts them.
            metadata = formMetadata(itemParameters, ip, port, out uri, fromCloud).Replace("\n", "").Replace("\t", "");
            // The stripping also joins the album-art segments that formHttpHeader separates with a
            // newline and tab, so they follow each other directly.
            httpHeader = fromCloud ? "empty" : formHttpHeader(itemParameters).Replace("\n", "").Replace("\t", "");
        }

        /// <summary>
        /// Parse the list of protocols supported by TV and Media Render
        /// </summary>
        /// <param name="protocolInfo">The GET_PRODTOCOL_INFO request result</param>
        /// <returns>Dictionary of Media profiles supported w/ it's profile ids</returns>
        public static IDictionary<string, IList<string>> ParseProtocolList(string protocolInfo)
        {
            IDictionary<string, IList<string>> dic = new Dictionary<string, IList<string>>();

            // The pattern [^,]+ splits on commas and skips empty pieces, so ",," or a trailing
            // comma adds no entry.
            IList<string> info = Regex.Matches(protocolInfo, "[^,]+")
                                            .Cast<Match>()
                                            .Select(m => m.Value)
                                            .ToList();

            foreach (string s in info)
            {
                string mediaDetails = s.Replace("http-get:*:", ""); // e.g. image/jpeg:DLNA.ORG_PN=JPEG_CIF;DLNA.ORG_OP=01;DLNA.ORG_FLAGS=01700000000000000000000000000000
                // The character class excludes ';', '|', '^', ':' and '=', so every one of them
                // acts as a separator. For image/jpeg:DLNA.ORG_PN=JPEG_SM;DLNA.ORG_OP=01 the
                // tokens are image/jpeg, DLNA.ORG_PN, JPEG_SM, DLNA.ORG_OP and 01. Entries with
                // another transport keep their prefix, so their first token is that transport
                // name.
                List<string> mediaInfo = Regex.Matches(mediaDetails, "[^;|^:|^=]+")
                                                    .Cast<Match>()
                                                    .Select(m => m.Value)
                                                    .ToList();

                if (mediaInfo.Count > 0)
                {
                    List<string> lstProfileName = null;
                    // Several entries often share a MIME type; their profile names go into one
                    // list, and duplicates are kept.
                    if (!dic.ContainsKey(mediaInfo[0])) // e.g. image/jpeg
                    {
                        lstProfileName = new List<string>();
                        dic.Add(mediaInfo[0], lstProfileName);
                    }
                    else
                    {
                        // The cast holds because every list stored in dic is created as a
                        // List<string> just above.
                        lstProfileName = (List<string>)dic[mediaInfo[0]];
                    }

                    // add profile names to the image/jpeg
                    int nProfileNameIndex = mediaInfo.FindIndex(o => (string.Compare(o, "DLNA.ORG_PN") == 0));
                    // The profile name is the token right after DLNA.ORG_PN, and a PN key that
                    // ends the token list adds nothing. An entry without PN still leaves an empty
                    // list under its MIME type.
                    if (nProfileNameIndex != -1)
                    {
                        if ((nProfileNameIndex + 1) < mediaInfo.Count)
                        {
                            lstProfileName.Add(mediaInfo[nProfileNameIndex + 1]);
                        }
                    }
                }
                mediaInfo.Clear();
            }
            info.Clear();
            return dic;
        }

        /// <summary>
        /// Returns false with empty outputs when the format is absent from either the profile or
        /// the MIME table, as with PTP_FORMATCODE_UNDEFINED, which has a profile but no MIME type.
        /// It also returns false when the media type is not Picture, Video or Song. Pictures get
        /// one size-chosen profile, while audio and video get the full '|'-separated list and the
        /// raw, possibly multi-valued MIME string.
        /// </summary>
        public static bool GetMediaDLNAProfileName(MediaType type, FormatCode fileType, uint imageWidth, uint imageHeight, out string profileName, out string mimeType)
        {
            bool bRet = false;
            profileName = "";
            mimeType = "";

            if (!dicProfileID.ContainsKey(fileType) || !dicMimetype.ContainsKey(fileType))
            {
                return bRet;
            }

            // The table check above uses the original code. Both 3GP codes are in both tables, so
            // the remapped code is always found.
            fileType = get3gpFormat(fileType, type);

            switch (type)
            {
                case MediaType.Picture:
                    profileName = getImageProfile(fileType, imageWidth, imageHeight);
                    mimeType = dicMimetype[fileType];
                    bRet = true;
                    break;

                case MediaType.Video:
                case MediaType.Song:
                    profileName = dicProfileID[fileType];
                    mimeType = dicMimetype[fileType];
                    bRet = true;
                    break;
            }
            return bRet;
        }

        public static string GetFileExtension(FormatCode fileType)
        {
            // Dictionary indexer: an unlisted format, including PTP_FORMATCODE_UNDEFINED, throws
            // KeyNotFoundException.
            return dicSuffix[fileType];
        }

        /// <summary>
        /// Builds one DIDL-Lite item in order: common fields, type-specific fields, one res per
        /// DLNA profile when multiRes is set, and a final base res without PN. Required keys are
        /// Id, Type, Name, FileType, FileSize (int) and multiRes (bool). Pictures also need Width
        /// and Height (uint), songs need Artist, Album, Genre (string) and Duration (int
        /// milliseconds), and videos need Duration.
        /// </summary>
        private static string formMetadata(IDictionary<string, object> itemParameters, string ip, string port, out string uri, bool fromCloud)
        {
            string id;
            string resolution = "";
            MediaType mediaType;
            string title;
            FormatCode fileType;
            int size = 0;
            uint width = 0x00;
            uint height = 0x00;
            uint dlnaFlags = 0x00;
            uint ciFlag = 0x00;
            TimeSpan length = new TimeSpan();
            // Fallback date written when the item has no FileTime key.
            DateTime dtModified = new DateTime(2013, 1, 1);
            // A newline plus zero to four tabs, indexed by nesting depth; GetMetadata removes them
            // again.
            string[] CR = { "\n", "\n\t", "\n\t\t", "\n\t\t\t", "\n\t\t\t\t" };

            // A missing key or failed cast in this block is replaced by a plain Exception, so the
            // caller sees no KeyNotFoundException or InvalidCastException. Failures in the later
            // sections are not wrapped.
            try
            {
                // parameters formation
                id = itemParameters["Id"] as string;
                mediaType = (MediaType)itemParameters["Type"];
                title = (string)itemParameters["Name"];

                fileType = get3gpFormat((FormatCode)itemParameters["FileType"], mediaType);
                size = (int)itemParameters["FileSize"];

                if (itemParameters.ContainsKey("FileTime"))     // because of PocketMedia
                {
                    long lFileTime = (long)itemParameters["FileTime"];
                    // A zero FileTime falls back to FileTimeModified, which must then exist as a
                    // long. DateTime.FromFileTime reads the value as a Windows file time and
                    // returns local time.
                    if (lFileTime == 0)
                    {
                        lFileTime = (long)itemParameters["FileTimeModified"];
                    }
                    dtModified = DateTime.FromFileTime(lFileTime);
                }

                if (!fromCloud)
                {
                    // Uses the remapped fileType, so a 3GP song gets media.3gp from the audio
                    // entry.
                    uri = string.Format(URI_PARAMETERS, ip, port, "media." + dicSuffix[fileType], id);
                }
                else
                {
                    uri = ip;
                }
            }
            catch
            {
                throw new Exception("MediaObject Item Parameters Invalid");
            }

            // 1. Common ----------------------------------------------------
            string metaData = DIDL_OPEN + CR[1] + string.Format(ITEM_OPEN, SecurityElement.Escape(id));
            metaData += CR[2] + string.Format(UPNP_CLASS, dicContentDirectory[mediaType]);
            metaData += CR[2] + string.Format(DC_TITLE, SecurityElement.Escape(title));
            metaData += CR[2] + string.Format(System.Globalization.CultureInfo.InvariantCulture, DC_DATETIME, dtModified);

            // 2. Detailed information about each type media ----------------------------------------------------
            string[] strProfiles = { "" };
            switch (mediaType)
            {
                case MediaType.Picture:
                    dlnaFlags = dicDlnaFlags[mediaType];
                    width = (uint)itemParameters["Width"];
                    height = (uint)itemParameters["Height"];
                    resolution = string.Format(RES_RESOLUTION, width, height);

                    // A picture gets one size-chosen profile, so strProfiles keeps a single
                    // element.
                    strProfiles[0] = getImageProfile(fileType, width, height);
                    // A width above 1920 or a height above 1080 sets DLNA.ORG_CI to 1 in the
                    // picture's res elements; exactly 1920x1080 stays at 0.
                    if (width > 1920 || height > 1080)
                    {
                        ciFlag = 1;
                    }
                    break;

                case MediaType.Song:
                    dlnaFlags = dicDlnaFlags[mediaType];
                    metaData += CR[2] + string.Format(DC_CREATOR, SecurityElement.Escape((string)itemParameters["Artist"]));
                    metaData += CR[2] + string.Format(UPNP_ARTIST, SecurityElement.Escape((string)itemParameters["Artist"]));
                    metaData += CR[2] + string.Format(UPNP_ALBUM, SecurityElement.Escape((string)itemParameters["Album"]));
                    metaData += CR[2] + string.Format(UPNP_GENRE, SecurityElement.Escape((string)itemParameters["Genre"])); // "genre": "music",

                    // add albumArtURI -> thumbnail
                    if (itemParameters.ContainsKey("ThumbPath"))     // because of PocketMedia
                    {
                        string thumbnailProfile = getCoverImageProfile((string)itemParameters["ThumbPath"]);
                        if (!string.IsNullOrEmpty(thumbnailProfile))
                        {
                            string albumArtUri = string.Format(URI_PARAMETERS, ip, port, "thumbnail.jpg", id);

                            metaData += CR[2] + string.Format(UPNP_ALBUM_ART_OPEN, thumbnailProfile) + SecurityElement.Escape(albumArtUri) + UPNP_ALBUM_ART_CLOSE;
                        }
                    }

                    if (itemParameters.ContainsKey("ArtPath"))     // because of PocketMedia
                    {
                        string artProfile = getCoverImageProfile((string)itemParameters["ArtPath"]);
                        if (!string.IsNullOrEmpty(artProfile))
                        {
                            string artUri = string.Format(URI_PARAMETERS, ip, port, "art.jpg", id);
                            metaData += CR[2] + string.Format(UPNP_ALBUM_ART_OPEN, artProfile) + SecurityElement.Escape(artUri) + UPNP_ALBUM_ART_CLOSE;
                        }
                    }


                    // Duration is in milliseconds; 185480 becomes 00:03:05.480 through
                    // RES_DURATION.
                    length = TimeSpan.FromMilliseconds((int)itemParameters["Duration"]);
                    resolution = string.Format(RES_DURATION, length);

                    strProfiles[0] = dicProfileID[fileType];
                    break;

                case MediaType.Video:
                    dlnaFlags = dicDlnaFlags[mediaType];

                    length = TimeSpan.FromMilliseconds((int)itemParameters["Duration"]);
                    resolution = string.Format(RES_DURATION, length);

                    strProfiles[0] = dicProfileID[fileType];
                    break;
            }

            // Profile ID Array
            if (strProfiles[0].Contains("|"))
            {
                strProfiles = strProfiles[0].Split(new char[] { '|' });
            }

            // mime type formation
            string strMimeType = dicMimetype[fileType];
            if (strMimeType.Contains("|"))
            {
                strMimeType = strMimeType.Split(new char[] { '|' })[0];
            }

            // multirepresentation file processing
            int nFileMultiRepCount = ((bool)itemParameters["multiRes"]) ? strProfiles.Length : 1;

            for (int nMultiRepCnt = 0; nMultiRepCnt < nFileMultiRepCount; nMultiRepCnt++)
            {
                // For a "*" profile the fourth protocolInfo field is just *, as in
                // http-get:*:image/tiff:*. Otherwise it reads
                // DLNA.ORG_PN=MP3;DLNA.ORG_OP=01;DLNA.ORG_CI=0;DLNA.ORG_FLAGS=01100000 plus 24
                // zeros.
                string strDLNAProfile = (strProfiles[nMultiRepCnt] == "*") ? "*" : string.Format(DLNA_ORG_PN, strProfiles[nMultiRepCnt]);
                string strDLNA_OP = (strProfiles[nMultiRepCnt] == "*") ? "" : string.Format(DLNA_ORG_OP, "01");
                string strDLNA_CI = (strProfiles[nMultiRepCnt] == "*") ? "" : string.Format(DLNA_ORG_CI, ciFlag.ToString());
                string strDLNA_FLAGS = (strProfiles[nMultiRepCnt] == "*") ? "" : string.Format(DLNA_ORG_FLAGS, dlnaFlags);

                metaData += CR[2] + string.Format(RES_OPEN, strMimeType, strDLNAProfile, strDLNA_OP, strDLNA_CI, strDLNA_FLAGS, size, resolution);

                // The first res carries the bare URI, and later ones append ,ProfileID=1,
                // ,ProfileID=2 and so on. With multiRes and the three WMA profiles, the loop
                // writes no suffix, then 1, then 2.
                string strIndex = (nMultiRepCnt > 0) ? ",ProfileID=" + nMultiRepCnt : "";
                metaData += CR[3] + SecurityElement.Escape(uri) + strIndex + CR[2] + RES_CLOSE;
            }

            // single representation or  base profile      
            metaData += CR[2] + string.Format(RES_OPEN, strMimeType, "", string.Format(DLNA_ORG_OP, "01"), string.Format(DLNA_ORG_CI, ciFlag), string.Format(DLNA_ORG_FLAGS, dlnaFlags), size, resolution);
            metaData += CR[3] + SecurityElement.Escape(uri) + ",ProfileID=" + strProfiles.Length + CR[2] + RES_CLOSE;

            metaData += CR[1] + ITEM_CLOSE + CR[0] + DIDL_CLOSE;
            return metaData;
        }

        /// <summary>
        /// The header starts with MEDIAFILE=&lt;FilePath&gt;. For songs it appends an album-art
        /// segment for each of ThumbPath and ArtPath whose image size can be read. Type and
        /// FilePath are required, and missing or mistyped values become a plain Exception.
        /// </summary>
        private static string formHttpHeader(IDictionary<string, object> itemParameters)
        {
            var httpHeader = "";

            MediaType mediaType;
            try
            {
                // parameters formation
                mediaType = (MediaType)itemParameters["Type"];
                string path = (string)itemParameters["FilePath"];

                httpHeader = "MEDIAFILE=" + path; // is needed for LG TV Pro codec (new tv)
            }
            catch
            {
                throw new Exception("MediaObject Item Parameters Invalid");
            }

            if (mediaType == MediaType.Song)
            {
                string profile;

                if (itemParameters.ContainsKey("ThumbPath"))     // because of PocketMedia
                {
                    profile = formAlbumArtForHttpHeader((string)itemParameters["ThumbPath"]);
                    if (!string.IsNullOrEmpty(profile))
                    {
                        httpHeader += profile + "\n\t";
                    }
                }

                if (itemParameters.ContainsKey("ArtPath"))     // because of PocketMedia
                {
                    profile = formAlbumArtForHttpHeader((string)itemParameters["ArtPath"]);
                    if (!string.IsNullOrEmpty(profile))
                    {
                        httpHeader += profile + "\n\t";
                    }
                }
            }
            return httpHeader;
        }

        /// <summary>
        /// Produces |THUMBNAILFILE=&lt;path&gt; or |ARTFILE=&lt;path&gt;, then
        /// &amp;ContentFeatures.DLNA.ORG=DLNA.ORG_PN=&lt;profile&gt;;DLNA.ORG_OP=01;DLNA.ORG_FLAGS=&lt;picture
        /// flags&gt;, &amp;TransferMode.DLNA.ORG=Interactive and &amp;Content-Type=image/jpeg.
        /// Returns an empty string when no profile can be found.
        /// </summary>
        private static string formAlbumArtForHttpHeader(string path)
        {
            string profileName = getCoverImageProfile(path);

            if (string.IsNullOrEmpty(profileName))
            {
                return "";
            }

            // A case-insensitive test for an \art\ folder in a backslash-separated path; any other
            // path is labelled a thumbnail.
            string ArtType = path.ToLower().Contains("\\art\\") ? "ARTFILE" : "THUMBNAILFILE";

            string albumArt = "|" + ArtType + "=" + path;

            string DLNAProfile = string.Format(DLNA_ORG_PN, profileName);
            uint DlnaFlags = dicDlnaFlags[MediaType.Picture];
            albumArt += string.Format(CONTENT_FEATURES, DLNAProfile, "01", DlnaFlags)

                + string.Format(TRANSFER_MODE, "Interactive")
                + string.Format(CONTENT_TYPE, "image/jpeg");

            return albumArt;
        }

        /// <summary>
        /// Returns "" for formats not in dicProfileID, and one size-chosen name for JPEG, GIF and
        /// PNG. For any other listed format it returns the raw table value, which may still contain
        /// '|' or be "*".
        /// </summary>
        private static string getImageProfile(FormatCode fileType, uint width, uint height)
        {
            if (!dicProfileID.ContainsKey(fileType))
            {
                return "";
            }
            string profiles = dicProfileID[fileType];
            string[] profileArray = { "" };
            if (profiles.Contains("|"))
            {
                profileArray = profiles.Split(new char[] { '|' });
            }
            else
            {
                profileArray[0] = profiles;
            }

            int nLevel = 0;

            switch (fileType)
            {
                case FormatCode.PTP_FORMATCODE_IMAGE_EXIF: //JPEG
                    // Exactly 48x48 and 120x120 select the icon profiles; otherwise the first
                    // bound that holds both sides wins. 800x600 misses 640x480 but fits 1024x768,
                    // giving level 4, JPEG_MED. 100x200 fits 640x480, giving JPEG_SM. Anything
                    // beyond 1024x768 gets JPEG_LRG.
                    if (width == 48 && height == 48)
                        nLevel = 0;
                    else if (width == 120 && height == 120)
                        nLevel = 1;
                    else if (width <= 160 && height <= 160)
                        nLevel = 2;
                    else if (width <= 640 && height <= 480)
                        nLevel = 3;
                    else if (width <= 1024 && height <= 768)
                        nLevel = 4;
                    else if (width <= 4096 && height <= 4096)
                        nLevel = 5;
                    else
                        nLevel = 5;
                    profiles = profileArray[nLevel];
                    break;

                case FormatCode.PTP_FORMATCODE_IMAGE_GIF:
                    // GIF has a single profile, so the level stays 0 and GIF_LRG is returned.
                    profiles = profileArray[nLevel];
                    break;

                case FormatCode.PTP_FORMATCODE_IMAGE_PNG:
                    // Same scheme as JPEG with four levels: PNG_SM_ICO, PNG_LRG_ICO, PNG_TN, then
                    // PNG_LRG for everything above 160x160.
                    if (width == 48 && height == 48)
                        nLevel = 0;
                    else if (width == 120 && height == 120)
                        nLevel = 1;
                    else if (width <= 160 && height <= 160)
                        nLevel = 2;
                    else if (width <= 4096 && height <= 4096)
                        nLevel = 3;
                    else
                        nLevel = 3;
                    profiles = profileArray[nLevel];
                    break;
            }

            return profiles;
        }

        //////////////////////////////////////////  JPEG  ////////////////////////////////////////////
        /// <summary>
        /// Get jpeg image dimension
        /// </summary>
        public static bool GetJpegDimensions(string targetFile, out int width, out int height)
        {
            // The calling thread blocks until the Task.Run work finishes. w and h are read only
            // after Wait, so the task's writes are visible. Any failure, such as a missing file or
            // an unreadable image, is swallowed and leaves both at 0, which makes the method
            // return false.
            int w = 0, h = 0;

            var t = System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    Windows.Storage.StorageFile file = await Windows.Storage.StorageFile.GetFileFromPathAsync(targetFile);
                    using (Windows.Storage.Streams.IRandomAccessStreamWithContentType stream = await file.OpenReadAsync())
                    {
                        // The whole file is read into one buffer sized from the stream length
                        // before the imaging library inspects it.
                        Windows.Storage.Streams.Buffer buffer =
                            new Windows.Storage.Streams.Buffer((uint)stream.Size);
                        Windows.Storage.Streams.IBuffer ibuffer =
                            await stream.ReadAsync(buffer, (uint)stream.Size, Windows.Storage.Streams.InputStreamOptions.None);

                        using (Nokia.Graphics.Imaging.BufferImageSource ims =
                            new Nokia.Graphics.Imaging.BufferImageSource(ibuffer))
                        {
                            Nokia.Graphics.Imaging.ImageProviderInfo ii = await ims.GetInfoAsync();
                            w = (int)ii.ImageSize.Width;
                            h = (int)ii.ImageSize.Height;
                        }
                    }
                }
                catch (Exception)
                {
                }
            });
            t.Wait();
            width = w;
            height = h;
            return (w > 0 && h > 0);
        }

        /// <summary>
        /// Returns an empty string when the path is empty, when GetMetadata has stored no client,
        /// or when the dimensions cannot be read. Otherwise the file is always profiled as JPEG by
        /// its size.
        /// </summary>
        private static string getCoverImageProfile(string uri)
        {
            int width = 0, height = 0;

            if (string.IsNullOrEmpty(uri) || _upnpClient == null || !GetJpegDimensions(uri, out width, out height))
            {
                return "";
            }

            return getImageProfile(FormatCode.PTP_FORMATCODE_IMAGE_EXIF, (uint)width, (uint)height);
        }

        /// <summary>
        /// Only a video-3GP code paired with media type Song changes; every other pair passes
        /// through unchanged.
        /// </summary>
        private static FormatCode get3gpFormat(FormatCode fileType, MediaType mediaType)
        {
            // it seems like short 3gp file wrongly defined as video file
            if (fileType == FormatCode.TGPP_FORMATCODE_VIDEO_3GP && mediaType == MediaType.Song)
                fileType = FormatCode.TGPP_FORMATCODE_AUDIO_3GP;

            return fileType;
        }
    }
}
