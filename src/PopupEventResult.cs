/*
 * Shows the win, loss or expiry screen of an event quest and returns whether the player pressed
 * yes or no. OnInitialize reads the result, the expired flag and the background sprite, and
 * optionally reads a QuestData. It switches the win and lose visuals, the buttons and the text.
 * When the quest was won and has rewards, it shows the first reward of the latest completion. The
 * expired flag overrides the button setup, and the base initialization runs last, after the whole
 * layout is set.
 */
using System;
using Catastrophe;
using Quavarel;
using Quavarel.UI;
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PopupEventResult : UIPopupBase, IEventListener{
	public KoLocalizableText header;
	public KoLocalizableText desc;
	public KoLocalizableText loseText;
	public Image bg;
	public KoLocalizableText yesButtonText;
	public KoLocalizableText noButtonText;
	public Button yesButton;
	public Button noButton;
	public Button claimButton;
	public GameObject anim;

	[SerializeField]
	private Text title;
	[SerializeField]
	private Image catWinImage;
	[SerializeField]
	private Image winHeaderImage;
	[SerializeField]
	private Image loseHeaderImage;
	[SerializeField]
	private Image loseBossImage;
	[SerializeField]
	private Image catLoseImage;
	[SerializeField]
	private GameObject goldRight;
	[SerializeField]
	private GameObject goldLeft;
	[Space]
	[SerializeField]
	private GameObject nextRoundRewardRoot;
	[SerializeField]
	private Text nextRoundRewardLabel;
	[SerializeField]
	private Text rewardLabel;
	[SerializeField]
	private GameObject nextRoundRewardContainer;

	/// <summary>
	/// True when the event was won, which drives nearly every visibility toggle.
	/// </summary>
	private bool result;
	private QuestData data;
	
	public PopupEventResult() : base() {}

	/// <summary>
	/// Expects a bool result, a bool expired flag and a background Sprite, with an optional
	/// QuestData as the fourth argument.
	/// </summary>
	public override void OnInitialize(object[] args) {
		result = (bool)args[0];
		bool expired = (bool)args[1];
		// On a win these labels are set but both buttons are hidden, so only the claim button is
		// usable.
		yesButtonText.LocalizationID = result ? "event_shop" : "event_exit";
		noButtonText.LocalizationID = result ? "event_great" : "event_replay";
		yesButton.gameObject.SetActive(!result);
		noButton.gameObject.SetActive(!result);
		claimButton.gameObject.SetActive(result);
		// Expired wins over the result, so an expired event shows the expiry header even if it was
		// won.
		header.LocalizationID = expired ? "event_result_expire_head" : result ? "event_result_win_head" : "event_result_fail_head";
		goldRight.SetActive(result);
		goldLeft.SetActive(result);
		bg.gameObject.SetActive(true);
		bg.sprite = (Sprite)args[2];
		winHeaderImage.gameObject.SetActive(result);
		desc.gameObject.SetActive(result);
		loseText.gameObject.SetActive(!result);
		loseHeaderImage.gameObject.SetActive(!result);
		if(args.Length > 3) {
			data = (QuestData)args[3];
		}
		if(data != null) {
			desc.LocalizationID = data.winDescLoc;
			loseText.LocalizationID = data.defeatedDescLoc;
			// The lose art is either the boss sprite or the generic cat lose image, which is only
			// shown when one of the cat sprite IDs is set.
			if(!string.IsNullOrEmpty(data.bossSpriteId)) {
				loseBossImage.gameObject.SetActive(true);
				loseBossImage.sprite = KoAssetLoader.LoadSpriteFromAtlas(data.bossAtlasId, data.bossSpriteId);
			}else if(!string.IsNullOrEmpty(data.cat3SpriteId)) {
				catLoseImage.gameObject.SetActive(true);
			}else if(!string.IsNullOrEmpty(data.cat2SpriteId)) {
				catLoseImage.gameObject.SetActive(true);
			}else if(!string.IsNullOrEmpty(data.catSpriteId)) {
				catLoseImage.gameObject.SetActive(true);
			}

			QuestInstance instance = PlayerInfo.Get.GetQuestInstance(data);
			// Takes the rewards for the most recent completion, which assumes the completion count
			// was already increased for this win.
			List<QuestData.QuestRewardInfo> rewards = instance.GetRewards(instance.timesCompleted - 1);
			// Only the first reward is displayed; with no rewards or on a loss the reward area is
			// hidden.
			if(rewards.Count > 0 && result) {
				nextRoundRewardRoot.SetActive(true);
				// The preview prefab is loaded from Resources by the reward category's prefab name
				// plus the Preview suffix.
				GameObject prefab = Resources.Load<GameObject>(QuestRewardPopup.PrefabForRewardType(rewards[0].reward.Category.ParseEnum<RewardCategory>()) + "Preview");
				GameObject instance2 = GameObject.Instantiate(prefab);
				instance2.transform.SetParent(nextRoundRewardContainer.transform, false);
				QuestRewardEntry entry = instance2.GetComponent<QuestRewardEntry>();
				entry.InitializeWithIAwardable(rewards[0].reward);

				nextRoundRewardLabel.text = KoSingletonManager<KoLocalizationManager>.Get.Translate(data.eventType.ToString().ToLower() + "_complete_reward");
				rewardLabel.text = entry.labelValue;
			}else {
				nextRoundRewardRoot.SetActive(false);
			}
		}
		anim.SetActive(result);

		// An expired event shows only the yes button, whose label is event_shop or event_exit
		// depending on the result.
		if(expired) {
			yesButton.gameObject.SetActive(true);
			noButton.gameObject.SetActive(false);
			claimButton.gameObject.SetActive(false);
		}
		base.OnInitialize(args);
	}

	public void YesClicked() {
		// Yes returns true and No returns false; ClosePopup sets no return values.
		returnValues = new List<object>() {true};
		AnimateAndClose();
	}

	public void NoClicked() {
		returnValues = new List<object>() {false};
		AnimateAndClose();
	}

	public void ClosePopup() {
		AnimateAndClose();
	}
}
