namespace NetPerf.Core
{
    /// <summary>
    /// An assembly loaded by a profiled process.
    /// </summary>
    public sealed class TimingAssembly
    {
        public string AssemblyIdentity { get; set; }

        public int ProcessId { get; set; }

        /// <summary>
        /// Time of the new-assembly message, in the sender's ticks.
        /// </summary>
        public long TimeStamp { get; set; }
    }
}
