/*
 * Component that holds level names assigned to it; Start is empty.
 */
using UnityEngine;

namespace Catastrophe
{
    public class GlobalSettings : MonoBehaviour
    {
        public string[] levelNames;


        // Use this for initialization
        void Start()
        {

        }
    }
}
