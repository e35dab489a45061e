/*
 * Holds the metadata of an event: the ids of its add, remove and optional fire accessor methods,
 * on top of the id, declaring type id, signature, custom attributes and other method ids that the
 * base container takes. Code Contracts require positive ids and a non-empty signature.
 */
using System.Diagnostics.Contracts;

namespace NetPerf.Common.Instrumentation
{
    internal class EventRecord : AMethodContainer, IEventRecord
    {
        private readonly int? _addMethodId;
        private readonly int? _fireMethodId;
        private readonly int? _removeMethodId;

        public int? AddMethodId
        {
            get { Contract.Ensures(Contract.Result<int?>() == null || Contract.Result<int?>() > 0); return _addMethodId; }
        }

        public int? FireMethodId
        {
            get { Contract.Ensures(Contract.Result<int?>() == null || Contract.Result<int?>() > 0); return _fireMethodId; }
        }

        public int? RemoveMethodId
        {
            get { Contract.Ensures(Contract.Result<int?>() == null || Contract.Result<int?>() > 0); return _removeMethodId; }
        }

        public EventRecord(int id, int typeId, string signature, int? addMethodId, int? removeMethodId, int? fireMethodId = null, int[] otherMethodIds = null, string[] customAttributes = null) : base(id, typeId, signature, customAttributes, otherMethodIds)
        {
            Contract.Requires(id > 0);
            Contract.Requires(typeId > 0);
            Contract.Requires(!string.IsNullOrEmpty(signature));
            // Add and remove ids come as a pair: both null, or both positive. A lifted comparison
            // with null is false, so passing only one fails the precondition.
            Contract.Requires(addMethodId == null && removeMethodId == null ||
                (addMethodId > 0 && removeMethodId > 0));
            _addMethodId = addMethodId;
            _removeMethodId = removeMethodId;
            _fireMethodId = fireMethodId;
        }
    }

}
