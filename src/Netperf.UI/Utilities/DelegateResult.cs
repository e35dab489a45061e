using System;
using System.Diagnostics.Contracts;
using Caliburn.Micro;

namespace Netperf_UI.Utilities
{
    /// <summary>
    /// A coroutine step that runs an action on the calling thread and completes when it returns
    /// (with its exception as the error, if it throws).
    /// </summary>
    class DelegateResult : IResult
    {
        private readonly Action<ActionExecutionContext> _action;

        public event EventHandler<ResultCompletionEventArgs> Completed = delegate { };

        public DelegateResult(Action<ActionExecutionContext> action)
        {
            Contract.Requires(action != null);
            _action = action;
        }

        public void Execute(ActionExecutionContext context)
        {
            Exception error = null;
            try
            {
                _action(context);
            }
            catch (Exception ex)
            {
                error = ex;
            }
            // The exception is passed on as the error instead of thrown, so the coroutine sees it;
            // Completed is raised on this thread before Execute returns.
            Completed(this, new ResultCompletionEventArgs { Error = error });
        }
    }
}
