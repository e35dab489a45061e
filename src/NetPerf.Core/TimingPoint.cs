namespace NetPerf.Core
{
    /// <summary>
    /// An instrumentation point hit by a profiled thread.
    /// </summary>
    public sealed class TimingPoint
    {
        public int ModuleId { get; set; }

        /// <summary>
        /// The id sent as the last field of a point-hit message.
        /// </summary>
        public int PointId { get; set; }

        public int ProcessId { get; set; }

        public int ThreadId { get; set; }

        public long TimeStamp { get; set; }
    }
}
