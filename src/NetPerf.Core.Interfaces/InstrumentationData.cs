using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;

namespace NetPerf.Core.Interfaces
{
    [SerializableAttribute]
    [XmlRootAttribute(Namespace = "", IsNullable = false)]
    [XmlTypeAttribute(AnonymousType = true)]
    [DesignerCategory("code")]
    [DebuggerStepThrough]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    public class customAttributes
    {

        private customAttributesCustomAttribute[] customAttributeField;

        [XmlElementAttribute("customAttribute", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public customAttributesCustomAttribute[] customAttribute
        {

            get
            {
                return this.customAttributeField;
            }
            set
            {
                this.customAttributeField = value;
            }
        }
    }

    [SerializableAttribute]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    public class customAttributesCustomAttribute
    {
        private string valueField;

        [XmlText]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }

    [SerializableAttribute]
    [DesignerCategory("code")]
    [DebuggerStepThrough]
    [XmlTypeAttribute(AnonymousType = true)]
    [XmlRootAttribute(Namespace = "", IsNullable = false)]
    [DebuggerDisplay("{instanceHash}")]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    public class InstrumentationData
    {
        private static int assemblyId = 1;

        private InstrumentationAssemblyData[] assembliesField;
        private string versionField;
        private string instanceHashField;

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("assembly", typeof(InstrumentationAssemblyData), Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public InstrumentationAssemblyData[] assemblies
        {
            get
            {
                return this.assembliesField;
            }
            set
            {
                this.assembliesField = value;
            }
        }

        [XmlAttribute()]
        public string version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }

        [XmlAttribute()]
        public string instanceHash
        {
            get
            {
                return this.instanceHashField;
            }
            set
            {
                this.instanceHashField = value;
            }
        }

        public static InstrumentationData Deserialize(string data)
        {
            XmlSerializer serializer = null;
            InstrumentationData instrumentationData = null;

            int typeId = 1;

            serializer = new XmlSerializer(typeof(InstrumentationData));

            using (StringReader stringReader = new StringReader(data))
            {
                instrumentationData = serializer.Deserialize(stringReader) as InstrumentationData;

                // Make sure none of the results are null so we can just use foreach downstream
                if (instrumentationData.assemblies == null)
                {
                    instrumentationData.assemblies = new InstrumentationAssemblyData[] { };
                }
                else
                {
                    foreach (var assembly in instrumentationData.assemblies)
                    {
                        // We need unique ids for assemblies
                        assembly.id = assemblyId++;
                        if (assembly.modules == null)
                        {
                            assembly.modules = new InstrumentationModuleData[] { };
                        }
                        else
                        {
                            foreach (var module in assembly.modules)
                            {
                                if (module.types == null)
                                {
                                    module.types = new InstrumentationTypeData[] { };
                                }
                                else
                                {
                                    foreach (var type in module.types)
                                    {
                                        // Fix as we go along so it doesn't need to be re-iterated
                                        type.moduleId = module.id;
                                        // We need unique type ids that we can lookup from the method visit
                                        type.id = typeId++;
                                        if (type.methods == null)
                                        {
                                            type.methods = new InstrumentationMethodData[] { };
                                        }
                                        else
                                        {
                                            foreach (var method in type.methods)
                                            {
                                                if (method.points == null)
                                                {
                                                    method.points = new InstrumentationPointData[] { };
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return instrumentationData;
        }

        public void Visit()
        {
            int assemblyCount = 1;
            int typeCount;
            foreach (var assembly in this.assemblies)
            {
                // Give them unique ids for this file to make it easier to select from
                assembly.id = assemblyCount++;

                if (assembly.modules != null)
                {
                    foreach (var module in assembly.modules)
                    {
                        // Fix up the parent links to make it easier to traverse
                        module.assemblyId = assembly.id;

                        if (module.sourceFiles != null)
                        {
                            foreach (var doc in module.sourceFiles)
                            {
                                doc.moduleId = module.id;
                            }
                        }

                        if (module.types != null)
                        {
                            typeCount = 1;
                            foreach (var type in module.types)
                            {
                                type.moduleId = module.id;
                                type.id = typeCount++;

                                if (type.methods != null)
                                {
                                    foreach (var method in type.methods)
                                    {
                                        method.typeId = type.id;

                                        if (method.points != null)
                                        {
                                            foreach (var point in method.points)
                                            {
                                                point.methodId = method.id;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    [SerializableAttribute]
    [DesignerCategory("code")]
    [DebuggerDisplay("{identity}")]
    [XmlTypeAttribute(AnonymousType = true)]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    [DebuggerStepThrough]
    public class InstrumentationAssemblyData
    {
        private InstrumentationModuleData[] modulesField;
        private string preInstrumentedHashField;
        private string preInstrumentedHashAlgorithmField;
        private string identityField;

        [XmlAttributeAttribute()]
        public int id { get; set; }

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("module", typeof(InstrumentationModuleData), Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public InstrumentationModuleData[] modules
        {
            get
            {
                return this.modulesField;
            }
            set
            {
                this.modulesField = value;
            }
        }

        [XmlAttribute()]
        public string preInstrumentedHash
        {
            get
            {
                return this.preInstrumentedHashField;
            }
            set
            {
                this.preInstrumentedHashField = value;
            }
        }

        [XmlAttribute()]
        public string preInstrumentedHashAlgorithm
        {
            get
            {
                return this.preInstrumentedHashAlgorithmField;
            }
            set
            {
                this.preInstrumentedHashAlgorithmField = value;
            }
        }

        [XmlAttribute()]
        public string identity
        {
            get
            {
                return this.identityField;
            }
            set
            {
                this.identityField = value;
            }
        }
    }

    [SerializableAttribute]
    [DesignerCategory("code")]
    [DebuggerStepThrough]
    [XmlTypeAttribute(AnonymousType = true)]
    [DebuggerDisplay("{name}")]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    public class InstrumentationModuleData
    {
        private InstrumentationSourceFileData[] sourceFilesField;
        private InstrumentationTypeData[] typesField;
        private int idField;
        private string nameField;

        [XmlAttributeAttribute]
        public int assemblyId { get; set; }

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("sourceFile", typeof(InstrumentationSourceFileData), Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public InstrumentationSourceFileData[] sourceFiles
        {
            get
            {
                return this.sourceFilesField;
            }
            set
            {
                this.sourceFilesField = value;
            }
        }

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("type", typeof(InstrumentationTypeData), Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public InstrumentationTypeData[] types
        {
            get
            {
                return this.typesField;
            }
            set
            {
                this.typesField = value;
            }
        }

        [XmlAttribute()]
        public int id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        [XmlAttribute()]
        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }
    }

    [SerializableAttribute]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    [XmlTypeAttribute(AnonymousType = true)]
    [DebuggerDisplay("{uri}")]
    public class InstrumentationSourceFileData
    {
        private string idField;
        private string uriField;
        private string hashField;
        private string hashAlgorithmField;
        private string languageField;

        [XmlAttributeAttribute]
        public int moduleId { get; set; }

        [XmlAttribute()]
        public string id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        [XmlAttribute()]
        public string uri
        {
            get
            {
                return this.uriField;
            }
            set
            {
                this.uriField = value;
            }
        }

        [XmlAttribute()]
        public string hash
        {
            get
            {
                return this.hashField;
            }
            set
            {
                this.hashField = value;
            }
        }

        [XmlAttribute()]
        public string hashAlgorithm
        {
            get
            {
                return this.hashAlgorithmField;
            }
            set
            {
                this.hashAlgorithmField = value;
            }
        }

        [XmlAttribute()]
        public string language
        {
            get
            {
                return this.languageField;
            }
            set
            {
                this.languageField = value;
            }
        }
    }

    [SerializableAttribute]
    [XmlTypeAttribute(AnonymousType = true)]
    [DebuggerDisplay("{signature}")]
    [DesignerCategory("code")]
    [DebuggerStepThrough]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    public class InstrumentationTypeData
    {
        private customAttributesCustomAttribute[] customAttributesField;
        private InstrumentationDataAssembliesAssemblyModulesModuleTypesTypeGenericArgumentsGenericArgument[] genericArgumentsField;
        private InstrumentationMethodData[] methodsField;
        private string signatureField;

        [XmlAttributeAttribute]
        public int id { get; set; }

        [XmlAttributeAttribute]
        public int moduleId { get; set; }

        [XmlArrayItem("customAttribute", typeof(customAttributesCustomAttribute), Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public customAttributesCustomAttribute[] customAttributes
        {
            get
            {
                return this.customAttributesField;
            }
            set
            {
                this.customAttributesField = value;
            }
        }

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("genericArgument", typeof(InstrumentationDataAssembliesAssemblyModulesModuleTypesTypeGenericArgumentsGenericArgument), Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public InstrumentationDataAssembliesAssemblyModulesModuleTypesTypeGenericArgumentsGenericArgument[] genericArguments
        {
            get
            {
                return this.genericArgumentsField;
            }
            set
            {
                this.genericArgumentsField = value;
            }
        }

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("method", typeof(InstrumentationMethodData), Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public InstrumentationMethodData[] methods
        {
            get
            {
                return this.methodsField;
            }
            set
            {
                this.methodsField = value;
            }
        }

        [XmlAttribute()]
        public string signature
        {
            get
            {
                return this.signatureField;
            }
            set
            {
                this.signatureField = value;
            }
        }
    }

    [SerializableAttribute]
    [XmlTypeAttribute(AnonymousType = true)]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class InstrumentationDataAssembliesAssemblyModulesModuleTypesTypeGenericArgumentsGenericArgument
    {
        private string valueField;

        [XmlText]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }
    [SerializableAttribute]
    [XmlTypeAttribute(AnonymousType = true)]
    [DebuggerDisplay("{signature}")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    public class InstrumentationMethodData
    {
        private customAttributesCustomAttribute[] customAttributesField;
        private InstrumentationPointData[] pointsField;
        private int idField;
        private string signatureField;
        private string hashField;
        private string hashAlgorithmField;
        private string sourceFileIdsField;

        [XmlAttributeAttribute]
        public int typeId { get; set; }

        [XmlArrayItem("customAttribute", typeof(customAttributesCustomAttribute), Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public customAttributesCustomAttribute[] customAttributes
        {
            get
            {
                return this.customAttributesField;
            }
            set
            {
                this.customAttributesField = value;
            }
        }

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("point", typeof(InstrumentationPointData), Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public InstrumentationPointData[] points
        {
            get
            {
                return this.pointsField;
            }
            set
            {
                this.pointsField = value;
            }
        }

        [XmlAttribute()]
        public int id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        [XmlAttribute()]
        public string signature
        {
            get
            {
                return this.signatureField;
            }
            set
            {
                this.signatureField = value;
            }
        }

        [XmlAttribute()]
        public string hash
        {
            get
            {
                return this.hashField;
            }
            set
            {
                this.hashField = value;
            }
        }

        [XmlAttribute()]
        public string hashAlgorithm
        {
            get
            {
                return this.hashAlgorithmField;
            }
            set
            {
                this.hashAlgorithmField = value;
            }
        }

        [XmlAttribute()]
        public string sourceFileIds
        {
            get
            {
                return this.sourceFileIdsField;
            }
            set
            {
                this.sourceFileIdsField = value;
            }
        }
    }

    [SerializableAttribute]
    [DebuggerStepThrough]
    [GeneratedCode("xsd", "2.0.50727.3038")]
    [XmlTypeAttribute(AnonymousType = true)]
    [DesignerCategory("code")]
    public class InstrumentationPointData
    {
        private int idField;
        private string sourceFileIdField;
        private string startLineField;
        private string startColumnField;
        private string endLineField;
        private string endColumnField;

        [XmlAttributeAttribute]
        public int methodId { get; set; }

        [XmlAttribute()]
        public int id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        [XmlAttribute()]
        public string sourceFileId
        {
            get
            {
                return this.sourceFileIdField;
            }
            set
            {
                this.sourceFileIdField = value;
            }
        }

        [XmlAttribute()]
        public string startLine
        {
            get
            {
                return this.startLineField;
            }
            set
            {
                this.startLineField = value;
            }
        }

        [XmlAttribute()]
        public string startColumn
        {
            get
            {
                return this.startColumnField;
            }
            set
            {
                this.startColumnField = value;
            }
        }

        [XmlAttribute()]
        public string endLine
        {
            get
            {
                return this.endLineField;
            }
            set
            {
                this.endLineField = value;
            }
        }

        [XmlAttribute()]
        public string endColumn
        {
            get
            {
                return this.endColumnField;
            }
            set
            {
                this.endColumnField = value;
            }
        }
    }
}
