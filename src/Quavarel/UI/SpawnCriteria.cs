using System.Collections.Generic;

namespace Quavarel.UI
{
    /// <summary>
    /// Conditions on the number of spawned entities of each <see cref="UIEntityType"/> that must hold
    /// before a spawn request made with <see cref="UIManager.SpawnWhenReady(string, SpawnCriteria, object[])"/> is carried out.
    /// </summary>
    public class SpawnCriteria
    {
        #region Fields
        /// <summary>The least number of entities of a type that must be spawned.</summary>
        public Dictionary<UIEntityType, int> minimunEntitiesSpawned;

        /// <summary>The most number of entities of a type that may be spawned.</summary>
        public Dictionary<UIEntityType, int> maximimumEntitiesSpawned;
        #endregion

        #region Static
        /// <summary>The entity is spawned when no other popup is open, so it is the only popup on screen.</summary>
        public static SpawnCriteria OnlyPopupEntity
        {
            get
            {
                return new SpawnCriteria()
                {
                    maximimumEntitiesSpawned = new Dictionary<UIEntityType, int>() { { UIEntityType.Popup, 0 } }
                };
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Orders requests so that those with fewer conditions come first.
        /// </summary>
        public int CompareTo(SpawnCriteria other)
        {
            return ConditionCount.CompareTo(other != null ? other.ConditionCount : 0);
        }

        private int ConditionCount
        {
            get
            {
                return (minimunEntitiesSpawned != null ? minimunEntitiesSpawned.Count : 0) +
                    (maximimumEntitiesSpawned != null ? maximimumEntitiesSpawned.Count : 0);
            }
        }
        #endregion
    }
}
