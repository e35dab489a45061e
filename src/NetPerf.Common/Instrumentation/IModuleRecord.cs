/*
 * A module's source files and types can each be built from their parts with an Add method, or
 * attached as existing records with the matching Link method.
 */
namespace NetPerf.Common.Instrumentation {
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public interface IModuleRecord : IChildRecord {
        ReadOnlyCollection<ISourceFileRecord> SourceFiles { get; }

        ReadOnlyCollection<ITypeRecord> Types { get; }

        ISourceFileRecord AddSourceFile(string uri, string hash, string hashAlgorithm, string sourceLanguage);

        ITypeRecord AddType(string signature, string[] customAttributes = null, string[] genericArguments = null);

        void LinkSourceFiles(IEnumerable<ISourceFileRecord> sourceFiles);

        void LinkTypes(IEnumerable<ITypeRecord> types);
    }
}
