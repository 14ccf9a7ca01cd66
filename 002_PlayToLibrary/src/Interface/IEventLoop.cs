namespace PlayToLibrary.Interface
{
    // Event Callback function
    public delegate void CommandCompleteHandler(
        object sender,
        CommandCompleteArgs e);
    
    /// <summary>
    /// A queue that runs commands one at a time and raises CommandCompletedEvent after each, so the
    /// outcome reaches callers asynchronously.
    /// </summary>
    public interface IEventLoop
    {        
        /// <summary>
        /// Set a command complete event
        /// </summary>
        event CommandCompleteHandler CommandCompletedEvent;

        /// <summary>
        /// Enqueue a command to the event loop
        /// </summary>
        /// <param name="action"></param>
        bool Enqueue(ICommand action);

        /// <summary>
        /// Start the event loop
        /// </summary>
        void Start();

        /// <summary>
        /// Stop the event loop
        /// </summary>
        void Stop();

        /// <summary>
        /// Clear all commands in the event loop
        /// </summary>
        void ClearCommands();

        /// <summary>
        /// Whether the event loop has pending commands
        /// </summary>
        bool IsPending { get; }
    }
}
