using Quavarel;
using UnityEngine;

namespace Catastrophe
{
    /// <summary>
    /// The tap sensor of a coin stack dropped by <see cref="CoinDropper2"/>: tapping it collects its stack.
    /// <see cref="TimeLeft"/> counts down the coins' flight to the wallet.
    /// </summary>
    public class CollectableStack : KoBaseMonoBehaviour
    {
        public int stackIndex;
        public bool touch;
        public IGlobalUI GlobalUI;

        public float TimeLeft { get; set; }

        public void Reset()
        {
            touch = false;
            TimeLeft = 0f;
        }

        protected void Update()
        {
            if (TimeLeft > 0f)
            {
                TimeLeft = Mathf.Max(0f, TimeLeft - Time.deltaTime);
            }
        }

        protected void OnMouseDown()
        {
            if (!touch)
            {
                touch = true;
                CoinDropper2.CollectStackAt(stackIndex);
            }
        }
    }
}
