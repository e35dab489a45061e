/*
 * Hands out sequential ids that are counted separately for each Type, and every counter starts at
 * 1. For example, the first call for EventRecord returns 1 and the second returns 2. A call for
 * MethodRecord after that still returns 1, so ids are unique only within one type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace NetPerf.Common.Instrumentation
{
    internal static class UniqueIdGenerator
    {
        #region Data Members

        private static readonly object AccessLock = new Object();
        private static readonly Dictionary<Type, int> _previousIds = new Dictionary<Type, int>();

        #endregion

        #region Methods

        public static int NextId(Type forType)
        {
            // The lock makes the read and write of a counter happen as one step, so callers on
            // different threads never get the same id for one type.
            lock (AccessLock)
            {
                int previousId;
                if (_previousIds.TryGetValue(forType, out previousId))
                {
                    _previousIds[forType] = previousId + 1;
                    return previousId + 1;
                }

                _previousIds.Add(forType, 1);
                return 1;
            }
        }

        #endregion
    }
}
