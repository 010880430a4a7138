/*
 * Lists rewarded video ad offers once the player has progressed far enough. OnInitialize turns off
 * the in and out animations and shows the offline marker when no ad is ready or there is no
 * internet. It then either spawns one VideoAdEntry per offered reward or explains the location
 * needed. Finally it listens for the adWatched and AdEnded events, each of which calls Refresh to
 * mark the ad screen as seen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Quavarel;
using Quavarel.UI;
using Quavarel.Managers;
using Catastrophe;
using CatQuestEventType = Catastrophe.QuestData.QuestType;

public class PopupVideoAds : UIPopupBase, IEventListener
{
	[Header("General")]
	[SerializeField]
	protected Transform container;
	[SerializeField]
	protected GameObject prefab;

	[Header("Appearance")]
	[SerializeField]
	protected Text descLabel;
	[SerializeField]
	protected Text noRewardsLabel;

	[Header("Ad Store")]
	[SerializeField]
	protected GameObject adStoreButton;
	public GameObject offline;

	protected List<VideoAdEntry> entries = new List<VideoAdEntry>();

	protected override void Awake()
	{
		HideCanvasGroup();
		base.Awake();
	}

	public static bool ShouldShowAdButton()
	{
		// Any one condition is enough: a location past the minimumAdLocation value, at least one
		// lifetime prestige, or a current quest other than the basic tutorial.
		return PlayerInfo.Get.location > StaticVariables.Get.GetInt("minimumAdLocation")
				|| KoStatManager.Get.GetStat("lifetime", "TIMES_PRESTIGED") > 0
				|| (CatQuestManager.Get.CurrentQuest != null && CatQuestManager.Get.CurrentQuest.Data.id != "quest_tutorial_basic");
	}

	public override void OnInitialize(object[] args)
	{
		base.OnInitialize(args);
		inAnimation = null;
		outAnimation = null;

		List<AdRewardData> options = CatAds.Get.adRewards;
		offline.SetActive(!CatAds.Get.IsAdReady || Application.internetReachability == NetworkReachability.NotReachable);

		if(ShouldShowAdButton())
		{
			for (int i = 0; i < options.Count; i ++)
			{
				
				// Every reward except ad_auto_heal gets an entry; ad_auto_heal only appears while
				// a current quest has an event type other than None.
				if(options[i].ID != "ad_auto_heal")
				{
					GameObject go = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
					// Passing false keeps the prefab's local values under the container.
					go.transform.SetParent(container, false);

					VideoAdEntry entry = go.GetComponent<VideoAdEntry>();
					entry.Initialize(options[i]);
					entries.Add(entry);
				}
				else if (CatQuestManager.Get.CurrentQuest != null && CatQuestManager.Get.CurrentQuest.Data.eventType != CatQuestEventType.None && options[i].ID == "ad_auto_heal")
				{
					GameObject go = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
					go.transform.SetParent(container, false);

					VideoAdEntry entry = go.GetComponent<VideoAdEntry>();
					entry.Initialize(options[i]);
					entries.Add(entry);
				}
			}

			if(noRewardsLabel)
			{
				noRewardsLabel.text = string.Empty;
			}
		}
		else if(noRewardsLabel)
		{
			Dictionary<string, double> staticsReplacements = new Dictionary<string, double>();
			// The minimum location is placed into the no-ads message through a numeric replacement
			// table.
			staticsReplacements["minLocation"] = StaticVariables.Get.GetInt("minimumAdLocation");

			//Don't show rewards from VideoAds
			noRewardsLabel.text = KoLocalizationManager.Get.Translate("video_rewards_no_ads", null, staticsReplacements);
		}

		Refresh();

		KoEvents.RegisterEventListener("adWatched", this, (EventParamsInfo epi) =>
		{
			Refresh();
		});

		KoEvents.RegisterEventListener("AdEnded", this, (EventParamsInfo epi) =>
		{
			Refresh();
		});
	}

	public void Refresh()
	{
		GlobalUI.Get.HasSeenVideoAdScreen = true;
	}

	public void OnClickAdStore()
	{
		GachaBoxData gacha_box_media = GachaponManager.Get.GetGachaBoxData("gacha_box_media");
		// Switches the navigation to tab 3 with the media gacha box as its argument.
		NavigationMenuManager.Get.ChangeTabsWithArgs(3, gacha_box_media);
	}

	protected static void LandingReturnAction()
	{
		KoEvents.DispatchEvent("dialogueOpenPanel", new object[] { "4" });
	}
}
