/*
 * Defines an abstract hierarchy of instrumentation records, each level adding data to the one
 * below. ARecord holds a positive id and a non-empty signature; AChildRecord adds a positive
 * parent id; AChildRecordWithCustomAttributes and AChildRecordWithGenericArguments add string
 * lists that can grow after construction; AMethodContainer adds a list of other method ids fixed
 * at construction. Constructors pass their shared arguments down the chain and restate the same
 * preconditions at each level. Every list is kept private and exposed only as a read-only view,
 * and a null array given to a constructor becomes an empty list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using NetPerf.Common;
using static System.Diagnostics.Contracts.Contract;

namespace NetPerf.Common.Instrumentation
{
    internal abstract class ARecord : IRecord
    {
        // Input and data
        private readonly int _id;

        /// <summary>
        /// Protected, so subclasses can read the signature directly instead of going through the
        /// Signature getter and its postcondition.
        /// </summary>
        protected readonly String _signature;

        public int Id
        {
            get
            {
                // Holds because the constructor only accepts ids greater than zero, so a stored id
                // can never be 0.
                Ensures(Contract.Result<int>() != 0);
                return _id;
            }
        }

        public String Signature
        {
            get
            {
                Ensures(!String.IsNullOrEmpty(Contract.Result<string>()));
                return _signature;
            }
        }

        public ARecord(int id, String signature)
        {
            Requires(id > 0);
            Requires(!String.IsNullOrEmpty(signature));

            _id = id;
            _signature = signature;
        }
    }

    internal abstract class AChildRecord : ARecord, IChildRecord
    {
        //-----------------------
        // Data

        private readonly int _parentId;

        //-----------------------
        // IChildRecord implementation

        public int ParentId { get { Ensures(Contract.Result<int>() > 0); return _parentId; } }

        //-----------------------
        // ctor

        public AChildRecord(int id, int parentId, String signature)
            : base(id, signature)
        {
            // The id and signature checks repeat those in ARecord's constructor; only the parent
            // id check is new at this level.
            Requires(id > 0);
            Requires(parentId > 0);
            Requires(!String.IsNullOrEmpty(signature));

            _parentId = parentId;
        }
    }

    internal abstract class AChildRecordWithCustomAttributes : AChildRecord, IChildRecordWithCustomAttributes
    {
        //-----------------------
        // Data

        private readonly List<string> _customAttributes;

        //-----------------------
        // IChildRecordWithCustomAttributes implementation

        public System.Collections.ObjectModel.ReadOnlyCollection<string> CustomAttributes
        {
            get
            {
                Ensures(Contract.Result<System.Collections.ObjectModel.ReadOnlyCollection<string>>() != null);
                // AsReadOnly wraps the live list rather than copying it, so a collection obtained
                // earlier also shows attributes added later through AddCustomAttributes.
                return _customAttributes.AsReadOnly();
            }
        }

        public void AddCustomAttributes(IEnumerable<string> attributes)
        {
            // Appends in the given order without removing duplicates; nothing is added when
            // IsNotEmpty reports false.
            if (attributes.IsNotEmpty())
                _customAttributes.AddRange(attributes);
        }

        //-----------------------
        // ctor

        public AChildRecordWithCustomAttributes(int id, int parentId, String signature, string[] customAttributes)
            : base(id, parentId, signature)
        {
            Requires(id > 0);
            Requires(parentId > 0);
            Requires(!String.IsNullOrEmpty(signature));
            Ensures(_customAttributes != null);

            // Copies the array, so later changes to the caller's array do not reach the record;
            // null yields an empty list, which meets the postcondition above.
            _customAttributes = new List<string>(customAttributes ?? new string[] { });
        }
    }

    internal abstract class AChildRecordWithGenericArguments : AChildRecordWithCustomAttributes, IChildRecordWithGenericArguments
    {
        //-----------------------
        // Data

        private readonly List<string> _genericArguments;

        //-----------------------
        // IChildRecordWithGenericArguments implementation

        public System.Collections.ObjectModel.ReadOnlyCollection<string> GenericArguments
        {
            get
            {
                Ensures(Contract.Result<System.Collections.ObjectModel.ReadOnlyCollection<string>>() != null);
                return _genericArguments.AsReadOnly();
            }
        }

        public void AddGenericArguments(IEnumerable<string> arguments)
        {
            if (arguments.IsNotEmpty())
                _genericArguments.AddRange(arguments);
        }

        //-----------------------
        // ctor

        public AChildRecordWithGenericArguments(int id, int parentId, String signature, string[] customAttributes, string[] genericArguments)
            : base(id, parentId, signature, customAttributes)
        {
            Requires(id > 0);
            Requires(parentId > 0);
            Requires(!String.IsNullOrEmpty(signature));
            Ensures(_genericArguments != null);

            // Same copy-or-empty rule as for custom attributes; generic arguments can grow later
            // through AddGenericArguments.
            _genericArguments = new List<string>(genericArguments ?? new string[] { });
        }
    }

    internal abstract class AMethodContainer : AChildRecordWithCustomAttributes, IMethodContainer
    {
        //-----------------------
        // Data

        private readonly List<int> _otherMethodIds;

        //-----------------------
       // IMethodContainer implementation

        public System.Collections.ObjectModel.ReadOnlyCollection<int> OtherMethodIds
        {
            get
            {
                Ensures(Contract.Result<System.Collections.ObjectModel.ReadOnlyCollection<int>>() != null);
                return _otherMethodIds.AsReadOnly();
            }
        }

        //-----------------------
        // ctor

        public AMethodContainer(int id, int parentId, String signature, string[] customAttributes, int[] otherMethodIds)
            : base(id, parentId, signature, customAttributes)
        {
            Requires(id > 0);
            Requires(parentId > 0);
            Requires(!string.IsNullOrEmpty(signature));

            // Unlike the other lists, this one has no add method, so the ids given here are all it
            // will ever hold.
            _otherMethodIds = new List<int>(otherMethodIds ?? new int[] {});
        }
    }
}
