/*
 * Turns four JSON tables (cats, rarities, enemies and enemy waves) into lookup dictionaries.
 * LoadTables runs once: BeginLoad calls it during boot, and every getter calls it too, so the
 * tables also load on first use. Lookup misses for cats, enemies and waves log an error and return
 * null, while a missing rarity falls back to white. LoadCats is a separate static reader that
 * returns a new dictionary keyed by the hashed actor id name and does not touch these caches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Quavarel;
using Quavarel.Managers;

namespace Catastrophe
{
	/// <summary>
	/// The static data of the actors: the cats (StaticData/Cats), their rarities, the enemies and the enemy waves.
	/// The tables load with the other loaders at boot, or on first use.
	/// </summary>
	public class CharacterManager : KoLoadableManager<CharacterManager>, ILoadable
	{
		protected const string CATS_PATH = "StaticData/Cats";
		protected const string RARITIES_PATH = "StaticData/CatRarities";
		protected const string ENEMIES_PATH = "StaticData/Enemies";
		protected const string WAVES_PATH = "StaticData/EnemyWaves";

		private List<CatData> mCats;
		private Dictionary<ActorID, CatData> mCatsByID;
		private Dictionary<CatRarity, CatRarityData> mRarities;
		private Dictionary<string, EnemyData> mEnemies;
		private Dictionary<string, EnemyWaveData> mWaves;

		#region ILoadable
		public override int LoadPrority
		{
			get { return -20; }
		}

		public IEnumerator BeginLoad()
		{
			LoadTables();
			// Loading is synchronous, so the coroutine finishes in a single step.
			yield break;
		}

		public void ResetData()
		{
		}

		public LoadResponse GetLoadResponse()
		{
			// A missing cats table becomes an empty list, so success is true whenever LoadTables
			// has run.
			return new LoadResponse() { loadComplete = true, success = mCats != null };
		}

		bool ILoadable.IsLoaded { get { return IsLoaded; } set { IsLoaded = value; } }
		#endregion

		/// <summary>Reads a cat table, keyed by the hash of each cat's actor id name.</summary>
		public static Dictionary<uint, CatData> LoadCats(string path)
		{
			Dictionary<uint, CatData> result = new Dictionary<uint, CatData>();
			List<CatData> cats = KoAssetLoader.LoadJSONList<CatData>(path);
			if (cats != null)
			{
				for (int i = 0; i < cats.Count; i++)
				{
					PrepareCat(cats[i]);
					// Cats whose id names hash to the same key overwrite each other; the later row
					// wins.
					result[HashedString.StringToUInt(cats[i].actorID.ToString())] = cats[i];
				}
			}
			return result;
		}

		static void PrepareCat(CatData cat)
		{
			// Gives each bonus its position in the list and its owner's actor id; both load paths
			// run this before a cat is stored.
			for (int i = 0; i < cat.bonuses.Count; i++)
			{
				cat.bonuses[i].index = i;
				cat.bonuses[i].bonusOwner = cat.actorID;
			}
		}

		void LoadTables()
		{
			// Guards against reloading. All four tables are built in the same call, so a non-null
			// mCats means they all exist.
			if (mCats != null)
			{
				return;
			}

			mCats = KoAssetLoader.LoadJSONList<CatData>(CATS_PATH) ?? new List<CatData>();
			mCatsByID = new Dictionary<ActorID, CatData>();
			for (int i = 0; i < mCats.Count; i++)
			{
				PrepareCat(mCats[i]);
				// A duplicate actorID replaces the earlier entry in the lookup, while mCats keeps
				// both rows; rarities, enemies and waves below also keep the last row of a
				// repeated key.
				mCatsByID[mCats[i].actorID] = mCats[i];
			}

			mRarities = new Dictionary<CatRarity, CatRarityData>();
			foreach (CatRarityData rarity in KoAssetLoader.LoadJSONList<CatRarityData>(RARITIES_PATH) ?? new List<CatRarityData>())
			{
				mRarities[rarity.rarity] = rarity;
			}

			mEnemies = new Dictionary<string, EnemyData>();
			foreach (EnemyData enemy in KoAssetLoader.LoadJSONList<EnemyData>(ENEMIES_PATH) ?? new List<EnemyData>())
			{
				mEnemies[enemy.id] = enemy;
			}

			mWaves = new Dictionary<string, EnemyWaveData>();
			foreach (EnemyWaveData wave in KoAssetLoader.LoadJSONList<EnemyWaveData>(WAVES_PATH) ?? new List<EnemyWaveData>())
			{
				mWaves[wave.id] = wave;
			}
		}

		public CatData GetCatData(ActorID actorID)
		{
			LoadTables();
			CatData result;
			// An unknown id logs an error and returns null.
			if (!mCatsByID.TryGetValue(actorID, out result))
			{
				KoLogger.LogError(string.Format("[CharacterManager] GetCatData: no cat data for \"{0}\"", actorID));
			}
			return result;
		}

		public List<CatData> GetAllCatData()
		{
			LoadTables();
			// Returns a new list, so callers can reorder or filter it without changing the cache;
			// the CatData objects are shared.
			return new List<CatData>(mCats);
		}

		public CatRarityData GetCatRarityData(CatRarity rarity)
		{
			LoadTables();
			CatRarityData result;
			if (!mRarities.TryGetValue(rarity, out result))
			{
				// The white fallback is built on every call and never stored.
				result = new CatRarityData() { rarity = rarity, rarityColor = new Color32(255, 255, 255, 255) };
			}
			return result;
		}

		public EnemyData GetEnemyData(string enemyID)
		{
			LoadTables();
			EnemyData result = null;
			// A null id returns null without logging; an unknown id logs and also returns null.
			if (enemyID != null && !mEnemies.TryGetValue(enemyID, out result))
			{
				KoLogger.LogError(string.Format("[CharacterManager] GetEnemyData: no enemy data for \"{0}\"", enemyID));
			}
			return result;
		}

		public EnemyWaveData GetEnemyWaveData(string waveID)
		{
			LoadTables();
			EnemyWaveData result = null;
			if (waveID != null && !mWaves.TryGetValue(waveID, out result))
			{
				KoLogger.LogError(string.Format("[CharacterManager] GetEnemyWaveData: no wave data for \"{0}\"", waveID));
			}
			return result;
		}

		public bool IsEnemyABoss(EnemyData enemyData)
		{
			// Any type other than Regular counts as a boss, and null is not a boss.
			return enemyData != null && enemyData.enemyType != EnemyType.Regular;
		}

		/// <summary>The gold an enemy of the wave drops and the health it has, with the global enemy health modifiers.</summary>
		public void GetAverageHPAndGoldForEnemy(WaveInstance wave, out double gold, out double health)
		{
			// A null wave gives 0 gold. The wave's totalHealth is added to the Flat part of the
			// global EnemyHealth modifier, and the modifier's Result becomes the health, so a null
			// wave yields the modifier applied to a flat value of 0.
			gold = wave != null ? wave.totalGold : 0;
			Modifier healthModifier = ModifierManager.Get.GetGlobalModifiers("EnemyHealth");
			healthModifier.Flat += wave != null ? wave.totalHealth : 0;
			health = healthModifier.Result;
		}
	}
}
