/*
 * Describes a property of a type by the ids of its get and set methods, and passes any other
 * accessor method ids to the AMethodContainer base.
 */
namespace NetPerf.Common.Instrumentation {
    using System.Diagnostics.Contracts;
    using System.Diagnostics;
    

    [DebuggerDisplay("{Signature}")]
    internal class PropertyRecord : AMethodContainer, IPropertyRecord {
        private readonly int? _getId;

        private readonly int? _setId;

        /// <summary>
        /// Either accessor id may be null here. The getters' postconditions expect at least one of
        /// getMethodId and setMethodId to be non-null, so with both null a checked contract fails
        /// when either getter is read.
        /// </summary>
        public PropertyRecord(int id, int typeId, string signature, int? getMethodId, int? setMethodId, int[] otherMethodIds = null, string[] customAttributes = null)
            : base(id, typeId, signature, customAttributes, otherMethodIds) {
            Contract.Requires(id > 0);
            Contract.Requires(typeId > 0);
            Contract.Requires(!string.IsNullOrEmpty(signature));
            this._getId = getMethodId;
            this._setId = setMethodId;
        }

        public int? GetMethodId {
            get {
                Contract.Ensures(Contract.Result<int?>() != null || ((IPropertyRecord)this).SetMethodId != null);

                return _getId;
            }
        }

        public int? SetMethodId {
            get {
                Contract.Ensures(Contract.Result<int?>() != null || ((IPropertyRecord)this).GetMethodId != null);

                return _setId;
            }
        }
    }
}
