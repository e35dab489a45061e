/*
 * Holds a method together with its type and module; nothing here links or checks that they match.
 */
using System;
using System.Xml.Serialization;
using NetPerf.Core.Interfaces;

namespace NetPerf.Core
{
    public class InstrumentationMethodDataMapping
    {
        public InstrumentationMethodData Method { get; set; }
        public InstrumentationTypeData Type { get; set; }
        public InstrumentationModuleData Module { get; set; }
    }
}
