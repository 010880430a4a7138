/*
 * Enables a button only while the player holds at least the last cost announced on costEventName
 * in the chosen currency. The event stores the cost, and Update rechecks affordability every
 * frame, so the button follows currency changes without further events. Until an event arrives the
 * cost is 0.
 */
using UnityEngine;
using Quavarel;
using Catastrophe;
using Quavarel.Managers;

namespace Catastrophe
{
    public class UICurrencyEnabler : KoBaseMonoBehaviour, IEventListener
    {
        public string costEventName;
        public UnityEngine.UI.Button uiButton;

        public CurrencyType currencyType;
        private double cost;

        protected override void Start()
        {
            KoEvents.RegisterEventListener(costEventName, this, EventListener);
        }

        protected override void OnDestroy()
        {
            // Unregisters this listener so events stop reaching a destroyed component.
            KoEvents.RemoveListener(this);
        }

        public void EventListener(EventParamsInfo epi)
        {
            cost = epi.GetParameter<double>(0, 0);
        }


        public void Update()
        {
            bool isEnabled = cost <= KoSingletonManager<PlayerInfo>.Get.GetCurrency(currencyType);
            uiButton.interactable = isEnabled;
        }
    }
}
