namespace NetPerf.Core
{
    /// <summary>
    /// A profiled process, announced when it sends its first message.
    /// </summary>
    public sealed class TimingProcess
    {
        public string MachineName { get; set; }

        public int ProcessId { get; set; }

        public string ProcessName { get; set; }

        /// <summary>
        /// The tick rate of this process's time stamps. All times here are kept as raw ticks.
        /// </summary>
        public long TicksPerSecond { get; set; }

        public long TimeStamp { get; set; }
    }
}
