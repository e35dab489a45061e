/*
 * Collects profiler callbacks into in-memory lists. Method enter and exit events become
 * TimingMethod records, and point hits become TimingPoint records, each appended under one static
 * lock. Generic method events also turn their class and method type-argument arrays into
 * TimingGenericParameters entries, keyed by the comma-joined text so that identical argument lists
 * share one numbered entry. The process, thread, assembly and metadata hooks are empty virtuals
 * for subclasses, and Stop only writes a console line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using NetPerf.Core.Interfaces;

namespace NetPerf.Core
{
   public class CoreMessageProcessor : IMessageProcessor
   {
      #region Private Data

      /// <summary>
      /// This lock is static, so appends are serialized across every instance, not just within this
      /// one.
      /// </summary>
      protected static object lockObject = new object();

      private List<TimingMethod> _methodEvents = new List<TimingMethod>();
      private List<TimingPoint> _pointEvents = new List<TimingPoint>();
      /// <summary>
      /// Entries are keyed by the comma-joined type names. ClearCalls leaves this dictionary alone,
      /// so ids handed out earlier stay valid after the event lists are replaced.
      /// </summary>
      private Dictionary<string, TimingGenericParameters> _genericParameters =
         new Dictionary<string, TimingGenericParameters>();
      /// <summary>
      /// This is guarded by the dictionary's SyncRoot rather than lockObject. It is pre-incremented
      /// before use, so the first id issued is 1.
      /// </summary>
      private int _genericParameterId;
      #endregion Private Data

      #region Public Properties

      /// <summary>
      /// Returns the list instance itself. ClearCalls swaps in a new list instead of emptying this
      /// one, so a reference taken earlier keeps the old events.
      /// </summary>
      public List<TimingMethod> MethodEvents
      {
         get
         {
            return this._methodEvents;
         }
      }

      public List<TimingPoint> PointEvents
      {
         get
         {
            return this._pointEvents;
         }
      }

      #endregion Public Properties

      #region Public Interface

      public void ClearCalls()
      {
         lock (CoreMessageProcessor.lockObject)
         {
            this._methodEvents = new List<TimingMethod>();
            this._pointEvents = new List<TimingPoint>();
         }
      }

      #region IMessageProcessor Members

      public virtual void OnNewProcess(int processId, long ticksPerSecond, long timestamp, string processName, string machineName)
      {
      }

      public virtual void OnNewThread(int processId, long timestamp, int threadId, string threadName)
      {
      }

      public virtual void OnNewAssembly(int processId, long timestamp, string assemblyIdentity)
      {
      }

      public virtual void RegisterMetadata(string assemblyName, string ilMetadata)
      {
      }

      public void OnMethodEntered(int processId, int moduleId, int threadId, long timestamp, int methodId)
      {
         lock (CoreMessageProcessor.lockObject)
            this._methodEvents.Add(new TimingMethod { Enter = true, MethodId = methodId, ModuleId = moduleId, ProcessId = processId, ThreadId = threadId, TimeStamp = timestamp });
      }
      public void OnGenericMethodEntered(int processId, int moduleId, int threadId, long timestamp, int methodId, string[] classTypes, string[] methodTypes)
      {
         // GetGenericParameters runs while lockObject is held and then takes the dictionary's
         // SyncRoot, so these two locks are always acquired in that order.
         lock (CoreMessageProcessor.lockObject)
            this._methodEvents.Add(new TimingMethod
            {
               Enter = true,
               MethodId = methodId,
               ModuleId = moduleId,
               ProcessId = processId,
               ThreadId = threadId,
               TimeStamp = timestamp,
               ClassTypes = (classTypes != null ? this.GetGenericParameters(classTypes) : null),
               MethodTypes = (methodTypes != null ? this.GetGenericParameters(methodTypes) : null)
            });
      }

      public void OnMethodExited(int processId, int moduleId, int threadId, long timestamp, int methodId)
      {
         lock (CoreMessageProcessor.lockObject)
            this._methodEvents.Add(new TimingMethod { Enter = false, MethodId = methodId, ModuleId = moduleId, ProcessId = processId, ThreadId = threadId, TimeStamp = timestamp });
      }

      public void OnGenericMethodExited(int processId, int moduleId, int threadId, long timestamp, int methodId, string[] classTypes, string[] methodTypes)
      {
         lock (CoreMessageProcessor.lockObject)
            this._methodEvents.Add(new TimingMethod
            {
               Enter = false,
               MethodId = methodId,
               ModuleId = moduleId,
               ProcessId = processId,
               ThreadId = threadId,
               TimeStamp = timestamp,
               ClassTypes = (classTypes != null ? this.GetGenericParameters(classTypes) : null),
               MethodTypes = (methodTypes != null ? this.GetGenericParameters(methodTypes) : null)
            });
      }

      public void OnPointHit(int processId, int moduleId, int threadId, long timestamp, int pointId)
      {
         lock (CoreMessageProcessor.lockObject)
            this._pointEvents.Add(new TimingPoint { ModuleId = moduleId, PointId = pointId, ProcessId = processId, ThreadId = threadId, TimeStamp = timestamp });
      }

      public virtual void Stop(int processId, long timestamp)
      {
         Console.WriteLine("Stop Received for Process:{0} Thread:{1} {2}", processId, Thread.CurrentThread.ManagedThreadId, timestamp);
      }

      #endregion IMessageProcessor Members

      #endregion Public Interface

      #region Private Interface

      /// <summary>
      /// For example, {"System.Int32","System.String"} becomes the key
      /// "System.Int32,System.String". The first call creates the next id, and later calls return
      /// the same object. Because the arrays {"a,b"} and {"a","b"} join to the same text, they also
      /// share one entry.
      /// </summary>
      private TimingGenericParameters GetGenericParameters(string[] types)
      {
         if (types == null)
         {
            return null;
         }

         string str = string.Join(",", types);
         TimingGenericParameters item = null;

         // A quick lookup runs first. The second lock re-checks the key, so two threads that both
         // miss cannot create two entries with different ids.
         lock (((ICollection)_genericParameters).SyncRoot)
         {
            _genericParameters.TryGetValue(str, out item);
         }
         if (item != null)
         {
            return item;
         }

         lock (((ICollection)_genericParameters).SyncRoot)
         {
            if (!_genericParameters.TryGetValue(str, out item))
            {
               item = new TimingGenericParameters { GenericParameterId = ++_genericParameterId, Types = str };
               _genericParameters[str] = item;
            }
         }
         return item;
      }

      #endregion Private Interface
   }
}
