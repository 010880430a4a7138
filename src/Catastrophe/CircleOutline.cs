using UnityEngine;

namespace Catastrophe
{
    /// <summary>
    /// A round outline drawn around a UI graphic (the highlight of a selected entry); turned on and off with enabled.
    /// </summary>
    public class CircleOutline : MonoBehaviour
    {
        public Color effectColor = Color.white;
        public float effectDistance = 2f;
        public int circleCount = 2;
    }
}
