/*
 * Runs a dialogue panel that closes itself after a delay, lifting tagged secondary objects above
 * other UI while it is open. On initialize it finds the objects for each tag in
 * data.secondaryBlockingRoots, gives them an override-sorting canvas and starts the close timer.
 * On terminate it may destroy the canvases it added.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Quavarel.UI
{
    public class KoDialogueWaitEntity : KoDialoguePanelBase
    {
        /// <summary>
        /// Only canvases this panel created are tracked, so canvases already on an object are left
        /// in place at terminate.
        /// </summary>
        protected List<Canvas> secondaryCanvases = new List<Canvas>();

        public override void OnInitialize(params object[] args)
        {
            base.OnInitialize(args);

            if (data != null)
            {
               if (data.secondaryBlockingRoots != null)
               {
                  data.secondaryBlockingRoots.ForEach((string secondaryTag) => {
                     IList<KoDialogueTag> blockObjects = KoDialogueTag.FindAllTags(secondaryTag);
                     for (int i = 0; i < blockObjects.Count; ++i)
                     {
                        GameObject blockObject = blockObjects[i].gameObject;
                        if (blockObject)
                        {
                           SetTutorialCanvasOrderForSecondaryObject(blockObject);
                        }
                     }
                  });
               }

               StartCoroutine(CloseAfterTime(data.initializeDelaySeconds, data.initializeDelayFrames));
            }
        }

        public override void OnTerminate()
        {
            if (secondaryCanvases != null)
            {
               if (data != null && data.shouldRemoveSecondaryBlockers)
               {
                  secondaryCanvases.ForEach(delegate(Canvas canvas) {
                      if (canvas)
                      {
                          // Destroys just the Canvas component after 0.2 seconds and leaves the
                          // object itself.
                          Destroy(canvas, 0.2f);
                      }
                  });
               }

               // The list is cleared whether or not the canvases were destroyed.
               secondaryCanvases.Clear();
            }

            base.OnTerminate();
        }

        /// <summary>
        /// Waits in unscaled real time, then for the given number of end-of-frame steps; e.g. 0.5
        /// and 2 close the panel after half a second plus two frames.
        /// </summary>
        protected IEnumerator CloseAfterTime(float seconds, int frames)
        {
            yield return new WaitForSecondsRealtime(seconds);

            while (frames-- > 0)
            {
                yield return new WaitForEndOfFrame();
            }

            AnimateAndClose();
        }

        protected void SetTutorialCanvasOrderForSecondaryObject(GameObject blockedObject)
        {
            // only add a dialog canvas if this panel has a background
            if(blockedObject != null && data.hasBlackground) {
               Canvas dialogCanvas = blockedObject.GetComponent<Canvas>();
               if(dialogCanvas == null) {
                  dialogCanvas = blockedObject.AddComponent<Canvas>();
                  secondaryCanvases.Add(dialogCanvas);
               }

               // overrideSorting makes this nested canvas use its own sorting layer and order,
               // TutorialLayer at 2, instead of inheriting its parent's.
               dialogCanvas.overrideSorting = true;
               dialogCanvas.sortingLayerID = SortingLayer.NameToID("TutorialLayer");
               dialogCanvas.sortingOrder = 2;
            }
        }
    }
}
