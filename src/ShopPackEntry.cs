/*
 * Extends the base shop entry for packs. After the base Refresh it shows a limited banner when the
 * item has a window id and fills the reward images in reward order. It also shows the name and
 * rarity colour of the rewarded cat. GetSpriteForReward maps a reward category, and for Currency
 * and Gachapon also the item string, to an atlas sprite, returning null for anything else.
 */
using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopPackEntry : ShopItemEntry
{
	[SerializeField]	private				Image[]								rewardImages;
	[SerializeField]	private				Text								catName;
	[SerializeField]    private             GameObject                          limitedBanner;

	public override											void			Refresh()
	{
		base.Refresh();

		List<Sprite>	rewardSprites		= new List<Sprite>();
		ActorID			actor				= ActorID.Null;
        // The banner shows only when windowID is non-empty.
        limitedBanner.SetActive(!string.IsNullOrEmpty(data.windowID));

		for( int rewardIndex = 0; rewardIndex < data.PurchaseItem.Rewards.Count; rewardIndex++ )
		{
			KoReward reward = data.PurchaseItem.Rewards[rewardIndex];
			// One entry is added per reward, even when it is null, so sprite positions stay in
			// line with reward positions.
			rewardSprites.Add( GetSpriteForReward( StringTools.ParseEnum<RewardCategory>( reward.Category, null ), reward.Item ) );

			switch(StringTools.ParseEnum<RewardCategory>(reward.Category, null))
			{
			case RewardCategory.CatTier1:
			case RewardCategory.CatTier2:
			case RewardCategory.CatTier3:
			case RewardCategory.CatTier4:
			case RewardCategory.CatTier5:
				int quantity;
				// The actor is overwritten by each cat reward, so the last cat reward in the list
				// is the one whose name is shown.
				CatRewardManager.ExtractCatFromReward( reward, out quantity, out actor );
				break;
			}
		}

		//	Navigate indexes in the list of sprites while we add them all to the rewardImages UI
		int rewardSpriteIndex = 0;
		// With three images and sprites [gold, null, gacha], image 0 gets gold, image 1 is left as
		// it was, and image 2 gets gacha; with only two rewards, image 2 is hidden instead.
		for( int rewardImageIndex = 0; rewardImageIndex < rewardImages.Length; rewardImageIndex++ )
		{
			//	Check if we have a sprite for that index
			if( rewardSprites.Count > rewardSpriteIndex )
			{
				//	Check if said sprite is NOT null
				if( rewardSprites[ rewardSpriteIndex ] != null )
				{
					//	Set it as the correct sprite
					rewardImages[ rewardImageIndex ].gameObject.SetActive( true );
					rewardImages[ rewardImageIndex ].sprite = rewardSprites[ rewardSpriteIndex ];
				}
				//	Increment for next iteration
				rewardSpriteIndex ++;
			}
			else
			{
				//	If rewardSprites doesn't have an index there then disable it
				rewardImages[ rewardImageIndex ].gameObject.SetActive( false );
			}
		}

		// The name is set only when a cat reward set the actor; otherwise catName keeps its
		// previous text.
		if ( catName && actor != ActorID.Null )
		{
			CatData catData = CharacterManager.Get.GetCatData( actor );
			catName.text = KoLocalizationManager.Get.Translate( catData.name );
			catName.color = catData.rarityColor;			
		}
	}

	public static				Sprite									GetSpriteForReward( RewardCategory category, string item )
	{
		Sprite result = null;
		switch(category)
		{
		case RewardCategory.HardCurrency:
			result = KoAssetLoader.LoadSpriteFromAtlas( "Art/UI Atlas/newUI/store_atlas", "diamonds_2" );
			break;
		case RewardCategory.SoftCurrency:
			result = KoAssetLoader.LoadSpriteFromAtlas( "Art/UI Atlas/newUI/store_atlas", "gold_2" );
			break;
		
		case RewardCategory.Currency:
			// The item string is lowercased, so "Hard" and "HARD" also match; an unknown item
			// gives null.
			switch(item.ToLower())
			{
			case "hard":
				result = KoAssetLoader.LoadSpriteFromAtlas( "Art/UI Atlas/newUI/store_atlas", "diamonds_2" );
				break;
			case "soft":
				result = KoAssetLoader.LoadSpriteFromAtlas( "Art/UI Atlas/newUI/store_atlas", "gold_2" );
				break;
            case "event":
                result = KoAssetLoader.LoadSpriteFromAtlas( "Art/UI Atlas/newUI/main_atlas", "event_currency" );
                break;
			}
			break;
		
		case RewardCategory.Gachapon:
			// Gacha rewards use the sprite named in that box's GachaBoxData.
			GachaBoxData gachaBoxData = GachaponManager.Get.GetGachaBoxData( item );
			result = KoAssetLoader.LoadSpriteFromAtlas( gachaBoxData.spriteAtlas, gachaBoxData.sprite );		
			break;
		}
		return result;
	}
}
