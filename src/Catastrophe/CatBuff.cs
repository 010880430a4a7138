using System;
using Newtonsoft.Json;
using LabyrinthReference;

namespace Catastrophe
{
	/// <summary>A buff of a cat: which buff (buffID) and its value at each star level (index = stars - 1).</summary>
	[Serializable]
	public class CatBuff
	{
		public string buffID;
		public string titleLoc;
		public string descriptionLoc;
		public string atlasID;
		public string spriteID;
		public KoNullable<double>[] buffValueAtLevel = new KoNullable<double>[0];

		public CatBuff()
		{
		}

		public CatBuff(CatBuff other)
		{
			buffID = other.buffID;
			titleLoc = other.titleLoc;
			descriptionLoc = other.descriptionLoc;
			atlasID = other.atlasID;
			spriteID = other.spriteID;
			buffValueAtLevel = (KoNullable<double>[])other.buffValueAtLevel.Clone();
		}

		[JsonIgnore]
		public BuffData Buff
		{
			get { return ModifierManager.Get.GetBuffData(buffID); }
		}

		public double GetBuffValueByIndex(int index, double defaultValue = 0)
		{
			if (index < 0 || index >= buffValueAtLevel.Length || buffValueAtLevel[index] == null || !buffValueAtLevel[index].HasValue)
			{
				return defaultValue;
			}
			return buffValueAtLevel[index].Value;
		}

		public double GetBuffValueByStars(int stars, double defaultValue = 0)
		{
			return GetBuffValueByIndex(stars - 1, defaultValue);
		}

		/// <summary>Whether the buff has a value at that star level, so that the card shows it.</summary>
		public bool ShowBuff(int stars)
		{
			int index = stars - 1;
			return index >= 0 && index < buffValueAtLevel.Length && buffValueAtLevel[index] != null && buffValueAtLevel[index].HasValue;
		}

		/// <summary>A buff works while its cat lives, or also while it is dead when its flags allow it.</summary>
		public bool IsUsable(BuffArguments arguments)
		{
			BuffData buff = Buff;
			return buff != null && (arguments.isAlive || (buff.flags & BuffFlags.AllowWhileDead) != 0);
		}
	}
}
