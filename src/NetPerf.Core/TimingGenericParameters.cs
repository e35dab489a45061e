namespace NetPerf.Core
{
    /// <summary>
    /// The closed types of a generic class or method, as a comma separated list.
    /// </summary>
    public sealed class TimingGenericParameters
    {
        public int GenericParameterId { get; set; }

        public string Types { get; set; }
    }
}
