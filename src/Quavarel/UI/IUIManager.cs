/*
 * Declares what a UI manager offers: looking up prototypes, spawning entities from a prototype or
 * its ID for a handle, despawning by handle or prototype ID, and hiding, sorting and animating
 * entities.
 */
namespace Quavarel.UI
{
    /// <summary>
    /// Spawns, sorts, animates and despawns UI entities.
    /// </summary>
    public interface IUIManager
    {
        int AnimationCount { get; }

        IUIPrototype GetPrototype(string prototypeID);

        UIHandle Spawn(IUIPrototype prototype, params object[] args);

        UIHandle Spawn(string prototypeID, params object[] args);

        /// <summary>
        /// Like Spawn, but the returned handle is typed to the entity class.
        /// </summary>
        UITHandle<EntityType> SpawnEntityType<EntityType>(IUIPrototype prototype, params object[] args) where EntityType : class, IUIEntity;

        bool DespawnHandle(UIHandle handle);

        bool DespawnHandle(UIHandle handle, UIAnimator animator);

        bool DespawnID(string prototypeID);

        void HideEntity(UIHandle handle);

        void Sort(UIHandle handle, bool popupOpening);

        UIAnimator AnimateEntity(IUIAnimation animation, UIAnimationCallback callback = null, float timeScale = 1.0f, float startTime = 0.0f);
    }
}
