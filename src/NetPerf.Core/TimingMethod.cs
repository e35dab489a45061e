namespace NetPerf.Core
{
    /// <summary>
    /// A method entered or exited by a profiled thread.
    /// </summary>
    public sealed class TimingMethod
    {
        public bool Enter { get; set; }

        public int MethodId { get; set; }

        public int ModuleId { get; set; }

        public int ProcessId { get; set; }

        public int ThreadId { get; set; }

        public long TimeStamp { get; set; }

        public TimingGenericParameters ClassTypes { get; set; }

        public TimingGenericParameters MethodTypes { get; set; }
    }
}
