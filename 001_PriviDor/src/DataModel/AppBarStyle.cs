namespace PriviDor.DataModel
{
    /// <summary>
    /// The layout the page's application bar was last built in; None until the first build.
    /// </summary>
    public enum AppBarStyle
    {
        None,
        NoSharing,
        Picture,
        PictureMainPage,
        Song,
        SongMainPage,
        Video,
        VideoMainPage
    }
}
