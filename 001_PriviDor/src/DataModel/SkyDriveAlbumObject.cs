/*
 * A fixed OneDrive entry in the picture album model: it reports a constant name and a bundled
 * image path, and no cover bytes.
 */
namespace PriviDor.DataModel
{
    public class SkyDriveAlbumObject : PictureAlbumObject
    {
        public SkyDriveAlbumObject(uint id = 0, IZmediaInterface zmediaInterface = null) : base(id, zmediaInterface){}

        public override byte[] AlbumCover
        {
            get { return null; }
        }

        public override string Name
        {
            get { return "OneDrive"; }
        }

        public override string ThumbnailPath
        {
            get
            {
                return "../Assets/onedrive.jpg";
            }
        }
    }
}
