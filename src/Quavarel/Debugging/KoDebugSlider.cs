using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.Debugging
{
    /// <summary>
    /// A slider of the debugger's shop panel for an amount of a currency.
    /// </summary>
    public class KoDebugSlider : KoBaseMonoBehaviour
    {
        [SerializeField]
        protected Text label;

        [SerializeField]
        protected Slider slider;

        public void Initialize(string currency, float minValue, float maxValue)
        {
            label.text = currency;
            slider.minValue = minValue;
            slider.maxValue = maxValue;
            slider.value = minValue;
        }
    }
}
