using UnityEngine;

namespace Quavarel.Managers
{
    /// <summary>
    /// Optional placement of a <see cref="RectTransform"/>, read with the dialogue data, that replaces the
    /// position and/or size the prefab gives it.
    /// </summary>
    public class KoRectTransformOverride
    {
        public bool overridePosition;
        public Vector2 anchoredPosition;

        public bool overrideSize;
        public Vector2 sizeDelta;

        public void ApplyToTransform(RectTransform transform)
        {
            if (transform == null)
                return;

            if (overridePosition)
                transform.anchoredPosition = anchoredPosition;

            if (overrideSize)
                transform.sizeDelta = sizeDelta;
        }
    }
}
