/*
 * Keeps a table of UI prototypes keyed by a hash of their string IDs. Awake starts a coroutine
 * that waits, one fixed update at a time, until the loader exists and has finished and the
 * sideloading cache exists and is loaded. It then reads the prototype JSON list and fills the
 * table. GetPrototype hashes the requested ID the same way. Any lookup made before the coroutine
 * finishes, or after the asset fails to load, returns null.
 */
using Quavarel;
using Quavarel.Managers;
using Quavarel.Sideloading;
using Quavarel.UI;
using System.Collections.Generic;
using UnityEngine;

namespace Catastrophe
{
    /// <summary>
    /// Handles all things UI
    /// </summary>
    public class CatUIManager : UIManager
    {
        public const string PROTOTYPE_ASSET_PATH = "StaticData/Prototypes";
        public const string TOOLTIP_ASSET_PATH = "StaticData/Tooltips";

        #region Protected Variables

        /// <summary>Dictionary of all the prototypes that can be instantiated based on IDs.
        /// We use ints for access speed</summary>
        protected Dictionary<uint, IUIPrototype> prototypes = new Dictionary<uint, IUIPrototype>();

        #endregion

        protected override void Awake()
        {
            base.Awake();

            StartCoroutine(LoadPrototypes());
        }

        #region Prototypes

        /// <summary> Loads the prototypes from the static data asset once loading has finished </summary>
        protected System.Collections.IEnumerator LoadPrototypes()
        {
            // Each Exists test comes before the matching Get, and the short-circuit || means Get
            // is not reached until the singleton exists.
            while (KoSingletonManager<KoLoader>.Exists == false ||
                   KoSingletonManager<KoLoader>.Get.IsLoading ||
                   KoSingletonManager<KoSideloadingCache>.Exists == false ||
                   KoSingletonManager<KoSideloadingCache>.Get.IsLoaded == false)
            {
                yield return new WaitForFixedUpdate();
            }

            List<UIPrototypeData> data = KoAssetLoader.LoadJSONList<UIPrototypeData>(PROTOTYPE_ASSET_PATH, true, true);
            if (data != null)
            {
                for (int i = 0; i < data.Count; ++i)
                {
                    UIPrototypeData entry = data[i];
                    // Entries are stored by hashed ID, so a later entry with the same hash
                    // replaces the earlier one.
                    prototypes[HashedString.StringToUInt(entry.ID)] = entry;
                }
            }
            else
            {
                Debug.LogError("[CatUIManager] LoadPrototypes: Could not load asset");
            }
        }

        /// <summary>Retrieves the prototype</summary>
        public override IUIPrototype GetPrototype(string prototypeID)
        {
            IUIPrototype proto = null;

            // On a miss, TryGetValue leaves proto null, so callers get null rather than an
            // exception.
            prototypes.TryGetValue(HashedString.StringToUInt(prototypeID), out proto);

            return proto;
        }
        #endregion
    }
}
