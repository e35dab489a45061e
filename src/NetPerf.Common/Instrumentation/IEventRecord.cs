/*
 * An event given by the ids of its accessor methods, each optional.
 */
namespace NetPerf.Common.Instrumentation
{
    public interface IEventRecord : IMethodContainer
    {
        int? AddMethodId { get; }

        int? FireMethodId { get; }

        int? RemoveMethodId { get; }
    }
}
