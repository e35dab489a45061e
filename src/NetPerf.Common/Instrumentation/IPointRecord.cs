namespace NetPerf.Common.Instrumentation {
    /// <summary>
    /// A sequence point of a method, with its place in a source file when the symbols give one.
    /// </summary>
    public interface IPointRecord : IChildRecord {
        /// <summary>
        /// Null when no source file is known. The line and column values describe a place in this
        /// file.
        /// </summary>
        int? SourceFileId { get; }

        int? StartLine { get; }

        int? StartColumn { get; }

        int? EndLine { get; }

        int? EndColumn { get; }
    }
}
