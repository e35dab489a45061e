/*
 * Rebuilds call trees from the processor's method enter and exit events, then rolls them up into
 * per-method timing totals. The constructor runs Visit right away, so the trees are complete once
 * construction returns. Visit groups events by process and then by thread and replays each thread
 * in timestamp order. EnterMethod and ExitMethod keep a stack of open calls for that replay.
 * GetTimingData walks the finished root nodes and merges nodes that share process, module and
 * method ids into one TimingData each.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using NetPerf.Core.Interfaces;

namespace NetPerf.Core
{
    [DebuggerDisplay("Data:{Data.Count()}")]
    public class TimingVisitorBase
    {
        protected IEnumerable<TimingMethod> Data { get; private set; }

        protected int Level { get { return LevelMethod.Count; } }

        protected TimingMethod LastMethod { get; set; }

        /// <summary>
        /// Open calls of the thread being replayed, innermost on top; Level is its size.
        /// </summary>
        protected Stack<TimingMethodNode> LevelMethod { get; private set; }
        protected IInstrumentationDataMapAndInstances Map { get; private set; }
        protected IMessageProcessor Processor { get; private set; }

        /// <summary>
        /// Roots collect across all processes and threads and are never cleared.
        /// </summary>
        protected List<TimingMethodNode> RootMethods { get; private set; }

        public TimingVisitorBase(CoreMessageProcessor processor, IInstrumentationDataMapAndInstances map)
        {
            if (processor == null)
            {
                throw new ArgumentNullException("processor");
            }
            if (map == null)
            {
                throw new ArgumentNullException("map");
            }
            Data = processor.MethodEvents;
            Processor = processor;
            Map = map;
            LevelMethod = new Stack<TimingMethodNode>();
            RootMethods = new List<TimingMethodNode>();
            Visit();
        }

        protected void EnterMethod(TimingMethod method)
        {
            TimingMethodNode node = new TimingMethodNode(method);
            // A call entered while another is open becomes its child; otherwise it starts a new
            // root.
            if (LevelMethod.Count > 0)
            {
                TimingMethodNode parent = LevelMethod.Peek();
                parent.AddMethod(node);
            }
            else
            {
                
                RootMethods.Add(node);
            }
            LevelMethod.Push(node);
            LastMethod = method;
        }

        protected void ExitMethod(TimingMethod method)
        {
            // Enumerating a Stack runs from top to bottom, so this finds the innermost open call
            // with the same ids, which pairs recursive calls correctly.
            TimingMethodNode node = LevelMethod.FirstOrDefault(item => item.ModuleId == method.ModuleId && item.MethodId == method.MethodId);
            // An exit with no matching open call changes only LastMethod.
            if (node != null)
            {
                // Calls entered after the matched one are popped without Exit. With stack A, B, C
                // (C on top), an exit for B discards C and then exits B.
                while (LevelMethod.Peek() != node) { LevelMethod.Pop(); }
                TimingMethodNode exited = LevelMethod.Pop();
                exited.Exit(method);
            }
            else
            {
                Console.Write("");
            }
            LastMethod = method;
        }


        public TimingDataInformation GetTimingData()
        {
            TimingDataInformation retVal = new TimingDataInformation();
            // With timestamps 100, 250 and 400, start is 100 and stop is 400, so
            // TotalExecutionTimeTaken is 300. With no events, both read the clock and the total is
            // close to zero.
            long start = Data.Any()? Data.Min(item => item.TimeStamp):DateTime.Now.Ticks;
            long stop = Data.Any() ? Data.Max(item => item.TimeStamp):DateTime.Now.Ticks;
            if (stop == 0)
            {
                foreach (var item in Data)
                {
                    if(item.TimeStamp>stop){stop=item.TimeStamp;}
                }
            }

            retVal.TotalExecutionTimeTaken = stop-start ;
            List<TimingData> retValList = retVal.TimingElements;
            foreach (var item in RootMethods)
            {
                
                GetTimingForMethod(retValList, item);
            }
            // These first totals cover root nodes only. The Sum totals below also include every
            // nested call. For root A (MethodTime 10) with child B (4), TotalMethodTime is 10 and
            // TotalSumMethodTime is 14.
            retVal.TotalMethodTime = RootMethods.Sum(item => item.MethodTime);
            retVal.TotalChildTime = RootMethods.Sum(item => item.ChildTime);
            retVal.TotalSumMethodTime = retVal.TimingElements.Sum(item => item.MethodTime);
            retVal.TotalSumChildTime = retVal.TimingElements.Sum(item => item.ChildTime);

            return retVal;
        }



        private void GetTimingForMethod(List<TimingData> timingElements,TimingMethodNode method)
        {
            
            // Linear search that merges the same method across threads and call sites within one
            // process.
            TimingData data = timingElements.FirstOrDefault(
            item => item.ProcessId == method.ProcessId && item.MethodId == method.MethodId && item.ModuleId == method.ModuleId);
            if (method.ExitMethod == null)
            {
                InstrumentationMethodDataMapping mapping=Map.InstrumentDataForMethod(method.ModuleId,method.MethodId);
                if(mapping!=null)
                {
                    StringBuilder sb=new StringBuilder();
                    sb.Append("Method Does not have an exit:");
                    sb.Append(" Module Name:").Append(mapping.Module.name);
                    sb.Append(" Type Signature:").Append(mapping.Type.signature);
                    sb.Append(" Method Signature:").Append(mapping.Method.signature);
                    string[] signatureParts = mapping.Method.signature.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
                    if (signatureParts.Length == 2) { sb.Append(" Method Name").Append(signatureParts[1]); }
                }
            }

            if (data == null)
            {
                data = new TimingData()
                {
                    MethodId = method.MethodId,
                    ModuleId = method.ModuleId,
                    ProcessId = method.ProcessId
                };
                timingElements.Add(data);
            }


            // Adds to the shared entry and then recurses depth-first, so recursive calls of a
            // method add into the same entry.
            data.ChildTime += method.ChildTime;
            data.MethodTime += method.MethodTime;
            foreach (var item in method.Children)
            {
                GetTimingForMethod(timingElements, item);
            }

        }

        private void Visit()
        {
            var processes = Data.GroupBy(item => item.ProcessId);
            IEnumerable<IGrouping<int, TimingMethod>> threads;
            foreach (var item in processes)
            {
                threads = item.GroupBy(a => a.ThreadId);
                foreach (var thread in threads)
                {
                    // The stack is reset for each thread so that calls left open in one thread
                    // never become parents of another thread's calls.
                    LevelMethod.Clear();
                    // OrderBy is stable, so events with equal timestamps keep their original
                    // order.
                    var  methods=thread.OrderBy(b=>b.TimeStamp);
                    foreach (var method in methods)
                    {
                        if(method.Enter)
                        {
                            this.EnterMethod(method);
                        }
                        else
                        {
                            this.ExitMethod(method);
                        }
                    }
                }
            }

        }

    }
}
