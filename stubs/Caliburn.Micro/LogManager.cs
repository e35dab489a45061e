// Stands in for Caliburn.Micro's LogManager and ILog (Caliburn.Micro 1.x). Netperf.UI only asks
// for a log; the stand-in's log writes to System.Diagnostics.Debug (Coroutine logs its errors).
using System;
using System.Diagnostics;

namespace Caliburn.Micro
{
    /// <summary>
    /// A log.
    /// </summary>
    public interface ILog
    {
        void Info(string format, params object[] args);

        void Warn(string format, params object[] args);

        void Error(Exception exception);
    }

    /// <summary>
    /// Hands out the log for a type.
    /// </summary>
    public static class LogManager
    {
        public static Func<Type, ILog> GetLog = type => new DebugLog(type);

        private sealed class DebugLog : ILog
        {
            private readonly Type _type;

            public DebugLog(Type type)
            {
                _type = type;
            }

            public void Info(string format, params object[] args)
            {
                Debug.WriteLine("INFO " + _type.Name + ": " + String.Format(format, args));
            }

            public void Warn(string format, params object[] args)
            {
                Debug.WriteLine("WARN " + _type.Name + ": " + String.Format(format, args));
            }

            public void Error(Exception exception)
            {
                Debug.WriteLine("ERROR " + _type.Name + ": " + exception);
            }
        }
    }
}
