using System;
using UnityEngine;

namespace Catastrophe
{
	/// <summary>What a rarity looks like: one row of StaticData/CatRarities.</summary>
	[Serializable]
	public class CatRarityData
	{
		public CatRarity rarity;
		public Color32 rarityColor;
	}
}
