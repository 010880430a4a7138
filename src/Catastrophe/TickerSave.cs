using System;
using Newtonsoft.Json;

namespace Catastrophe
{
	/// <summary>
	/// The saved state of a cat standing in a slot: its level, position, timers and death.
	/// The cat itself is saved through its own SaveToString, so that the pair serializes without a loop.
	/// </summary>
	public class TickerSave
	{
		[JsonIgnore]
		public CatInstance catInstance;
		public CatSlotID catSlot;
		public int level;
		public int extraLevels;
		public ActorPosition actorPos;
		public float userOffsetX;
		public float userOffsetY;
		public bool clicked;
		public DateTime lastTimeClicked;
		public DateTime lastTimePowerClicked;
		public DateTime lastTimeDied;
		public DateTime purchasedTime;
		public double reviveDuration = 60;

		public TickerSave()
		{
		}

		public TickerSave(CatInstance catInstance, DateTime lastTimeClicked, DateTime lastTimePowerClicked, CatSlotID catSlot, ActorPosition actorPos, float userOffsetX, float userOffsetY, int level)
		{
			this.catInstance = catInstance;
			this.lastTimeClicked = lastTimeClicked;
			this.lastTimePowerClicked = lastTimePowerClicked;
			this.catSlot = catSlot;
			this.actorPos = actorPos;
			this.userOffsetX = userOffsetX;
			this.userOffsetY = userOffsetY;
			this.level = Math.Max(level, 1);
			purchasedTime = MainGame.GameNow;
			catInstance.tickerSave = this;
		}

		[JsonProperty]
		private string catInstanceData
		{
			get { return catInstance != null ? catInstance.SaveToString() : null; }
			set
			{
				catInstance = new CatInstance();
				catInstance.LoadFromString(value);
				catInstance.tickerSave = this;
			}
		}

		public ActorID CatID
		{
			get { return catInstance.data.actorID; }
		}

		public int Stars
		{
			get { return catInstance.NumberOfBoostedStars; }
		}

		public bool Collared
		{
			get { return catInstance.IsLocked; }
		}

		/// <summary>Seconds until a dead cat comes back by itself; 0 while it lives.</summary>
		public double DeathTimeRemaining
		{
			get
			{
				if (lastTimeDied == default(DateTime))
				{
					return 0;
				}
				return Math.Max(0, reviveDuration - (MainGame.GameNow - lastTimeDied).TotalSeconds);
			}
		}

		/// <summary>Hard currency to bring the cat back now: the full price of a death, less the part of it already waited out.</summary>
		public double ReviveCost
		{
			get
			{
				double remaining = DeathTimeRemaining;
				if (remaining <= 0)
				{
					return 0;
				}
				double fullCost = ModifierManager.Get.GetCurveValue(CurveConstants.DuelDeathCost, level);
				return Math.Ceiling(fullCost * remaining / Math.Max(reviveDuration, 1));
			}
		}

		public void Kill()
		{
			double duration = ModifierManager.Get.GetCurveValue(CurveConstants.DuelDeathTimeSeconds, level);
			reviveDuration = duration > 1 ? duration : 60;
			lastTimeDied = MainGame.GameNow;
			catInstance.Kill();
		}

		public void Revive()
		{
			lastTimeDied = default(DateTime);
			catInstance.Revive();
		}

		/// <summary>Keeps the level between 1 and the most the cat's stars allow.</summary>
		public void CapLevel()
		{
			level = Math.Max(1, Math.Min(level, catInstance.MaxLevel));
		}
	}
}
