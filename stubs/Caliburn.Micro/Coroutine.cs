// Stands in for Caliburn.Micro's IResult, ResultCompletionEventArgs, ActionExecutionContext and
// Coroutine (Caliburn.Micro 1.x): asynchronous steps run one after another.
using System;
using System.Collections.Generic;

namespace Caliburn.Micro
{
    /// <summary>
    /// What a step runs in. Netperf.UI's steps use nothing of it.
    /// </summary>
    public class ActionExecutionContext
    {
    }

    /// <summary>
    /// How a step ended.
    /// </summary>
    public class ResultCompletionEventArgs : EventArgs
    {
        public Exception Error { get; set; }

        public bool WasCancelled { get; set; }
    }

    /// <summary>
    /// A step of a coroutine: it starts in Execute and raises Completed once it is done.
    /// </summary>
    public interface IResult
    {
        void Execute(ActionExecutionContext context);

        event EventHandler<ResultCompletionEventArgs> Completed;
    }

    /// <summary>
    /// Runs steps in order, each once the one before has completed; an error or a cancellation
    /// ends the run.
    /// </summary>
    public static class Coroutine
    {
        private static readonly ILog Log = LogManager.GetLog(typeof(Coroutine));

        public static void BeginExecute(IEnumerator<IResult> coroutine, ActionExecutionContext context = null, EventHandler<ResultCompletionEventArgs> callback = null)
        {
            ExecuteNext(coroutine, context ?? new ActionExecutionContext(), callback);
        }

        private static void ExecuteNext(IEnumerator<IResult> coroutine, ActionExecutionContext context, EventHandler<ResultCompletionEventArgs> callback)
        {
            IResult result;
            try
            {
                if (!coroutine.MoveNext())
                {
                    Finish(coroutine, callback, new ResultCompletionEventArgs());
                    return;
                }
                result = coroutine.Current;
                IoC.BuildUp(result);
            }
            catch (Exception ex)
            {
                Finish(coroutine, callback, new ResultCompletionEventArgs { Error = ex });
                return;
            }

            EventHandler<ResultCompletionEventArgs> onCompleted = null;
            onCompleted = (sender, e) =>
            {
                result.Completed -= onCompleted;
                if (e.Error != null || e.WasCancelled)
                    Finish(coroutine, callback, e);
                else
                    ExecuteNext(coroutine, context, callback);
            };
            result.Completed += onCompleted;

            try
            {
                result.Execute(context);
            }
            catch (Exception ex)
            {
                onCompleted(result, new ResultCompletionEventArgs { Error = ex });
            }
        }

        private static void Finish(IEnumerator<IResult> coroutine, EventHandler<ResultCompletionEventArgs> callback, ResultCompletionEventArgs e)
        {
            coroutine.Dispose();
            if (e.Error != null)
                Log.Error(e.Error);
            if (callback != null)
                callback(null, e);
        }
    }
}
