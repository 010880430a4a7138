using System;

namespace Quavarel.UI
{
    /// <summary>
    /// Handle to a UI entity spawned (or waiting to be spawned) by a <see cref="UIManager"/>.
    /// </summary>
    public class UIHandle
    {
        #region Fields
        /// <summary>The spawned entity, null until the entity has been spawned.</summary>
        public IUIEntity entity;

        /// <summary>The prototype the entity is spawned from.</summary>
        public IUIPrototype prototype;

        /// <summary>The instantiated <c>GameObject</c> of the entity.</summary>
        public object instance;

        /// <summary>True from the spawn of the entity until it is despawned.</summary>
        public bool isAlive;

        /// <summary>True once the entity has been spawned.</summary>
        public bool hasBeenSpawned;

        /// <summary>Sorting layer; higher layers are sorted first.</summary>
        public int layerZ;
        #endregion

        #region Special
        public UIHandle()
        {
            SpawnedTime = DateTime.Now;
        }
        #endregion

        #region Properties
        /// <summary>When the handle was made; entities on the same layer are sorted by it.</summary>
        public DateTime SpawnedTime { get; protected set; }

        /// <summary>True while the entity is alive or still waiting to be spawned.</summary>
        public bool IsAliveOrWaiting
        {
            get { return isAlive || !hasBeenSpawned; }
        }
        #endregion
    }
}
