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

        /// <summary>A destroyed component that listens to events stops listening.</summary>
        protected virtual void OnDestroy()
        {
            IEventListener listener = this as IEventListener;
            if (listener != null)
            {
                KoEvents.RemoveListener(listener);
            }
        }
        #endregion
    }
}
