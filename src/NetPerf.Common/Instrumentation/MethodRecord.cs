/*
 * Records one method of a type: a hash string with the algorithm object that goes with it, the ids
 * of its source files, and its point records keyed by point id. AddPoint creates new points whose
 * parent is this method's Id, while LinkPoints attaches point records that were built elsewhere
 * and already point back to it. Both routes fill the same dictionary, which Points copies out as a
 * snapshot.
 */
namespace NetPerf.Common.Instrumentation {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Diagnostics.Contracts;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    

    [DebuggerDisplay("{Signature}")]
    internal class MethodRecord : AChildRecordWithGenericArguments, IMethodRecord {
        private readonly string _hash;

        private readonly HashAlgorithm _hashAlgorithm;

        private readonly List<int> _sourceFileIds;

        /// <summary>
        /// Keyed by point Id, and both AddPoint and LinkPoints write here.
        /// </summary>
        private readonly Dictionary<int, IPointRecord> _points;

        public string Hash {
            get {
                Contract.Ensures(Contract.Result<string>() != null);

                return _hash;
            }
        }

        public HashAlgorithm HashAlgorithm {
            get {
                Contract.Ensures(Contract.Result<HashAlgorithm>() != null);

                return _hashAlgorithm;
            }
        }

        public ReadOnlyCollection<int> SourceFileIds {
            get {
                Contract.Ensures(Contract.Result<ReadOnlyCollection<int>>() != null);

                // AsReadOnly wraps the live list rather than copying it; the list itself is only
                // filled in the constructor.
                return _sourceFileIds.AsReadOnly();
            }
        }

        public ReadOnlyCollection<IPointRecord> Points {
            get {
                Contract.Ensures(Contract.Result<ReadOnlyCollection<IPointRecord>>() != null);

                // Copies the values into a new list on each call, so the result does not change
                // when later points are added. Its order is whatever the dictionary enumerates.
                return _points.Values.ToList().AsReadOnly();
            }
        }

        [ContractInvariantMethod]
        private void ObjectInvariant() {
            Contract.Invariant(_sourceFileIds != null);
            Contract.Invariant(_points != null);
        }

        public MethodRecord(int id, int typeId, string signature, string hash, HashAlgorithm hashAlgorithm, string[] customAttributes = null, int[] sourceFileIds = null, string[] genericArguments = null)
            : base(id, typeId, signature, customAttributes, genericArguments) {
            Contract.Requires(id > 0);
            Contract.Requires(typeId > 0);
            Contract.Requires(!String.IsNullOrEmpty(signature));
            Contract.Requires(hash != null);
            Contract.Requires(hashAlgorithm != null);
            this._hash = hash;
            this._hashAlgorithm = hashAlgorithm;
            // Copies the caller's array, so later changes to that array do not reach this record.
            // A null array gives an empty list, which keeps the invariant above.
            this._sourceFileIds = new List<int>(sourceFileIds ?? new int[] { });
            this._points = new Dictionary<int, IPointRecord>();
        }

        public IPointRecord AddPoint(int? sourceFileId, int? startLine, int? startColumn, int? endLine, int? endColumn) {
            Contract.Requires(sourceFileId == null || sourceFileId > 0);
            Contract.Requires(startLine == null || startLine >= 0);
            Contract.Requires(startColumn == null || startColumn >= 0);
            Contract.Requires(endLine == null || endLine >= 0);
            Contract.Requires(endColumn == null || endColumn >= 0);
            Contract.Ensures(Contract.Result<IPointRecord>() != null);

            // The id is drawn before AtomicAdd runs, so every call consumes one. The key is this
            // id, not the location, so the line and column values play no part in the key.
            var uniqueId = UniqueIdGenerator.NextId(typeof(IPointRecord));
            return _points.AtomicAdd(uniqueId, () => new PointRecord(uniqueId, this.Id, sourceFileId, startLine, startColumn, endLine, endColumn), element => element);
        }

        public void LinkPoints(IEnumerable<IPointRecord> points) {
            // Only records whose ParentId equals this method's Id pass the filter. Matches are
            // compared and keyed by their Id, the same key AddPoint uses.
            _points.AddUniqueChildRecords(points, record => record.ParentId == Id, (left, right) => left.Id == right.Id, record => record.Id);
        }
    }
}
