/*
 * Puts a group of renderers onto one sorting layer at one order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Quavarel
{
    public static class KoRenderTools
    {
        #region Sorting
        /// <summary>Puts every renderer on the sorting layer, at the order within it.</summary>
        public static void SetRenderLayerAndOrder(IEnumerable<Renderer> renderers, string sortingLayerName, int sortingOrder)
        {
            foreach (Renderer renderer in renderers)
            {
                // Null entries, destroyed Unity objects among them, are skipped. All the others
                // get the same order, so ties among them are settled by Unity's other sorting
                // rules.
                if (renderer != null)
                {
                    renderer.sortingLayerName = sortingLayerName;
                    renderer.sortingOrder = sortingOrder;
                }
            }
        }
        #endregion
    }
}
