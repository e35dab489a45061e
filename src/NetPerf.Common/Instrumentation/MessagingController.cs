/*
 * Answers every message question with a fixed true, so method enter, method exit and sequence
 * point end messages are all requested; it holds no state.
 */
using System;
using System.Diagnostics.Contracts;

namespace NetPerf.Common.Instrumentation
{
    #region MessagingController

    internal class MessagingController : IMessagingController
    {
        #region Properties

        public Boolean WantsMethodEnterMessages
        {
            get { return true; }
        }


        public Boolean WantsMethodExitMessages
        {
            get { return true; }
        }

        public Boolean WantsSeqPointEndMessages
        {
            get { return true; }
        }

        #endregion

        #region Constructors

        #endregion
    }

    #endregion
}
