using UnityEngine;

namespace Quavarel.Managers
{
    /// <summary>
    /// A component of which the game uses one instance, reached through <see cref="Get"/>.
    /// </summary>
    public abstract class KoSingletonManager<T> : KoBaseMonoBehaviour where T : MonoBehaviour
    {
        #region Variables
        private static T instance;
        #endregion

        #region Static Interface
        /// <summary>
        /// The instance. If none exists, the one in the scene is found, else one is created.
        /// </summary>
        public static T Get
        {
            get
            {
                if (GetAsIs == null && !typeof(T).IsAbstract)
                {
                    GameObject go = new GameObject(typeof(T).Name);
                    instance = go.AddComponent<T>();
                }
                return instance;
            }
        }

        /// <summary>
        /// The instance, or null if none exists.
        /// </summary>
        public static T GetAsIs
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                }
                return instance;
            }
        }

        public static bool Exists
        {
            get { return GetAsIs != null; }
        }

        /// <summary>
        /// Forgets the current instance.
        /// </summary>
        public static void Dump()
        {
            instance = null;
        }
        #endregion

        #region MonoBehaviour Methods
        protected override void Awake()
        {
            base.Awake();
            T self = this as T;
            if (self != null)
            {
                instance = self;
            }
        }

        protected override void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
            base.OnDestroy();
        }
        #endregion
    }
}
