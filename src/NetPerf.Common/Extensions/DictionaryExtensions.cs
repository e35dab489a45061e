using System;
using System.Collections.Generic;
using NetPerf.Common;
using System.Linq;

namespace System.Collections.Generic
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// All or nothing: every check runs before the first add, so a rejected item leaves source
        /// unchanged. Nulls are dropped silently. Any item failing shouldBeAdded, matching an
        /// existing value, or matching another new item under equalityComparer throws
        /// InvalidOperationException.
        /// </summary>
        public static void AddUniqueChildRecords<TKey, T>(this IDictionary<TKey, T> source, IEnumerable<T> itemsToAdd, Predicate<T> shouldBeAdded, Func<T, T, bool> equalityComparer, Func<T, TKey> keySelector)
            where T : class
        {
            //-------------------------------------
            // Skip exceptional cases

            // There's nothing to do here
            if (itemsToAdd.IsEmpty())
                return;

            //-------------------------------------
            // Get the items to be added, bail out if the list has any invalid content

            var localItemsToAdd = itemsToAdd
                .Where(m => m != null)
                .ToArray();

            bool hasItemsThatShouldNotBeAdded = localItemsToAdd.Any(f => !shouldBeAdded(f));
            if (hasItemsThatShouldNotBeAdded)
                throw new InvalidOperationException();

            //-------------------------------------
            // Bail out if the list has other content already or contains duplicates

            bool hasExistingOrDuplicateItems = source.Values.ContainsAny(localItemsToAdd, equalityComparer) || localItemsToAdd.ContainsDuplicates(equalityComparer);
            if (hasExistingOrDuplicateItems)
                throw new InvalidOperationException();

            //-------------------------------------
            // Add the whole list

            foreach (var item in localItemsToAdd)
            {
                // Keys are not checked here. When a key is already present, AtomicAdd keeps the
                // stored value and does not replace it.
                source.AtomicAdd(keySelector(item), () => item, value => value);
            }
        }

        /// <summary>
        /// Returns the value for key and calls getNewValue only when the key is absent. The second
        /// check under the lock means getNewValue runs at most once per key among callers locking
        /// the same SyncRoot. storage must implement ICollection, or the cast throws
        /// InvalidCastException.
        /// </summary>
        public static TReturn AtomicAdd<TKey, TValue, TReturn>(this IDictionary<TKey, TValue> storage, TKey key, Func<TValue> getNewValue, Func<TValue, TReturn> getReturnVal)
        {
            TValue container;
            // Value for key already exists; read under the lock, as a plain dictionary may not be read while another thread adds
            lock (((System.Collections.ICollection)storage).SyncRoot)
                if (storage.TryGetValue(key, out container))
                    return getReturnVal(container);

            // Potential addition, take a lock for it.
            lock (((System.Collections.ICollection)storage).SyncRoot)
            {
                // Repeat check in a lock, cannot use TAP here
                if (storage.TryGetValue(key, out container))
                    return getReturnVal(container);

                // Actually a code path worth taking a lock for
                container = getNewValue();
                // This cannot hit a duplicate key, because the repeated lookup under the same lock
                // found none.
                storage.Add(key, container);

                return getReturnVal(container);
            }
        }
    }
}
