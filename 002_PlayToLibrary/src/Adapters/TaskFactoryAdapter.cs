/*
 * Wraps Task.Factory behind ITaskFactory, starting each action as a LongRunning task.
 */
using System.Threading.Tasks;
using PlayToLibrary.Interface;

namespace PlayToLibrary.Adapters
{
    class TaskFactoryAdapter : ITaskFactory
    {
        public Task StartNew(System.Action action)
        {
            return Task.Factory.StartNew(action, TaskCreationOptions.LongRunning);
        }
    }
}
