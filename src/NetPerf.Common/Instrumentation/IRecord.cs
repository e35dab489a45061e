using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NetPerf.Common.Instrumentation
{
    /// <summary>
    /// A record of instrumentation data, identified by its id and signature.
    /// </summary>
    public interface IRecord
    {
        int Id { get; }

        String Signature { get; }
    }

    /// <summary>
    /// A record that belongs to a parent record.
    /// </summary>
    public interface IChildRecord : IRecord
    {
        /// <summary>
        /// Id of the record this one belongs to, such as the assembly that holds a module.
        /// </summary>
        int ParentId { get; }
    }

    public interface IChildRecordWithCustomAttributes : IChildRecord
    {
        ReadOnlyCollection<string> CustomAttributes { get; }

        /// <summary>
        /// Adds to the attributes already held rather than replacing them.
        /// </summary>
        void AddCustomAttributes(IEnumerable<string> attributes);
    }

    public interface IChildRecordWithGenericArguments : IChildRecordWithCustomAttributes
    {
        ReadOnlyCollection<string> GenericArguments { get; }

        void AddGenericArguments(IEnumerable<string> arguments);
    }

    /// <summary>
    /// A record made of methods, such as a property or an event.
    /// </summary>
    public interface IMethodContainer : IChildRecordWithCustomAttributes
    {
        /// <summary>
        /// Ids of the record's methods other than its named accessors.
        /// </summary>
        ReadOnlyCollection<int> OtherMethodIds { get; }
    }
}
