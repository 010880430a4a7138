/*
 * Gives access to the UIEntityBase on the same GameObject and forwards Close and AnimateAndClose
 * to it, doing nothing when no entity is found.
 */
using UnityEngine;

namespace Quavarel.UI
{
    /// <summary>
    /// A proxy which can be used to reference to the entity.
    /// </summary>
    [DisallowMultipleComponent]
    public class UIEntityProxy : KoBaseMonoBehaviour
    {
        protected UIEntityBase entityBase;

        public UIEntityBase Entity
        {
            get
            {
                // Looked up lazily and cached. Unity's overloaded boolean test also treats a
                // destroyed component as missing, so in that case it is fetched again.
                if (!entityBase)
                {
                    entityBase = GetComponent<UIEntityBase>();
                }
                return entityBase;
            }
        }

        protected override void OnDestroy()
        {
            entityBase = null;
            base.OnDestroy();
        }

        public void Close()
        {
            if (Entity)
            {
                Entity.Close();
            }
        }

        public void AnimateAndClose()
        {
            if (Entity)
            {
                Entity.AnimateAndClose();
            }
        }
    }
}
