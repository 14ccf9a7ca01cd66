namespace PlayToLibrary.Interface
{
    using System;
    using System.Threading.Tasks;
    /// <summary>
    /// This abstraction over task creation lets the way background work is scheduled be swapped
    /// out.
    /// </summary>
    public interface ITaskFactory
    {
        /// <summary>
        /// Start a new task with action
        /// </summary>
        /// <param name="action"></param>
        Task StartNew(Action action);
    }
}
