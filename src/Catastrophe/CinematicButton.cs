using Quavarel;
using UnityEngine;

namespace Catastrophe
{
    /// <summary>
    /// Toggles the cinematic view: the game UI is hidden while <see cref="State"/> is on.
    /// </summary>
    public class CinematicButton : KoBaseMonoBehaviour
    {
        [SerializeField]
        protected GameObject[] hideInCinematic;

        public bool State { get; protected set; }

        public void Toggle()
        {
            State = !State;
            if (hideInCinematic != null)
            {
                for (int i = 0; i < hideInCinematic.Length; i++)
                {
                    if (hideInCinematic[i] != null)
                        hideInCinematic[i].SetActive(!State);
                }
            }
        }
    }
}
