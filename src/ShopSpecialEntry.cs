/*
 * After the base Refresh, shows the localized name of the first cat-tier reward in catText and
 * hides the label when there is none.
 */
using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.UI;

public class ShopSpecialEntry : ShopItemEntry
{
	[SerializeField]	private				Text								catText;

	public	override										void			Refresh()
	{
		base.Refresh();
		if( catText )
		{
			// Cleared first so that an item with no cat reward ends with empty text and a hidden
			// label.
			catText.text = string.Empty;
			for( int rewardIndex = 0; rewardIndex < data.PurchaseItem.Rewards.Count; rewardIndex++ )
			{
				KoReward reward = data.PurchaseItem.Rewards[rewardIndex];
				if( reward.Category != RewardCategory.CatTier1.ToString()	&& 
					reward.Category != RewardCategory.CatTier2.ToString()	&&
					reward.Category != RewardCategory.CatTier3.ToString()	&&
					reward.Category != RewardCategory.CatTier4.ToString()	&&
					reward.Category != RewardCategory.CatTier5.ToString() )
				{
					continue;
				}
				CatData catData = CharacterManager.Get.GetCatData( StringTools.ParseEnum<ActorID>( reward.Item, null ) );
				catText.text = CatLocalizationManager.Get.Translate( catData.name );
				// Stops at the first cat reward, so later cat rewards are never shown.
				break;
			}
			catText.gameObject.SetActive( !string.IsNullOrEmpty( catText.text ) );
		}
	}
}
