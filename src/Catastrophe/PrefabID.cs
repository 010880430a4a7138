namespace Catastrophe
{
	/// <summary>The effect and prop prefabs the game spawns; each is loaded by its name (CatPrefabLoader).</summary>
	public enum PrefabID
	{
		Null = 0,

		// Boxes and pickups
		CatBox01,
		CatBox02,
		CatBox03,
		CatBox04,
		CatBox05,
		CollectableCoin,
		CollectableDiamond,
		CollectablePumpkin,
		CoinStacks,
		CoinStacks2,
		CoinStacksInitial,
		CoinStackSensor,
		RewardCage,

		// Cat effects
		CatHealthBar,
		CatSpawnFX,
		SpawnFX,
		CritPowerFX,
		CritReadyIconCommon,
		CritReadyIconUncommon,
		CritReadyIconRare,
		CritReadyIconEpic,
		CritReadyIconLegendary,
		CritReadyIconTank,
		CritReadyIconTankUncommon,
		CritReadyIconTankRare,
		CritReadyIconTankEpic,
		CritReadyIconTankLegendary,
		LevelUpCatFX,
		NearbyCatFX,
		NearbyCatArrowFX,
		SelectedCatFX,
		UpgradeReadyIcon,
		FlyingTombstone,
		GroundedTombstone,
		FlyingPlatform3,

		// Hits on the enemies
		DamageNumber,
		HitFX,
		DogDamageFX,
		DogElectrifiedFX,

		// Summoning
		SummonFX1,
		SummonFX2,
		SummonFX3,
		SummonFX4,
		SummonFXHookUp,
	}
}
