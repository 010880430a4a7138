/*
 * Builds a stats popup for the player. On initialize, BuildStats makes one StatRosterEntry for
 * each of the Current and Best rosters under the player stat area, or refreshes the entries it
 * already made. Only after that does the base initialization run. FillBuffList reads global and
 * scoped modifiers from the modifier manager and turns each into a percentage, and FillStatList
 * reads game and lifetime counters from the stat manager and formats them; both append to private
 * lists. SpawnAllBuffInfo and SpawnAllPlayerInfo create one prefab entry per item in those lists,
 * so the matching fill method has to run before each spawn method.
 */
using System;
using System.Collections.Generic;
using Catastrophe;
using UnityEngine;
using UnityEngine.UI;
using Quavarel;
using Quavarel.UI;
using Quavarel.Managers; 

public class PopupStats : UIPopupBase
{
	[Header("Container")]
	[SerializeField]
	protected GameObject BuffArea;
	[SerializeField]
	protected GameObject PlayerStatArea;

	[Header("Prefab Objects")]
	[SerializeField]
	protected GameObject BuffEntry;
	[SerializeField]
	protected GameObject PlayerStatEntry;
	[SerializeField]
	protected GameObject statRosterPrefab;
    
    /// <summary>
    /// Invalid is value 0. BuildStats walks the integer range from Current to Best, so a roster
    /// added after Best is only built if that loop bound changes too.
    /// </summary>
    public enum Rosters
    {
        Invalid,
        Current,
        Best
    }

    public enum RosterStats
    {
        Invalid,
        UnbuffedDPS,
        BuffedDPS,
        UnbuffedHealing,
        BuffedHealing,
        OfflineGoldPerHour
    }

	private List<PlayerStats> stats = new List<PlayerStats>();
	private List<BuffInfo> buffs = new List<BuffInfo>();
	/// <summary>
	/// Keyed by roster so each roster gets a single UI entry across repeated BuildStats calls; a
	/// second call refreshes the stored entry instead of instantiating again.
	/// </summary>
	private Dictionary<Rosters, StatRosterEntry> rosters = new Dictionary<Rosters, StatRosterEntry>();

	/// <summary>
	/// Holds placeholder values for the time-based stat texts. FillStatList recreates it on each
	/// call and adds keys as it goes, so later translations also receive the earlier keys.
	/// </summary>
	private Dictionary<string, string> mReplacementTable;

	/// <summary>
	/// One buff row: a localization key for the name, the percentage to show and an icon name for
	/// the entry.
	/// </summary>
	private struct BuffInfo
	{
		public string buffName;
		public double buffNum;
		public string iconName;
	}
	/// <summary>
	/// One stat row as already formatted text; time-based rows leave current empty and put their
	/// text in highest.
	/// </summary>
	private struct PlayerStats
	{
		public string title;
		public string current;
		public string highest;
	}

	public override void OnInitialize(object[] args)
	{
		BuildStats();
		base.OnInitialize(args);
	}

	private void BuildStats()
	{
        for (int i = (int)Rosters.Current; i <= (int)Rosters.Best; i++)
        {
            if (!rosters.ContainsKey((Rosters)i))
            {
                GameObject go = Instantiate(statRosterPrefab);
                // Passing false keeps the prefab's local layout values under the new parent, and
                // the scale is then forced to one.
                go.transform.SetParent(PlayerStatArea.transform, false);
                (go.GetComponent<RectTransform>()).localScale = Vector3.one;
                StatRosterEntry entry = go.GetComponent<StatRosterEntry>();
                entry.SetData((Rosters)i);
                rosters.Add((Rosters)i, entry);
            }
            else
            {
                rosters[(Rosters)i].Refresh();
            }
        }
	}

	private void SpawnAllBuffInfo()
	{
		for (int i = 0; i < buffs.Count; i++)
		{
			GameObject entry = Instantiate(BuffEntry) as GameObject;
			entry.GetComponent<BuffEntry>()
				.SetInformation(buffs[i].buffName, buffs[i].buffNum, buffs[i].iconName);
			// SetParent without a second argument keeps the world position, so scale and local
			// position are set afterwards to place the entry inside the buff area.
			entry.transform.SetParent(BuffArea.transform);
			entry.transform.localScale = Vector3.one;
			entry.transform.localPosition = Vector3.one;
		}
	}

	private void SpawnAllPlayerInfo()
	{
		Boolean leftSide = true;
		for (int i = 0; i < stats.Count; i++)
		{
			GameObject entry = Instantiate(PlayerStatEntry) as GameObject;
			entry.GetComponent<StatEntry>()
				.SetInformation(stats[i].title, stats[i].current, stats[i].highest, leftSide);
			// Rows alternate sides: index 0 gets true, index 1 false, index 2 true, and so on.
			leftSide = !leftSide;
			entry.transform.SetParent(PlayerStatArea.transform);
			entry.transform.localScale = Vector3.one;
			entry.transform.localPosition = Vector3.one;
		}
	}

	private void FillBuffList()
	{
		ModifierManager mmod = ModifierManager.Get;
		// One BuffInfo value is reused for every row. Because it is a struct, each buffs.Add
		// stores a copy, so later changes do not alter rows already added.
		BuffInfo _info;
		_info = new BuffInfo();
		// dps modifier

		Quavarel.Modifier dmod = mmod.GetGlobalModifiers("BaseDamage");
		dmod.Flat = 1.0;

		// The percentage is how far Result is above 1: a Result of 1.25 gives 100 × 0.25 = 25.
		_info.buffNum = 100.0 * (dmod.Result - 1);
        _info.iconName = "Prestige_Attack_Power";
		_info.buffName = "buff_damage_name";
		buffs.Add(_info);


		// crit modifier
		dmod = mmod.GetGlobalModifiers("Crit");
		dmod.Flat = 1.0;

		_info.buffNum = 100.0 * (dmod.Result - 1);
        _info.iconName = "Prestige_Crit_Multiplier";
		_info.buffName = "buff_crit_name";
		buffs.Add(_info);


		// hp decrease modifier
		dmod = mmod.GetGlobalModifiers("EnemyHealth");
		dmod.Flat = 1.0;

		_info.buffNum = 100.0 * (dmod.Result - 1);
        _info.iconName = "Prestige_Enemy_Health";
		_info.buffName = "buff_enemy_hp_reduct";
		buffs.Add(_info);

		// attack speed modifier
		dmod = mmod.GetGlobalModifiers("NormalAttackSpeed");
		dmod.Flat = 1.0;

		_info.buffNum = 100.0 * (dmod.Result - 1);
        _info.iconName = "Prestige_Attack_Speed";
		_info.buffName = "buff_attack_speed_name";
		buffs.Add(_info);

		// gold gained modifier
		Quavarel.Modifier tempMod = mmod.GetGlobalModifiers("Gold");
		tempMod.Flat = 1.0;

		// Gold shows the product of the incrementing and compounding percents times 100: 0.5 and 2
		// give 1, shown as 100.
		double bmg = tempMod.PercentIncrementing * tempMod.PercentCompounding;
		_info.buffNum = 100.0 * bmg;
        _info.iconName = "Prestige_Gold_Earnings";
		_info.buffName = "buff_gold_earned_name";
		buffs.Add(_info);

		// jewel gold modifier
		_info.buffNum = 100.0 * (tempMod.Result - 1);
        _info.iconName = "Prestige_Jewel_Gold";
		Quavarel.Modifier jmod = mmod.GetModifiers("Gold", "Jackpot");
		tempMod = mmod.GetGlobalModifiers("Gold");
		tempMod.Flat = 1.0;
		// Jewel gold adds the jackpot-scoped gold product to the global gold product: 0.2 × 1 plus
		// 0.1 × 1 gives 0.3, shown as 30.
		bmg = (tempMod.PercentIncrementing * tempMod.PercentCompounding) + (jmod.PercentIncrementing * jmod.PercentCompounding);
		_info.buffNum = 100.0 * bmg;
		_info.buffName = "buff_jewel_name";
		buffs.Add(_info);

		// jewel chance modifier
		dmod = mmod.GetGlobalModifiers("ChanceJackpot");
		dmod.Flat = 1.0;

		_info.buffNum = 100.0 * (dmod.Result - 1);
        _info.iconName = "Prestige_Jewel_Spawn";
		_info.buffName = "buff_jewel_chance_name";
		buffs.Add(_info);

		// boss modifier gold
		Quavarel.Modifier bmod = mmod.GetModifiers("Gold", "Boss");
		bmod.Flat = 1.0;
		tempMod = mmod.GetGlobalModifiers("Gold");
		tempMod.Flat = 1.0;
		// Boss gold uses the same sum, with the boss-scoped gold modifier in place of the jackpot
		// one.
		bmg = (tempMod.PercentIncrementing * tempMod.PercentCompounding) + (bmod.PercentIncrementing * bmod.PercentCompounding);
		_info.buffNum = 100.0 * bmg;
        _info.iconName = "Prestige_Boss_Gold";
		_info.buffName = "buff_boss_gold_name";
		buffs.Add(_info);


		// offline modifier
		dmod = mmod.GetModifiers("Gold", "Offline");
		dmod.Flat = 1.0;

		_info.buffNum = 100.0 * (dmod.Result - 1);
        _info.iconName = "Prestige_Away_Gold";
		_info.buffName = "buff_offline_bonus";
		buffs.Add(_info);

		// prestige modifier
		dmod = mmod.GetGlobalModifiers("Prestige");
		dmod.Flat = 1.0;

		_info.buffNum = 100.0 * (dmod.Result - 1);
        _info.iconName = "Prestige_Prestige";
		_info.buffName = "buff_prestige_name";
		buffs.Add(_info);


		// boss timer modifier
		dmod = mmod.GetModifiers("BossTimer", "Boss");
		dmod.Flat = 1.0;

		_info.buffNum = 100.0 * (dmod.Result - 1);
        _info.iconName = "Prestige_Powers_Timer";
		_info.buffName = "buff_boss_timer";
		buffs.Add(_info);

	}

	private void FillStatList()
	{
		mReplacementTable = new Dictionary<string, string>();
		PlayerStats _stat;
		_stat = new PlayerStats();
		// Each row pairs the current game's counter with the lifetime counter for the same stat
		// name, both turned into short number strings.
		_stat.title = CatLocalizationManager.Get.Translate("Gold_Earned");
		_stat.current = MathTools.CreateFriendlyNumString(KoSingletonManager<KoStatManager>.Get.GetStat("game", "SC_EARNED", 0));
		_stat.highest = MathTools.CreateFriendlyNumString(KoSingletonManager<KoStatManager>.Get.GetStat("lifetime", "SC_EARNED", 0));
		stats.Add(_stat);

		_stat.title = CatLocalizationManager.Get.Translate("enemies_killed");
		_stat.current = MathTools.CreateFriendlyNumString(KoSingletonManager<KoStatManager>.Get.GetStat("game", "ENEMIES_KILLED", 0));
		_stat.highest = MathTools.CreateFriendlyNumString(KoSingletonManager<KoStatManager>.Get.GetStat("lifetime", "ENEMIES_KILLED", 0));
		stats.Add(_stat);

		_stat.title = CatLocalizationManager.Get.Translate("cats_merge_title");
		_stat.current = MathTools.CreateFriendlyNumString(KoSingletonManager<KoStatManager>.Get.GetStat("game", "CATS_MERGED", 0));
		_stat.highest = MathTools.CreateFriendlyNumString(KoSingletonManager<KoStatManager>.Get.GetStat("lifetime", "CATS_MERGED", 0));
		stats.Add(_stat);

		_stat.title = CatLocalizationManager.Get.Translate("location_title");
		_stat.current = MathTools.CreateFriendlyNumString(KoSingletonManager<KoStatManager>.Get.GetStat("game", "MAX_LOCATION_VISITED", 0));
		_stat.highest = MathTools.CreateFriendlyNumString(KoSingletonManager<KoStatManager>.Get.GetStat("lifetime", "MAX_LOCATION_VISITED", 0));
		stats.Add(_stat);

		_stat.title = CatLocalizationManager.Get.Translate("prestige_currency_earned_title");
		_stat.current = MathTools.CreateFriendlyNumString(KoSingletonManager<KoStatManager>.Get.GetStat("game", "PC_EARNED", 0));
		_stat.highest = MathTools.CreateFriendlyNumString(KoSingletonManager<KoStatManager>.Get.GetStat("lifetime", "PC_EARNED", 0));
		stats.Add(_stat);

		_stat.title = CatLocalizationManager.Get.Translate("total_damage_dealt_title");
		_stat.current = MathTools.CreateFriendlyNumString(KoSingletonManager<KoStatManager>.Get.GetStat("game", "DAMAGE_DEALT", 0));
		_stat.highest = MathTools.CreateFriendlyNumString(KoSingletonManager<KoStatManager>.Get.GetStat("lifetime", "DAMAGE_DEALT", 0));
		stats.Add(_stat);

		_stat.title = CatLocalizationManager.Get.Translate("times_levelled_title");
		_stat.current = MathTools.CreateFriendlyNumString(KoSingletonManager<KoStatManager>.Get.GetStat("game", "TIMES_LEVELED", 0));
		_stat.highest = MathTools.CreateFriendlyNumString(KoSingletonManager<KoStatManager>.Get.GetStat("lifetime", "TIMES_LEVELED", 0));
		stats.Add(_stat);

		// first started playing
		mReplacementTable["day"] = MathTools.CreateFriendlyNumString((DateTime.Now - KoSingletonManager<PlayerInfo>.Get.firstTimePlayed).TotalDays);
		_stat.title = CatLocalizationManager.Get.Translate("first_play");
		_stat.current = string.Empty;
		_stat.highest = CatLocalizationManager.Get.Translate("stats_time_since_first", mReplacementTable);
		stats.Add(_stat);

		// time played
		mReplacementTable["hr"] = MathTools.CreateFriendlyNumString((MainGame.GameNow - KoSingletonManager<PlayerInfo>.Get.firstTimePlayed).TotalHours);
		_stat.title = CatLocalizationManager.Get.Translate("time_played_title");
		_stat.current = string.Empty;
		_stat.highest = CatLocalizationManager.Get.Translate("stats_time_play", mReplacementTable);
		stats.Add(_stat);

		// last time prestiged
		DateTime lastTimePrestiged = KoSingletonManager<PlayerInfo>.Get.lastTimePrestiged;
		// A default DateTime means no prestige time is stored, so the hours show as 0 instead of
		// the span since the zero date.
		mReplacementTable["hour"] = MathTools.CreateFriendlyNumString(lastTimePrestiged == default(DateTime) ? 0 : (MainGame.GameNow - lastTimePrestiged).TotalHours);
		_stat.title = CatLocalizationManager.Get.Translate("time_since_prestige_title");
		_stat.current = string.Empty;
		_stat.highest = CatLocalizationManager.Get.Translate("stats_time_since_prestige", mReplacementTable);
		stats.Add(_stat);

		// total prestiged
		_stat.title = CatLocalizationManager.Get.Translate("total_prestige_title");
		_stat.current = string.Empty;
		// Total prestiges has only a lifetime value.
		_stat.highest = MathTools.CreateFriendlyNumString(KoSingletonManager<KoStatManager>.Get.GetStat("lifetime", "TIMES_PRESTIGED"));
		stats.Add(_stat);
	}
}
