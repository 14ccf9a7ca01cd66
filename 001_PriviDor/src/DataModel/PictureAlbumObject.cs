/*
 * Models a picture album whose contents are fetched from its media interface on first access. The
 * first read of ChildItems asks for the album's sub-albums and pictures, wraps each one in a new
 * album or picture object, and records the picture ids in PictureIds. NumberOfAlbums and the
 * thumbnail lookup both read ChildItems, so either one can start that load. Sub-albums are this
 * same type, so the thumbnail search recurses through them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PriviDor.DataModel.LocalMedia;
using PriviDor.Resources;
using PriviDor.Utils;
using PlayToLibrary.Utils;

namespace PriviDor.DataModel
{
    public class PictureAlbumObject : MediaObject, IPictureAlbum
    {
        #region Fields

        /// <summary>
        /// Stays null until the first ChildItems read, which fills it with sub-albums first and
        /// then pictures.
        /// </summary>
        private ObservableCollection<IModel> _childItems;

        #endregion

        #region Constructors

        /// <summary>
        /// Holds picture ids as strings, added during the child load; NumberOfAlbums subtracts its
        /// count from the child count.
        /// </summary>
        public List<string> PictureIds = new List<string>();

        public PictureAlbumObject(uint id, IZmediaInterface zmediaInstance)
            : base(id, MediaType.IMAGE_ALBUM, zmediaInstance)
        {

        }
        #endregion

        #region Properties

        public bool NameVisibility
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// <see cref="IModel.Name"/>
        /// </summary>
        public override string Name
        {
            get
            {
                // An id of zero gets a fixed localized label instead of the name from the base
                // object.
                return ID == 0
                    ? AppResources.NLPlayToOtherPicturesText
                    : GuidGadgets.ConvertAlbumNameWhenContainingGUID(base.Name);
            }
        }

        public override string ThumbnailPath
        {
            get { return GetThumbnailPath(); }
        }

        /// <summary>
        /// <see cref="IPictureAlbum.ChildItems"/>
        /// </summary>
        public ObservableCollection<IModel> ChildItems
        {
            get
            {
                // The media interface is queried only the first time the children are read.
                if (_childItems == null)
                {
                    GetChildItems();
                }

                return _childItems;
            }
        }

        public int GridSize
        {
            get
            {
                return 200;
            }
        }

        /// <summary>
        /// <see cref="IPictureAlbum.AlbumCover"/>
        /// </summary>
        public virtual byte[] AlbumCover
        {
            get
            {
                return ZMediaInstance.GetItemThumbnail(Type, ID);
            }
        }

        /// <summary>
        /// <see cref="IPictureAlbum.NumberOfAlbums"/>
        /// </summary>
        public int NumberOfAlbums
        {
            get
            {
                // ChildItems is read before PictureIds.Count, so the load has already run. For
                // example, 3 sub-albums and 5 pictures give 8 - 5 = 3, and a negative difference
                // gives 0.
                return (ChildItems == null || PictureIds == null ||
                        ChildItems.Count - PictureIds.Count < 0)
                    ? 0
                    : ChildItems.Count - PictureIds.Count;
            }
        }

        #endregion

        #region Methods

        private void GetChildItems()
        {
            _childItems = new ObservableCollection<IModel>();

            var items = ZMediaInstance.GetItems(Type, ID, MediaType.IMAGE);
            var subFolders = ZMediaInstance.GetItems(Type, ID, MediaType.IMAGE_ALBUM);


            if (subFolders != null && subFolders.Length > 0)
            {
                // Add all subfolders to album's child items
                foreach (var childId in subFolders)
                {
                    _childItems.Add(new PictureAlbumObject(childId, ZMediaInstance));
                }
            }

            // If there are any pictures add them to children.
            if (items != null && items.Length > 0)
            {
                foreach (var childId in items)
                {
                    // Each picture is recorded both as an id string and as a child object, which
                    // keeps the counts aligned for NumberOfAlbums.
                    PictureIds.Add(Convert.ToString(childId));
                    _childItems.Add(new PictureObject(childId, ZMediaInstance));
                }
            }
        }

        private string GetThumbnailPath()
        {
            // The first picture's thumbnail wins, even if that path is null.
            foreach (var item in ChildItems.Where(item => item.Type == MediaType.IMAGE))
            {
                return item.ThumbnailPath;
            }

            // With no direct pictures, sub-albums are searched in order, depth first, and the
            // first non-null path is returned; an album with no pictures anywhere below it yields
            // null.
            return ChildItems
                .Where(childItem => childItem.Type == MediaType.IMAGE_ALBUM)
                .Select(childItem => ((PictureAlbumObject)childItem).GetThumbnailPath())
                .FirstOrDefault(path => path != null);
        }

        #endregion
    }
}
