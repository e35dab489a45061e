/*
 * A property given by its getter and setter method ids, either optional.
 */
namespace NetPerf.Common.Instrumentation {
    public interface IPropertyRecord : IMethodContainer {
        int? GetMethodId { get; }

        int? SetMethodId { get; }
    }
}
