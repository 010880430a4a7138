/*
 * Groups the widgets of one upgrade button: button, cost and label texts, coin and sword images,
 * DPS readout, and scale texts, plus a FriendlyNum for the cost text. It has only public fields
 * and no methods.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Catastrophe
{
    public class UpgradeButtonRefs
    {
        public GameObject buttonGO;

        public Button upgradeButton;
        public Text upgradeCost;
        public UnityEngine.UI.Text upgradeText;
        public Image coin;
        public Text starsNeeded;
        public Image swordArt;
        public Text dpsDiffText;
        public Text dpsHeaderText;
        public GameObject dpsReadout;
        public Image dpsSword;
        public Image buttonImage;

        public FriendlyNum upgradeCostText;

        public GameObject scaleRoot;
        public Text scaleText;
        public Text idealScaleText;
    }
}
