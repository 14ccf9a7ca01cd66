/*
 * Defines media kinds, renderer file format codes and DLNA.ORG_FLAGS bit masks. Many members are
 * aliases that share one underlying value, so names spelled differently compare equal and parse to
 * the same kind.
 */
namespace PlayToLibrary.Utils
{
    /// <summary>
    /// This enum is used to indicate supported media types
    /// </summary>
    public enum MediaType
    {
        /// <summary>
        /// None is 0, so it is the value of any MediaType that was never set; UNKNOWN aliases it.
        /// </summary>
        None,
        UNKNOWN = None,
        /// <summary>
        /// Photo, PICTURE and IMAGE share Picture's value, so ToString on this value may return any
        /// of those names; compare values, not names.
        /// </summary>
        Picture,
        Photo = Picture,
        PICTURE = Picture,
        IMAGE = Picture,
        PictureAlbum,
        PhotoAlbum = PictureAlbum,
        IMAGE_ALBUM = PictureAlbum,
        ALBUM = PictureAlbum,
        Video,
        VIDEO = Video,
        Favorite,
        PictureLibrary = Favorite,
        Song,
        SONG = Song,
        AUDIO = Song,
        Audio = Song,
        Music = Song,
        MEDIA_TYPE_MUSIC = Song,
        MusicAlbum,
        Album = MusicAlbum,
        MUSIC_ALBUM = MusicAlbum,
        MEDIA_TYPE_ALBUM = MusicAlbum,
        MusicGenre,
        Genre = MusicGenre,
        GENRE = MusicGenre,
        Artist,
        ARTIST = Artist,
        MEDIA_TYPE_ARTIST = Artist,
        Playlist,
        PLAYLIST = Playlist,
        MEDIA_TYPE_PLAYLIST = Playlist,
        /// <summary>
        /// InternetRadioPicture has no alias and takes the next value after Playlist.
        /// </summary>
        InternetRadioPicture
    };

    /// <summary>
    /// This enum is used for define Windows Phone supported renderer file format
    /// </summary>
    public enum FormatCode
    {
        /// <summary>
        /// Values follow the PTP and MTP object format code numbering; short names such as MP3 or
        /// PNG alias the full constants.
        /// </summary>
        PTP_FORMATCODE_UNDEFINED = 0x3000,
        UNDEFINED = PTP_FORMATCODE_UNDEFINED,
        PTP_FORMATCODE_AIFF = 0x3007,
        PTP_FORMATCODE_WAVE = 0x3008,
        PTP_FORMATCODE_MP3 = 0x3009,
        MP3 = PTP_FORMATCODE_MP3,
        PTP_FORMATCODE_AVI = 0x300A,
        AVI = PTP_FORMATCODE_AVI,
        PTP_FORMATCODE_MPEG = 0x300B,
        PTP_FORMATCODE_ASF = 0x300C,
        PTP_FORMATCODE_IMAGE_EXIF = 0x3801,
        EXIF = PTP_FORMATCODE_IMAGE_EXIF,
        PTP_FORMATCODE_IMAGE_BMP = 0x3804,
        PTP_FORMATCODE_IMAGE_GIF = 0x3807,
        GIF = PTP_FORMATCODE_IMAGE_GIF,
        PTP_FORMATCODE_IMAGE_JFIF = 0x3808,
        PTP_FORMATCODE_IMAGE_PNG = 0x380B,
        PNG = PTP_FORMATCODE_IMAGE_PNG,
        PTP_FORMATCODE_IMAGE_TIFF = 0x380D,
        PTP_FORMATCODE_IMAGE_JP2 = 0x380F,
        PTP_FORMATCODE_IMAGE_JPX = 0x3810,
        MTPZ_FORMATCODE_AUDIO_M4A = 0xB215,
        MTPZ_FORMATCODE_VIDEO_M4V = 0xB216,
        MTP_FORMATCODE_AUDIO_WMA = 0xB901,
        WMA = MTP_FORMATCODE_AUDIO_WMA,
        MTP_FORMATCODE_AUDIO_OGG = 0xB902,
        MTP_FORMATCODE_AUDIO_AAC = 0xB903,
        AAC = MTP_FORMATCODE_AUDIO_AAC,
        MTP_FORMATCODE_AUDIO_AUDIBLE = 0xB904,
        MTP_FORMATCODE_AUDIO_AUDIBLEX = 0xB301,
        MTP_FORMATCODE_AUDIO_FLAC = 0xB906,
        MTP_FORMATCODE_VIDEO_WMV = 0xB981,
        MTP_FORMATCODE_VIDEO_MP4 = 0xB982,
        MP4_CONTAINER = MTP_FORMATCODE_VIDEO_MP4,
        MTP_FORMATCODE_VIDEO_MP2 = 0xB983,
        TGPP_FORMATCODE_AUDIO_3GP = 0xB907,
        TGPP_FORMATCODE_VIDEO_3GP = 0xB984
    };

    // This enum is used to indicate DLNA.ORG_FLAGS values
    public enum DlnaOrgFlag : int
    {
        /// <summary>
        /// Bit 31 does not fit in a positive int, so 1U&lt;&lt;31 is cast unchecked and
        /// Sender_Paced equals int.MinValue, a negative number.
        /// </summary>
        Sender_Paced = unchecked((int)(1U<<31)),
        /// <summary>
        /// Each member is a single bit, so flags combine with bitwise OR; for example
        /// Streaming_Transfer_Mode | Background_Transfer_Mode | Dlna_V15 gives 0x01500000.
        /// </summary>
        Time_Based_Seek = 1<<30,
        Byte_Based_Seek = 1<<29,
        Play_Container = 1<<28,
        S0_Increase = 1 << 27,
        Sn_Increase = 1 << 26,
        Rtsp_Pause = 1 << 25,
        Streaming_Transfer_Mode = 1 << 24,
        Interactive_Transfer_Mode = 1<<23,
        Background_Transfer_Mode = 1<<22,
        Connection_Stall = 1 << 21,
        Dlna_V15 = 1<<20
    }
}
