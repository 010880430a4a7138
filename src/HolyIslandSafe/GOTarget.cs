using UnityEngine;

namespace HolyIslandSafe
{
    /// <summary>
    /// Finds the objects that tutorials and popouts point at, by name.
    /// </summary>
    public static class GOTarget
    {
        public static Transform Find(string name)
        {
            GameObject go = GameObject.Find(name);
            return go != null ? go.transform : null;
        }
    }
}
