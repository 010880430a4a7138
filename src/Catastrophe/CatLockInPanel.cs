/*
 * Popup that lets the player pay hard currency to lock in chosen cats. SetUpPanel, run on
 * initialize, rebuilds one CatLockInEntry per ticker save and per inventory cat. Entries call
 * SetCat to toggle a cat in the pending selection, which reprices the lock-in from the
 * CatLockInCost curve. AttemptPurchase charges for and locks the selection, relocks the collared
 * ticker cats gathered during setup, and closes. Showing and Canceled report the panel's state to
 * callers.
 */
using UnityEngine;
using Quavarel.UI;
using System.Collections.Generic;
using UnityEngine.UI;
using Quavarel.Managers;
using Quavarel;

namespace Catastrophe {
    public class CatLockInPanel : UIPopupBase, ICatSelect {

        private const string ICON_PATH = "Art/CatSprite(NotAnim)/";
        private const string LOCK = "ui_lock";
        private const string TITLE_LOC = "locking_panel_title";
        private const string DESC_LOC = "locking_panel_no_cats";

        public GameObject prefab;
        public GameObject container;
        /// <summary>
        /// The cost display.
        /// </summary>
        public Text price;
        
        /// <summary>
        /// showing mirrors whether the panel is active; canceled records the argument of the last
        /// Close.
        /// </summary>
        bool showing = false;
        bool canceled = false;

        List<CatLockInEntry> entries = new List<CatLockInEntry>();
        /// <summary>
        /// lockIns is the pending selection toggled by entries; relockIns holds the ticker cats
        /// that were collared when the panel was built, and these are relocked whenever the panel
        /// closes through AttemptPurchase.
        /// </summary>
        List<ICatEntry> lockIns = new List<ICatEntry>();
        List<ICatEntry> relockIns = new List<ICatEntry>();


        public override void OnInitialize(object[] args) {
            base.OnInitialize(args);

            SetUpPanel();
        }

        public void SetUpPanel() {
            showing = true;

            int i = 0;
            // i stays 0 because RemoveAt shifts the list down, so each pass removes and destroys
            // the first remaining entry until the list is empty.
            while (i < entries.Count) {
                GameObject destroy = entries[i].gameObject;
                entries.RemoveAt(i);
                Destroy(destroy);
            }

            lockIns.Clear();

            price.text = CatLocalizationManager.Get.Translate(LOCK, new Dictionary<string, string> {
                                { "amount", " 0 HC" }
                            });

            // Ticker-save cats come first, and each takes its entry data from the save's
            // catInstance.
            for (i = 0; i < KoSingletonManager<PlayerInfo>.Get.tickerSaves.Count; ++i) {

                GameObject clone = Instantiate(prefab);
                clone.transform.SetParent(container.transform);
                clone.transform.localScale = new Vector3(1, 1, 1);
                CatLockInEntry lockInEntry = clone.GetComponent<CatLockInEntry>();

                var cat = KoSingletonManager<CharacterManager>.Get.GetCatData(KoSingletonManager<PlayerInfo>.Get.tickerSaves[i].CatID);

                lockInEntry.Data = KoSingletonManager<PlayerInfo>.Get.tickerSaves[i].catInstance;
                lockInEntry.panel = this;
                lockInEntry.IsLocked = lockInEntry.Data.IsLocked;
                lockInEntry.icon.sprite = (Sprite)Resources.Load(ICON_PATH + cat.fullSpriteID, typeof(Sprite));
                // Forces the tile's local z to 0 under the container while keeping its x and y.
                clone.transform.localPosition = new Vector3(clone.transform.localPosition.x, clone.transform.localPosition.y, 0);
                entries.Add(lockInEntry);

                if (KoSingletonManager<PlayerInfo>.Get.tickerSaves[i].Collared) {
                    relockIns.Add(lockInEntry.Data);
                }
            }

            var cats = CatInventoryManager.Get.GetItemsOfType<CatInstance>();

            for (i = 0; i < cats.Count; ++i) {
                CatInstance catInstance = cats[i];
                GameObject clone = Instantiate(prefab);
                clone.transform.SetParent(container.transform);
                clone.transform.localScale = new Vector3(1, 1, 1);
                CatLockInEntry lockInEntry = clone.GetComponent<CatLockInEntry>();

                var cat = catInstance.data;

                lockInEntry.Data = catInstance;
                lockInEntry.panel = this;
                lockInEntry.IsLocked = catInstance.IsLocked;
                lockInEntry.icon.sprite = (Sprite)Resources.Load(ICON_PATH + cat.fullSpriteID, typeof(Sprite));
                entries.Add(lockInEntry);
                clone.transform.localPosition = new Vector3(clone.transform.localPosition.x, clone.transform.localPosition.y, 0);
            }

            // With no ticker or inventory cats, the panel deactivates itself and reports that it
            // is not showing.
            if (entries.Count <= 0) {
                transform.gameObject.SetActive(false);
                showing = false;
            } else {
                transform.gameObject.SetActive(true);
                showing = true;
            }
        }

        public bool Showing {
            get {

                return showing;
            }
        }

        public void SetCat(ICatEntry cat) {
            if (lockIns.Contains(cat)) {
                lockIns.Remove(cat);
            } else {
                lockIns.Add(cat);
            }

            int count = lockIns.Count;

            // Cost is the curve value at the selection size, truncated to an int; for example,
            // selecting a second cat reads the curve at 2, and clearing the selection shows 0 HC
            // without reading the curve.
            int cost = count > 0 ? (int)KoSingletonManager<ModifierManager>.Get.GetCurveValue("CatLockInCost", count) : 0;

            price.text = CatLocalizationManager.Get.Translate(LOCK, new Dictionary<string, string> {
                                { "amount", " " + cost + " HC" }
                            });
        }

        public void AttemptPurchase() {

            if (lockIns.Count > 0) {
                // The curve is read again for the current count; with too little hard currency
                // nothing changes and the panel stays open.
                if (KoSingletonManager<PlayerInfo>.Get.HardCurrency >= KoSingletonManager<ModifierManager>.Get.GetCurveValue("CatLockInCost", lockIns.Count)) {
                    KoSingletonManager<PlayerInfo>.Get.SetCurrency(CurrencyType.Hard,
                                                                    KoSingletonManager<PlayerInfo>.Get.HardCurrency -
                                                                    KoSingletonManager<ModifierManager>.Get.GetCurveValue("CatLockInCost", lockIns.Count));

                    for (int i = 0; i < lockIns.Count; ++i) {
                        lockIns[i].LockCat();
                        // Each newly locked cat adds one to the CATS_PRESTIGED stat.
                        KoEvents.DispatchEvent("INCREMENT_STAT", "CATS_PRESTIGED", 1.0);
                    }

                    for (int i = 0; i < relockIns.Count; ++i) {
                        Debug.LogFormat("Relocked Cat: " + relockIns[i].Instance.data.name);
                        relockIns[i].LockCat();
                    }

                    Close(false);
                }
            } else {
                // With nothing selected there is no charge, but collared ticker cats are still
                // relocked before closing.
                for (int i = 0; i < relockIns.Count; ++i) {
                    Debug.LogFormat("Relocked Cat: " + relockIns[i].Instance.data.name);
                    relockIns[i].LockCat();
                }

                Close(false);
            }
        }

        public void Close(bool willCancel) {
            // AttemptPurchase closes with false, so Canceled reports true only when a caller
            // closes with willCancel set.
            canceled = willCancel;
            showing = false;
            AnimateAndClose();
        }

        public bool Canceled {
            get {
                return canceled;
            }
        }
    }
}
