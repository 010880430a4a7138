using UnityEngine;

namespace Catastrophe
{
    /// <summary>
    /// The renderers under an object, looked up once.
    /// </summary>
    public class RendererCache
    {
        public Renderer[] Renderers { get; private set; }

        public RendererCache(GameObject go)
        {
            Renderers = go != null ? go.GetComponentsInChildren<Renderer>(true) : new Renderer[0];
        }
    }
}
