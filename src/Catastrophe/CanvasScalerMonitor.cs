/*
 * Watches the screen every frame, even in edit mode, and adapts a canvas to portrait or landscape.
 * Update tracks the canvas size in canvas units and compares the screen's orientation with the
 * orientation of the CanvasScaler's reference resolution. On a mismatch it swaps the reference
 * resolution, mirrors the match weight and moves UI children between the two layout containers. On
 * any size change it rescales the listed side and main panels. Start must find a CanvasScaler on
 * the same object, because Update uses it without a check.
 */
using UnityEngine;
using UnityEngine.UI;
using Quavarel;

namespace Catastrophe {
    [ExecuteInEditMode]
    public class CanvasScalerMonitor : MonoBehaviour {
        public GameObject activeForLandscape;
        public GameObject activeForPortrait;
        public RectTransform[] specialLandscapeScaling;
        public RectTransform[] specialMainPanelScaling;
        public RectTransform[] specialSidePanelScaling;
        public GameObject[] dissableOnPortrait;
        public GameObject[] dissableOnLandscape;

        CanvasScaler mCanvasScaler;

        Vector2 mSize;
        public Vector2 CanvasSize {
            get {
                return mSize;
            }
        }

        bool mLandscape;
        public bool Landscape {
            get {
                return mLandscape;
            }
        }

        void Start() {
            mCanvasScaler = GetComponent<CanvasScaler>();
            if (mCanvasScaler == null) {
                Debug.LogError(string.Format("{0} does not have a CanvasScaler", gameObject.name));
            }
        }

        void Update() {
            RectTransform rectTrans = (RectTransform)mCanvasScaler.transform;
            var globalScale = rectTrans.localScale;
            // Dividing screen pixels by the canvas's own scale gives the size in canvas units; for
            // example, a 1536-pixel-wide screen at scale 2 is 768 units wide.
            Vector2 newSize = new Vector2(Screen.width / globalScale.x, Screen.height / globalScale.y);
            bool updated = mSize != newSize;
            if (mSize != newSize) {
                mSize = newSize;
            }

            mLandscape = (Screen.width > Screen.height);
            // The reference resolution's orientation records which layout is currently applied, so
            // the swap below runs once per orientation change.
            bool currentLandscape = mCanvasScaler.referenceResolution.x > mCanvasScaler.referenceResolution.y;
            if (mLandscape != currentLandscape) {
                float temp = mCanvasScaler.referenceResolution.x;
                float temp2 = mCanvasScaler.referenceResolution.y;
                mCanvasScaler.referenceResolution = new Vector2(temp2, temp);

                if (mCanvasScaler.screenMatchMode == CanvasScaler.ScreenMatchMode.MatchWidthOrHeight) {
                    // Mirroring the weight keeps the same physical axis matched after width and
                    // height trade places; for example, 0.3 becomes 0.7.
                    mCanvasScaler.matchWidthOrHeight = 1.0f - mCanvasScaler.matchWidthOrHeight;
                }

                PerformObjectMove(mLandscape);
            }

            if (updated) {
                UpdateLandscapeScaling(mLandscape);
            }
        }

        void PerformObjectMove(bool landscape) {
            GameObject active = landscape ? activeForPortrait : activeForLandscape;
            GameObject toBecomeActive = landscape ? activeForLandscape : activeForPortrait;

            GameObject[] toDisable = landscape ? dissableOnLandscape : dissableOnPortrait;
            GameObject[] toEnable = landscape ? dissableOnPortrait : dissableOnLandscape;

			// Children are paired by name: each child of the container being left has its own
			// children re-parented into the same-named child of the other container. The count
			// comes from the portrait container, so both containers are expected to hold matching
			// children.
			int count = activeForPortrait.transform.childCount;
            for (int i = 0; i < count; ++i) {
                Transform childToLeave = active.transform.GetChild(i);
                Transform corSlottedTransform = toBecomeActive.transform.Find(childToLeave.name);
                // chi never advances because SetParent removes the child from childToLeave, so
                // index 0 always holds the next child until none remain.
                for (int chi = 0; chi < childToLeave.childCount;) {
                    Transform turd = childToLeave.GetChild(chi);
                    turd.transform.SetParent(corSlottedTransform, false);
                }
            }

            for (int i = 0; i < toDisable.Length; ++i) {
                toDisable[i].SetActive(false);
            }

            for (int i = 0; i < toEnable.Length; ++i) {
                toEnable[i].SetActive(true);
            }
        }

        void ActivateGOArray(GameObject[] goArray, bool active) {
            for (int i = 0; i < goArray.Length; ++i) {
                goArray[i].SetActive(active);
            }
        }

        void UpdateLandscapeScaling(bool landscape) {
            RectTransform rectTrans = (RectTransform)mCanvasScaler.transform;

            if (specialSidePanelScaling != null) {
                // In landscape the side panels scale by the width left over beyond the reference
                // width, per 768 units; for example, a rect width of 2048 and a reference width of
                // 1536 give 512 / 768, about 0.67.
                float newScaleAmount = landscape ? (rectTrans.rect.width - mCanvasScaler.referenceResolution.x) / 768.0f : 1.0f;
                Vector3 newScale = Vector3.one * newScaleAmount;
                for (int i = 0; i < specialSidePanelScaling.Length; ++i) {
                    specialSidePanelScaling[i].localScale = newScale;
                }
            }

            if (specialMainPanelScaling != null) {
                float newScaleAmount = landscape ? 1.333333333333f : 1.0f;
                Vector3 newScale = Vector3.one * newScaleAmount;

                for (int i = 0; i < specialMainPanelScaling.Length; ++i) {
                    specialMainPanelScaling[i].localScale = newScale;
                }
            }
        }
    }
}
