/*
 * Turns instrumentation callbacks into IMessageProcessor calls, each stamped with the cached
 * process id, the managed thread id and a Stopwatch timestamp. The constructor announces the
 * process before any other message can be sent. Every entry, exit and point call goes through
 * CurrentThreadId, so a thread's OnNewThread reaches the processor before that thread's first
 * event. The one piece of shared state is the set of announced thread ids, which is guarded by a
 * lock because instrumented code calls in from many threads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using NetPerf.Core.Interfaces;

namespace NetPerf.Core
{
   /// <summary>
   /// Turns the calls of instrumented code into <see cref="IMessageProcessor"/> messages that carry this
   /// process's id, the managed thread id and a <see cref="Stopwatch"/> timestamp. The process is announced
   /// once, when the service is created, and each thread once, with its first message.
   /// </summary>
   public class CoreClientMessageService : IClientMessageService
   {
      private readonly IMessageProcessor _processor;
      private readonly int _processId;
      /// <summary>
      /// Managed thread ids that have already been announced. It is only touched under a lock on
      /// itself, and entries are never removed.
      /// </summary>
      private readonly HashSet<int> _knownThreads = new HashSet<int>();

      public CoreClientMessageService(IMessageProcessor processor)
      {
         if (processor == null)
         {
            throw new ArgumentNullException("processor");
         }
         this._processor = processor;
         // The Process object is disposed once the id and name have been read. The id is cached so
         // later messages don't query the process again.
         using (Process current = Process.GetCurrentProcess())
         {
            this._processId = current.Id;
            // Stopwatch.Frequency goes out as the ticks per second the receiver needs to turn
            // timestamps into time. For example, a difference of 2,000,000 ticks at a frequency of
            // 10,000,000 is 0.2 seconds.
            this._processor.OnNewProcess(this._processId, Stopwatch.Frequency, Stopwatch.GetTimestamp(), current.ProcessName, Environment.MachineName);
         }
      }

      public void RegisterMetadata(string assemblyName, string ilMetadata)
      {
         this._processor.RegisterMetadata(assemblyName, ilMetadata);
      }

      public void EnterMethod(int moduleId, int methodId)
      {
         // The thread lookup runs before the timestamp is read. It can wait on the lock and send
         // OnNewThread, and doing it first keeps that work out of the time counted inside the
         // method.
         int threadId = this.CurrentThreadId();
         this._processor.OnMethodEntered(this._processId, moduleId, threadId, Stopwatch.GetTimestamp(), methodId);
      }

      public void EnterGenericMethod(int moduleId, int methodId, string[] classTypes, string[] methodTypes)
      {
         int threadId = this.CurrentThreadId();
         this._processor.OnGenericMethodEntered(this._processId, moduleId, threadId, Stopwatch.GetTimestamp(), methodId, classTypes, methodTypes);
      }

      public void ExitMethod(int moduleId, int methodId)
      {
         // On exit the timestamp is read first, so lock waits and a possible OnNewThread call fall
         // after the method's exit time.
         long timestamp = Stopwatch.GetTimestamp();
         this._processor.OnMethodExited(this._processId, moduleId, this.CurrentThreadId(), timestamp, methodId);
      }

      public void ExitGenericMethod(int moduleId, int methodId, string[] classTypes, string[] methodTypes)
      {
         long timestamp = Stopwatch.GetTimestamp();
         this._processor.OnGenericMethodExited(this._processId, moduleId, this.CurrentThreadId(), timestamp, methodId, classTypes, methodTypes);
      }

      public void InstrumentationPointHit(int moduleId, int pointId)
      {
         long timestamp = Stopwatch.GetTimestamp();
         this._processor.OnPointHit(this._processId, moduleId, this.CurrentThreadId(), timestamp, pointId);
      }

      public void Stop()
      {
         this._processor.Stop(this._processId, Stopwatch.GetTimestamp());
      }

      private int CurrentThreadId()
      {
         Thread thread = Thread.CurrentThread;
         lock (this._knownThreads)
         {
            // Add returns true only for an id that is not yet in the set, so each id is announced
            // once. The announcement runs while the lock is held, so other threads wait in this
            // method until it returns.
            if (this._knownThreads.Add(thread.ManagedThreadId))
            {
               this._processor.OnNewThread(this._processId, Stopwatch.GetTimestamp(), thread.ManagedThreadId, thread.Name);
            }
         }
         return thread.ManagedThreadId;
      }
   }
}
