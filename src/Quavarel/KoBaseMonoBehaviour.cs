using UnityEngine;

namespace Quavarel
{
    /// <summary>
    /// Base of the framework's components: the Unity messages are virtual so that derived classes extend them.
    /// </summary>
    public class KoBaseMonoBehaviour : MonoBehaviour
    {
        #region MonoBehaviour Methods
        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDestroy()
        {
        }
        #endregion
    }
}
