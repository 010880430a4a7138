using UnityEngine;
using UnityEngine.UI;
using Quavarel;
using Quavarel.UI;

namespace Catastrophe
{
	/// <summary>A picture of a cat for the shop and the new-cat screens: portrait, name and stars, greyed out when not on offer.</summary>
	public class ShopCatPreview : KoBaseMonoBehaviour
	{
		[SerializeField]
		protected Image portrait;
		[SerializeField]
		protected Text nameLabel;
		[SerializeField]
		protected GameObject[] stars;

		/// <summary>Shows the cat of that id at one star; ActorID.Null shows nothing.</summary>
		public void Refresh(ActorID actorID)
		{
			Show(actorID == ActorID.Null ? null : CharacterManager.Get.GetCatData(actorID), 1);
		}

		public void Refresh(CatInstance catInstance)
		{
			Show(catInstance != null ? catInstance.data : null, catInstance != null ? catInstance.NumberOfBoostedStars : 0);
		}

		/// <summary>Shows an unknown cat of the rarity: no portrait, the rarity's name in its colour.</summary>
		public void Refresh(CatRarity rarity)
		{
			Show(null, 0);
			if (nameLabel != null)
			{
				nameLabel.text = CatLocalizationManager.Get.Translate("rarity_" + rarity.ToString().ToLower());
				nameLabel.color = CharacterManager.Get.GetCatRarityData(rarity).rarityColor;
			}
		}

		void Show(CatData data, int starCount)
		{
			if (portrait != null)
			{
				portrait.gameObject.SetActive(data != null);
				if (data != null)
				{
					portrait.sprite = KoAssetLoader.LoadSpriteFromAtlas(data.catPortraitAtlas, data.portraitSpriteID);
				}
			}
			if (nameLabel != null)
			{
				nameLabel.text = data != null ? CatLocalizationManager.Get.Translate(data.name) : string.Empty;
			}
			for (int i = 0; stars != null && i < stars.Length; i++)
			{
				stars[i].SetActive(data != null && i < starCount);
			}
		}

		/// <summary>Full colour, or grey when not.</summary>
		public void SaturateImages(bool saturated)
		{
			if (portrait != null)
			{
				portrait.SaturateSprite(saturated);
			}
		}
	}
}
