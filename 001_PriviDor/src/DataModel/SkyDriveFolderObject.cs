/*
 * Cloud folder entry that holds its child items in an observable collection and records its item
 * count in Size.
 */
using System.Collections.ObjectModel;
using PriviDor.Utils;
using PlayToLibrary.Utils;

namespace PriviDor.DataModel
{
    public class SkyDriveFolderObject : SkyDriveObjectModel
    {
        private ObservableCollection<IModel> _childItems;

        /// <summary>
        /// The folder is typed as ALBUM, which makes the inherited NameVisibility true, and count
        /// is stored as Size.
        /// </summary>
        public SkyDriveFolderObject(string id, string name, int count) :
            base(id, name, MediaType.ALBUM)
        {
            this._childItems = new ObservableCollection<IModel>();
            this.Size = count;
        }

        public ObservableCollection<IModel> ChildItems
        {
            get
            {
                return this._childItems;
            }
            set
            {
                this._childItems = value;

            }

        }
    }
}
