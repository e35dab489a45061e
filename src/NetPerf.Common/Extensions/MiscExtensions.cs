/*
 * Appends each element of a sequence to an IList<T> in enumeration order; a null sequence throws
 * before anything is added.
 */
using System;
using System.Collections.Generic;

namespace System.Collections.Generic
{
    public static class MiscExtensions
    {
        public static void AddRange<T>(this IList<T> items, IEnumerable<T> itemsToAdd)
        {
            if (itemsToAdd == null)
                throw new ArgumentNullException(nameof(itemsToAdd));

            foreach (var i in itemsToAdd)
            {
                items.Add(i);
            }
        }
    }
}
