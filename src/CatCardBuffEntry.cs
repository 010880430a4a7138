/*
 * Shows one cat bonus as an icon with a localized level label. Clicking it broadcasts the bonus
 * and then a shared selection event, and turns on its own border. Every entry listens for that
 * selection event and hides its border when it arrives.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Quavarel;
using Quavarel.UI;
using Quavarel.Managers;

public class CatCardBuffEntry : KoBaseMonoBehaviour, IEventListener {

	public const string SELECTED_ABILITY = "selected_ability";

	public Image icon;
	public Image border;
	public GameObject empty;
	public Text desc;

	protected CatBonus bonus;

	private bool isSelected;

	protected override void Start() {
		base.Start();

		// Each entry subscribes to the same event name, so a click on any entry reaches every
		// registered entry's BorderOff.
		KoEvents.RegisterEventListener(SELECTED_ABILITY, this, (epi) => {
			BorderOff();
		});
	}

	public void SetData(CatBonus data, bool isFirst, bool isSaturated, bool isEmpty=false) {
		Dictionary<string, string> replacements = new Dictionary<string, string>();

		icon.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/New UI Atlas", data.spriteID);
		bonus = data;

		replacements.Add("level", KoLocalizationManager.Get.FormatNumber(data.level) );
		desc.text = KoLocalizationManager.Get.Translate("ui_level", replacements);

		KoImageTools.SaturateSprite(icon, isSaturated, true);

		border.gameObject.SetActive(false);

		// The flag is inverted for the empty object, so only one of empty and the level text is
		// visible at a time.
		empty.SetActive(!isEmpty);
		desc.gameObject.SetActive(isEmpty);
		GetComponent<Button>().interactable = isEmpty;

		isSelected = false;
		isFirst = false;
	}

	public void SetBorder() {
		border.gameObject.SetActive(true);
	}

	public void Clicked() {
		// The value is shifted down by one before it is sent; for example, a bonus value of 3 is
		// dispatched as 2.
		KoEvents.DispatchEvent( CatCardEntry.BONUS_CLICKED, bonus.descID, bonus.value - 1);

		KoEvents.DispatchEvent( SELECTED_ABILITY );

		isSelected = true;
		// This entry's border is turned on only after the selection event has been dispatched.
		border.gameObject.SetActive(true);
		isSelected = false;

	}

	public void BorderOff() {
		if(!isSelected) {
			border.gameObject.SetActive(false);
		}
		isSelected = false;
	}

}
