/*
 * A method with its hash and source file ids. Its sequence points are created one at a time with
 * AddPoint, or attached as existing records with LinkPoints.
 */
namespace NetPerf.Common.Instrumentation {
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public interface IMethodRecord : IChildRecordWithGenericArguments {
        string Hash { get; }

        HashAlgorithm HashAlgorithm { get; }

        ReadOnlyCollection<int> SourceFileIds { get; }

        ReadOnlyCollection<IPointRecord> Points { get; }

        IPointRecord AddPoint(int? sourceFileId, int? startLine, int? startColumn, int? endLine, int? endColumn);

        void LinkPoints(IEnumerable<IPointRecord> points);
    }
}
