/*
 * Shows a revive offer for a dead cat taken from a ticker button handler. OnInitialize reads the
 * cost, the remaining time and the handler from args, then fills in the portrait, stars, texts and
 * wallet, and shows the ad button when an ad is ready. Update counts the time down each frame and
 * closes the popup once the cat is alive again. WatchAd and Buy both revive through the handler,
 * but only Buy asks it to deduct currency. A "questEnded" event also closes the popup.
 */
using System;
using System.Collections.Generic;
using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

public class PopupRevive : UIPopupBase, IEventListener
{
	private CatInstance cat;

	public Text catTitle;

	public Text timer;

	public Text cost;

	public Image[] stars;

	public Image catFace;

	public Image typeIcon;

	public Image catBG;

	public Image catBorder;

	public Text body;

	public CostComponent wallet;

	public GameObject adButton;

	private double reviveCost;

	private ITickerButtonHandler ButtonHandler;

	private double time;

	private const string DEAD_TIME_LOC = "dead_time_label";

	/// <summary>
	/// Expects args[0] and args[1] as boxed doubles (cost and seconds left) and args[2] as the
	/// handler; unboxing an int or float as double throws InvalidCastException.
	/// </summary>
	public override void OnInitialize(object[] args)
	{
		KoEvents.RegisterEventListener("questEnded", this, delegate(EventParamsInfo epi)
		{
			AnimateAndClose();
		});
		reviveCost = (double)args[0];
		// A cost of zero or less is raised to 1, so Buy then needs at least 1 hard currency and
		// the label reads "1".
		if (reviveCost <= 0.0)
		{
			reviveCost = 1.0;
		}
		time = (double)args[1];
		ButtonHandler = (ITickerButtonHandler)args[2];
		cat = ButtonHandler.GetTicker().Cat;
		CatabasePanel.ChangeBorder(cat.Rarity, catBG);
		CatabasePanel.ChangeBorder(cat.Rarity, catBorder, catCardBorders: true);
		CatabasePanel.ChangeIcon(cat.data.FindTypeTrait(), cat.Rarity, typeIcon);
		Sprite sprite = KoAssetLoader.LoadSpriteFromAtlas(cat.data.catPortraitAtlas, cat.data.portraitSpriteID);
		catFace.sprite = sprite;
		// Star i is shown only when i is below NumberOfBoostedStars; with five stars and three
		// boosted, the first three show.
		for (int i = 0; i < stars.Length; i++)
		{
			stars[i].gameObject.SetActive(i < cat.NumberOfBoostedStars);
		}
		adButton.SetActive(KoSingletonManager<CatAds>.Get.IsAdReady);
		cost.text = reviveCost.ToString();
		// Unity's bool conversion is false for a null or destroyed component, so these optional
		// texts may be left unassigned.
		if ((bool)body)
		{
			body.text = KoSingletonManager<KoLocalizationManager>.Get.Translate("ui_revive_body", new Dictionary<string, string>
			{
				{
					"amount",
					reviveCost.ToString()
				}
			});
		}
		if ((bool)catTitle)
		{
			catTitle.text = KoSingletonManager<KoLocalizationManager>.Get.Translate("ui_revive_cat_title", new Dictionary<string, string>
			{
				{
					"cat",
					KoSingletonManager<KoLocalizationManager>.Get.Translate(cat.data.name).ToUpper()
				}
			});
		}
		if ((bool)wallet)
		{
			// The wallet shows the player's current hard currency as a shortened friendly string.
			double num = 0.0;
			CurrencyType currencyType = CurrencyType.Null;
			num = KoSingletonManager<PlayerInfo>.Get.HardCurrency;
			currencyType = CurrencyType.Hard;
			if (currencyType != CurrencyType.Null)
			{
				wallet.gameObject.SetActive(value: true);
				wallet.SetCost(0, MathTools.CreateFriendlyNumString(num), currencyType);
			}
			else
			{
				wallet.gameObject.SetActive(value: false);
			}
		}
	}

	public void Update()
	{
		// Each frame's delta is subtracted; each part is padded to two digits, so 1 h 2 min 5 s
		// reads 01:02:05.
		time -= Time.deltaTime;
		UITools.EncodeTime(time, out var hours, out var minutes, out var seconds);
		string text = $"{hours:D2}:{minutes:D2}:{seconds:D2}";
		text = CatLocalizationManager.Get.Translate(DEAD_TIME_LOC, new Dictionary<string, string>
		{
			{
				"time",
				text
			}
		});
		timer.text = text;
		// Checked every frame, so a revive from any source closes the popup.
		if (cat.IsAlive)
		{
			AnimateAndClose();
		}
	}

	public void WatchAd()
	{
		// On success the revive is free and the popup closes; AdEnded is dispatched for both
		// success and failure.
		KoSingletonManager<CatAds>.Get.ShowAd(delegate(bool successful)
		{
			if (successful)
			{
				ButtonHandler.ClickForRevive(deductCurrency: false);
				AnimateAndClose();
			}
			KoEvents.DispatchEvent("AdEnded", null, "Rewarded Video", successful);
		}, GetType().Name);
	}

	public void Buy()
	{
		// On a shortfall the difference is passed on: cost 10 with 4 held sends 6 to the
		// not-enough-currency coroutine, which runs on this popup.
		if (KoSingletonManager<PlayerInfo>.Get.HardCurrency >= reviveCost)
		{
			ButtonHandler.ClickForRevive(deductCurrency: true);
			AnimateAndClose();
		}
		else
		{
			double missingCurrency = reviveCost - KoSingletonManager<PlayerInfo>.Get.HardCurrency;
			StartCoroutine(KoSingletonManager<GlobalUI>.Get.NotEnoughCurrency("Hard", missingCurrency));
		}
	}
}
