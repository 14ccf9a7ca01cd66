namespace PriviDor.ViewModel
{
    /// <summary>
    /// Which of the picture hub's lists is loaded first.
    /// </summary>
    public enum PicturePageInitialization
    {
        AlbumsFirst,
        DateRangeFirst,
        FavoritesFirst
    }
}
