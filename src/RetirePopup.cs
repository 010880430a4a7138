/*
 * Confirmation popup for retiring one cat of a given star level in exchange for Enhance currency.
 * It shows the cat's name, its stars and the amount it yields. Retire removes the cat, pays out,
 * rebuilds the panel's promote view and closes.
 */
using UnityEngine;
using UnityEngine.UI;
using Quavarel.Managers;
using Quavarel.UI;
using Catastrophe;
using System.Collections.Generic;
using Quavarel;

public class RetirePopup : UIPopupBase
{	
	[SerializeField] private List<GameObject> stars = new List<GameObject>();
	[SerializeField] private Text shardsGiven;
	[SerializeField] private Text catName;

	private int starNumber = 1;
	private CatData data;
	private CatabasePanel catabase;

	public override void OnInitialize(object[] args)
	{
		data = (CatData)args[0];
		starNumber = (int)args[1];
		catabase = (CatabasePanel)args[2];

		catName.text = KoSingletonManager<KoLocalizationManager>.Get.Translate("retire_cat_question",new Dictionary<string, string>()
		{
			{"cat",CatLocalizationManager.Get.Translate(data.name).ToUpper()}
		});

		for (int i = 0; i < stars.Count; i++)
		{
			// Exactly starNumber stars are lit, whereas PromotePopup lights one more.
			stars[i].SetActive( (i < starNumber) );
		}

		string scale = string.Empty;
		string amount = string.Empty;
		MathTools.CreateFriendlyNumString(PlayerInfo.Get.GetRetireValue(data.defaultRarity, starNumber), out amount, out scale);
		shardsGiven.text = CatLocalizationManager.Get.Translate("shards_currency",new Dictionary<string, string>()
		{
			{"amount",amount},
			{"scale",scale}
		});
    }

	public void Retire()
	{
		List<CatInstance> animalsToRemove = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatActorIDRestriction(data.actorID), new CatStarRestriction((starNumber)));
		// Only the first match is removed. The payout below is added whether or not a match was
		// found.
		if(animalsToRemove.Count > 0)
		{
			CatInventoryManager.Get.RemoveItem(animalsToRemove[0]);
		}
		// Uses the same GetRetireValue call as the displayed amount, so the payout matches the
		// label.
		double afterValue = PlayerInfo.Get.GetRetireValue(data.defaultRarity, starNumber);
		PlayerInfo.Get.AddCurrency(CurrencyType.Enhance, afterValue);
		catabase.RebuildPromote(false);
        Close();
	}
}
