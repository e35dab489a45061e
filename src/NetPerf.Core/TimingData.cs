namespace NetPerf.Core
{
    /// <summary>
    /// The time spent in one method of one process, summed over all its calls.
    /// </summary>
    public sealed class TimingData
    {
        /// <summary>
        /// MethodId, ModuleId and ProcessId together form the key on which GetTimingForMethod
        /// merges calls.
        /// </summary>
        public int MethodId { get; set; }

        public int ModuleId { get; set; }

        public int ProcessId { get; set; }

        /// <summary>
        /// Time spent in the method itself, without its children.
        /// </summary>
        public long MethodTime { get; set; }

        /// <summary>
        /// Time spent in the methods called by this method.
        /// </summary>
        public long ChildTime { get; set; }
    }
}
