/*
 * A comparer that takes its equality test from a delegate, and its hash from an optional second
 * delegate, so a lambda can serve wherever an IEqualityComparer is required.
 */
namespace System.Linq
{
    using Collections.Generic;

    public class GenericEqualityComparer<TItem> : IEqualityComparer<TItem>
    {
        readonly Func<TItem, TItem, bool> _compare;
        readonly Func<TItem, int> _getHashCode;

        public GenericEqualityComparer(Func<TItem, TItem, bool> compareEqual, Func<TItem, int> createHashCode = null)
        {
            if(compareEqual == null)
                throw new ArgumentNullException("compareEqual");
            _getHashCode = createHashCode;
            _compare = compareEqual;
        }

        public bool Equals(TItem x, TItem y)
        {
            return _compare(x, y);
        }

        public int GetHashCode(TItem obj)
        {
            // Without a hash delegate, the item's own GetHashCode is used; a null item then throws
            // NullReferenceException.
            return _getHashCode == null
                       ? obj.GetHashCode()
                       : _getHashCode(obj);
        }
    }
}
