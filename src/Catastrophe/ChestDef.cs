/*
 * Serializable pairing of a chest's root object and slider image.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe {
    [Serializable]
    public class ChestDef {
        public GameObject chestRoot;
        public Image chestSlider;
    }
}
