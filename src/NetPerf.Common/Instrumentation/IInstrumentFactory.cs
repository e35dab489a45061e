/*
 * Registration runs top-down through ids. RegisterAssembly returns the id that RegisterModule
 * takes. The module id feeds RegisterType and RegisterSourceFile. Type ids feed RegisterMethod,
 * RegisterEvent and RegisterProperty. Method ids feed RegisterPoint and LookupSourceFile. A parent
 * must therefore be registered before its children. Events and properties take the ids of their
 * accessor methods, so those methods have to be registered first.
 */
namespace NetPerf.Common.Instrumentation
{
    /// <summary>
    /// Registers what the instrumenter finds in an assembly and hands out the ids that the instrumented code reports.
    /// </summary>
    public interface IInstrumentFactory
    {
        IMessagingController MessageController { get; }

        int LookupSourceFile(int methodId, string uri);

        int RegisterAssembly(string assemblyIdentity, string preInstrumentedHash, HashAlgorithm preInstrumentedHashAlgorithm);

        int RegisterModule(int assemblyId, string moduleName);

        int RegisterType(int moduleId, string signature, string[] customAttributes = null, string[] genericArguments = null);

        int RegisterEvent(int typeId, string signature, int? addMethodId, int? removeMethodId, int? fireMethodId = null, int[] otherMethodIds = null, string[] customAttributes = null);

        int RegisterMethod(int typeId, string signature, byte[] rawMethodBytes = null, string[] customAttributes = null, int[] sourceFileIds = null, string[] genericArguments = null);

        int RegisterPoint(int methodId, int? sourceFileId = null, int? startLine = null, int? startColumn = null, int? endLine = null, int? endColumn = null);

        int RegisterProperty(int typeId, string signature, int? getMethodId, int? setMethodId, int[] otherMethodIds = null, string[] customAttributes = null);

        int RegisterSourceFile(int moduleId, string uri, byte[] hash, string hashAlgorithm, string sourceLanguage);

        /// <summary>
        /// Returns the assembly's metadata as a string and passes any failure back through the out
        /// error.
        /// </summary>
        string GetMetadataForAssembly(int assemblyId, out ErrorTuple error);
    }
}
