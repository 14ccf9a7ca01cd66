/*
 * Runs queued commands one at a time on a background task. Enqueue adds commands under a lock and
 * signals the wait handle. Loop, started by Start, takes the head of ActionQueue, executes it, and
 * raises CommandCompletedEvent with the command's last error code. When the queue is empty, the
 * loop resets the handle and blocks until Enqueue or Stop sets it. Pause and Stop replace the
 * whole queue, each other command type is kept at most once, and the queue is capped at five
 * entries. Stop clears the queue and wakes the loop so it sees Running is false and exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PlayToLibrary.Interface;

namespace PlayToLibrary.DataModel
{
    public class EventLoop : IEventLoop
    {
        readonly object _lock = new object();
        private const int _maxEventLoopSize = 5;
        private ITaskFactory _taskFactory;

        public bool Running { get; private set; }
        public List<ICommand> ActionQueue { get; set; }
        public IWaitHandle Wait { get; private set; }
        /// <summary>
        /// True only while a command's Execute runs on the loop task; it is set and cleared outside
        /// the lock.
        /// </summary>
        public bool IsPending { get; private set; }

        public event CommandCompleteHandler CommandCompletedEvent;

        public EventLoop(ITaskFactory taskFactory, IWaitHandle waitHandle)
        {
            _taskFactory = taskFactory;
            ActionQueue = new List<ICommand>();
            Wait = waitHandle;
        }

        private void Loop()
        {
            // Running is read once per pass, so after Stop the loop ends when the current command
            // or wait returns.
            while (Running)
            {
                ProcessCommands();
            }
        }

        private void ProcessCommands()
        {
            ICommand command = null;
            lock (_lock)
            {
                if (ActionQueue.Count > 0)
                {
                    command = ActionQueue.First();
                    // Dequeued under the lock; the command then runs outside it, so Enqueue can
                    // add work while it executes.
                    ActionQueue.Remove(command);
                }
                else if (Running)
                {
                    // Reset under the lock, so the Set of an Enqueue or Stop that follows the
                    // empty check is kept and wakes the wait below.
                    Wait.Reset();
                }
            }

            if (command != null)
            {
                try
                {
                    IsPending = true;
                    command.Execute();
                    // If Execute throws, the catch clears IsPending and raises no completion event
                    // for that command.
                    IsPending = false;

                    if (CommandCompletedEvent != null)
                    {
                        CommandCompletedEvent(command, new CommandCompleteArgs { Code = command.GetLastError() });
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("Error: EventLoop.ProcessCommands {0}", ex);
                    IsPending = false;
                }
            }
            else
            {
                // Blocks until Enqueue or Stop calls Set; Loop then rechecks Running.
                Wait.Wait();
            }
        }

        public void ClearCommands()
        {
            try
            {
                lock (_lock)
                {
                    ActionQueue.Clear();
                }
            }
            catch(Exception ex)
            {
                Debug.WriteLine("Error: EventLoop.ClearCommands {0}", ex);
            }
        }

        /// <summary>
        /// Returns the index just after the first queued command of the given type, or Count when
        /// there is none, so Insert puts the new command behind it or at the end. Example: [A,
        /// SetTransportUri, B] with SetTransportUri counts 1, then 2 at the match, and returns 2.
        /// </summary>
        private int insertPosition(DMRCommand command)
        {
            var position = 0;
            foreach (var action in ActionQueue)
            {
               position++;
                if (action.GetCommandType() == command) return position;
            }

            return position;
        }

        public bool Enqueue(ICommand action)
        {
            try
            {
                lock (_lock)
                {
                    // Pause or Stop drops every waiting command and becomes the only entry,
                    // skipping the duplicate and size checks.
                    if (action.GetCommandType() == DMRCommand.Pause || action.GetCommandType() == DMRCommand.Stop)
                    {
                        ActionQueue.Clear();
                        ActionQueue.Insert(0, action);
                    }
                    else
                    {
                        foreach (var queued in ActionQueue)
                        {
                            // A command of the same type is already waiting, so the new one is
                            // dropped but reported as accepted, and the handle is not set.
                            if (queued.GetCommandType() == action.GetCommandType()) return true;
                        }
                        // True when the switch already inserted the command; an overflow then
                        // trims the tail instead of refusing the new one.
                        var insertedBeforeLast = true;
                        switch (action.GetCommandType())
                        {
                            case DMRCommand.Play:
                                // Play goes right after a queued SetTransportUri, or at the end
                                // when none is queued.
                                ActionQueue.Insert(insertPosition(DMRCommand.SetTransportUri), action);
                                break;
                            case DMRCommand.SetTransportUri:
                                // SetTransportUri goes right after a queued Stop, which Stop's
                                // replacement rule keeps at index 0; otherwise it goes at the end.
                                ActionQueue.Insert(insertPosition(DMRCommand.Stop), action);
                                break;
                            default:
                                insertedBeforeLast = false;
                                break;
                        }

                        // Example: four queued plus a default-type command gives 4 + 1 = 5, which
                        // is accepted, and five queued gives 6, which is refused. An inserted Play
                        // with five already queued makes 6, so the last entry is removed and false
                        // is returned, even when that entry is an older command and the Play
                        // stays.
                        if (ActionQueue.Count + (insertedBeforeLast ? 0 : 1) > _maxEventLoopSize)
                        {
                            var message = "!!!too many commands inside queue, skip command=";
                            if (insertedBeforeLast)
                            {
                                message += ActionQueue[ActionQueue.Count - 1].GetCommandType();
                                ActionQueue.RemoveAt(ActionQueue.Count - 1);
                            }
                            else
                            {
                                message += action.GetCommandType();
                            }
                            Debug.WriteLine(message);
                            return false;
                        }

                        if (!insertedBeforeLast)
                        {
                            ActionQueue.Add(action);
                        }
                    }
                }
                Wait.Set();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Error: EventLoop.Enqueue : {0}", ex);
                return false;
            }
            return true;
        }

        public void Start()
        {
            // Set before the task starts so the first Loop check passes; a second Start runs a
            // second loop over the same queue.
            Running = true;
            _taskFactory.StartNew(Loop);
        }

        public void Stop()
        {
            try
            {
                // Cleared first so the loop, once woken, exits instead of waiting again.
                Running = false;
                ClearCommands();
                Wait.Set();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Error: EventLoop.Stop {0}", ex);
            }
        }

    }
}
