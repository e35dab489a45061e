/*
 * Keeps a type's methods, properties and events in three dictionaries keyed by signature, so each
 * signature is stored at most once per kind. The Add methods build a new child record whose id
 * comes from UniqueIdGenerator and whose parent id is this type's Id. The Link methods instead
 * take records built elsewhere and filter them by parent id and signature. The three read-only
 * properties copy the dictionary values out on each call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Linq;

namespace NetPerf.Common.Instrumentation
{
    [DebuggerDisplay("{Signature}")]
    internal class TypeRecord : AChildRecordWithGenericArguments, ITypeRecord
    {
        #region Fields

        /// <summary>
        /// Keyed by the record's Signature. Both the Add and Link methods depend on that key to
        /// stop the same member from being stored twice.
        /// </summary>
        private readonly Dictionary<string, IMethodRecord> _methods;
        private readonly Dictionary<string, IPropertyRecord> _properties;
        private readonly Dictionary<string, IEventRecord> _events;

        #endregion

        #region Properties

        #region ITypeRecord Members

        public ReadOnlyCollection<IEventRecord> Events
        {
            get
            {
                Contract.Ensures(Contract.Result<ReadOnlyCollection<IEventRecord>>() != null);
                // ToList copies the values, so each call returns a new snapshot. Events added
                // later do not show up in a collection that was already returned. Dictionary value
                // order is not something the code sets, so callers should not rely on the order.
                return _events.Values.ToList().AsReadOnly();
            }
        }

        public ReadOnlyCollection<IMethodRecord> Methods
        {
            get
            {
                Contract.Ensures(Contract.Result<ReadOnlyCollection<IMethodRecord>>() != null);
                return _methods.Values.ToList().AsReadOnly();
            }
        }

        public ReadOnlyCollection<IPropertyRecord> Properties
        {
            get
            {
                Contract.Ensures(Contract.Result<ReadOnlyCollection<IPropertyRecord>>() != null);
                return _properties.Values.ToList().AsReadOnly();
            }
        }

        #endregion

        #endregion

        #region Methods

        #region ITypeRecord Members

        public IEventRecord AddEvent(string signature, int? addMethodId, int? removeMethodId, int? fireMethodId = null, int[] otherMethodIds = null, string[] customAttributes = null)
        {
            Contract.Requires(!string.IsNullOrEmpty(signature));
            // An event needs both an add and a remove accessor id, or neither. For example,
            // addMethodId 3 with removeMethodId null breaks this rule, while 3 and 4 pass.
            Contract.Requires((addMethodId == null && removeMethodId == null) || (addMethodId > 0 && removeMethodId > 0));
            Contract.Ensures(Contract.Result<IEventRecord>() != null);

            return _events.AtomicAdd(
                signature, 
                () => new EventRecord(UniqueIdGenerator.NextId(typeof(EventRecord)), Id, signature, addMethodId, removeMethodId, fireMethodId, otherMethodIds, customAttributes),
                record => record);
        }

        public IMethodRecord AddMethod(string signature, string hash, HashAlgorithm hashAlgorithm, string[] customAttributes = null, int[] sourceFileIds = null, string[] genericArguments = null)
        {
            Contract.Requires(!String.IsNullOrEmpty(signature));
            Contract.Requires(hash != null);
            Contract.Requires(hashAlgorithm != null);
            Contract.Ensures(Contract.Result<IMethodRecord>() != null);

            return _methods.AtomicAdd(
                signature, 
                () => new MethodRecord(UniqueIdGenerator.NextId(typeof(MethodRecord)), Id, signature, hash, hashAlgorithm, customAttributes, sourceFileIds, genericArguments),
                record => record);
        }

        public IPropertyRecord AddProperty(string signature, int? getMethodId, int? setMethodId, int[] otherMethodIds = null, string[] customAttributes = null)
        {
            Contract.Requires(!String.IsNullOrEmpty(signature));
            // A property needs at least one positive accessor id. For example, get 5 with set null
            // passes, but both null fails.
            Contract.Requires((getMethodId.HasValue && getMethodId > 0) || (setMethodId.HasValue && setMethodId > 0));
            Contract.Ensures(Contract.Result<IPropertyRecord>() != null);

            return _properties.AtomicAdd(
                signature, 
                () => new PropertyRecord(UniqueIdGenerator.NextId(typeof(PropertyRecord)), Id, signature, getMethodId, setMethodId, otherMethodIds, customAttributes),
                record => record);
        }
        public void LinkEvents(IEnumerable<IEventRecord> events)
        {
            // Only events whose ParentId equals this type's Id are considered. Signature equality
            // decides whether two events count as duplicates, and Signature is also used as the
            // dictionary key. The same pattern is used for methods and properties below.
            _events.AddUniqueChildRecords(events, evnt => evnt.ParentId == Id, (left, right) => left.Signature == right.Signature, evnt => evnt.Signature);
        }

        public void LinkMethods(IEnumerable<IMethodRecord> methods)
        {
            _methods.AddUniqueChildRecords(methods, method => method.ParentId == Id, (left, right) => left.Signature == right.Signature, method => method.Signature);
        }

        public void LinkProperties(IEnumerable<IPropertyRecord> properties)
        {
            _properties.AddUniqueChildRecords(properties, property => property.ParentId == Id, (left, right) => left.Signature == right.Signature, property => property.Signature);
        }

        #endregion

        #endregion

        #region Constructors

        public TypeRecord(int id, int moduleId, string signature, string[] customAttributes = null, string[] genericArguments = null)
            : base(id, moduleId, signature, customAttributes, genericArguments)
        {
            Contract.Requires(id > 0);
            Contract.Requires(moduleId > 0);
            Contract.Requires(!String.IsNullOrEmpty(signature));
            Contract.Ensures(_methods != null);
            Contract.Ensures(_properties != null);
            Contract.Ensures(_events != null);

            // Each dictionary starts empty, and the Add and Link methods are the only places that
            // fill them.
            _methods = new Dictionary<string, IMethodRecord>();
            _properties = new Dictionary<string, IPropertyRecord>();
            _events = new Dictionary<string, IEventRecord>();
        }

        #endregion
    }
}
