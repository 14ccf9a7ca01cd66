namespace PlayToLibrary.Interface
{
    /// <summary>
    /// A settable and resettable signal, where Wait blocks the calling thread until Set is called.
    /// </summary>
    public interface IWaitHandle
    {
        /// <summary>
        /// Whether the handle is set
        /// </summary>
        bool IsSet();

        /// <summary>
        /// Reset the handle
        /// </summary>
        void Reset();

        /// <summary>
        /// Set the handle
        /// </summary>
        void Set();

        /// <summary>
        /// Wait the handle
        /// </summary>
        void Wait();
    }
}
