/*
 * Accepts pipe clients on a background listener thread and gives each connection its own reader
 * thread, then creates a new server instance for the next client. Each reader decodes a kind byte
 * followed by that kind's fields, in the order the sender writes them, and calls the matching
 * processor method. As a result the processor can be called from several reader threads at once.
 * Stop sets a volatile flag and opens a throwaway client connection to release the listener
 * blocked in WaitForConnection. It then joins the listener and every reader; a reader ends only
 * when its sender closes the pipe.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using NetPerf.Core.Interfaces;

namespace NetPerf.Core
{
   /// <summary>
   /// Listens on a named pipe for any number of <see cref="NamedPipesIMessageProcessorSenderV1"/> connections,
   /// one after another or at once, and replays each message they send on a <see cref="IMessageProcessor"/>.
   /// </summary>
   public class NamedPipesIMessageProcessorReceiverV1 : IDisposable
   {
      private readonly IMessageProcessor _processor;
      private readonly string _pipeName;
      private readonly int _inBufferSize;
      private readonly int _outBufferSize;
      /// <summary>
      /// Holds one thread per accepted connection. It is locked because the listener adds to it
      /// while Stop joins and clears it.
      /// </summary>
      private readonly List<Thread> _readers = new List<Thread>();
      private Thread _listener;
      /// <summary>
      /// Volatile so the listener thread sees the flag that Stop sets on another thread.
      /// </summary>
      private volatile bool _stopping;

      public NamedPipesIMessageProcessorReceiverV1(IMessageProcessor processor, string pipeName, int inBufferSize, int outBufferSize)
      {
         if (processor == null)
         {
            throw new ArgumentNullException("processor");
         }
         this._processor = processor;
         this._pipeName = pipeName;
         this._inBufferSize = inBufferSize;
         this._outBufferSize = outBufferSize;
      }

      /// <summary>
      /// Opens the pipe; senders can connect as soon as this returns.
      /// </summary>
      public void Start()
      {
         this._stopping = false;
         // The first server instance is created on the caller's thread, so any failure to open the
         // pipe surfaces from Start itself.
         NamedPipeServerStream first = this.NewServerStream();
         this._listener = new Thread(() => this.Listen(first)) { IsBackground = true, Name = "NetPerf pipe listener" };
         this._listener.Start();
      }

      /// <summary>
      /// Stops listening and returns once every message of every connected sender has been handed on.
      /// </summary>
      public void Stop()
      {
         if (this._listener == null)
         {
            return;
         }
         this._stopping = true;
         // The listener is blocked in WaitForConnection. This connection releases it so it can see
         // _stopping. If the connection times out after 1000 ms, the timeout is swallowed and Join
         // below still waits.
         using (var wakeUp = new NamedPipeClientStream(".", this._pipeName, PipeDirection.Out))
         {
            try
            {
               wakeUp.Connect(1000);
            }
            catch (TimeoutException)
            {
            }
         }
         this._listener.Join();
         this._listener = null;
         // The wake-up connection also got a reader. Its client writes nothing and is disposed, so
         // ReadByte returns -1 at once and that reader ends.
         lock (this._readers)
         {
            this._readers.ForEach(reader => reader.Join());
            this._readers.Clear();
         }
      }

      public void Dispose()
      {
         this.Stop();
      }

      private NamedPipeServerStream NewServerStream()
      {
         // MaxAllowedServerInstances lets a new instance wait while earlier ones are still being
         // read, so senders can be served at the same time. The pipe is inbound only, in byte
         // mode.
         return new NamedPipeServerStream(this._pipeName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances,
            PipeTransmissionMode.Byte, PipeOptions.None, this._inBufferSize, this._outBufferSize);
      }

      private void Listen(NamedPipeServerStream server)
      {
         while (true)
         {
            server.WaitForConnection();
            // A fresh local on each pass, because the lambda would otherwise capture server, which
            // is reassigned below for the next client.
            NamedPipeServerStream connected = server;
            var reader = new Thread(() => this.Read(connected)) { IsBackground = true, Name = "NetPerf pipe reader" };
            lock (this._readers)
            {
               this._readers.Add(reader);
            }
            reader.Start();
            // The flag is checked only after the connection has been handed to a reader, so the
            // connection that woke the listener, whether the wake-up client or a real sender, is
            // still read.
            if (this._stopping)
            {
               return;
            }
            server = this.NewServerStream();
         }
      }

      private void Read(NamedPipeServerStream pipe)
      {
         // Uses a buffer of at least 4096 bytes, even when inBufferSize is smaller or zero.
         // Disposing the reader also disposes the BufferedStream and the pipe.
         using (var reader = new BinaryReader(new BufferedStream(pipe, Math.Max(this._inBufferSize, 1 << 12))))
         {
            try
            {
               int kind;
               // ReadByte returns -1 only at a clean end between messages. An end of stream in the
               // middle of a message makes the typed reads throw EndOfStreamException instead.
               while ((kind = reader.BaseStream.ReadByte()) != -1)
               {
                  this.Replay((NamedPipesMessageKind)kind, reader);
               }
            }
            catch (EndOfStreamException)
            {
               // The sender went away in the middle of a message.
            }
         }
      }

      /// <summary>
      /// C# evaluates arguments left to right, so the order of the Read calls in each argument list
      /// is the wire order and must match the sender's Write order field for field.
      /// </summary>
      private void Replay(NamedPipesMessageKind kind, BinaryReader r)
      {
         switch (kind)
         {
            case NamedPipesMessageKind.NewProcess:
               // The layout is int32 process id, int64 ticks per second, int64 timestamp, then the
               // process name and machine name as nullable strings.
               this._processor.OnNewProcess(r.ReadInt32(), r.ReadInt64(), r.ReadInt64(), ReadString(r), ReadString(r));
               break;
            case NamedPipesMessageKind.NewThread:
               this._processor.OnNewThread(r.ReadInt32(), r.ReadInt64(), r.ReadInt32(), ReadString(r));
               break;
            case NamedPipesMessageKind.NewAssembly:
               this._processor.OnNewAssembly(r.ReadInt32(), r.ReadInt64(), ReadString(r));
               break;
            case NamedPipesMessageKind.Metadata:
               this._processor.RegisterMetadata(ReadString(r), ReadString(r));
               break;
            case NamedPipesMessageKind.MethodEntered:
               // The layout is int32 process, module and thread ids, an int64 timestamp, then the
               // int32 method id; PointHit uses the same layout with a point id.
               this._processor.OnMethodEntered(r.ReadInt32(), r.ReadInt32(), r.ReadInt32(), r.ReadInt64(), r.ReadInt32());
               break;
            case NamedPipesMessageKind.GenericMethodEntered:
               // Same as MethodEntered, followed by two nullable string arrays: the class types,
               // then the method types.
               this._processor.OnGenericMethodEntered(r.ReadInt32(), r.ReadInt32(), r.ReadInt32(), r.ReadInt64(), r.ReadInt32(), ReadStrings(r), ReadStrings(r));
               break;
            case NamedPipesMessageKind.MethodExited:
               this._processor.OnMethodExited(r.ReadInt32(), r.ReadInt32(), r.ReadInt32(), r.ReadInt64(), r.ReadInt32());
               break;
            case NamedPipesMessageKind.GenericMethodExited:
               this._processor.OnGenericMethodExited(r.ReadInt32(), r.ReadInt32(), r.ReadInt32(), r.ReadInt64(), r.ReadInt32(), ReadStrings(r), ReadStrings(r));
               break;
            case NamedPipesMessageKind.PointHit:
               this._processor.OnPointHit(r.ReadInt32(), r.ReadInt32(), r.ReadInt32(), r.ReadInt64(), r.ReadInt32());
               break;
            case NamedPipesMessageKind.Stop:
               this._processor.Stop(r.ReadInt32(), r.ReadInt64());
               break;
            default:
               throw new InvalidDataException("Unknown message kind " + kind + " on pipe '" + this._pipeName + "'");
         }
      }

      private static string ReadString(BinaryReader reader)
      {
         // A boolean presence flag comes first; false stands for null and no string follows.
         return reader.ReadBoolean() ? reader.ReadString() : null;
      }

      private static string[] ReadStrings(BinaryReader reader)
      {
         // A count of -1 marks a null array and 0 an empty one. For example, ["int", null] arrives
         // as 2, true, "int", false.
         int count = reader.ReadInt32();
         if (count < 0)
         {
            return null;
         }
         var values = new string[count];
         for (int i = 0; i < count; i++)
         {
            values[i] = ReadString(reader);
         }
         return values;
      }
   }

   /// <summary>
   /// The first byte of each message on the pipe.
   /// </summary>
   internal enum NamedPipesMessageKind : byte
   {
      /// <summary>
      /// Numbering starts at 1, and both ends cast these values to and from a byte. Changing an
      /// existing value breaks a sender and receiver built from different code, while adding
      /// members at the end keeps the old values.
      /// </summary>
      NewProcess = 1,
      NewThread,
      NewAssembly,
      Metadata,
      MethodEntered,
      GenericMethodEntered,
      MethodExited,
      GenericMethodExited,
      PointHit,
      Stop
   }
}
