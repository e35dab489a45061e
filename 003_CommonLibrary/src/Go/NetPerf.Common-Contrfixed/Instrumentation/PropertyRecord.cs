namespace NetPerf.Common.Instrumentation {
    using NetPerf.Core.Instrumentation;
    using System.Diagnostics.Contracts;
    using System.Diagnostics;
    

    [DebuggerDisplay("{Signature}")]
    internal class PropertyRecord : AMethodContainer, IPropertyRecord {
        private readonly int? _getId;

        private readonly int? _setId;

        public int? GetMethodId {
            get {
                Contract.Ensures(Contract.Result<int?>() != null || ((IPropertyRecord)this).SetMethodId != null);

                return _getId;
            }
        }

        public int? SetMethodId {
            get {
                Contract.Ensures(Contract.Result<int?>() != null || ((IPropertyRecord)this).GetMethodId != null);

                return _setId;
            }
        }
    }
}
