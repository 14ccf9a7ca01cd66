/*
 * Tests run ZMediaManager against the files of the MediaFolder fixture, which it reaches through
 * the PHONE_MEDIA environment variable once it is built with no adapter. xUnit creates a new class
 * instance for each test, so each test gets its own manager while all share one fixture folder.
 * Each test first generates the cache for its kind of media (images, audio or video), then reads
 * items as uint ids per MediaType and checks names, hierarchy, formats and attributes against the
 * fixture's contents.
 */
using System;
using System.IO;
using System.Linq;
using PlayToLibrary.Utils;
using PriviDor.DataModel;
using Xunit;

namespace PriviDor.Tests
{
    /// <summary>
    /// ZMediaManager with no adapter given, so ZMediaLibAdapter and the phone's media library read
    /// the folder of MediaFolder.
    /// </summary>
    public class ZMediaManagerTests : IClassFixture<MediaFolder>
    {
        readonly MediaFolder _media;
        readonly ZMediaManager _manager;

        public ZMediaManagerTests(MediaFolder media)
        {
            _media = media;
            // Set before the manager is built; the variable is process-wide, so managers created
            // later in a test read the same root.
            Environment.SetEnvironmentVariable("PHONE_MEDIA", media.Root);
            _manager = new ZMediaManager(null);
        }

        /// <summary>
        /// Single throws unless exactly one id has that file name; MediaType.None is passed
        /// whatever the item's kind.
        /// </summary>
        uint Find(uint[] ids, string fileName)
        {
            return ids.Single(id => _manager.GetItemFileName(MediaType.None, id) == fileName);
        }

        /// <summary>
        /// Names come back in the same order as the ids.
        /// </summary>
        string[] Names(MediaType type, uint[] ids)
        {
            return ids.Select(id => _manager.GetItemName(type, id)).ToArray();
        }

        [Fact]
        public void PictureFolders_NestedEmptyDroppedLooseRootInAlbumZeroAndFavourites()
        {
            // The id queries below are made only after the image cache has been generated.
            _manager.GenerateImageCache();

            uint[] roots = _manager.GetRootAlbums();
            // Two named folders, then a nameless album whose id is 0 and which holds the pictures
            // lying loose in the root.
            Assert.Equal(new[] { "Camera Roll", "Screens", "" }, Names(MediaType.PhotoAlbum, roots));
            Assert.Equal(0u, roots[2]);
            Assert.Equal(roots[0], _manager.GetPictureRootId());
            // Four albums: the three roots plus the nested Trip; the nested empty folder is not
            // counted.
            Assert.Equal(4, _manager.GetAllItems(MediaType.PhotoAlbum).Length);

            uint[] trip = _manager.GetItems(MediaType.PhotoAlbum, roots[0], MediaType.PhotoAlbum);
            Assert.Equal(new[] { "Trip" }, Names(MediaType.PhotoAlbum, trip));
            Assert.Equal(new[] { "c" }, Names(MediaType.Photo, _manager.GetItems(MediaType.PhotoAlbum, trip[0], MediaType.Photo)));
            uint[] loose = _manager.GetItems(MediaType.PhotoAlbum, 0, MediaType.Photo);
            Assert.Equal("loose.png", _manager.GetItemFileName(MediaType.Photo, Assert.Single(loose)));
            // Pictures in folders are not filtered for the hidden flag; favourites are.
            Assert.Equal(7, _manager.GetAllItems(MediaType.Photo).Length);
            uint favourite = Assert.Single(_manager.GetAllItems(MediaType.Favorite));
            Assert.Equal(Find(_manager.GetItems(MediaType.PhotoAlbum, roots[0], MediaType.Photo), "b.png"), favourite);
            // Width 3 matches b.png's dimensions of 3 by 2 checked in the attributes test.
            Assert.Equal(3u, _manager.GetItemDisplayWidth(MediaType.Favorite, favourite));

            // A folder's thumbnail is its first picture; the ids are the same for the same tree.
            Assert.Equal(File.ReadAllBytes(_media.PathOf("Pictures/Camera Roll/a.jpg")), _manager.GetItemThumbnail(MediaType.PhotoAlbum, roots[0]));
            // A second manager over the same tree yields identical ids in the same order.
            ZMediaManager again = new ZMediaManager(null);
            again.GenerateImageCache();
            Assert.Equal(_manager.GetAllItems(MediaType.Photo), again.GetAllItems(MediaType.Photo));
        }

        [Fact]
        public void PictureAttributes_NameSizeFormatDimensionsAndDates()
        {
            _manager.GenerateImageCache();
            uint[] photos = _manager.GetAllItems(MediaType.Photo);
            uint jpeg = Find(photos, "a.jpg"), png = Find(photos, "b.png"), gif = Find(photos, "c.gif"), bmp = Find(photos, "s.bmp");
            string jpegPath = _media.PathOf("Pictures/Camera Roll/a.jpg");

            Assert.Equal("a", _manager.GetItemName(MediaType.Photo, jpeg));
            // A blank name falls back to the file name.
            Assert.Equal(" .png", _manager.GetItemName(MediaType.Photo, Find(photos, " .png")));
            Assert.Equal((int)new FileInfo(jpegPath).Length, _manager.GetItemSize(MediaType.Photo, jpeg));
            Assert.Equal(jpegPath, _manager.GetItemFilePath(MediaType.Photo, jpeg));
            Assert.Equal(jpegPath, _manager.GetItemThumbPath(MediaType.Photo, jpeg));
            // A .jpg is reported as EXIF rather than a plain image format.
            Assert.Equal((int)FormatCode.EXIF, _manager.GetItemFileType(MediaType.Photo, jpeg));
            Assert.Equal((int)FormatCode.PNG, _manager.GetItemFileType(MediaType.Photo, png));
            Assert.Equal((int)FormatCode.PTP_FORMATCODE_IMAGE_BMP, _manager.GetItemFileType(MediaType.Photo, bmp));
            // Width and height pairs in order: jpeg 640x480, png 3x2, gif 5x7, bmp 9x4.
            Assert.Equal(new uint[] { 640, 480, 3, 2, 5, 7, 9, 4 }, new[] { jpeg, png, gif, bmp }
                .SelectMany(id => new[] { _manager.GetItemDisplayWidth(MediaType.Photo, id), _manager.GetItemDisplayHeight(MediaType.Photo, id) }));

            // File times are Windows FILETIME values in UTC; the creation time is compared here.
            Assert.Equal(File.GetCreationTimeUtc(jpegPath), DateTime.FromFileTimeUtc(_manager.GetItemFileTime(MediaType.Photo, jpeg)));
            DateTime modified = new DateTime(2020, 5, 1, 12, 0, 0, DateTimeKind.Utc);
            // The file is changed after the cache was built, and the new time comes back, so the
            // modified time is read at the time of the call.
            File.SetLastWriteTimeUtc(jpegPath, modified);
            Assert.Equal(modified, DateTime.FromFileTimeUtc(_manager.GetItemFileTimeModified(jpeg)));
        }

        [Fact]
        public void Music_ArtistAlbumSongWithParentsAndPlaylistInItsOrder()
        {
            // Music queries need the audio cache first.
            _manager.GenerateAudioCache();

            uint[] artists = _manager.GetAllItems(MediaType.Artist);
            // The hidden artist is skipped; an artist without songs has no name to show.
            Assert.Equal(new[] { "Alpha", "Beta", "" }, Names(MediaType.Artist, artists));
            uint album = Assert.Single(_manager.GetItems(MediaType.Artist, artists[0], MediaType.Album));
            Assert.Equal("First", _manager.GetItemName(MediaType.Album, album));
            // An album's parent is its artist.
            Assert.Equal(artists[0], _manager.GetItemParentId(MediaType.Album, album));
            Assert.Equal(_media.PathOf("Music/Alpha/First/cover.jpg"), _manager.GetItemArtPath(MediaType.Album, album));
            uint[] songs = _manager.GetItems(MediaType.Album, album, MediaType.Song);
            Assert.Equal(new[] { "01", "02" }, Names(MediaType.Song, songs));
            // With one album, the artist's songs equal that album's songs in the same order.
            Assert.Equal(songs, _manager.GetItems(MediaType.Artist, artists[0], MediaType.Song));
            Assert.Equal(album, _manager.GetItemParentId(MediaType.Song, songs[0]));
            // Three songs: the two in First and "03" from elsewhere.
            Assert.Equal(3, _manager.GetAllItems(MediaType.Song).Length);

            Assert.Equal(100, _manager.GetItemDuration(MediaType.Song, songs[0]));
            Assert.Equal(64000, _manager.GetItemBitrate(MediaType.Song, songs[0]));
            // The first song is WAVE and the second MP3, so the format comes from each file, not
            // from the album.
            Assert.Equal((int)FormatCode.PTP_FORMATCODE_WAVE, _manager.GetItemFileType(MediaType.Song, songs[0]));
            Assert.Equal((int)FormatCode.MP3, _manager.GetItemFileType(MediaType.Song, songs[1]));
            Assert.Equal("NA", _manager.GetItemMusicGenre(MediaType.Song, songs[0]));

            uint playlist = Assert.Single(_manager.GetAllItems(MediaType.Playlist));
            Assert.Equal("Mix", _manager.GetItemName(MediaType.Playlist, playlist));
            uint[] mix = _manager.GetItems(MediaType.Playlist, playlist, MediaType.Song);
            // Playlist order is kept as stored, not sorted: "03" before "01".
            Assert.Equal(new[] { "03", "01" }, Names(MediaType.Song, mix));
            // Playlist entries reuse the same song ids as the album listing.
            Assert.Equal(songs[0], mix[1]);
        }

        [Fact]
        public void Videos_HiddenSkippedAndFormatByExtension()
        {
            _manager.GenerateVideoCache();

            uint[] videos = _manager.GetAllItems(MediaType.Video);
            // The hidden video is left out, leaving two.
            Assert.Equal(new[] { "clip", "trip" }, Names(MediaType.Video, videos));
            // Format is chosen by file extension: the first is an MP4 container, the second AVI.
            Assert.Equal((int)FormatCode.MP4_CONTAINER, _manager.GetItemFileType(MediaType.Video, videos[0]));
            Assert.Equal((int)FormatCode.AVI, _manager.GetItemFileType(MediaType.Video, videos[1]));
            // Size is the file's byte length, 20 here.
            Assert.Equal(20, _manager.GetItemSize(MediaType.Video, videos[1]));
        }
    }
}
