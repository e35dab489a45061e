namespace NetPerf.Core
{
    /// <summary>
    /// A thread of a profiled process, announced when it sends its first message.
    /// </summary>
    public sealed class TimingThread
    {
        public int ProcessId { get; set; }

        /// <summary>
        /// Only meaningful together with ProcessId.
        /// </summary>
        public int ThreadId { get; set; }

        public string ThreadName { get; set; }

        public long TimeStamp { get; set; }
    }
}
