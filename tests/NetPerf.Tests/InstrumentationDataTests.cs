/*
 * Checks that one set of registrations in an InstrumentFactory comes back intact through two
 * separate readers. One is the XML file written by Save and read by InstrumentationDataSerializer.
 * The other is the per-assembly metadata string read by the core InstrumentationData type. The ids
 * returned by the Register calls tie the two views together, so the assertions compare against
 * those ids rather than fixed numbers.
 */
using System.IO;
using System.Linq;
using NetPerf.Common;
using NetPerf.Common.Instrumentation;
using Xunit;
using CoreData = NetPerf.Core.Interfaces.InstrumentationData;

namespace NetPerf.Tests
{
    public class InstrumentationDataTests
    {
        [Fact]
        public void FactorySavesWhatSerializerAndCoreDeserializerReadBack()
        {
            var factory = new InstrumentFactory();
            // The assembly id is needed only for GetMetadataForAssembly further down; the
            // serialized assembly is found with Single instead.
            var assemblyId = factory.RegisterAssembly("Sample, Version=1.0.0.0", "ABCD", HashAlgorithm.SHA512);
            var moduleId = factory.RegisterModule(assemblyId, "Sample.exe");
            // Two hash bytes that are expected back as the hex text "01AB": 1 gives 01 and 171
            // gives AB.
            var fileId = factory.RegisterSourceFile(moduleId, "/src/Program.cs", new byte[] { 1, 171 }, "SHA1", "CSharp");
            var typeId = factory.RegisterType(moduleId, "Sample.Box`1", new[] { "SerializableAttribute" }, new[] { "T" });
            var plainId = factory.RegisterMethod(typeId, "System.Void Sample.Box`1::Run()", new byte[] { 0x2a }, null, new[] { fileId });
            // This method has no body bytes or source files, only the generic argument "U", which
            // is the one thing checked for it after reading.
            var genericId = factory.RegisterMethod(typeId, "T Sample.Box`1::Get<U>()", null, null, null, new[] { "U" });
            var pointId = factory.RegisterPoint(plainId, fileId, 10, 9, 10, 30);
            factory.RegisterProperty(typeId, "System.Int32 Sample.Box`1::Size()", genericId, null);
            factory.RegisterEvent(typeId, "System.EventHandler Sample.Box`1::Changed", plainId, genericId);
            var file = FilePath.Parse(Path.Combine(TestFiles.NewFolder(), "saved.xml"));

            Assert.True(factory.Save(file).WasSuccess);
            var read = InstrumentationDataSerializer.Read(file);

            Assert.True(read.WasSuccess, read.ErrorMessage);
            // The factory's instance hash must survive the trip through the file unchanged.
            Assert.Equal(factory.InstanceHash, read.Data.InstanceHash);
            var assembly = read.Data.Assemblies.Single();
            Assert.Equal("Sample, Version=1.0.0.0", assembly.Signature);
            Assert.Equal("ABCD", assembly.PreInstrumentedHash);
            var module = assembly.Modules.Single();
            Assert.Equal(moduleId, module.Id);
            var sourceFile = module.SourceFiles.Single();
            Assert.Equal(fileId, sourceFile.Id);
            Assert.Equal("01AB", sourceFile.Hash);
            Assert.Equal("CSharp", sourceFile.SourceLanguage);
            var type = module.Types.Single();
            Assert.Equal(new[] { "SerializableAttribute" }, type.CustomAttributes);
            Assert.Equal(new[] { "T" }, type.GenericArguments);
            var plain = type.Methods.Single(m => m.Id == plainId);
            // 128 hex characters are 64 bytes, the size of a SHA-512 digest, which is the
            // algorithm given when the assembly was registered.
            Assert.Equal(128, plain.Hash.Length);
            Assert.Equal(new[] { fileId }, plain.SourceFileIds);
            var point = plain.Points.Single();
            Assert.Equal(new int?[] { pointId, fileId, 10, 9, 10, 30 }, new[] { point.Id, point.SourceFileId, point.StartLine, point.StartColumn, point.EndLine, point.EndColumn });
            Assert.Equal(new[] { "U" }, type.Methods.Single(m => m.Id == genericId).GenericArguments);

            ErrorTuple error;
            // The error tuple is filled by this call and is only checked after the string has been
            // deserialized.
            var metadata = factory.GetMetadataForAssembly(assemblyId, out error);
            var core = CoreData.Deserialize(metadata);

            Assert.True(error.WasSuccess);
            var coreModule = core.assemblies.Single().modules.Single();
            Assert.Equal(moduleId, coreModule.id);
            var coreMethods = coreModule.types.Single().methods;
            // Both sides are sorted first, so the order in which the core model lists methods does
            // not matter.
            Assert.Equal(new[] { plainId, genericId }.OrderBy(id => id), coreMethods.Select(m => m.id).OrderBy(id => id));
            Assert.Equal("System.Void Sample.Box`1::Run()", coreMethods.Single(m => m.id == plainId).signature);
            Assert.Equal(pointId, coreMethods.Single(m => m.id == plainId).points.Single().id);
        }
    }
}
