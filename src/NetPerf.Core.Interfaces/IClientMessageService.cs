/*
 * The calls instrumented code makes: registering metadata, method entry and exit keyed by module
 * and method id, point hits, and Stop. The generic variants also carry the class and method type
 * arguments as strings.
 */
namespace NetPerf.Core.Interfaces
{
    /// <summary>
    /// What instrumented code reports through <c>NetPerf.Client.Messaging</c>.
    /// </summary>
    public interface IClientMessageService
    {
        void RegisterMetadata(string assemblyName, string ilMetadata);

        void EnterMethod(int moduleId, int methodId);

        void EnterGenericMethod(int moduleId, int methodId, string[] classTypes, string[] methodTypes);

        void ExitMethod(int moduleId, int methodId);

        void ExitGenericMethod(int moduleId, int methodId, string[] classTypes, string[] methodTypes);

        void InstrumentationPointHit(int moduleId, int pointId);

        void Stop();
    }
}
