/*
 * Holds the runtime state and configuration records for enemies in battle, gacha boxes and
 * landing-screen showcases. EnemyInstance works out its health and gold once from modifiers,
 * overrides, global modifiers and static variables, then caches them. Each frame it advances an
 * attack timer, picks player tickers to hit, and gives a per-target damage profile to its
 * DamageDealer and DogUI. DamageAction later applies that damage to the tickers chosen by the last
 * attack. EnemyGroup sums and picks from a list of instances, and EnemyWaveData entries pass
 * per-wave overrides into an instance through Override. GachaBoxData chooses its active sources by
 * rotating day-limited entries on the local calendar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Quavarel;
using Quavarel.Managers;
using Quavarel.Store;
using Newtonsoft.Json;
using Catastrophe;

/// <summary>
/// Registers a "questEnded" listener in both constructors, and Dispose is the only place that
/// removes it, so each instance should be disposed when its group is torn down.
/// </summary>
public class EnemyInstance : IDamager, IEventListener
{
		public string id;
		public string name;
		public string fullSpriteID;
		public string portraitSpriteID;

		public ActorID resourceID;
		public bool bossable;
		public bool wavable;
		public int rarityWeight;
		public string globalMod;
		public int healthWeight;
		public int goldWeight;
		public int damageWeight;
		public int eventCurrency;
		public float hpBarXOffset;
		public float hpBarYOffset;
		public int diamonds;
		public int goldScale;
		public float sizeScale;
		public float attackDelay;
		public string gachaLoot;
		public EnemyFaction faction;
		/// <summary>
		/// The EnemyData constructor clamps this to at least 1, so EnemyGroup.LargestScaledWeight
		/// is at least 1 for any group built that way.
		/// </summary>
		public double scaleWeight;

		[JsonIgnore]
		public double damageReceived;

		public EnemyType enemyType;
		public CatAssetStatus assetStatus;
		public PreferredTarget preferredTarget;

		public float critMult;
		public float critChance;
		public PreferredTarget preferredCritTarget;

		/// <summary>
		/// Null means "no override". The health and gold pairs come from a wave entry through
		/// Override, and EnemyGroup.Diamonds uses diamondOverride in place of diamonds even when it
		/// is 0.
		/// </summary>
		public int? diamondOverride;
		public double? healthAbsOverride;
		public double? healthModOverride;
		public double? goldAbsOverride;
		public double? goldModOverride;
		public bool? blockGachaOverride;
		public bool hasPerformedDeathActions;
		public ActorPosition actorPosition;

		[JsonIgnore]
		public IDogUI DogUI {
				get {
						return mDogUI;
				}
				set {
						mDogUI = value;
						if (mDogUI != null)
								mDogUI.SetUpDamageTrigger(mDamageDealer);
				}
		}

		[JsonIgnore]
		public EnemyWaveData.EnemyEntry Override {
				set {
						healthAbsOverride = value.healthAbsOverride;
						healthModOverride = value.healthModOverride;
						goldAbsOverride = value.goldAbsOverride;
						goldModOverride = value.goldModOverride;
						sizeScale = (float)(value.scaleOverride ?? sizeScale);
				}
		}

		[JsonIgnore]
		public double TotalHealth {
				get {
						if (mCachedHealth < 0)
								mCachedHealth = CalcTotalHealth();
						return mCachedHealth;
				}
		}

		/// <summary>
		/// Override precedence: with both overrides, a new Modifier is built from the absolute
		/// value and the base PercentCompounding times the mod override. Values of healthModifier
		/// not passed in are not carried over. With only the absolute value, the identity modifier
		/// gets it as Flat and healthModifier is ignored entirely. With only the mod,
		/// PercentCompounding is scaled, for example 2 × 1.5 = 3. Global EnemyHealth modifiers
		/// always apply afterwards.
		/// </summary>
		double CalcTotalHealth ()
		{
				Modifier health = new Modifier (healthModifier);
				if (healthAbsOverride.HasValue && healthModOverride.HasValue) {
						health = new Modifier (healthAbsOverride.Value, 0, healthModifier.PercentCompounding * healthModOverride.Value, Modifier.BitFlags.None);
				}
				else if (healthAbsOverride.HasValue) {
						health = Modifier.Identity ();
						health.Flat = healthAbsOverride.Value;
				}
				else if (healthModOverride.HasValue) {
						health = new Modifier (healthModifier);
						health.PercentCompounding *= healthModOverride.Value;
				}

				health *= KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers ("EnemyHealth");

				// All three boss tiers get the Boss health modifiers. The static
				// bossHealthModifier is multiplied into PercentCompounding only when neither
				// health override is set.
				if (enemyType == EnemyType.Boss || enemyType == EnemyType.SuperBoss || enemyType == EnemyType.HyperBoss) {
						health *= KoSingletonManager<ModifierManager>.Get.GetModifiers ("EnemyHealth", "Boss");
						if (!healthAbsOverride.HasValue && !healthModOverride.HasValue)
								health.PercentCompounding *= KoSingletonManager<StaticVariables>.Get.GetDouble ("bossHealthModifier");
				}

				return health.Result;
		}

		[JsonIgnore]
		public double Gold {
				get {
						if (mCachedGold < 0)
								mCachedGold = CalcGold();
						return mCachedGold;
				}
		}

		/// <summary>
		/// Same override precedence as CalcTotalHealth, but no global modifier is applied. The boss
		/// bonus is added to PercentIncrementing rather than multiplied into PercentCompounding.
		/// </summary>
		double CalcGold ()
		{
				Modifier gold = new Modifier (goldModifier);
				if (goldAbsOverride.HasValue && goldModOverride.HasValue) {
						gold = new Modifier (goldAbsOverride.Value, 0, goldModifier.PercentCompounding * goldModOverride.Value, Modifier.BitFlags.None);
				}
				else if (goldAbsOverride.HasValue) {
						gold = Modifier.Identity ();
						gold.Flat = goldAbsOverride.Value;
				}
				else if (goldModOverride.HasValue) {
						gold = new Modifier (goldModifier);
						gold.PercentCompounding *= goldModOverride.Value;
				}

				if (enemyType == EnemyType.Boss) {
						gold *= KoSingletonManager<ModifierManager>.Get.GetModifiers ("Gold", "Boss");
						if (!goldAbsOverride.HasValue && !goldModOverride.HasValue)
								gold.PercentIncrementing += KoSingletonManager<StaticVariables>.Get.GetFloat ("bossGoldModifier") - 1f;
				}
				else if (enemyType == EnemyType.SuperBoss || enemyType == EnemyType.HyperBoss) {
						gold *= KoSingletonManager<ModifierManager>.Get.GetModifiers ("Gold", "Boss");
						if (!goldAbsOverride.HasValue && !goldModOverride.HasValue)
								gold.PercentIncrementing += KoSingletonManager<StaticVariables>.Get.GetFloat ("duelGoldModifier") - 1f;
				}

				return gold.Result;
		}


		[JsonIgnore]
		public double HealthRemaining {
				get {
						// Clamped at zero, so overkill damage never yields negative remaining
						// health. IsAlive relies on this being strictly positive.
						return Math.Max (TotalHealth - damageReceived, 0.0);
				}
		}

		[JsonIgnore]
		public bool IsAlive {
				get {
						return HealthRemaining > 0;
				}
		}

		/// <summary>
		/// healthModifier and goldModifier feed the cached totals. damageModifier.Result is
		/// multiplied by attackDelay on each attack in PerformAttack.
		/// </summary>
		public Modifier healthModifier = Modifier.Identity();
		public Modifier goldModifier = Modifier.Identity();
		public Modifier damageModifier = Modifier.Identity();

		[JsonIgnore]
		private double mCachedHealth = -1;

		[JsonIgnore]
		private double mCachedGold = -1;

		[JsonIgnore]
		private float mAttackTimer = 0;

		[JsonIgnore]
		private IDogUI mDogUI;

		[JsonIgnore]
		private DamageDealer mDamageDealer;

		[JsonIgnore]
		private List<Ticker> mTargetTickers;

		/// <summary>
		/// preferredTarget starts as Invalid. FindTargetTickers has no case for it, so attacks log
		/// an error and hit nothing until a valid target is set.
		/// </summary>
		public EnemyInstance ()
		{
				preferredTarget = PreferredTarget.Invalid;
				mDamageDealer = new DamageDealer (this);
				KoEvents.RegisterEventListener ("questEnded", this, OnEventEnded);
		}

		/// <summary>
		/// Copies configuration from the data record. bossable, wavable, damageReceived, the
		/// overrides and the three modifiers are not set here and keep their field defaults.
		/// </summary>
		public EnemyInstance (EnemyData other)
		{
				id = other.id;
				name = other.name;
				fullSpriteID = other.fullSpriteID;
				portraitSpriteID = other.portraitSpriteID;
				resourceID = other.resourceID;
				rarityWeight = other.rarityWeight;
				globalMod = other.globalMod;

				healthWeight = other.healthWeight;
				diamonds = other.diamonds;
				goldScale = other.goldScale;
				sizeScale = other.sizeScale;
				attackDelay = other.attackDelay;
				gachaLoot = other.gachaLoot;
				goldWeight = other.goldWeight;
				damageWeight = other.damageWeight;
				faction = other.faction;
				scaleWeight = Math.Max(other.scaleWeight, 1);

				enemyType = other.enemyType;
				assetStatus = other.assetStatus;
				preferredTarget = other.preferredTarget;
				critMult = other.critMult;
				critChance = other.critChance;
				preferredCritTarget = other.preferredCritTarget;
				eventCurrency = other.eventCurrency;
				hpBarXOffset = other.hpBarXOffset;
				hpBarYOffset = other.hpBarYOffset;

				mDamageDealer = new DamageDealer (this);
				KoEvents.RegisterEventListener ("questEnded", this, OnEventEnded);
		}

		public bool IsInFaction (EnemyFaction faction)
		{
				// Faction values are tested as bit flags: true if any bit is shared. For example,
				// A|B tested against B is true, and testing against 0 is always false.
				return (this.faction & faction) != 0;
		}

		public void Dispose ()
		{
				// Only removes the event listener. DogUI and the damage dealer are left as they
				// are.
				KoEvents.RemoveListener (this);
		}

		/// <summary>
		/// Outside a quest the UI is hidden and nothing else happens. The four listed quest types
		/// all use survival rules, and any other type logs an error on every call.
		/// </summary>
		public void Update (float deltaTime, List<Ticker> allTickers)
		{
				QuestInstance quest = KoSingletonManager<PlayerInfo>.Get.currentQuestInstance;
				if (quest != null) {
						if (DogUI != null)
								DogUI.Show = true;

						switch (quest.Data.eventType) {
						case QuestData.QuestType.Event:
						case QuestData.QuestType.Campaign:
						case QuestData.QuestType.Tutorial:
						case QuestData.QuestType.Challenge:
								UpdateSurvival (deltaTime, allTickers);
								break;
						default:
								Debug.LogError ("unknown event type " + quest.Data.eventType);
								break;
						}
				}
				else if (DogUI != null) {
						DogUI.Show = false;
				}
		}

		public void UpdateSurvival (float deltaTime, List<Ticker> allTickers)
		{
				// Without a LocationManager the enemy never attacks. Otherwise the location's flag
				// for regular enemies or for bosses decides whether it may.
				if (KoSingletonManager<LocationManager>.Exists) {
						bool isAvailable = false;
						switch (enemyType) {
						case EnemyType.Regular:
								isAvailable = KoSingletonManager<LocationManager>.Get.Location.canEnemiesAttack;
								break;
						case EnemyType.Boss:
						case EnemyType.SuperBoss:
						case EnemyType.HyperBoss:
								isAvailable = KoSingletonManager<LocationManager>.Get.Location.canBossesAttack;
								break;
						default:
								Debug.LogError ("Unknown case " + enemyType);
								break;
						}

						if (isAvailable) {
								// While paused the timer holds its value. The while loop fires
								// several attacks in one long frame: with attackDelay 0.5 and
								// deltaTime 1.2 from 0, it attacks twice and carries 0.2. The 0.1
								// floor keeps a zero or negative delay from looping forever.
								if (HealthRemaining > 0 && !KoSingletonManager<PlayerInfo>.Get.IsGamePaused) {
										mAttackTimer += deltaTime;
										float interval = attackDelay;
										interval = Mathf.Max (0.1f, interval);
										while (mAttackTimer >= interval) {
												mAttackTimer -= interval;
												PerformAttack (allTickers);
										}
										if (mDamageDealer != null)
												mDamageDealer.Update (deltaTime);
								}
								else if (HealthRemaining <= 0) {
										mDamageDealer = null;
								}
						}
				}
		}

		/// <summary>
		/// Rolls a crit only when critChance is above 0, and falls back to a normal attack if the
		/// dealer has no crit trigger timings. The crit target preference is used only when the
		/// roll succeeds.
		/// </summary>
		public void PerformAttack (List<Ticker> allTickers)
		{
				if (mDamageDealer != null) {
						bool shouldCrit = critChance > 0 && UnityEngine.Random.Range (0.0f, 1.0f) < critChance;

						if (shouldCrit && !mDamageDealer.HasTriggerTimings (ActionID.Crit)) {
								Debug.LogWarning (name + " is trying to perform a crit but it doesn't have a crit animation. Doing Normal attack.");
								shouldCrit = false;
						}

						// With no DogUI this returns an empty list, so the PerformAction call
						// below is never reached with a null UI.
						var targetTickers = FindTargetTickers (allTickers, shouldCrit ? preferredCritTarget : preferredTarget, DogUI);
						if (targetTickers.Count > 0) {
								mTargetTickers = targetTickers;

								ActionID actionID = ActionID.NormalAttack;
								// Multiplying by attackDelay keeps damage per second independent
								// of the delay. A Result of 10 with a 2 second delay gives 20 per
								// attack, and a crit multiplies that by critMult.
								double attackDamage = (damageModifier.Result * attackDelay);
								if (shouldCrit) {
										attackDamage *= critMult;
										actionID = ActionID.Crit;
								}

								// Split evenly, so hitting three targets gives each a third. With
								// no targets the attack is skipped and mTargetTickers keeps the
								// previous list.
								double damage = attackDamage / targetTickers.Count;
								bool damageAvoidable = true;

								mDamageDealer.SetDamageProfile (actionID, damage, 0, name, damageAvoidable);
								DogUI.PerformAction (actionID, mDamageDealer);
						}
				}
		}

		/// <summary>
		/// Chooses player tickers for one attack. The closest modes use squared distance from the
		/// UI's flat position plus 10000 for tickers on the wrong side. A ticker at offset (-3,0)
		/// scores 9, while one at (1,0) scores 1 + 10000, so the left one is taken. A ticker on the
		/// wrong side can still win when the right side is more than 100 units away or empty.
		/// </summary>
		public static List<Ticker> FindTargetTickers (List<Ticker> allTickers, PreferredTarget preferredTarget, IDogUI dogUI)
		{
				var tickers = new List<Ticker> ();
				if (dogUI == null) {
						Debug.LogWarning ("DogUI is NULL");
						return tickers;
				}
				// Front means offset.x < 0 and back means offset.x > 0. A ticker at exactly x = 0
				// gets the penalty in both directions.
				const bool isLeftFacing = true;

				switch (preferredTarget) {
				case PreferredTarget.AllAlive:
						tickers.AddRange (allTickers.Where (t => !t.IsDead));
						break;

				case PreferredTarget.ClosestFront:
						if (allTickers.Count > 0) {
								if (allTickers.Count > 1) {
										var origin = dogUI.FlatPosition;
										float record = float.MaxValue;
										Ticker found = null;

										for (int i = 0; i < allTickers.Count; ++i) {
												var plyTicker = allTickers [i];
												if (!plyTicker.IsDead) {
														var offset = plyTicker.FlatPosition - origin;
														float distance = offset.SqrMagnitude ();

														if ((offset.x < 0f) != isLeftFacing) {
																distance += 10000f;
														}
														if (distance < record) {
																record = distance;
																found = plyTicker;
														}
												}
										}
										if (found != null) {
												tickers.Add (found);
										}
								}
								else if (!allTickers [0].IsDead) {
										// If there is only one character left, that character is the target.
										tickers.Add (allTickers [0]);
								}
						}
						break;

				case PreferredTarget.ClosestBack:
						if (allTickers.Count > 0) {
								if (allTickers.Count > 1) {
										var origin = dogUI.FlatPosition;
										float record = float.MaxValue;
										Ticker found = null;

										for (int i = 0; i < allTickers.Count; ++i) {
												var plyTicker = allTickers [i];
												if (!plyTicker.IsDead) {
														var offset = plyTicker.FlatPosition - origin;
														float distance = offset.SqrMagnitude ();

														if ((offset.x > 0f) != isLeftFacing) {
																distance += 10000f;
														}
														if (distance < record) {
																record = distance;
																found = plyTicker;
														}
												}
										}
										if (found != null) {
												tickers.Add (found);
										}
								}
								else if (!allTickers [0].IsDead) {
										// If there is only one character left, that character is the target.
										tickers.Add (allTickers [0]);
								}
						}
						break;
						
				case PreferredTarget.ClosestFrontAndBack:
						if (allTickers.Count > 0) {
								// With more than two tickers, a front pick is made first and then
								// a back pick that excludes it, giving up to two distinct targets.
								// If only one ticker is alive, only one is returned.
								if (allTickers.Count > 2) {
										var origin = dogUI.FlatPosition;
										float record = float.MaxValue;
										Ticker found = null;

										for (int i = 0; i < allTickers.Count; ++i) {
												var plyTicker = allTickers [i];
												if (!plyTicker.IsDead) {
														var offset = plyTicker.FlatPosition - origin;
														float distance = offset.SqrMagnitude ();

														if ((offset.x < 0f) != isLeftFacing) {
																distance += 10000f;
														}
														if (distance < record) {
																record = distance;
																found = plyTicker;
														}
												}
										}
										if (found != null) {
												tickers.Add (found);
										}

										Ticker frontTicker = found;
										record = float.MaxValue;
										found = null;
										for (int i = 0; i < allTickers.Count; ++i) {
												var plyTicker = allTickers [i];
												if (plyTicker != frontTicker && !plyTicker.IsDead) {
														var offset = plyTicker.FlatPosition - origin;
														float distance = offset.SqrMagnitude ();

														if ((offset.x > 0f) != isLeftFacing) {
																distance += 10000f;
														}
														if (distance < record) {
																record = distance;
																found = plyTicker;
														}
												}
										}

										if (found != null) {
												tickers.Add (found);
										}
								}
								else {
										if (!allTickers [0].IsDead)
												tickers.Add (allTickers [0]);

										if (allTickers.Count > 1 && !allTickers [1].IsDead)
												tickers.Add (allTickers [1]);
								}
						}
						break;

				default:
						Debug.LogError ("unhandled case " + preferredTarget);
						break;
				}
				return tickers;
		}

		#region IDamager methods

		/// <summary>
		/// IDamager callbacks that this class gives no behaviour.
		/// </summary>
		public void FirstStrikeOccurred () { }
		public void SetLastActionTriggered (ActionID action) { }
		#endregion

		/// <summary>
		/// Applies the amount to each ticker stored by the last PerformAttack. That attack set the
		/// profile to the already split per-target share.
		/// </summary>
		void ProduceDamage (double amount, string debugPrefix)
		{
			for (int i = 0; i < mTargetTickers.Count; ++i) {
					mTargetTickers [i].ReceiveEnemyDamage (amount, this);
			}
		}

		/// <summary>
		/// Damage is applied before the action is checked, so an unlisted action still deals its
		/// damage and then throws.
		/// </summary>
		public void DamageAction (ActionID actionID, double damage, int triggerIndex)
		{
				ProduceDamage (damage, null);

				switch (actionID) {
				case ActionID.NormalAttack:
				case ActionID.MissTimedAttackInput:
				case ActionID.HoldReadyForCrit:
				case ActionID.None:
						break;
				
				case ActionID.FirstStrike:
						break;

				case ActionID.Crit:
				case ActionID.AutoCrit:
				case ActionID.SuperCrit:
				case ActionID.AutoSuperCrit:
				case ActionID.ZeroDamageAttack:
						break;

				default:
						throw new NotImplementedException ("unknown case " + actionID);
				}

		}

		/// <summary>
		/// After a quest ends the instance stops attacking and DogUI no longer receives a dealer,
		/// but health and UI state stay as they are.
		/// </summary>
		void OnEventEnded (EventParamsInfo epi)
		{
			Logger.Info (string.Format ("OnEventEnded called on {0}", name));
			mDamageDealer = null;
		}
}

/// <summary>
/// Every aggregate below treats a null list as empty, so after Dispose they return 0 or null
/// instead of throwing.
/// </summary>
[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
public class EnemyGroup : IDisposable
{
		public EnemyGroup()
		{
				enemies = new List<EnemyInstance> ();
				ui = new List<IDogUI> ();
		}

		public int Diamonds
		{
				get
				{
						int diamonds = 0;
						if (enemies != null)
						{
								for (int i = 0 ; i < enemies.Count ; ++i)
										diamonds += enemies [i].diamondOverride ?? enemies [i].diamonds;
						}
						return diamonds;
				}
		}

		public double TotalHealth
		{
				get
				{
						double health = 0;
						if (enemies != null)
						{
								for (int i = 0 ; i < enemies.Count ; ++i)
										health += enemies [i].TotalHealth;
						}
						return health;
				}
		}

		public double TotalBossHealth
		{
				get
				{
						double health = 0;
						if (enemies != null)
						{
								for (int i = 0; i < enemies.Count; ++i)
								{
										// Every type other than Regular counts as a boss,
										// including SuperBoss and HyperBoss.
										if (enemies[i].enemyType != EnemyType.Regular)
												health += enemies [i].TotalHealth;
								}
						}
						return health;
				}
		}

		public double HealthRemaining
		{
				get
				{
						double health = 0;
						if (enemies != null)
						{
								for (int i = 0 ; i < enemies.Count ; ++i)
										health += enemies [i].HealthRemaining;
						}
						return health;
				}
		}

		public double BossHealthRemaining
		{
				get
				{
						double health = 0;
						if (enemies != null)
						{
								for (int i = 0 ; i < enemies.Count ; ++i)
								{
										if (enemies [i].enemyType != EnemyType.Regular)
												health += enemies [i].HealthRemaining;
								}
						}
						return health;
				}
		}

		public double Gold
		{
				get
				{
						double gold = 0;
						if (enemies != null)
						{
								for (int i = 0 ; i < enemies.Count ; ++i)
										gold += enemies [i].Gold;
						}
						return gold;
				}
		}

		public double LargestScaledWeight
		{
				get
				{
						// Starts at 0, so an empty or disposed group reports 0.
						double scale = 0;
						if (enemies != null)
						{
								for (int i = 0 ; i < enemies.Count ; ++i)
										scale = Math.Max (scale, enemies [i].scaleWeight);
						}
						return scale;
				}
		}

		public EnemyInstance FirstAliveEnemy
		{
				get
				{
						EnemyInstance enemy = null;
						if (enemies != null)
						{
								for (int i = 0; i < enemies.Count; ++i)
								{
										var testEnemy = enemies [i];
										// Null entries are skipped. An empty or all-dead group
										// gives null.
										if (testEnemy != null && testEnemy.IsAlive)
										{
												enemy = testEnemy;
												break;
										}
								}
						}
						return enemy;
				}
		}

		/// <summary>
		/// Disposes each enemy, which removes its quest listener, and removes each UI from its
		/// container. enemies becomes null, while ui is left as an empty list.
		/// </summary>
		public void Dispose ()
		{
				if (enemies != null)
				{
						for (int i = 0 ; i < enemies.Count ; ++i)
						{
								var enemy = enemies [i];
								if (enemy != null)
										enemy.Dispose ();
						}
						enemies.Clear ();
				}

				if (ui != null)
				{
						for (int i = 0 ; i < ui.Count ; ++i)
								ui [i].RemoveFromContainer ();

						ui.Clear ();
				}

				enemies = null;
		}

		/// <summary>
		/// The index counts only non-null, alive enemies. For [dead, A, B], index 1 gives B. A
		/// negative index or too few alive enemies gives null.
		/// </summary>
		public EnemyInstance GetAliveEnemy (int index)
		{
				EnemyInstance enemy = null;
				if (enemies != null)
				{
						for (int i = 0; i < enemies.Count; ++i)
						{
								var testEnemy = enemies [i];
								if (testEnemy != null && testEnemy.IsAlive)
								{
										if (index-- == 0)
										{
												enemy = testEnemy;
												break;
										}
								}
						}
				}
				return enemy;
		}

		/// <summary>
		/// NoPreference is resolved through the "catNoPreferenceTarget" static variable. A specific
		/// request that finds nothing is retried once as NoPreference. If the static value is
		/// itself NoPreference or unhandled, no case matches and the result is empty without
		/// further recursion.
		/// </summary>
		public List<EnemyInstance> GetEnemiesForTarget (PreferredTarget target)
		{
				var returnValue = target;
				var enemies = new List<EnemyInstance> ();

				if (this.enemies != null)
				{
						if (target == PreferredTarget.NoPreference)
								target = KoSingletonManager<StaticVariables>.Get.GetEnum<PreferredTarget> ("catNoPreferenceTarget");

						switch (target)
						{
						case PreferredTarget.FirstAliveEnemy:
								if (FirstAliveEnemy != null)
										enemies.Add (FirstAliveEnemy);
								break;

						case PreferredTarget.SecondAliveEnemy:
								var second = GetAliveEnemy (1);
								if (second != null)
										enemies.Add (second);
								break;

						case PreferredTarget.ThirdAliveEnemy:
								var third = GetAliveEnemy (2);
								if (third != null)
										enemies.Add (third);
								break;

						case PreferredTarget.FirstEnemyFixed:
								// Fixed slots ignore other enemies: slot 0 being dead gives
								// nothing here even if slot 1 is alive, which then leads to the
								// NoPreference retry.
								if (this.enemies.Count >= 1 && this.enemies [0].IsAlive)
										enemies.Add (this.enemies [0]);
								break;

						case PreferredTarget.SecondEnemyFixed:
								if (this.enemies.Count >= 2 && this.enemies [1].IsAlive)
										enemies.Add (this.enemies [1]);
								break;

						case PreferredTarget.ThirdEnemyFixed:
								if (this.enemies.Count >= 3 && this.enemies [2].IsAlive)
										enemies.Add (this.enemies [2]);
								break;

						case PreferredTarget.HighestHealth:
								EnemyInstance highestEnemy = null;
								for (int i = 0; i < this.enemies.Count; ++i)
								{
										// Strict greater-than keeps the first of equal enemies.
										// Dead enemies are not excluded, so an all-dead group
										// returns its first enemy.
										if (highestEnemy == null || this.enemies [i].HealthRemaining > highestEnemy.HealthRemaining)
												highestEnemy = this.enemies [i];
								}
								if (highestEnemy != null)
										enemies.Add (highestEnemy);
								break;

						case PreferredTarget.LowestHealth:
								EnemyInstance lowestEnemy = null;
								for (int i = 0 ; i < this.enemies.Count ; ++i)
								{
										// Find the lowest enemy with greater than zero health
										if (this.enemies [i].HealthRemaining > 0 && (lowestEnemy == null || this.enemies [i].HealthRemaining < lowestEnemy.HealthRemaining))
												lowestEnemy = this.enemies [i];
								}
								if (lowestEnemy != null)
										enemies.Add (lowestEnemy);
								break;

						case PreferredTarget.AllAlive:
								for (int i = 0; i < this.enemies.Count; ++i)
								{
										var enemy = this.enemies [i];
										if (enemy.IsAlive)
												enemies.Add (enemy);
								}
								break;
						}
				}

				if (returnValue != PreferredTarget.NoPreference && enemies.Count == 0)
						enemies = GetEnemiesForTarget (PreferredTarget.NoPreference);

				return enemies;
		}

    
    public bool hasGivenRewards;
    public List<EnemyInstance> enemies;
    public List<IDogUI> ui;
}
public class EnemyWaveData
{
		/// <summary>
		/// Per-enemy override values for one wave slot. EnemyInstance.Override copies the health,
		/// gold and scale values.
		/// </summary>
		public struct EnemyEntry
		{
				public string enemyID;
				public ActorPosition position;
				public double? healthAbsOverride;
				public double? healthModOverride;
				public double? goldAbsOverride;
				public double? goldModOverride;
				public double? scaleOverride;
		}

		public EnemyWaveData ()
		{

		}

		/// <summary>
		/// True if any entry's enemy data has a non-empty globalMod. Entries whose ID has no enemy
		/// data are skipped.
		/// </summary>
		public bool HasJackpotEnemy ()
		{
				bool returnValue = false;
				if (enemyEntries != null)
				{
						for (int i = 0 ; i < enemyEntries.Count ; ++i)
						{
								var enemyData = KoSingletonManager<CharacterManager>.Get.GetEnemyData (enemyEntries [i].enemyID);
								if (enemyData != null && !string.IsNullOrEmpty (enemyData.globalMod))
								{
										returnValue = true;
										break;
								}
						}
				}
				return returnValue;
		}

		/// <summary>
		/// Any type other than Regular counts. An unknown enemy ID counts as neither.
		/// </summary>
		public bool HasBossEnemy ()
		{
				bool returnValue = false;
				if (enemyEntries != null)
				{
						for (int i = 0 ; i < enemyEntries.Count ; ++i)
						{
								var enemyData = KoSingletonManager<CharacterManager>.Get.GetEnemyData (enemyEntries [i].enemyID);
								if (enemyData != null && enemyData.enemyType != EnemyType.Regular)
								{
										returnValue = true;
										break;
								}
						}
				}
				return returnValue;
		}


		public string id;
		public bool isUsableAsDefaultWave;
		public List<EnemyEntry> enemyEntries;
}
[Serializable]
public class GachaBoxData
{
		/// <summary>
		/// A null daysAvailable makes the source always active. A value makes it take that many
		/// days in the rotation, in list order.
		/// </summary>
		public struct SourceEntry
		{
				public string sourceID;
				public int weight;
				public int? daysAvailable;
				public CatRarity minimumRarity;
		}

		public struct BulkBonus
		{
				public int bulkAmount;
				public int guaranteedAmount;
				public CatRarity guaranteedRarity;
		}

		public GachaBoxData ()
		{
		}

		/// <summary>
		/// Picks the bonus with the largest bulkAmount not above the request. With bonuses at 10
		/// and 50, 30 gives the 10 bonus and 60 gives the 50. The search starts from a default
		/// bonus with bulkAmount 0, so no match returns zeros and entries of 0 or less are never
		/// chosen.
		/// </summary>
		public BulkBonus GetBulkBonus (int bulkAmount)
		{
				BulkBonus bulkBonus = new BulkBonus ();
				for (int i = 0; i < bulkBonuses.Count; ++i)
				{
						var testBonus = bulkBonuses [i];
						if (testBonus.bulkAmount > bulkBonus.bulkAmount && testBonus.bulkAmount <= bulkAmount)
								bulkBonus = testBonus;
				}
				return bulkBonus;
		}

		/// <summary>
		/// All untimed sources are always returned. Among timed ones, only those whose source data
		/// exists count toward the rotation total, and exactly one of them is added.
		/// </summary>
		public void GetActiveGachaSources (out List<GachaSourceData> sources, out List<int> weights, out List<SourceEntry> entries)
		{
				sources = new List<GachaSourceData> ();
				weights = new List<int> ();
				entries = new List<SourceEntry> ();
				int totalDaysAvailable = 0;

				for (int i = 0; i < this.sources.Count; ++i)
				{
						var currentEntry = this.sources [i];
						var gachaSourceData = KoSingletonManager<GachaponManager>.Get.GetGachaSourceData (currentEntry.sourceID);

						if (gachaSourceData != null)
						{
								if (currentEntry.daysAvailable != null)
								{
										totalDaysAvailable += currentEntry.daysAvailable.Value;
								}
								else
								{
										sources.Add (gachaSourceData);
										weights.Add (currentEntry.weight);
										entries.Add (currentEntry);
								}
						}
				}

				if (totalDaysAvailable <= 0)
						return;

				// Days since DateTime's default value by local clock, modulo the total. With timed
				// A (3) then B (2), remainders 1 to 3 pick A and 4 and 0 pick B. 0 is mapped to 5,
				// so subtracting 3 and then 2 reaches 0 on B.
				int timeInRotation = ((int)(DateTime.Now - new DateTime ()).TotalDays % (totalDaysAvailable));
				if (timeInRotation == 0)
						timeInRotation = totalDaysAvailable;
				for (int i = 0; i < this.sources.Count; ++i)
				{
						var currentEntry = this.sources [i];
						var gachaSourceData = KoSingletonManager<GachaponManager>.Get.GetGachaSourceData (currentEntry.sourceID);
						if (gachaSourceData != null && currentEntry.daysAvailable != null)
						{
								timeInRotation -= currentEntry.daysAvailable.Value;
								if (timeInRotation <= 0)
								{
										sources.Add (gachaSourceData);
										weights.Add (currentEntry.weight);
										entries.Add (currentEntry);
										break;
								}
						}
				}
		}

		/// <summary>
		/// Returns the time until the local midnight that ends the current timed source, or zero if
		/// there are none. With A (3) then B (2) and remainder 1, A leaves 1 - 3 = -2 and daysLeft
		/// = 2 % 3 + 1 = 3, so the span runs to midnight three days ahead.
		/// </summary>
		public TimeSpan GetTimeLeftInRotation ()
		{
				int totalDaysAvailable = 0;

				for (int i = 0; i < this.sources.Count; ++i)
				{
						var currentEntry = this.sources [i];
						var gachaSourceData = KoSingletonManager<GachaponManager>.Get.GetGachaSourceData (currentEntry.sourceID);

						if (gachaSourceData != null)
						{
								if (currentEntry.daysAvailable != null)
								{
										totalDaysAvailable += currentEntry.daysAvailable.Value;
								}
						}
				}

				if (totalDaysAvailable <= 0)
						return TimeSpan.Zero;

				int timeInRotation = ((int)(DateTime.Now - new DateTime ()).TotalDays % (totalDaysAvailable));
				int daysLeft = 0;

				// Unlike the total above, this walk covers every entry with days, whether or not
				// its source data was found. A remainder of 0 is not mapped to the total here.
				for (int i = 0; i < sources.Count; ++i)
				{
						var entry = sources [i];
						if (entry.daysAvailable != null)
						{
								timeInRotation -= entry.daysAvailable.Value;
								if (timeInRotation <= 0)
								{
										daysLeft = Math.Abs (timeInRotation) % entry.daysAvailable.Value + 1;
										break;
								}
						}
				}
				
				var timeLeftInRotation = DateTime.Now + TimeSpan.FromDays (daysLeft);
				timeLeftInRotation = timeLeftInRotation.Date;
		
				return timeLeftInRotation - DateTime.Now;
		}

		public string id;
		public CatRarity minimumRarity;
		public string spriteAtlas;
		public string sprite;
		public string shopItemID;

		/// <summary>
		/// List order defines the rotation order used by both methods above.
		/// </summary>
		public List<SourceEntry> sources = new List<SourceEntry> ();
		public List<BulkBonus> bulkBonuses = new List<BulkBonus> ();
}
[Serializable]
public class GachaEntryData
{
		public GachaEntryData ()
		{
		}

		/// <summary>
		/// The category is the enum's name and the count is sent as a string. isLocked and weight
		/// are not carried into the reward.
		/// </summary>
		public static explicit operator KoReward (GachaEntryData entryData)
		{
				return new KoReward
				{
						Category = entryData.rewardType.ToString (),
						Item = entryData.value,
						Value = entryData.count.ToString (),
						Context = "General Gacha"
				};
		}

		public RewardCategory rewardType;
		public string value;
		public int count;
		public bool isLocked;
		public int weight;
}
public class LandingScreenShowcaseData
{
		public LandingScreenShowcaseData()
		{
		}

		ShopItemData _shopItem;
		[JsonIgnore]
		public ShopItemData shopItem
		{
				get
				{
						if (_shopItem == null && !string.IsNullOrEmpty (shopItemID) && KoSingletonManager<KoPurchaseManager>.Exists)
						{
								var defaultItem = CatPurchaseManager.Get.GetShopItemData (shopItemID);
								if (defaultItem != null)
								{
										_shopItem = defaultItem.Clone ();
										_shopItem.isVisibleAfterPurchase = true;
										// Things we want to customize if we start having more than one spotlights with the same ShopItem. 
										if (!string.IsNullOrEmpty (titleLocalizationIDOverride))
												_shopItem.titleLoc = titleLocalizationIDOverride;
										if (!string.IsNullOrEmpty (descriptionLocalizationIDOverride))
												_shopItem.descriptionLoc = descriptionLocalizationIDOverride;
								}
						}
						return _shopItem;
				}
		}

		public string id;
		public string shopItemID;
		public string prefabID;

		[ValidatableLocalizationID]
		public string titleLocalizationIDOverride;
		[ValidatableLocalizationID]
		public string descriptionLocalizationIDOverride;
}
