/*
 * Maps fixed placeholder GUID names to localized display text, choosing the table by media type.
 */
using System;
using PlayToLibrary.Utils;
namespace PriviDor.Utils
{
    public class GuidGadgets
    {
        /// <summary>
        /// A null name is returned as null. Otherwise the name is trimmed and compared exactly,
        /// case included. Album, song and artist names share one GUID; ALBUM names are checked
        /// against five GUIDs. Any other type, such as GENRE, or a name with no match comes back
        /// trimmed but otherwise unchanged.
        /// </summary>
        private static String Convert(String name, MediaType type)
        {
            if (name != null)
            {
                name = name.Trim();

                switch (type)
                {
                    case MediaType.MUSIC_ALBUM:
                    case MediaType.SONG:
                    case MediaType.ARTIST:
                        if (name.Equals("{09316835-3188-481c-a359-0f8d2a937ac8}"))
                            return Resources.AppResources.NLPlayToMediaInformationUnknownText;
                        break;
                    case MediaType.ALBUM:
                        switch (name)
                        {
                            case "{4915925E-FB2A-11DE-AE1C-DD6355D89593}":
                                return Resources.AppResources.NLPlayToSamplePicturesText;
                            case "{9ae241c6-e6cc-4080-a2ba-245e0f7c47c5}":
                                return Resources.AppResources.NLPlayToCameraRollText;
                            case "{1e544589-04c4-492f-87ca-294a52149279}":
                                return Resources.AppResources.NLPlayToSavedPicturesText;
                            case "{c9ab957d-a9c1-48f3-b0bd-ce27fab279e7}":
                                return Resources.AppResources.NLPlayToScreenshotsText;
                            case "{09316835-3188-481c-a359-0f8d2a937ac8}":
                                return Resources.AppResources.NLPlayToMediaInformationUnknownText;

                        }
                        break;
                }

            }
            return name;
        }

        public static String ConvertAlbumNameWhenContainingGUID(String name)
        {
            return Convert(name, MediaType.ALBUM);
        }

        public static String ConvertArtistNameWhenContainingGUID(String name)
        {
            return Convert(name, MediaType.ARTIST);
        }

        public static String ConvertMusicGenreWhenContainingGUID(String name)
        {
            return Convert(name, MediaType.GENRE);
        }

        public static String ConvertSongNameWhenContainingGUID(String name)
        {
            return Convert(name, MediaType.SONG);
        }

        public static String ConvertMusicAlbumNameWhenContainingGUID(String name)
        {
            return Convert(name, MediaType.MUSIC_ALBUM);
        }
    }
}
