namespace NetPerf.Common.Instrumentation
{
    /// <summary>
    /// A source file of a module; its signature is the file's uri.
    /// </summary>
    public interface ISourceFileRecord : IChildRecord
    {
        string Hash { get; }

        /// <summary>
        /// The algorithm's name as a string, not a HashAlgorithm object.
        /// </summary>
        string HashAlgorithm { get; }

        string SourceLanguage { get; }
    }
}
