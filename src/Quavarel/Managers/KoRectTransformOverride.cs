using System;
using UnityEngine;

namespace Quavarel.Managers
{
    /// <summary>
    /// Overrides of a RectTransform's layout that a data row may give; a value left out keeps the transform's own.
    /// </summary>
    [Serializable]
    public class KoRectTransformOverride
    {
        public float? positionX;
        public float? positionY;
        public float? width;
        public float? height;

        public void ApplyToTransform(RectTransform rectTransform)
        {
            if (rectTransform == null)
            {
                return;
            }

            if (positionX.HasValue || positionY.HasValue)
            {
                Vector2 position = rectTransform.anchoredPosition;
                rectTransform.anchoredPosition = new Vector2(positionX ?? position.x, positionY ?? position.y);
            }

            if (width.HasValue || height.HasValue)
            {
                Vector2 size = rectTransform.sizeDelta;
                rectTransform.sizeDelta = new Vector2(width ?? size.x, height ?? size.y);
            }
        }
    }
}
