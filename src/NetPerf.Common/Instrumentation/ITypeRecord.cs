/*
 * A type holds its methods, events and properties. Events and properties refer to methods only by
 * id, so their accessor methods are added first and their Ids are passed to AddEvent or
 * AddProperty. The Link methods attach records that already exist instead of building new ones.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NetPerf.Common.Instrumentation
{
    public interface ITypeRecord : IChildRecordWithGenericArguments
    {
        ReadOnlyCollection<IEventRecord> Events { get; }

        ReadOnlyCollection<IMethodRecord> Methods { get; }

        ReadOnlyCollection<IPropertyRecord> Properties { get; }

        IEventRecord AddEvent(string signature, int? addMethodId, int? removeMethodId, int? fireMethodId = null, int[] otherMethodIds = null, string[] customAttributes = null);

        /// <summary>
        /// Here the hash arrives as a string with its algorithm, while
        /// IInstrumentFactory.RegisterMethod takes raw method bytes instead.
        /// </summary>
        IMethodRecord AddMethod(string signature, string hash, HashAlgorithm hashAlgorithm, string[] customAttributes = null, int[] sourceFileIds = null, string[] genericArguments = null);

        IPropertyRecord AddProperty(string signature, int? getMethodId, int? setMethodId, int[] otherMethodIds = null, string[] customAttributes = null);

        void LinkEvents(IEnumerable<IEventRecord> events);

        void LinkMethods(IEnumerable<IMethodRecord> methods);

        void LinkProperties(IEnumerable<IPropertyRecord> properties);
    }
}
