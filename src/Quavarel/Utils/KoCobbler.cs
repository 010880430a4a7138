/*
 * Resets the running game by tearing down its loaded objects and reloading a start scene. Start
 * launches a coroutine that broadcasts COBBLER_RESET_GAME and waits half a second. It then
 * destroys every GameObject holding an ILoadable component or a DestroyOnCobble marker, shuts down
 * KoEvents and fades the label out over about a second. Finally it loads sceneToLoad.
 */
using Quavarel;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Quavarel.Utils
{
    public class KoCobbler : KoBaseMonoBehaviour
    {
        public const string COBBLER_RESET_GAME = "cobblerResetGame";

        [SerializeField]
        protected Text label;
        [SerializeField]
        protected string sceneToLoad = "Bootstrap";

        protected List<GameObject> destroyedObjects = new List<GameObject>();

        protected override void Start()
        {
            base.Start();
            StartCoroutine(DelayDestroyLoaders());
        }

        public IEnumerator DelayDestroyLoaders()
        {
            destroyedObjects.Clear();
            KoEvents.DispatchEvent(COBBLER_RESET_GAME);
            yield return new WaitForSeconds(.5f);

            Component[] components = GameObject.FindObjectsOfType<Component>();
            foreach (Component comp in components)
            {
                if (comp != null && comp is ILoadable)
                {
                    GameObject go = comp.gameObject;
                    // GameObject.Destroy takes effect at the end of the frame, so the object still
                    // tests true here. destroyedObjects stops a second Destroy call when one
                    // object has several matching components.
                    if (go && !destroyedObjects.Contains(go))
                    {
                        destroyedObjects.Add(go);
                        GameObject.Destroy(go);
                    }
                }
            }
            DestroyOnCobble[] destroyObjects = GameObject.FindObjectsOfType<DestroyOnCobble>();
            foreach (DestroyOnCobble destroyable in destroyObjects)
            {
                if (destroyable && !destroyedObjects.Contains(destroyable.gameObject))
                {
                    destroyedObjects.Add(destroyable.gameObject);
                    GameObject.Destroy(destroyable.gameObject);
                }
            }
            // Events are shut down only after listeners have had the half-second to react to the
            // reset event and the objects are destroyed.
            KoEvents.Shutdown();

            KoLogger.Log(string.Format("{0} objects destroyed", destroyedObjects.Count));

            // count starts at 1 and drops by each frame's time, so the label's alpha reaches 0
            // after about one second.
            float count = 1f;
            while (count > 0f)
            {
                if (label)
                {
                    label.color = new Color(1f, 1f, 1f, count);
                }
                yield return new WaitForEndOfFrame();
                count -= Time.deltaTime;
            }
            
            KoSceneTools.LoadScene(sceneToLoad);
        }
    }
}
