/*
 * A selectable cat tile in the lock-in panel. Tapping an unlocked tile toggles its highlight mask
 * and reports the cat to the panel, which toggles it in or out of the selection.
 */
using UnityEngine;
using Quavarel;
using UnityEngine.UI;

namespace Catastrophe {
    public class CatLockInEntry : KoBaseMonoBehaviour {
        public Image icon;
        [SerializeField]
        GameObject mask;

        ICatEntry data;
        [HideInInspector]
        public ICatSelect panel;
        [SerializeField]
        GameObject lockImage;

        bool isLocked = false;
        public bool IsLocked {
            get {
                return isLocked;
            }
            set {
                // Stores the value and shows or hides the lock image in one step.
                lockImage.SetActive(isLocked = value);
            }
        }

        public ICatEntry Data {
            get {
                return data;
            }
            set {
                data = value;
            }
        }

        public void SelectEntry() {

            if (isLocked) {
                return;
            }

            mask.SetActive(!mask.activeSelf);
            panel.SetCat(data);
        }
    }
}
