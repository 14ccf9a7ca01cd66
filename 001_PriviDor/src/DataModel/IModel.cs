using PlayToLibrary.Utils;

namespace PriviDor.DataModel
{
    /// <summary>
    /// A media item or folder as the lists and the picture grid show it.
    /// </summary>
    public interface IModel
    {
        uint ID { get; }
        string ID_S { get; }
        string Name { get; }
        MediaType Type { get; }
        string ThumbnailPath { get; }
        bool Selected { get; set; }
        double X { get; set; }
        double Y { get; set; }
        bool Container { get; }
    }
}
