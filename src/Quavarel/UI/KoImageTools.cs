using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.UI
{
    /// <summary>
    /// Helpers for UI images.
    /// </summary>
    public static class KoImageTools
    {
        public const string GREYSCALE_SHADER = "UI/Greyscale";

        private static Material greyscaleMaterial;

        /// <summary>
        /// Shows the graphic in its own colours (<paramref name="saturate"/> true) or greyed out (false),
        /// by giving it the default material or the greyscale one.
        /// </summary>
        /// <param name="includeChildren">Also applies to the graphics under this one.</param>
        public static void SaturateSprite(this Graphic graphic, bool saturate, bool includeChildren = false)
        {
            if (graphic == null)
                return;

            if (greyscaleMaterial == null)
                greyscaleMaterial = new Material(Shader.Find(GREYSCALE_SHADER));

            graphic.material = saturate ? null : greyscaleMaterial;

            if (includeChildren)
            {
                Graphic[] children = graphic.GetComponentsInChildren<Graphic>(true);
                for (int index = 0; index < children.Length; ++index)
                {
                    children[index].material = graphic.material;
                }
            }
        }
    }
}
