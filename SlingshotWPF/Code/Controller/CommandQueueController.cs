/*
 * Runs commands one at a time on one dedicated thread, as a lazily created singleton. Each command
 * is queued with its caller's callback. The controller passes itself to the command as the
 * callback, then forwards each result to the stored callback on the WPF dispatcher. Callers
 * enqueue under a monitor lock and signal an event; the worker drains the queue, waits, and
 * repeats until destroy stops it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Windows;

namespace SlingshotWPF.Code.Controller
{
    internal sealed class CommandQueueController : ICommandCallback
    {
        /// <summary>
        /// Created on the first get and cleared by destroy, so a later get starts a new worker
        /// thread.
        /// </summary>
        private static CommandQueueController instance = null;
        /// <summary>
        /// Read by the forwarding methods at the moment they are called, so a command must report
        /// before its process returns for the result to reach its own caller.
        /// </summary>
        private ICommandCallback currentCommandCallback;
        /// <summary>
        /// The two queues are always changed together under the lock, so the nth callback belongs
        /// to the nth command.
        /// </summary>
        private Queue<ICommand> commandQueue;
        private Queue<ICommandCallback> commandCallbackQueue;
        private bool isRunning = true;
        private Thread thread;
        /// <summary>
        /// Auto-reset: a Set made while the worker is busy stays signalled, so the next WaitOne
        /// returns at once and a command enqueued mid-pass is not missed.
        /// </summary>
        private AutoResetEvent cmdEvent;

        private CommandQueueController()
        {
            this.commandQueue = new Queue<ICommand>(10);
            this.commandCallbackQueue = new Queue<ICommandCallback>(10);
            // A foreground thread by default, so it keeps the process alive until destroy ends its
            // loop.
            this.thread = new Thread(CommandQueueThreadStart);
            this.cmdEvent = new AutoResetEvent(false);
            thread.Name = "CommandQueueController";
            thread.Start();
        }

        public static CommandQueueController get()
        {
            if (instance == null)
            {
                instance = new CommandQueueController();
            }

            return instance;
        }

        public static CommandQueueController Instance
        {
            get { return get(); }
        }

        public static void destroy()
        {
            if (instance != null)
            {
                // Setting the event wakes a waiting worker, which then sees the cleared flag and
                // exits. Join blocks until the current pass, including any queued commands, has
                // finished.
                instance.isRunning = false;
                instance.cmdEvent.Set();
                instance.thread.Join();
                instance = null;
            }
        }

        public void AddCommandToQueueWithCallback(ICommand command, ICommandCallback commandCallback)
        {
            Monitor.Enter(this);
            commandQueue.Enqueue(command);
            commandCallbackQueue.Enqueue(commandCallback);
            Monitor.Exit(this);
            // Signalled after the lock is released, so the woken worker can take it at once.
            this.cmdEvent.Set();
        }

        private void CommandProcess()
        {
            Monitor.Enter(this);
            while (commandQueue.Count > 0)
            {
                ICommand command = commandQueue.Dequeue();
                ICommandCallback commandCallback = commandCallbackQueue.Dequeue();

                // the queue is free while the command runs, so that its request does not hold up the callers that enqueue
                Monitor.Exit(this);
                currentCommandCallback = commandCallback;
                try
                {
                    // A command that throws is reported as a failure carrying the exception
                    // message, and the loop goes on to the next command.
                    command.process(this);
                }
                catch (System.Exception e)
                {
                    CommandDidFailWithError(command, e.Message, null, null);
                }
                // Re-taken before Count is checked again, because callers may have enqueued while
                // the command ran.
                Monitor.Enter(this);
            }
            Monitor.Exit(this);
        }

        private void CommandQueueThreadStart()
        {
            while (isRunning == true)
            {
                CommandProcess();
                this.cmdEvent.WaitOne(); //block
            }
        }

        public void CommandDidFinishSuccessfully(ICommand command, object responseContext)
        {
            // Copied into a local because the field changes when the next command starts, before
            // the dispatcher runs this delegate. BeginInvoke does not wait, so the worker moves
            // straight on.
            ICommandCallback commandCallback = currentCommandCallback;
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(delegate
            {
                commandCallback.CommandDidFinishSuccessfully(command, responseContext);
            }));
        }

        public void CommandDidFailWithError(ICommand command, string errorMessage, string errorType, object data)
        {
            ICommandCallback commandCallback = currentCommandCallback;
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(delegate
            {
                commandCallback.CommandDidFailWithError(command, errorMessage, errorType, data);
            }));
        }

        public void CommandDidTimeout(ICommand command)
        {
            ICommandCallback commandCallback = currentCommandCallback;
            Application.Current.Dispatcher.BeginInvoke(new ThreadStart(delegate
            {
                commandCallback.CommandDidTimeout(command);
            }));
        }
    }
}
