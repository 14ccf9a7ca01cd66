namespace PlayToLibrary.Interface
{
    /// <summary>
    /// A unit of renderer work run by the event loop, whose type, data and error code are read
    /// after it completes.
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// Execute the action
        /// </summary>
        void Execute();

        /// <summary>
        /// Get last error
        /// </summary>
        long GetLastError();

        /// <summary>
        /// Get command type
        /// </summary>
        DMRCommand GetCommandType();

        /// <summary>
        /// Get command data
        /// </summary>
        object GetData();
    }
}
