using System;

namespace NetPerf.Common.Instrumentation
{
    /// <summary>
    /// Tells the instrumenter which messages the instrumented code sends.
    /// </summary>
    public interface IMessagingController
    {
        /// <summary>
        /// Each flag turns one kind of message on or off independently.
        /// </summary>
        Boolean WantsMethodEnterMessages { get; }

        Boolean WantsMethodExitMessages { get; }

        Boolean WantsSeqPointEndMessages { get; }
    }
}
