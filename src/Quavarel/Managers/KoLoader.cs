/*
 * Boots the game's systems. On Start a coroutine waits one frame, then registers every ILoadable
 * MonoBehaviour in the scene with its own LoadPrority. It then loads pending entries one at a
 * time, lowest priority first, with ties going to the one registered first. Each BeginLoad
 * coroutine is stepped by hand inside try/catch, so an exception marks only that system as failed
 * and the rest still load; without an exception, success comes from GetLoadResponse. After the
 * first pass it sets hasCompleted and dispatches LOADING_COMPLETE, and a system registered later
 * starts a new LoadPending pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Quavarel.Managers
{
    /// <summary>
    /// Boots the game: finds every <see cref="ILoadable"/>, loads them one after the other, lowest
    /// <see cref="ILoadable.LoadPrority"/> first, and dispatches <see cref="LOADING_COMPLETE"/> when all are done.
    /// </summary>
    public class KoLoader : KoSingletonManager<KoLoader>
    {
        #region Constants
        public const string LOG_CATEGORY = "Loader";
        public const string LOADING_COMPLETE = "loader|LOADING_COMPLETE";
        #endregion

        #region Types
        protected class Entry
        {
            public ILoadable loadable;
            public int priority;
            /// <summary>
            /// 1-based registration sequence (known.Count after the add), used only to break
            /// priority ties.
            /// </summary>
            public int order;
        }
        #endregion

        #region Variables
        /// <summary>
        /// Entries registered but not yet loaded. LoadPending removes each one just before loading
        /// it, so an entry registered mid-pass is picked up by the running loop.
        /// </summary>
        protected List<Entry> pending = new List<Entry>();
        /// <summary>
        /// Every system ever registered, never cleared. This makes a second Register of the same
        /// system a no-op, even after it has loaded or failed.
        /// </summary>
        protected List<ILoadable> known = new List<ILoadable>();
        /// <summary>
        /// Set only after the first full pass. Before that, a registration just joins pending and
        /// the boot pass loads it.
        /// </summary>
        protected bool hasCompleted;
        #endregion

        #region Properties
        public bool IsLoading { get; protected set; }
        public int TotalManagers { get; protected set; }
        public int LoadedManagers { get; protected set; }
        public int FailedManagers { get; protected set; }
        #endregion

        #region MonoBehaviour Methods
        protected override void Awake()
        {
            base.Awake();
            DontDestroyOnLoad(transform.root.gameObject);
            // Being true from Awake keeps Register from starting a second LoadPending while the
            // boot pass is still to come.
            IsLoading = true;
        }

        protected override void Start()
        {
            base.Start();
            StartCoroutine(LoadAll());
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Adds a system to load with the given priority. One already known is ignored; one registered after
        /// the boot has completed is loaded at once.
        /// </summary>
        public void Register(ILoadable loadable, int priority)
        {
            if (loadable != null && !known.Contains(loadable))
            {
                known.Add(loadable);
                pending.Add(new Entry { loadable = loadable, priority = priority, order = known.Count });
                TotalManagers++;

                // Starts a pass only when none is running. If one is running, the new entry is
                // already in pending and the running loop reaches it.
                if (hasCompleted && !IsLoading)
                {
                    IsLoading = true;
                    StartCoroutine(LoadPending());
                }
            }
        }
        #endregion

        #region Loading
        protected IEnumerator LoadAll()
        {
            // Let every object of the scene wake and start before the systems are collected.
            yield return null;

            MonoBehaviour[] behaviours = FindObjectsOfType<MonoBehaviour>();
            for (int i = 0; i < behaviours.Length; i++)
            {
                ILoadable loadable = behaviours[i] as ILoadable;
                if (loadable != null)
                {
                    // Register skips systems already registered by hand before this scan, and
                    // those keep the priority they were first given.
                    Register(loadable, loadable.LoadPrority);
                }
            }

            KoLogger.Log(LOG_CATEGORY, string.Format("[KoLoader] Loading {0} managers", TotalManagers));

            // Waits for every pending load to finish before marking completion and dispatching the
            // event.
            yield return StartCoroutine(LoadPending());

            hasCompleted = true;
            KoLogger.Log(LOG_CATEGORY, string.Format("[KoLoader] Loading complete: {0} loaded, {1} failed", LoadedManagers, FailedManagers));
            KoEvents.DispatchEvent(LOADING_COMPLETE);
        }

        /// <summary>
        /// Loads the registered systems not loaded yet, lowest priority first, then the first registered.
        /// </summary>
        protected IEnumerator LoadPending()
        {
            while (pending.Count > 0)
            {
                Entry next = pending[0];
                // Linear scan for the smallest priority and then the smallest order. Pending (0,
                // order 1), (-5, order 2), (0, order 3) loads order 2, then 1, then 3.
                for (int i = 1; i < pending.Count; i++)
                {
                    Entry entry = pending[i];
                    if (entry.priority < next.priority || (entry.priority == next.priority && entry.order < next.order))
                    {
                        next = entry;
                    }
                }
                pending.Remove(next);

                yield return StartCoroutine(Load(next));
            }

            IsLoading = false;
        }

        protected IEnumerator Load(Entry entry)
        {
            ILoadable loadable = entry.loadable;
            string name = loadable.GetType().Name;
            bool failed = false;

            MonoBehaviour behaviour = loadable as MonoBehaviour;
            // Unity's overloaded == reports a destroyed object as null while the C# reference is
            // not null. The object cast checks the real reference, so only destroyed behaviours
            // land here; loadables that are not MonoBehaviours give a null cast and go to the else
            // branch.
            if ((object)behaviour != null && behaviour == null)
            {
                // Destroyed before its turn came.
                failed = true;
            }
            else
            {
                KoLogger.Log(LOG_CATEGORY, string.Format("[KoLoader] Loading {0} (priority {1})", name, entry.priority));

                IEnumerator routine = null;
                try
                {
                    // If BeginLoad throws, routine stays null, the stepping loop is skipped and
                    // the system counts as failed.
                    routine = loadable.BeginLoad();
                }
                catch (Exception e)
                {
                    KoLogger.LogException(e);
                    failed = true;
                }

                // MoveNext is called by hand because C# does not allow yield return inside a try
                // that has a catch. Each step is guarded, and the yield happens outside the try.
                while (routine != null)
                {
                    object current = null;
                    try
                    {
                        if (!routine.MoveNext())
                        {
                            break;
                        }
                        current = routine.Current;
                    }
                    catch (Exception e)
                    {
                        KoLogger.LogException(e);
                        failed = true;
                        break;
                    }
                    // Passes each yielded value (null, a wait, a nested coroutine) to Unity, so
                    // the system's own waits are honoured between steps.
                    yield return current;
                }

                if (!failed)
                {
                    // Consulted only when no exception occurred. A system whose response says
                    // failure counts as failed even though its coroutine finished.
                    failed = !loadable.GetLoadResponse().success;
                }
            }

            if (failed)
            {
                FailedManagers++;
                // The log message comes from GetLoadResponse in every failure case, including
                // exceptions and destroyed behaviours.
                KoLogger.LogError(LOG_CATEGORY, string.Format("[KoLoader] Failed to load {0}: {1}", name, loadable.GetLoadResponse().message));
            }
            else
            {
                // IsLoaded is set only on success. A failed system stays unloaded and is never
                // retried, since it has left pending and remains in known.
                loadable.IsLoaded = true;
                LoadedManagers++;
                KoLogger.Log(LOG_CATEGORY, string.Format("[KoLoader] Loaded {0}", name));
            }
        }
        #endregion
    }
}
