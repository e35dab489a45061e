/*
 * Represents one call in a tree of timed methods. It wraps the enter record, gains child calls
 * through AddMethod and its exit record through Exit, and derives total, child and own time from
 * the records' timestamps. Child time is summed on first read and kept, so read it only after
 * every child has been added and exited.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace NetPerf.Core
{
    [DebuggerDisplay("MethodId:{MethodId} Children:{Children.Count} TimeStamp:{EnterMethod.TimeStamp} ModuleId:{ModuleId}")]
    public sealed class TimingMethodNode
    {
        public TimingMethodNode(TimingMethod method)
        {
            this.EnterMethod = method;
        }

        public List<TimingMethodNode> Children
        {
            get
            {
                if (this._children == null)
                {
                    this._children = new List<TimingMethodNode>();
                }
                return this._children;
            }
        }

        public long ChildTime
        {
            get
            {
                // Zero also means "not yet computed", so a sum of zero is recomputed on every
                // read, while a nonzero sum is kept even if children are added later.
                if (this._childTime == 0L && this.Children.Count > 0)
                {
                    this._childTime = this.Children.Sum(item => item.TotalTime);
                }
                return this._childTime;
            }

        }

        public TimingMethod EnterMethod { get; private set; }

        public TimingMethod ExitMethod { get; private set; }

        public long MethodTime
        {
            get
            {
                // Example: a total of 150 with children summing to 90 leaves 60 spent in the
                // method itself.
                return this.TotalTime - this.ChildTime;
            }
        }

        public int ModuleId
        {
            get
            {
                return this.EnterMethod.ModuleId;
            }
        }

        public int MethodId
        {
            get
            {
                return this.EnterMethod.MethodId;
            }
        }

        public int ProcessId
        {
            get
            {
                return this.EnterMethod.ProcessId;
            }
        }

        public long TotalTime
        {
            get
            {
                // A call with no exit record counts as 1 tick rather than zero.
                if (this.ExitMethod == null)
                {
                    return 1L;
                }
                // Example: entering at 100 and exiting at 250 gives 150.
                return this.ExitMethod.TimeStamp - this.EnterMethod.TimeStamp;
            }
        }

        public void AddMethod(TimingMethodNode method)
        {
            this.Children.Add(method);
        }

        public void Exit(TimingMethod method)
        {
            this.ExitMethod = method;
        }

        private List<TimingMethodNode> _children;

        private long _childTime;
    }
}
