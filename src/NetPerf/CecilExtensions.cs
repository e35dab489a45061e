using System.IO;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Runtime.CompilerServices;
using Mono.Cecil;
using Mono.Cecil.Cil;
using ModuleDefinition = Mono.Cecil.ModuleDefinition;

namespace NetPerf
{
    /// <summary>
    /// Members that the instrumenter and the validator use and that Mono.Cecil 0.11 does not have.
    /// </summary>
    static class CecilExtensions
    {
        /// <summary>
        /// Holds one PE image per module, built on first use and released along with the module.
        /// </summary>
        private static readonly ConditionalWeakTable<ModuleDefinition, PEReader> Images = new ConditionalWeakTable<ModuleDefinition, PEReader>();

        extension(MethodBody body)
        {
            /// <summary>
            /// Gets the method's original IL, as it stands in the assembly file that was read.
            /// </summary>
            public byte[] RawBytes
            {
                // Each call reads from the cached image, so it returns the IL as the file held it
                // when this module was first asked, not edits made through Cecil.
                get
                {
                    // The whole file is copied into memory so no handle stays open and the
                    // assembly file can later be overwritten.
                    PEReader image = Images.GetValue(body.Method.Module, module => new PEReader(new MemoryStream(File.ReadAllBytes(module.FileName))));
                    return image.GetMethodBody(body.Method.RVA).GetILBytes();
                }
            }
        }

        extension(ExceptionHandler handler)
        {
            /// <summary>
            /// Gets the first instruction after the filter: the handler's start for a filter handler, null otherwise.
            /// </summary>
            public Instruction FilterEnd
            {
                // A filter block runs up to the handler's first instruction, so that instruction
                // is where the filter ends.
                get { return handler.HandlerType == ExceptionHandlerType.Filter ? handler.HandlerStart : null; }
            }
        }
    }
}
