using System.Collections.ObjectModel;

namespace PriviDor.DataModel.LocalMedia
{
    /// <summary>
    /// A picture folder: its sub-folders and pictures, cover and count of sub-folders.
    /// </summary>
    public interface IPictureAlbum : IModel
    {
        ObservableCollection<IModel> ChildItems { get; }
        byte[] AlbumCover { get; }
        int NumberOfAlbums { get; }
    }
}
