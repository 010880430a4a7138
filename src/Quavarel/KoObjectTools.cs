using UnityEngine;

namespace Quavarel
{
    public static class KoObjectTools
    {
        #region Hierarchy
        /// <summary>The top of the hierarchy the transform is in.</summary>
        public static Transform FindParentRoot(Transform transform)
        {
            while (transform.parent != null)
            {
                transform = transform.parent;
            }
            return transform;
        }
        #endregion
    }
}
