/*
 * Writes error text to the console. Null input is ignored without any output.
 */
using System;

namespace NetPerf.Common
{
    public static class LoggingHelper
    {
        #region Methods

        #region Exception

        public static void LogAndOutputError(Exception ex)
        {
            // Only Message is written, with "Error:" in front and no space. The stack trace and
            // inner exceptions are not printed.
            if (ex != null)
                Console.WriteLine("Error:" + ex.Message);
        }

        #endregion

        #region String

        public static void LogAndOutputError(String error)
        {
            if (error != null)
                Console.WriteLine(error);
        }

        #endregion

        #endregion
    }
}
