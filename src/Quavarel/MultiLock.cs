/*
 * Tracks a set of distinct named locks, and the owner counts as locked while at least one lock is
 * held. Each lock is released with Unlock using the same KoNamedLock it was taken with.
 */
using System.Collections.Generic;
using Quavarel.Utils;

namespace Quavarel
{
    /// <summary>
    /// Locked while any <see cref="KoNamedLock"/> holds it.
    /// </summary>
    public class MultiLock
    {
        #region Variables
        protected List<KoNamedLock> locks = new List<KoNamedLock>();
        #endregion

        #region Properties
        public bool IsLocked
        {
            get { return locks.Count > 0; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Holds the lock. Returns false if that lock already holds it.
        /// </summary>
        public bool Lock(KoNamedLock namedLock)
        {
            // Refusing nulls and duplicates keeps each lock listed once, so a single Unlock fully
            // releases it.
            if (namedLock == null || locks.Contains(namedLock))
            {
                return false;
            }
            locks.Add(namedLock);
            return true;
        }

        public void Unlock(KoNamedLock namedLock)
        {
            // Unlocking a lock that is not held does nothing, because List.Remove just returns
            // false.
            locks.Remove(namedLock);
        }

        public IEnumerable<string> GetLockNames()
        {
            List<string> names = new List<string>();
            for (int i = 0; i < locks.Count; i++)
            {
                // The names come out in the order the locks were taken.
                names.Add(locks[i].Name);
            }
            return names;
        }
        #endregion
    }
}
