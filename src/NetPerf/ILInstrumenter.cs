/*
 * Rewrites a compiled .NET assembly in place with Mono.Cecil so that, at run time, it reports
 * method entries, method exits and reached sequence points to the static Messaging class.
 * InstrumentAssembly is the entry point: it skips assemblies that already carry the
 * NetPerf.NetPerfMetadata type, hashes the file and registers the assembly. It then walks modules,
 * types, methods, properties, events and nested types, registering each with the
 * IInstrumentFactory and getting integer IDs back. Each module gets a MessagingImports object,
 * which imports the needed references and adds the metadata type whose ModuleIdentifier field
 * every inserted callback loads. Callback IL is inserted before chosen instructions, with branch
 * targets and exception handler bounds moved onto it, and the factory's metadata is finally stored
 * as a constant before the assembly is written back over the original file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.IO;
using System.Text;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;
using Mono.Cecil.Pdb;
using Mono.Collections.Generic;
using NetPerf.Client;
using NetPerf.Common;
using NetPerf.Common.Instrumentation;
using NetPerf.Core.Interfaces;

namespace NetPerf
{
    static class ILInstrumenter
    {
        /// <summary>
        /// Gates sequence point callbacks in ShouldInstrumentSequencePoint. As a bool auto-property
        /// it starts false, so tracepoints are inserted only after a caller sets it, even when the
        /// message controller wants them.
        /// </summary>
        public static bool InstrumentSequencePoints { get; set; }

        #region Constants

        /// <summary>
        /// Namespace and name of the marker type added to each instrumented module. Its full name,
        /// NetPerf.NetPerfMetadata, is what IsAssemblyInstrumented searches for and what
        /// ShouldInstrumentType excludes.
        /// </summary>
        private const string MetaDataModule = "NetPerf";
        private const string MetaDataType = "NetPerfMetadata";
        private const string MetaDataFullName = MetaDataModule + "." + MetaDataType;

        #endregion

        #region Whole Instrumentation

        /// <summary>
        /// Reports whether any module of the assembly holds the marker type among its top-level
        /// types. Any exception while reading, for example symbols that don't match the binary, is
        /// logged and answered with true, so InstrumentAssembly then leaves that file untouched.
        /// </summary>
        public static bool IsAssemblyInstrumented(FilePath assembly, FilePath assemblySymbols)
        {
            Contract.Requires(assembly != null);
            Contract.Requires(assemblySymbols == null || assemblySymbols.IsAbsolute);

            try
            {
                var readerParameters = GetAssemblyReaderParams(assemblySymbols);

                AssemblyDefinition assemDef;
                if ((assemDef = AssemblyDefinition.ReadAssembly(assembly.FullPath, readerParameters)) != null)
                {
                    // Collects each top-level type whose full name matches the marker; nested
                    // types are not searched.
                    var meta =
                        from parent in assemDef.Modules
                        from type in parent.Types
                        where type.FullName == MetaDataFullName
                        select new { module = parent, t = type };

                    var result = meta.Where(a => a.t.FullName == MetaDataFullName).Select(a => a.t).FirstOrDefault();

                    if (result != null)
                        return true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Is your PDB out of sync with your DLL? Error AssemblyIsInstrumented:{0}. Reason:{1}", assembly.FullPath, ex.Message));
                // Returning true makes callers treat an unreadable assembly as already done rather
                // than try to rewrite it.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Instruments one assembly file in place. It requires absolute paths for the assembly and,
        /// when given, for the symbols and key file, plus a factory with a message controller. The
        /// order of steps matters: the hash is taken before the file is overwritten, modules are
        /// registered and rewritten before CreateTypeForMetadata asks the factory for metadata, and
        /// Write comes last. Exceptions are logged and not rethrown.
        /// </summary>
        public static void InstrumentAssembly(FilePath assembly, FilePath assemblySymbols, FilePath keyFile, IInstrumentFactory factory)
        {
            Contract.Requires(assembly != null);
            Contract.Requires(factory != null);
            Contract.Requires(factory.MessageController != null);
            Contract.Requires(assembly.IsAbsolute);
            Contract.Requires(assemblySymbols == null || assemblySymbols.IsAbsolute);
            Contract.Requires(keyFile == null || keyFile.IsAbsolute);

            // Already instrumented files, and files that can't be read, return here unchanged, so
            // running the tool twice does not add a second set of callbacks.
            if(IsAssemblyInstrumented(assembly, assemblySymbols))
                return;

            try
            {
                var readerParameters = GetAssemblyReaderParams(assemblySymbols);

                AssemblyDefinition assemDef;
                if ((assemDef = AssemblyDefinition.ReadAssembly(assembly.FullPath, readerParameters)) != null)
                {
                    string hash = string.Empty;
                    var algo = HashAlgorithm.SHA512;
                    // The hash covers the bytes on disk before instrumentation, so it identifies
                    // the original build.
                    using (var stream = File.OpenRead(assembly.FullPath))
                    {
                        hash = algo.ComputeHash(stream);
                    }

                    // The returned ID ties every module, type and method registered below to this
                    // assembly.
                    int assemblyId = factory.RegisterAssembly(assemDef.Name.FullName, hash, algo);
                    foreach (var module in assemDef.Modules)
                        InstrumentModule(module, assemblyId, factory);

                    // Runs after all modules so that the metadata requested from the factory
                    // covers every registration made above.
                    CreateTypeForMetadata(factory, assemDef, assemblyId);

                    var writerParameters = GetAssemblyWriterParams(assemblySymbols, keyFile);
                    // Writes over the source path. The reader was opened with InMemory, so the
                    // reader does not hold the file open while it is replaced.
                    assemDef.Write(assembly.FullPath, writerParameters);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Is your PDB out of sync with your DLL? Error InstrumentAssembly:{0}. Reason:{1}", assembly.FullPath, ex.Message));
            }
        }

        /// <summary>
        /// Adds a public const string field InstrumentationData to the marker type of the main
        /// module and sets it to the factory's metadata for the assembly. It expects the marker
        /// type to exist; InstrumentModule creates one through MessagingImports for every module,
        /// the main module included. As a literal field, the text is stored in the assembly's
        /// metadata and can be read without running any of its code.
        /// </summary>
        private static void CreateTypeForMetadata(IInstrumentFactory factory, AssemblyDefinition assemDef, int assemblyId)
        {
            var mainModule = assemDef.MainModule;

            var type = mainModule.Types.FirstOrDefault(item => item.Namespace == MetaDataModule && item.Name == MetaDataType);
            
            TypeReference strRef = mainModule.Import(typeof(string));

            FieldDefinition field = new FieldDefinition("InstrumentationData", FieldAttributes.Public | FieldAttributes.Static | FieldAttributes.Literal | FieldAttributes.HasDefault, strRef);

            type.Fields.Add(field);

            ErrorTuple err;
            var data = factory.GetMetadataForAssembly(assemblyId, out err);

            field.Constant = data;
        }

        /// <summary>
        /// Builds the reader options: deferred loading, a default resolver, and InMemory so the
        /// whole image is read into memory. When a symbol path is given, the PDB bytes are read
        /// into a MemoryStream up front, so neither file stays open while the assembly is later
        /// written back to the same place. With no path, no symbols are read.
        /// </summary>
        private static ReaderParameters GetAssemblyReaderParams(FilePath assemblySymbols)
        {
            var hasSymbols = (assemblySymbols != null);

            var readerParameters = new ReaderParameters(ReadingMode.Deferred)
            {
                AssemblyResolver = new DefaultAssemblyResolver(),
                InMemory = true,
                ReadSymbols = hasSymbols,
                SymbolStream = (assemblySymbols != null) ? new MemoryStream(File.ReadAllBytes(assemblySymbols.FullPath)) : null,
                SymbolReaderProvider = hasSymbols ? new PdbReaderProvider() : null,
            };

            return readerParameters;
        }

        /// <summary>
        /// Builds writer options that write a PDB only when symbols were read. When a key file is
        /// given, the output is re-signed with its key pair, because changing a strong-named
        /// assembly voids its signature.
        /// </summary>
        private static WriterParameters GetAssemblyWriterParams(FilePath assemblySymbols, FilePath keyFile)
        {
            var hasSymbols = (assemblySymbols != null);
            var writerParameters = new WriterParameters
            {
                WriteSymbols = hasSymbols,
                SymbolWriterProvider = hasSymbols ? new PdbWriterProvider() : null,
            };

            if (keyFile != null)
            {
                using (var keyFileStream = File.Open(keyFile.FullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    writerParameters.StrongNameKeyPair = new System.Reflection.StrongNameKeyPair(keyFileStream);
                }
            }

            return writerParameters;
        }

        #endregion

        #region Per-module instrumentation

        /// <summary>
        /// Per-module bundle of imported references to the Messaging methods and framework members
        /// that the inserted IL calls. Constructing it also adds the public abstract marker type to
        /// the module, with a static int ModuleIdentifier field and a static constructor that
        /// stores moduleId into it. It must therefore be built once per module, before module.Types
        /// is enumerated for instrumentation.
        /// </summary>
        private class MessagingImports
        {
            public TypeReference MessagingRef { get; private set; }
            public MethodReference EnterGenericMethodRef { get; private set; }
            public MethodReference ExitGenericMethodRef { get; private set; }
            public MethodReference GetTypeFromHandleRef { get; private set; }
            public TypeReference IntTypeRef { get; private set; }
            public FieldReference ModuleMethodIdFieldRef { get; private set; }
            public MethodReference Type_get_FullNameRef { get; private set; }
            public TypeReference StringArrayTypeRef { get; private set; }
            public TypeReference StringTypeRef { get; private set; }
            public MethodReference CompilerGeneratedAttributeRef { get; private set; }
            public MethodReference EnterMethodRef { get; private set; }
            public MethodReference ExitMethodRef { get; private set; }
            public MethodReference PointHit { get; private set; }

            public MessagingImports(ModuleDefinition module, int moduleId)
            {
                Contract.Requires(module != null, "moduleToAddReferencesTo");
                Contract.Ensures(MessagingRef != null);
                Contract.Ensures(EnterGenericMethodRef != null);
                Contract.Ensures(ExitGenericMethodRef != null);
                Contract.Ensures(GetTypeFromHandleRef != null);
                Contract.Ensures(IntTypeRef != null);
                Contract.Ensures(ModuleMethodIdFieldRef != null);
                Contract.Ensures(Type_get_FullNameRef != null);
                Contract.Ensures(StringArrayTypeRef != null);
                Contract.Ensures(StringTypeRef != null);
                Contract.Ensures(CompilerGeneratedAttributeRef != null);
                Contract.Ensures(EnterMethodRef != null);
                Contract.Ensures(ExitMethodRef != null);
                Contract.Ensures(PointHit != null);

                System.Reflection.BindingFlags allBindings = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
                
                IntTypeRef = module.Import(typeof(int));
                MessagingRef = module.Import(typeof(Messaging));
                // These Messaging methods are looked up by name alone, and reflection throws if a
                // name is ambiguous, so Messaging must keep a single overload each of
                // EnterGenericMethod, ExitGenericMethod, EnterMethod, ExitMethod and
                // InstrumentationPointHit.
                EnterGenericMethodRef = module.Import(typeof(Messaging).GetMethod("EnterGenericMethod"));
                ExitGenericMethodRef = module.Import(typeof(Messaging).GetMethod("ExitGenericMethod"));
                GetTypeFromHandleRef = module.Import(typeof(Type).GetMethod("GetTypeFromHandle", allBindings));
                Type_get_FullNameRef = module.Import(typeof(Type).GetProperty("FullName").GetGetMethod());
                StringArrayTypeRef = module.Import(typeof(string[]));
                StringTypeRef = module.Import(typeof(string));
                CompilerGeneratedAttributeRef = module.Import(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute).GetConstructor(Type.EmptyTypes));
                EnterMethodRef = module.Import(typeof(Messaging).GetMethod("EnterMethod"));
                ExitMethodRef = module.Import(typeof(Messaging).GetMethod("ExitMethod"));
                PointHit = module.Import(typeof(Messaging).GetMethod("InstrumentationPointHit"));

                // Abstract, so the type can't be instantiated; it only holds static data.
                var messageClass = new TypeDefinition(MetaDataModule, MetaDataType,
                    TypeAttributes.Abstract | TypeAttributes.Public | TypeAttributes.BeforeFieldInit);

                messageClass.BaseType = module.Import(typeof(Object));

                module.Types.Add(messageClass);

                var moduleIdField = new FieldDefinition("ModuleIdentifier", FieldAttributes.Static | FieldAttributes.Public, IntTypeRef);
                messageClass.Fields.Add(moduleIdField);
                // The field also carries moduleId as its default constant. The static constructor
                // below assigns the same value at run time, and that value is what the inserted
                // ldsfld instructions read.
                moduleIdField.Constant = moduleId;

                // Every inserted callback in the module loads this one reference, so all
                // instrumented code in the module reads a single shared field.
                ModuleMethodIdFieldRef = new FieldReference(moduleIdField.Name, IntTypeRef) { DeclaringType = messageClass };

                var staticConstr = new MethodDefinition(".cctor",
                    MethodAttributes.Static | MethodAttributes.Private | MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.RTSpecialName,
                    module.Import(typeof(void)));

                staticConstr.CustomAttributes.Add(new CustomAttribute(CompilerGeneratedAttributeRef));
                // The body never holds more than one value on the stack, since ldc.i4 pushes
                // moduleId and stsfld pops it, so 3 is enough.
                staticConstr.Body.MaxStackSize = 3;

                var il = staticConstr.Body.GetILProcessor();

                il.Append(il.Create(OpCodes.Ldc_I4, moduleId));
                il.Append(il.Create(OpCodes.Stsfld, ModuleMethodIdFieldRef));
                il.Append(il.Create(OpCodes.Ret));

                messageClass.Methods.Add(staticConstr);
            }
        }

        private static MessagingImports CreateImports(ModuleDefinition module, int moduleId) { return new MessagingImports(module, moduleId); }

        /// <summary>
        /// Registers the module under its assembly and builds its imports, which also adds the
        /// marker type to module.Types. It then instruments each top-level class or struct. The
        /// imports must exist before FilterTypes runs; the marker type is therefore seen in the
        /// loop, where ShouldInstrumentType rejects it.
        /// </summary>
        private static void InstrumentModule(ModuleDefinition module, int assemblyId, IInstrumentFactory factory)
        {
            if (ShouldInstrumentModule(module, factory))
            {
                var moduleId = factory.RegisterModule(assemblyId, module.Name);
                var imports = CreateImports(module, moduleId);

                foreach (var type in FilterTypes(module.Types))
                    InstrumentType(type, moduleId, assemblyId, factory, imports);
            }
        }

        /// <summary>
        /// Keeps classes and value types. Interfaces are dropped, because Cecil reports IsClass as
        /// false for them.
        /// </summary>
        private static IEnumerable<TypeDefinition> FilterTypes(Collection<TypeDefinition> collection) { return collection.Where(t => t.IsClass || t.IsValueType); }

        private static bool ShouldInstrumentModule(ModuleDefinition module, IInstrumentFactory factory) { return true; }

        #endregion

        #region Per-type instrumentation

        /// <summary>
        /// Registers the type with its attribute type names and generic parameter names. Using the
        /// returned typeId, it then instruments plain methods, then properties, then events, and
        /// recurses into nested classes and structs with the same module and imports. Accessor
        /// methods are left to the property and event passes, so each is registered once, under its
        /// owner.
        /// </summary>
        private static void InstrumentType(TypeDefinition type, int moduleId, int assemblyId, IInstrumentFactory factory, MessagingImports imports)
        {
            if (ShouldInstrumentType(type, factory))
            {
                var customAttrs = type.CustomAttributes.Select(ca => ca.AttributeType.FullName).ToArray();
                var genericParams = type.GenericParameters.Select(ga => ga.FullName).ToArray();

                var typeId = factory.RegisterType(moduleId, type.FullName, customAttrs, genericParams);

                foreach (var method in FilterMethods(type.Methods))
                    InstrumentMethod(method, typeId, moduleId, assemblyId, factory, imports);

                foreach (var property in FilterProperties(type.Properties))
                    InstrumentProperty(property, typeId, moduleId, assemblyId, factory, imports);

                foreach (var evnt in FilterEvents(type.Events))
                    InstrumentEvent(evnt, typeId, moduleId, assemblyId, factory, imports);

                foreach (var nested in FilterTypes(type.NestedTypes))
                    InstrumentType(nested, moduleId, assemblyId, factory, imports);
            }
        }

        private static bool ShouldInstrumentType(TypeDefinition type, IInstrumentFactory factory)
        {
            //Don't include the type we add to new assemblies
            if(type.FullName == MetaDataFullName)
                return false;

            return true;
        }

        #endregion

        #region Per-Event instrumentation

        /// <summary>
        /// Keeps events whose add accessor exists and has a body; events with an abstract or extern
        /// add accessor are skipped.
        /// </summary>
        private static IEnumerable<EventDefinition> FilterEvents(Collection<EventDefinition> collection) {  return collection.Where(item => item.AddMethod != null && item.AddMethod.HasBody); }

        /// <summary>
        /// Instruments the add, remove and other accessors, passing forceInstrument as true, and
        /// registers the event with the method IDs it gets back. The fire method slot is passed as
        /// null.
        /// </summary>
        private static void InstrumentEvent(EventDefinition evnt, int typeId, int moduleId, int assemblyId, IInstrumentFactory factory, MessagingImports imports)
        {
            if (ShouldInstrumentEvent(evnt, factory))
            {
                var add    = (evnt.AddMethod == null) ? default(int?) : InstrumentMethod(evnt.AddMethod, typeId, moduleId, assemblyId, factory, imports, true);
                var remove = (evnt.RemoveMethod == null) ? default(int?) : InstrumentMethod(evnt.RemoveMethod, typeId, moduleId, assemblyId, factory, imports, true);
                
                // The Select is lazy, so these methods are instrumented only when others.ToArray()
                // runs in the RegisterEvent call below, after attrs is built.
                var others = evnt.OtherMethods.Select(m => InstrumentMethod(m, typeId, moduleId, assemblyId, factory, imports, true).Value);
                var attrs  = evnt.CustomAttributes.Select(ca => ca.AttributeType.FullName).ToArray();

                factory.RegisterEvent(typeId, evnt.FullName, add, remove, null, others.ToArray(), attrs);
            }
        }

        private static bool ShouldInstrumentEvent(EventDefinition type, IInstrumentFactory factory) { return true; }

        #endregion

        #region Per-Property instrumentation

        /// <summary>
        /// Keeps a property when at least one of its getter, setter or other accessors has a body,
        /// so a property whose accessors are all abstract or extern is never registered.
        /// </summary>
        private static IEnumerable<PropertyDefinition> FilterProperties(Collection<PropertyDefinition> collection)
        {
            return collection.Where(item =>
                ((item.GetMethod != null && item.GetMethod.HasBody) || (item.SetMethod != null && item.SetMethod.HasBody) || (item.OtherMethods != null && item.OtherMethods.Any(om => om.HasBody))));
        }

        private static void InstrumentProperty(PropertyDefinition property, int typeId, int moduleId, int assemblyId, IInstrumentFactory factory, MessagingImports imports)
        {
            if (ShouldInstrumentProperty(property, factory))
            {
                // A missing or bodiless accessor yields null instead of an ID. For example, a
                // get-only auto-property gets a getter ID and a null setter.
                var getter = (property.GetMethod == null || !property.GetMethod.HasBody) ? default(int?) : InstrumentMethod(property.GetMethod, typeId, moduleId, assemblyId, factory, imports, true);
                var setter = (property.SetMethod == null || !property.SetMethod.HasBody) ? default(int?) : InstrumentMethod(property.SetMethod, typeId, moduleId, assemblyId, factory, imports, true);
                
                // Bodiless other accessors are filtered out first, so .Value is read only for
                // methods that went through instrumentation. As with events, this runs lazily
                // inside the RegisterProperty call.
                var others = property.OtherMethods.Where(m=>m.HasBody).Select(m => InstrumentMethod(m, typeId, moduleId, assemblyId, factory, imports, true).Value);
                var attrs = property.CustomAttributes.Select(ca => ca.AttributeType.FullName).ToArray();

                factory.RegisterProperty(typeId, property.FullName, getter, setter, others.ToArray(), attrs);
            }
        }

        private static bool ShouldInstrumentProperty(PropertyDefinition property, IInstrumentFactory factory) { return true; }

        #endregion

        #region Tracepoint instrumentation with SEME IDs

        /// <summary>
        /// Keeps methods that have a body and are not event or property accessors. ToList takes a
        /// snapshot, so methods that GenericParamsStringForClass adds to type.Methods while
        /// InstrumentType loops are not visited, and the collection isn't changed while it is being
        /// enumerated.
        /// </summary>
        private static IEnumerable<MethodDefinition> FilterMethods(Collection<MethodDefinition> collection)
        {
            return collection.Where(m => m.HasBody && !(m.IsAddOn || m.IsRemoveOn || m.IsFire || m.IsGetter || m.IsSetter || m.IsOther)).ToList();
        }

        /// <summary>
        /// Registers the method and rewrites its body, returning the new method ID, or null when
        /// ShouldInstrumentMethod rejects it. The raw body bytes go to the factory before any
        /// callbacks are inserted, so they describe the original IL.
        /// </summary>
        private static int? InstrumentMethod(MethodDefinition method, int typeId, int moduleId, int assemblyId, IInstrumentFactory factory, MessagingImports imports, bool forceInstrument = false)
        {
            if(ShouldInstrumentMethod(method, factory))
            {
                // Joins parameter names with ", " and trims the last separator. Parameters a and b
                // build "a, b, " and become "a, b"; a method with no parameters stays empty.
                var parameters = method.Parameters.Aggregate(new StringBuilder(), (sb, param) => sb.Append(param.Name).Append(", "));
                if(parameters.Length > 0) parameters.Length -= 2;

                var attrs = method.CustomAttributes.Select(ca => ca.AttributeType.FullName).ToArray();

                // Each instruction that has a sequence point registers its document, so a file is
                // registered once per such instruction; Distinct then removes repeated IDs from
                // the result.
                var sourceFileIds = method.Body.Instructions
                    .Where(i => method.DebugInformation.GetSequencePoint(i) != null)
                    .Select(i => method.DebugInformation.GetSequencePoint(i).Document)
                    .Select(doc => factory.RegisterSourceFile(moduleId, doc.Url, doc.Hash, doc.HashAlgorithm.ToString(), doc.Language.ToString()))
                    .Distinct()
                    .ToArray();

                var genericParams = method.GenericParameters.Select(ga => ga.FullName).ToArray();

                var methodId = factory.RegisterMethod(typeId, method.FullName, method.Body.RawBytes, attrs, sourceFileIds, genericParams);

                // Runs after RegisterMethod because the inserted calls carry methodId, and after
                // source files are registered because tracepoints look them up by document URL.
                InsertInstrumentationCallbacks(methodId, moduleId, assemblyId, method.Body, imports, factory);

                return methodId;
            }

            return null;
        }

        /// <summary>
        /// Inserts before firstInstr the IL that pushes two values. The first is the class's
        /// generic argument names as a string[] from the generated helper, or null for a
        /// non-generic class; the second is the method's generic argument names, or null. With
        /// moduleId and methodId pushed by the caller, they make up four values for the generic
        /// enter or exit call. For a generic method each call adds a new string[] local, so a body
        /// gains one local for the entrance plus one per exit.
        /// </summary>
        private static void InsertGenericMethodEnterExitCode(Instruction firstInstr, MethodBody body, MessagingImports imports, MethodDefinition method,  ILProcessor proc, bool classIsGeneric, bool methodIsGeneric)
        {
            if(classIsGeneric)
            {
                proc.InsertBefore(firstInstr, proc.Create(OpCodes.Call, GenericParamsStringForClass(method.DeclaringType,imports)));
            }
            else
            {
                proc.InsertBefore(firstInstr, proc.Create(OpCodes.Ldnull));
            }

            if(methodIsGeneric)
            {
                //Create a local variable that will store the type name array (string[])
                body.Variables.Add(new VariableDefinition(imports.StringArrayTypeRef));
                var localidx = body.Variables.Count - 1;

                //newarr System.String, numGnrParams
                proc.InsertBefore(firstInstr, proc.Create(OpCodes.Ldc_I4, method.GenericParameters.Count));
                proc.InsertBefore(firstInstr, proc.Create(OpCodes.Newarr, imports.StringTypeRef));
                proc.InsertBefore(firstInstr, proc.Create(OpCodes.Stloc, body.Variables[localidx]));
		
                // For a method with generic parameters T and U this runs twice, storing
                // typeof(T).FullName at index 0 and typeof(U).FullName at index 1. Because ldtoken
                // of a generic parameter resolves at run time, the names are those of the actual
                // type arguments of the running call.
                for(int i = 0; i < method.GenericParameters.Count; i++)
                {
                    //ldloc
                    proc.InsertBefore(firstInstr, proc.Create(OpCodes.Ldloc, body.Variables[localidx]));

                    //ldc, i
                    proc.InsertBefore(firstInstr, proc.Create(OpCodes.Ldc_I4, i));

                    //ldtoken !Gnr
                    proc.InsertBefore(firstInstr, proc.Create(OpCodes.Ldtoken, method.GenericParameters[i]));

                    //call System.Type System.Type::GetTypeFromHandle(System.RuntimeTypeHandle)
                    proc.InsertBefore(firstInstr, proc.Create(OpCodes.Call, imports.GetTypeFromHandleRef));

                    //callvirt instance string [mscorlib]System.Type::get_FullName()
                    proc.InsertBefore(firstInstr, proc.Create(OpCodes.Callvirt, imports.Type_get_FullNameRef));

                    //stelem.ref
                    proc.InsertBefore(firstInstr, proc.Create(OpCodes.Stelem_Ref));
                }

                //ldloc
                proc.InsertBefore(firstInstr, proc.Create(OpCodes.Ldloc, body.Variables[localidx]));
            }
            else
            {
                proc.InsertBefore(firstInstr, proc.Create(OpCodes.Ldnull));
            }
        }

        /// <summary>
        /// Rewrites one body with enter, exit and sequence point callbacks, according to what the
        /// factory's message controller asks for. If it asks for none of them, the body is left as
        /// it is.
        /// </summary>
        private static void InsertInstrumentationCallbacks(int methodId, int moduleId, int assemblyId, MethodBody body, MessagingImports imports, IInstrumentFactory factory)
        {
            var controller = factory.MessageController;
            var shouldInstrument = controller.WantsMethodEnterMessages || controller.WantsMethodExitMessages || controller.WantsSeqPointEndMessages;
            
            if(!shouldInstrument)
                return;

            // Expands short forms such as br.s into their long forms, so branches whose distance
            // grows with the inserted code still fit their offsets.
            body.SimplifyMacros();
            // A snapshot of the original instructions: the loop below visits only these, never the
            // calls it inserts.
            var instructions = body.Instructions.ToArray();
            var proc = body.GetILProcessor();
            var method = body.Method;
            var classIsGeneric = method.DeclaringType.HasGenericParameters;
            var methodIsGeneric = method.HasGenericParameters;
            
            // Insert method entrance events
            if(controller.WantsMethodEnterMessages)
                InsertMethodEntranceInstrumentation(instructions[0], methodId, assemblyId, body, imports);

            // Point and exit code for each original instruction go directly before it. Entrance
            // code was already inserted before the first instruction, so any point code for that
            // instruction lands between the entrance call and the instruction itself.
            foreach(var current in instructions)
            {
                // Holds the first instruction inserted before current in this pass. It becomes the
                // new target of branches and handler bounds that pointed at current.
                Instruction seqPtInstr = null;
                var seqPt = method.DebugInformation.GetSequencePoint(current);
                if(controller.WantsSeqPointEndMessages && ShouldInstrumentSequencePoint(current, seqPt))
                {
                    // When LookupSourceFile returns -1 for the document, the point is registered
                    // with no file and no position.
                    var fileId      = factory.LookupSourceFile(methodId, seqPt.Document.Url);
                    var tracepointId = (fileId == -1) ? factory.RegisterPoint(methodId, default(int?), default(int?), default(int?), default(int?), default(int?))
                                                  : factory.RegisterPoint(methodId, fileId, seqPt.StartLine, seqPt.StartColumn, seqPt.EndLine, seqPt.EndColumn);

                    // Inserted IL is ldsfld ModuleIdentifier, ldc.i4 tracepointId, call
                    // InstrumentationPointHit, so a hit is reported each time execution reaches
                    // current.
                    seqPtInstr = proc.Create(OpCodes.Ldsfld, imports.ModuleMethodIdFieldRef);
                    proc.InsertBefore(current, seqPtInstr);
                    proc.InsertBefore(current, proc.Create(OpCodes.Ldc_I4, tracepointId));
                    proc.InsertBefore(current, proc.Create(OpCodes.Call, imports.PointHit));
                }

                // Exit code is placed after any point code, so when current is both a sequence
                // point and a ret, the point is reported before the exit.
                if(controller.WantsMethodExitMessages && IsMethodExitInstr(current))
                {
                    // Only the first inserted instruction is kept, so redirected branches land at
                    // the start of the whole inserted run.
                    if(seqPtInstr == null)
                    {
                        seqPtInstr = proc.Create(OpCodes.Ldsfld, imports.ModuleMethodIdFieldRef);
                        proc.InsertBefore(current, seqPtInstr);
                    }
                    else
                        proc.InsertBefore(current, proc.Create(OpCodes.Ldsfld, imports.ModuleMethodIdFieldRef));
                    
                    proc.InsertBefore(current, proc.Create(OpCodes.Ldc_I4, methodId));

                    // For generic code, InsertGenericMethodEnterExitCode pushes the two name
                    // arrays or nulls, and then ExitGenericMethod is called.
                    if(methodIsGeneric || classIsGeneric)
                    {
                        InsertGenericMethodEnterExitCode(current, body, imports, method, proc, classIsGeneric, methodIsGeneric);
                        proc.InsertBefore(current, proc.Create(OpCodes.Call, imports.ExitGenericMethodRef));
                    }
                    else
                        proc.InsertBefore(current, proc.Create(OpCodes.Call, imports.ExitMethodRef));
                }
                
                // Update all instructions pointing to 'current' to 'seqPtInstr'
                // to ensure these jumps go through the instrumentation code
                if(seqPtInstr != null)
                {
                    // Searches only the original instructions. These hold every branch that
                    // existed before rewriting, and the inserted code contains no branches.
                    var jumpTargets = GetInstructionsThatJumpTo(current, instructions);
                    foreach(var target in jumpTargets)
                    {
                        // A switch holds an array of targets, so only the entries equal to current
                        // are replaced. Every other branch kind has a single target operand.
                        if(target.OpCode == OpCodes.Switch)
                        {
                            var targetJmpList = (Instruction[])target.Operand;
                            for(int i = 0; i < targetJmpList.Length; i++)
                                if(targetJmpList[i] == current)
                                    targetJmpList[i] = seqPtInstr;
                        }
                        else
                            target.Operand = seqPtInstr;
                    }

                    // Exception handler boundaries at 'current' move with it, so the inserted code stays outside the handler
                    foreach(var handler in body.ExceptionHandlers)
                    {
                        if(handler.TryStart == current)
                            handler.TryStart = seqPtInstr;
                        if(handler.TryEnd == current)
                            handler.TryEnd = seqPtInstr;
                        if(handler.FilterStart == current)
                            handler.FilterStart = seqPtInstr;
                        if(handler.HandlerStart == current)
                            handler.HandlerStart = seqPtInstr;
                        if(handler.HandlerEnd == current)
                            handler.HandlerEnd = seqPtInstr;
                    }
                }
            }
        }

        /// <summary>
        /// Treats three cases as exits: jmp, the tail. prefix, and ret unless the instruction two
        /// before it is tail. For "tail. call M; ret", the prefix counts as the exit and the ret
        /// does not, so the exit callback goes before the prefix and stays apart from the call the
        /// prefix modifies.
        /// </summary>
        private static bool IsMethodExitInstr(Instruction methodEndInstr)
        {
            Contract.Requires(methodEndInstr != null);

            var optailcall = methodEndInstr.Previous != null && methodEndInstr.Previous.Previous != null
                && methodEndInstr.Previous.Previous.OpCode == OpCodes.Tail;

            return methodEndInstr.OpCode == OpCodes.Jmp
                || methodEndInstr.OpCode == OpCodes.Tail
                || (methodEndInstr.OpCode == OpCodes.Ret && !optailcall);
        }

        /// <summary>
        /// Inserts before the first original instruction: ldsfld ModuleIdentifier and ldc.i4
        /// methodId. These are followed either by a call to EnterMethod or, when the class or
        /// method is generic, by the two generic name pushes and a call to EnterGenericMethod.
        /// </summary>
        private static void InsertMethodEntranceInstrumentation(Instruction firstInstr, int methodId, int assemblyId, MethodBody body, MessagingImports imports)
        {
            var method = body.Method;
            var proc = body.GetILProcessor();
            var classIsGeneric = method.DeclaringType.HasGenericParameters;
            var methodIsGeneric = method.HasGenericParameters;

            proc.InsertBefore(firstInstr, proc.Create(OpCodes.Ldsfld, imports.ModuleMethodIdFieldRef));
            proc.InsertBefore(firstInstr, proc.Create(OpCodes.Ldc_I4, methodId));

            if(methodIsGeneric || classIsGeneric)
            {
                // The stack peaks while the method's array is filled: moduleId, methodId, the
                // class array or null, the array, the index and the type token make 6 values.
                if(body.MaxStackSize < 6)
                    body.MaxStackSize = 6; //We need an extra for the array addresses
                InsertGenericMethodEnterExitCode(firstInstr, body, imports, method, proc, classIsGeneric, methodIsGeneric);
                proc.InsertBefore(firstInstr, proc.Create(OpCodes.Call, imports.EnterGenericMethodRef));
            }
            else
                proc.InsertBefore(firstInstr, proc.Create(OpCodes.Call, imports.EnterMethodRef));
        }

        /// <summary>
        /// Returns a reference to a private static helper on a generic type that yields its generic
        /// argument names as a string[], building the helper and its backing field on first use.
        /// The declaring type of the reference is the type closed over its own parameters, for
        /// example Foo&lt;T&gt; as Foo&lt;!0&gt;. At run time it therefore binds to whichever
        /// instantiation is running, and each instantiation has its own static field and so its own
        /// cached array.
        /// </summary>
        private static MethodReference GenericParamsStringForClass(TypeDefinition forType, MessagingImports imports)
        {
            //Get string[] of the class' generic parameter names
            //First we need a static method that returns the [], than we can CallRef that

            //Create GenericInstanceType for the class
            var genType = new GenericInstanceType(forType);
            for(int i=0;i<forType.GenericParameters.Count;i++)
                genType.GenericArguments.Add(forType.GenericParameters[i]);

            //Look for the funcion that gets the string[]
            string methodName = ClassGenericParamsMethodName(forType);
            // The name is unique per type, so finding the helper means an earlier method of this
            // type already built it.
            MethodDefinition func = forType.Methods.SingleOrDefault(m => m.Name == methodName);
            if(func == null)
            {
                //Make sure we are not adding the function twice
                lock(forType)
                {
                    // Checked again inside the lock, since another caller may have added the
                    // helper between the first check and taking the lock.
                    func = forType.Methods.SingleOrDefault(m => m.Name == methodName);
                    if(func == null)
                    {
                        //If the field does not exist, build it
                        var fieldAttributes = FieldAttributes.Static | FieldAttributes.Private;

                        // For type Foo`1, the helper is named "<Foo`1>b__GenericArgs" and this
                        // field "<<Foo`1>b__GenericArgs>k__BackingField".
                        var fieldDef = new FieldDefinition("<" + methodName + ">k__BackingField", fieldAttributes, imports.StringArrayTypeRef);

                        //Add CompilerGenerated attribute
                        fieldDef.CustomAttributes.Add(new CustomAttribute(imports.CompilerGeneratedAttributeRef));
		
                        //Add field to the type that this code is being added to
                        forType.Fields.Add(fieldDef);

                        //Create reference to the newly created field. it belongs to the type of this assembly, where the instrumentation is being added
                        var field = new FieldReference(fieldDef.Name, imports.StringArrayTypeRef);
                        // The field is referenced through the closed type, so each instantiation
                        // reads and writes its own copy.
                        field.DeclaringType = genType;

                        //Create the static function that will return which parameters belong to this class invokation
                        var methodAttributes = MethodAttributes.Static | MethodAttributes.Private | MethodAttributes.HideBySig;
			
                        func = new MethodDefinition(methodName, methodAttributes,  imports.StringArrayTypeRef);
			
                        //Add compiler generated attribute
                        func.CustomAttributes.Add(new CustomAttribute(imports.CompilerGeneratedAttributeRef));
			
                        // The body peaks at three values: the array, the index, and the token,
                        // Type or name being stored.
                        func.Body.MaxStackSize = 3;

                        var funcIL = func.Body.GetILProcessor();

                        //if(backfield == null)
                        funcIL.Append(funcIL.Create(OpCodes.Ldnull));
                        // ldnull, the field and ceq push 1 when the field is still null. brfalse.s
                        // then jumps past the fill code on 0, straight to loading the cached
                        // array.
                        funcIL.Append(funcIL.Create(OpCodes.Ldsfld, field));
                        funcIL.Append(funcIL.Create(OpCodes.Ceq));
                        // Created here but appended after the loop, so the branch above can target
                        // it. It loads the array that is returned on both paths.
                        var setBackingFieldIns = funcIL.Create(OpCodes.Ldsfld, field);
                        funcIL.Append(funcIL.Create(OpCodes.Brfalse_S, setBackingFieldIns));

                        // Runs only while the field is null: allocates an array sized to the
                        // type's generic parameter count and stores it in the field before it is
                        // filled.
                        funcIL.Append(funcIL.Create(OpCodes.Ldc_I4, forType.GenericParameters.Count));
                        funcIL.Append(funcIL.Create(OpCodes.Newarr, imports.StringTypeRef));
                        funcIL.Append(funcIL.Create(OpCodes.Stsfld, field)); //backfield = new string[?Count];

                        for(int i = 0; i < forType.GenericParameters.Count; i++)
                        {
                            funcIL.Append(funcIL.Create(OpCodes.Ldsfld, field)); //backfield
                            funcIL.Append(funcIL.Create(OpCodes.Ldc_I4, i)); //i

                            funcIL.Append(funcIL.Create(OpCodes.Ldtoken, forType.GenericParameters[i]));
                            funcIL.Append(funcIL.Create(OpCodes.Call, imports.GetTypeFromHandleRef));
                            funcIL.Append(funcIL.Create(OpCodes.Callvirt, imports.Type_get_FullNameRef));

                            funcIL.Append(funcIL.Create(OpCodes.Stelem_Ref));
                        }

                        funcIL.Append(setBackingFieldIns);

                        funcIL.Append(funcIL.Create(OpCodes.Ret));
			
                        //Add the function to the Type that we are instrumenting
                        forType.Methods.Add(func);
                    }		
                }
            }
            
            if(func == null)
                return null;
            
            // A fresh reference with the helper's name and return type, declared on the closed
            // type, so a call from instrumented code targets the running instantiation.
            var methodRef = new MethodReference(func.Name, func.ReturnType);
            methodRef.DeclaringType = genType;

            return methodRef;
        }

        /// <summary>
        /// The name contains angle brackets, which C# identifiers can't contain, so it can't clash
        /// with a method written in source.
        /// </summary>
        private static string ClassGenericParamsMethodName(TypeDefinition forType)
        {
            return  "<" + forType.Name + ">b__GenericArgs";
        }

        /// <summary>
        /// Returns the instructions in instructionList that branch to target: for a switch, any of
        /// its targets may match; for other branches, the single operand must. FlowControl reports
        /// switch as a conditional branch and leave as a plain branch, so the first filter keeps
        /// both.
        /// </summary>
        private static Instruction[] GetInstructionsThatJumpTo(Instruction target, IEnumerable<Instruction> instructionList)
        {
            return instructionList.Where(i => i.OpCode.FlowControl == FlowControl.Branch
                || i.OpCode.FlowControl == FlowControl.Cond_Branch)
                .Where(i => i.OpCode == OpCodes.Switch // Jumps to switch individual targets
                    ? ((Instruction[])i.Operand).Any(it => it == target) : (Instruction)i.Operand == target)
                .ToArray();
        }
        
        #endregion

        #region Debug functionality

        /// <summary>
        /// Appends to planned_instrumentation.txt in the working directory the method's full name
        /// and each instruction. Each line also shows the instruction's sequence point document,
        /// its range and whether ShouldInstrumentSequencePoint would accept it. An end marker and
        /// blank lines follow.
        /// </summary>
        static void PrintMethodAndSequencePoints(MethodBody body)
        {
            using(var writer = new StreamWriter(File.Open("planned_instrumentation.txt", FileMode.Append, FileAccess.Write)))
            {
                writer.WriteLine(body.Method.FullName);
                writer.WriteLine();
                for(int i = 0; i < body.Instructions.Count; ++i)
                {
                    var instr = body.Instructions[i];
                    var str = "    " + instr.ToString();
                    var sqpt = body.Method.DebugInformation.GetSequencePoint(instr);
                    if(sqpt != null)
                    {
                        str += string.Format(" // \"{0}\"  from {1},{2} to {3},{4}  {5}",
                            sqpt.Document.Url, sqpt.StartLine, sqpt.StartColumn, sqpt.EndLine, sqpt.EndColumn,
                            ShouldInstrumentSequencePoint(instr, sqpt) ? "(instrument)" : "(don't instrument)");
                    }

                    writer.WriteLine(str);
                }

                writer.WriteLine("// end method");
                writer.WriteLine();
                writer.WriteLine();
                writer.WriteLine();
            }
        }

        #endregion

        #region Conditions on instrumentation

        /// <summary>
        /// Accepts a sequence point only when the instruction and the point both exist, the point
        /// is not hidden, the instruction is not a nop and InstrumentSequencePoints is on.
        /// </summary>
        private static bool ShouldInstrumentSequencePoint(Instruction current, SequencePoint sequencePoint)
        {
            if(current == null || sequencePoint == null)
                return false;

            // Skip hidden lines
            if(sequencePoint.StartLine == 0xFEEFEE)
                return false;

            // Skip noop
            if(current.OpCode == OpCodes.Nop)
                return false;

            if(!InstrumentSequencePoints)
                return false;

            return true;
        }

        /// <summary>
        /// Accepts every method, so InstrumentMethod always returns an ID.
        /// </summary>
        private static bool ShouldInstrumentMethod(MethodDefinition method, IInstrumentFactory factory)
        {
            return true;
        }

        #endregion
    }
}
