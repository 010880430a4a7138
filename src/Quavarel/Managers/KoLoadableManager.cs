using UnityEngine;

namespace Quavarel.Managers
{
    /// <summary>
    /// A singleton that <see cref="KoLoader"/> loads at boot. It lives across scenes until the game is cobbled.
    /// </summary>
    public abstract class KoLoadableManager<T> : KoSingletonManager<T> where T : KoBaseMonoBehaviour, ILoadable
    {
        #region Properties
        public bool IsLoaded { get; set; }

        public virtual int LoadPrority
        {
            get { return 0; }
        }
        #endregion

        #region MonoBehaviour Methods
        protected override void Awake()
        {
            base.Awake();
            DontDestroyOnLoad(transform.root.gameObject);
        }
        #endregion
    }
}
