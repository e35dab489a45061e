using System;
using System.Diagnostics.Contracts;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;

namespace Netperf_UI.Utilities
{
    /// <summary>
    /// A coroutine step that runs an action on a background thread, so that the UI does not lock
    /// while it works, and completes when the action has returned (with its exception as the
    /// error, if it throws). Completed is raised on the thread that started the step when that
    /// thread has a synchronization context (the UI thread), so the next step runs there.
    /// </summary>
    class BackgroundResult : IResult
    {
        private readonly Action<ActionExecutionContext> _action;

        public event EventHandler<ResultCompletionEventArgs> Completed = delegate { };

        public BackgroundResult(Action<ActionExecutionContext> action)
        {
            Contract.Requires(action != null);
            _action = action;
        }

        public void Execute(ActionExecutionContext context)
        {
            // Captured on the calling thread before the task starts; inside the task this would
            // not be the UI's context.
            var completionScheduler = SynchronizationContext.Current != null
                ? TaskScheduler.FromCurrentSynchronizationContext()
                : TaskScheduler.Default;

            // LongRunning asks for a thread of its own instead of a pool thread. The continuation
            // runs on success and failure alike, and GetBaseException unwraps the
            // AggregateException to the action's own exception.
            Task.Factory.StartNew(() => _action(context), CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default)
                .ContinueWith(task => Completed(this, new ResultCompletionEventArgs
                    {
                        Error = task.Exception == null ? null : task.Exception.GetBaseException()
                    }), CancellationToken.None, TaskContinuationOptions.None, completionScheduler);
        }
    }
}
