/*
 * Encodes each IMessageProcessor call as a kind byte followed by its fields, written through a 64
 * KB buffer onto a client pipe. Every write goes through Send under one lock, so messages from
 * different threads never interleave. A null _writer means "not connected": the constructor leaves
 * it null when it can't connect within 500 ms, an IOException while writing sets it to null, and
 * Stop closes it and sets it to null. Buffered bytes reach the receiver only when the buffer fills
 * or Stop closes the writer.
 */
using System;
using System.IO;
using System.IO.Pipes;
using NetPerf.Core.Interfaces;

namespace NetPerf.Core
{
   /// <summary>
   /// Writes each message onto the named pipe <see cref="CoreConstants.PIPE_NAME"/>, where a
   /// <see cref="NamedPipesIMessageProcessorReceiverV1"/> replays it. When no receiver listens, or the
   /// receiver goes away, the messages are dropped and the profiled program runs on unharmed.
   /// </summary>
   public class NamedPipesIMessageProcessorSenderV1 : IMessageProcessor
   {
      private const int ConnectTimeoutMilliseconds = 500;
      private readonly object _sync = new object();
      /// <summary>
      /// Null whenever nothing can be sent. Outside the constructor it is read and written only
      /// under _sync.
      /// </summary>
      private BinaryWriter _writer;

      public NamedPipesIMessageProcessorSenderV1()
      {
         var pipe = new NamedPipeClientStream(".", CoreConstants.PIPE_NAME, PipeDirection.Out);
         try
         {
            // Waits up to 500 ms for a receiver, so a missing receiver costs that delay once, when
            // the sender is constructed.
            pipe.Connect(ConnectTimeoutMilliseconds);
            // The receiver sees messages in batches of up to 64 KB, or whatever is left when Stop
            // closes the writer.
            this._writer = new BinaryWriter(new BufferedStream(pipe, 1 << 16));
         }
         catch (Exception ex) when (ex is TimeoutException || ex is IOException)
         {
            // The writer stays null, so every Send returns at once without writing.
            pipe.Dispose();
         }
      }

      public void OnNewProcess(int processId, long ticksPerSecond, long timestamp, string processName, string machineName)
      {
         this.Send(NamedPipesMessageKind.NewProcess, w => { w.Write(processId); w.Write(ticksPerSecond); w.Write(timestamp); Write(w, processName); Write(w, machineName); });
      }

      public void OnNewThread(int processId, long timestamp, int threadId, string threadName)
      {
         this.Send(NamedPipesMessageKind.NewThread, w => { w.Write(processId); w.Write(timestamp); w.Write(threadId); Write(w, threadName); });
      }

      public void OnNewAssembly(int processId, long timestamp, string assemblyIdentity)
      {
         this.Send(NamedPipesMessageKind.NewAssembly, w => { w.Write(processId); w.Write(timestamp); Write(w, assemblyIdentity); });
      }

      public void RegisterMetadata(string assemblyName, string ilMetadata)
      {
         this.Send(NamedPipesMessageKind.Metadata, w => { Write(w, assemblyName); Write(w, ilMetadata); });
      }

      public void OnMethodEntered(int processId, int moduleId, int threadId, long timestamp, int methodId)
      {
         this.SendMethod(NamedPipesMessageKind.MethodEntered, processId, moduleId, threadId, timestamp, methodId);
      }

      public void OnGenericMethodEntered(int processId, int moduleId, int threadId, long timestamp, int methodId, string[] classTypes, string[] methodTypes)
      {
         this.SendMethod(NamedPipesMessageKind.GenericMethodEntered, processId, moduleId, threadId, timestamp, methodId, classTypes, methodTypes);
      }

      public void OnMethodExited(int processId, int moduleId, int threadId, long timestamp, int methodId)
      {
         this.SendMethod(NamedPipesMessageKind.MethodExited, processId, moduleId, threadId, timestamp, methodId);
      }

      public void OnGenericMethodExited(int processId, int moduleId, int threadId, long timestamp, int methodId, string[] classTypes, string[] methodTypes)
      {
         this.SendMethod(NamedPipesMessageKind.GenericMethodExited, processId, moduleId, threadId, timestamp, methodId, classTypes, methodTypes);
      }

      public void OnPointHit(int processId, int moduleId, int threadId, long timestamp, int pointId)
      {
         this.SendMethod(NamedPipesMessageKind.PointHit, processId, moduleId, threadId, timestamp, pointId);
      }

      /// <summary>
      /// Sends the stop message, flushes what is left and closes the pipe; later messages are dropped.
      /// </summary>
      public void Stop(int processId, long timestamp)
      {
         // The stop message goes through the normal path first, so it lands in the buffer before
         // the flush.
         this.Send(NamedPipesMessageKind.Stop, w => { w.Write(processId); w.Write(timestamp); });
         lock (this._sync)
         {
            if (this._writer != null)
            {
               try
               {
                  // Closing flushes the buffer and closes the pipe. An IOException from a receiver
                  // that has already gone is ignored.
                  this._writer.Close();
               }
               catch (IOException)
               {
               }
               // From here on every Send returns at once, including a second Stop.
               this._writer = null;
            }
         }
      }

      private void SendMethod(NamedPipesMessageKind kind, int processId, int moduleId, int threadId, long timestamp, int id, string[] classTypes = null, string[] methodTypes = null)
      {
         this.Send(kind, w =>
         {
            w.Write(processId);
            w.Write(moduleId);
            w.Write(threadId);
            w.Write(timestamp);
            w.Write(id);
            // Only the two generic kinds carry the type arrays; every other kind ends after the
            // id, matching the receiver's Replay.
            if (kind == NamedPipesMessageKind.GenericMethodEntered || kind == NamedPipesMessageKind.GenericMethodExited)
            {
               Write(w, classTypes);
               Write(w, methodTypes);
            }
         });
      }

      private void Send(NamedPipesMessageKind kind, Action<BinaryWriter> writeMessage)
      {
         // The kind byte and its fields are written under the same lock, so a message from one
         // thread is never split by another thread's message.
         lock (this._sync)
         {
            if (this._writer == null)
            {
               return;
            }
            try
            {
               this._writer.Write((byte)kind);
               writeMessage(this._writer);
            }
            catch (IOException)
            {
               // The receiver went away: drop this message and the ones that follow.
               this._writer = null;
            }
         }
      }

      private static void Write(BinaryWriter writer, string value)
      {
         // The presence flag lets null survive the trip. BinaryWriter.Write(string) writes a
         // 7-bit-encoded length and then UTF-8 bytes, which BinaryReader.ReadString reads back.
         writer.Write(value != null);
         if (value != null)
         {
            writer.Write(value);
         }
      }

      private static void Write(BinaryWriter writer, string[] values)
      {
         // -1 marks null, which the receiver turns back into a null array. For example, ["int",
         // null] is written as 2, true, "int", false.
         writer.Write(values == null ? -1 : values.Length);
         // The empty fallback makes the loop run zero times for a null array.
         foreach (string value in values ?? new string[0])
         {
            Write(writer, value);
         }
      }
   }
}
