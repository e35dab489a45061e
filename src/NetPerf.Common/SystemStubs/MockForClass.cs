using System;

namespace NetPerf.Common.SystemStubs {
    /// <summary>
    /// Used to mark a Stub object as being a mock for an existing class
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = false)]
    public sealed class MockForClass : Attribute {

        #region ctor

        /// <summary>
        /// ClassMocked returns exactly the type passed here; only one such attribute may mark an
        /// interface.
        /// </summary>
        public MockForClass(Type classType) {
            _classMocked = classType;
        }

        #endregion

        #region Fields

        readonly Type _classMocked;

        #endregion

        #region Properties

        public Type ClassMocked {
            get { return _classMocked; }
        }

        #endregion
    }
}
