/*
 * Adds a ForEach extension for any IEnumerable that runs an action on each item in order, and does
 * nothing when the action is null.
 */
using System;
using System.Collections.Generic;

namespace testlistpc
{
    static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> enumeration, Action<T> action)
        {
            // previne acima de leitura de nulo

            if (action == null)
            {
                return;
            }

            foreach (T item in enumeration)
            {
                action(item);
            }
        }
    }
}
