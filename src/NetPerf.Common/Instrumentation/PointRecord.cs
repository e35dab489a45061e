/*
 * An immutable record of one source location inside a method: an optional file id plus optional
 * start and end line and column. The values are set once in the constructor and read back
 * unchanged through the getters.
 */
namespace NetPerf.Common.Instrumentation {
    using System.Diagnostics.Contracts;
    using System.Diagnostics;
    

    [DebuggerDisplay("{Signature}")]
    internal class PointRecord : AChildRecord, IPointRecord {
        private readonly int? _sourceFileId;

        private readonly int? _startLine;

        private readonly int? _startColumn;

        private readonly int? _endLine;

        private readonly int? _endColumn;

        public PointRecord(int id, int methodId, int? sourceFileId, int? startLine, int? startColumn, int? endLine, int? endColumn)
            : base(id, methodId, "point " + id) {
            Contract.Requires(id > 0);
            Contract.Requires(methodId > 0);
            // The constructor checks only the two ids. The range rules on the location values are
            // required by MethodRecord.AddPoint and restated as postconditions on the getters
            // below.
            this._sourceFileId = sourceFileId;
            this._startLine = startLine;
            this._startColumn = startColumn;
            this._endLine = endLine;
            this._endColumn = endColumn;
        }

        public int? EndColumn {
            get {
                Contract.Ensures(Contract.Result<int?>() == null || Contract.Result<int?>() >= 0);

                return _endColumn;
            }
        }

        public int? EndLine {
            get {
                Contract.Ensures(Contract.Result<int?>() == null || Contract.Result<int?>() >= 0);

                return _endLine;
            }
        }

        public int? SourceFileId {
            get {
                // A file id, when present, must be positive, while lines and columns may be zero.
                Contract.Ensures(Contract.Result<int?>() == null || Contract.Result<int?>() > 0);

                return _sourceFileId;
            }
        }

        public int? StartColumn {
            get {
                Contract.Ensures(Contract.Result<int?>() == null || Contract.Result<int?>() >= 0);

                return _startColumn;
            }
        }

        public int? StartLine {
            get {
                Contract.Ensures(Contract.Result<int?>() == null || Contract.Result<int?>() >= 0);

                return _startLine;
            }
        }
    }
}
