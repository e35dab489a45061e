using System.Collections.Generic;
using System.Text;

namespace System.Linq
{
    using Collections.Generic;
    using Diagnostics.Contracts;

    [ContractVerification(true)]
    public static class LinqExtensions
    {
        /// <summary>
        /// Prepends head, and a null head returns tail unchanged. Example: 1.Concat(new[] { 2, 3 })
        /// yields 1, 2, 3.
        /// </summary>
        public static IEnumerable<T> Concat<T>(this T head, IEnumerable<T> tail)
        {
            return head == null ? tail : new[] { head }.Concat(tail);
        }

        public static bool Contains<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            return items.Any(predicate);
        }

        public static bool ContainsAny<T>(this IEnumerable<T> items, IEnumerable<T> itemsToCheck, Func<T, T, bool> equalityComparer)
        {
            // Calls the comparer up to n*m times and re-enumerates itemsToCheck once per item.
            return items.Any(i => itemsToCheck.Any(ii => equalityComparer(i, ii)));
        }

        public static bool ContainsDuplicates<T>(this IEnumerable<T> items, Func<T, T, bool> equalityComparer)
        {
            // Each element is compared with every later one, up to n(n-1)/2 comparer calls. Skip
            // re-enumerates items for each element, so pass a materialized collection.
            return items.Where((i, index) => items.Skip(index + 1).Any(ii => equalityComparer(i, ii))).Any();
        }

        /// <summary>
        /// The constant hash of 0 puts every item in one bucket, so equality rests on comparer
        /// alone. The cost grows quadratically with the count.
        /// </summary>
        public static IEnumerable<T> Distinct<T>(this IEnumerable<T> items, Func<T, T, bool> comparer)
        {
            // custom extension to use a lambda to provide an IEqualityComparer
            return items.Distinct(new GenericEqualityComparer<T>(comparer, item => 0));
        }

        public static bool DoesNotContain<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            return !items.Any(predicate);
        }

        public static bool IsEmpty<T>(this IEnumerable<T> items)
        {
            // A null sequence counts as empty, so IsNotEmpty(null) is false.
            return (items == null || !items.Any());
        }

        public static bool IsNotEmpty<T>(this IEnumerable<T> items)
        {
            return !items.IsEmpty();
        }

        public static string DelimitWith(this IEnumerable<string> source, string delimiter)
        {
            // Example: { "a", "b" } with ", " gives "a, b". The trailing delimiter is trimmed
            // once.
            var sb = new StringBuilder(100);
            foreach(var word in source)
                sb.Append(word).Append(delimiter);
            // Trims only after something was appended, so an empty source returns "".
            if(sb.Length > 0)
                sb.Length -= delimiter.Length;
            return sb.ToString();
        }

        /// <summary>
        /// Zips sequences together based on matching index values.
        /// </summary>
        /// <param name="first">The first (i.e. left) sequence.</param>
        /// <param name="second">The second (i.e. right) sequence.</param>
        /// <param name="combinator">Defines how to combine the first and second sequence.</param>
        /// <typeparam name="TFirst">The type of the first sequence.</typeparam>
        /// <typeparam name="TSecond">The type of the second sequence.</typeparam>
        /// <typeparam name="TResult">The type of the zipped sequences combined together.</typeparam>
        /// <returns><paramref name="first"/> zipped with <paramref name="second"/>.</returns>
        public static IEnumerable<TResult> Zip<TFirst, TSecond, TResult>(this IEnumerable<TFirst> first, IEnumerable<TSecond> second, Func<TFirst, TSecond, TResult> combinator)
        {
            // Select the index of each source item (same index that is used to join the sources below).
            var firstItems = first.Select((item, index) => new { Item = item, Index = index });
            // Joining on index pairs items by position. The result stops at the shorter sequence,
            // so 3 and 5 items yield 3 results.
            var secondItems = second.Select((item, index) => new { Item = item, Index = index });

            // Merge the sources together: http://stackoverflow.com/questions/9388344/linq-equivalent-to-zip
            return from firstItem in firstItems
                   join secondItem in secondItems on firstItem.Index equals secondItem.Index
                   select combinator(firstItem.Item, secondItem.Item);
        }
    }
}
