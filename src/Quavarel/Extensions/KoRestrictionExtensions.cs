/*
 * Lazily filters an array, yielding an item only when every restriction's CanUseItem accepts it.
 */
using System.Collections.Generic;

namespace Quavarel.Extensions
{
    public static class KoRestrictionExtensions
    {
        #region Filtering
        /// <summary>
        /// Keeps the items that every restriction lets through.
        /// </summary>
        public static IEnumerable<T> FilterInclusively<T>(this T[] items, params IRestriction<T>[] restrictions)
        {
            // This is an iterator: nothing runs, and a null array isn't touched, until the result
            // is enumerated.
            for (int i = 0; i < items.Length; i++)
            {
                bool canUse = true;
                // Stops at the first refusing restriction, so later ones aren't asked; with no
                // restrictions every item passes.
                for (int j = 0; j < restrictions.Length && canUse; j++)
                {
                    canUse = restrictions[j].CanUseItem(items[i]);
                }

                if (canUse)
                {
                    yield return items[i];
                }
            }
        }
        #endregion
    }
}
