namespace PlayToLibrary.Interface
{
    /// <summary>
    /// Loads and unloads one service at a time, where each call returns an integer status code.
    /// </summary>
    public interface IServiceLoader
    {
        /// <summary>
        /// Load a service
        /// </summary>
        /// <param name="svcPath">service path</param>
        int Load(string svcPath);

        /// <summary>
        /// Unload the loaded service
        /// </summary>
        int Unload();
    }
}
