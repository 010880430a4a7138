/*
 * Keeps numeric stats split by session, so one stat holds a separate running value for "lifetime",
 * "game" and any other named session at once. Values change through IncrementStat, SetStatValue or
 * SetStatIf, which can also be reached through the INCREMENT_STAT and SET_STAT_IF events
 * registered in Start. Each updated session value is tested against that session's registered
 * goals, whose actions receive a KoStatEvent, and then STAT_CHANGED_EVENT is dispatched with the
 * stat name. A session must be begun before it holds values: BeginSession adds a zeroed entry to
 * every existing stat table, and GetStatTable seeds new stats with every cached session. Load
 * restores values and sessions and then restarts the game session at zero, while Save writes
 * everything except non-persistent sessions.
 */
using UnityEngine;
using System.Collections.Generic;
using Quavarel.Extensions;

namespace Quavarel.Managers
{
	[AutoImport(typeof(KoSerializationManager))]
	public class KoStatManager : KoSingletonManager<KoStatManager>, ISavableSystem, IEventListener
	{
        public const string INCREMENT_STAT = "INCREMENT_STAT";
        public const string SET_STAT_IF = "SET_STAT_IF";


        public const string STAT_CHANGED_EVENT = "STAT_CHANGED_EVENT";


        public enum Operators
        {
            GreaterThanEqual,
            GreaterThan,
            LessThanEqual,
            LessThan,
            Equal,
        }

        /// <summary>
        /// Goals indexed by stat name, then session name; a goal is only tested when that exact
        /// stat and session pair changes.
        /// </summary>
        protected Dictionary<string, Dictionary<string, List<KoStatGoal>>> statGoals = new Dictionary<string, Dictionary<string, List<KoStatGoal>>>();
        /// <summary>
        /// Values indexed by stat name, then session name; stat tables are created lazily by
        /// GetStatTable, so a stat never touched has no entry here.
        /// </summary>
        protected Dictionary<string, Dictionary<string, double>> statValues = new Dictionary<string, Dictionary<string, double>>();

        /// <summary>
        /// Names of all active sessions, used to seed new stat tables; it is saved, so sessions
        /// survive a reload.
        /// </summary>
        protected List<string> sessionCache = new List<string>();
        /// <summary>
        /// Subset of sessionCache left out of Save and GetPersistentStatTables.
        /// </summary>
        protected HashSet<string> nonPersistentSessions = new HashSet<string>();

        protected Dictionary<Operators, ValueComparator<double>> _operators;

        public Dictionary<Operators, ValueComparator<double>> operators
        {
            get
            {
                // Built lazily; ClearContents nulls it, so the next access rebuilds the same
                // table.
                if (_operators == null)
                {
                    _operators = new Dictionary<Operators, ValueComparator<double>>
                    {
                        { Operators.Equal,              (lhs, rhs) => lhs == rhs },
                        { Operators.GreaterThan,        (lhs, rhs) => lhs > rhs },
                        { Operators.GreaterThanEqual,   (lhs, rhs) => lhs >= rhs },
                        { Operators.LessThan,           (lhs, rhs) => lhs < rhs },
                        { Operators.LessThanEqual,      (lhs, rhs) => lhs <= rhs },
                    };
                }

                return _operators;
            }

        }


        /// <summary>
        /// Next goal id; it is neither saved nor reset by ClearContents, so ids stay unique only
        /// for this instance's lifetime.
        /// </summary>
        protected int goalUID;


        protected const string STAT_VALUES = "statManagerValues";
        protected const string SESSION_CACHE = "sessionCache";

        public const string SESSION_LIFETIME = "lifetime";
        public const string SESSION_GAME = "game";
        public const string SESSION_COUNT = "session_count";

        public void Save(KoSavingContext context)
        {
            // Copies the session list so removing non-persistent names does not alter the live
            // cache.
            var persistentSessions = new List<string>(sessionCache);
            using (var enumerator = nonPersistentSessions.GetEnumerator())
            	while (enumerator.MoveNext())
            		persistentSessions.Remove(enumerator.Current);


            context.SaveObject(STAT_VALUES, GetPersistentStatTables());
            context.SaveObject(SESSION_CACHE, persistentSessions);
        }

        public void Load(KoLoadingContext context)
		{
            // Replaces the in-memory tables outright; missing keys fall back to empty containers.
            statValues = context.LoadObject(STAT_VALUES, new Dictionary<string, Dictionary<string, double>>());
            sessionCache = context.LoadObject(SESSION_CACHE, new List<string>());

			// The lifetime session is only created when absent, so its saved values carry across
			// loads.
			if (!DoesSessionExist(SESSION_LIFETIME))
			{
				BeginSession(SESSION_LIFETIME);
			}

			// Always begun, which sets the game entry to 0 in every loaded stat table, so game
			// values never carry across loads.
			BeginSession(SESSION_GAME);
        }


		protected override void Start()
		{
			RegisterListeners();
        }


		public void RegisterListeners()
		{
			KoEvents.RegisterEventListener(INCREMENT_STAT, this, OnStatIncremented);
			KoEvents.RegisterEventListener(SET_STAT_IF, this, OnStatSetIf);
        }

		public virtual void ResetData()
		{
            ClearContents();
        }

		protected override void OnDestroy()
		{
			KoEvents.RemoveListener(this);

			base.OnDestroy();
		}


		/// <summary>
		/// Event parameters are (name, delta); a missing delta defaults to 0, which IncrementStat
		/// ignores.
		/// </summary>
		private void OnStatIncremented(EventParamsInfo epi)
		{
			string statName = epi.GetParameter(0, (string)null);
			double statValue = epi.GetParameter(1, 0.0);

			IncrementStat(statName, statValue);
        }



		/// <summary>
		/// Event parameters are (operator, name, value), with the operator defaulting to
		/// GreaterThanEqual.
		/// </summary>
		private void OnStatSetIf(EventParamsInfo epi)
		{
			Operators operation = epi.GetParameter(0, Operators.GreaterThanEqual);
			string statName = epi.GetParameter(1, (string)null);
			double statValue = epi.GetParameter(2, 0.0);

			SetStatIf(operation, statName, statValue);
        }




		public void ClearContents() {
            statGoals.Clear();
            statValues.Clear();
            sessionCache.Clear();
            nonPersistentSessions.Clear();
            _operators = null;
        }

		/// <summary>
		/// Calling this for an existing session resets its value to 0 in every stat but keeps its
		/// goals; a later persistent call does not clear an earlier non-persistent flag.
		/// </summary>
		public void BeginSession(string sessionName, bool persistent = true)
		{


			if (!sessionCache.Contains(sessionName))
			{
				sessionCache.Add(sessionName);
            }


			if (!persistent)
                nonPersistentSessions.Add(sessionName);



			foreach (Dictionary<string, List<KoStatGoal>> sessionGoals in statGoals.Values) {
                if (!sessionGoals.ContainsKey(sessionName))
                    sessionGoals[sessionName] = new List<KoStatGoal>();
            }


			// Stats created after this call get the session through GetStatTable instead.
			foreach (Dictionary<string, double> SessionStatValue in statValues.Values)
            	SessionStatValue[sessionName] = 0;
        }

		/// <summary>
		/// Drops the session's values and goals from every stat; unknown names are ignored.
		/// </summary>
		public void EndSession(string sessionName) {
            sessionCache.Remove(sessionName);
            nonPersistentSessions.Remove(sessionName);

			foreach (Dictionary<string, List<KoStatGoal>> sessionGoals in statGoals.Values)
                sessionGoals.Remove(sessionName);


			foreach (Dictionary<string, double> SessionStatValue in statValues.Values)
                SessionStatValue.Remove(sessionName);
        }






		public bool DoesSessionExist(string sessionName)
		{
            return sessionCache.Contains(sessionName);
        }




		/// <summary>
		/// Applies the delta to every session entry of the stat, e.g. lifetime 5 and game 2 with
		/// delta 1 become 6 and 3, checking goals and dispatching STAT_CHANGED_EVENT once per
		/// session; a zero delta does nothing and sends no event.
		/// </summary>
		public void IncrementStat(string statName, double statDelta = 1)
		{
			if (statDelta != 0)
			{
				Dictionary<string, double> statTable = GetStatTable(statName);
				// Keys are copied because writing through the indexer while enumerating the
				// dictionary's key collection would invalidate the enumeration.
				List<string> keys = new List<string>(statTable.Keys);

				for (int i = 0; i < keys.Count; i++)
				{
					string key = keys[i];

					statTable[key] += statDelta;

					CheckGoals(statName, key, statTable[key], statDelta);

					KoEvents.DispatchEvent(STAT_CHANGED_EVENT, statName);
				}
			}
        }




		/// <summary>
		/// Only the named session's entry changes; if the session has no entry in this stat,
		/// nothing is set and no event fires. Goals get the change as the delta, e.g. 3 set to 10
		/// gives 7.
		/// </summary>
		public void SetStatValue(string sessionName, string statName, double value)
		{
			Dictionary<string, double> statTable = GetStatTable(statName);
			List<string> keys = new List<string>(statTable.Keys);

			for (int i = 0; i < keys.Count; i++)
			{
				string key = keys[i];
				double currentStatValue = statTable[key];

				if (key == sessionName)
				{
					statTable[key] = value;


					CheckGoals(statName, key, statTable[key], value - currentStatValue);


					KoEvents.DispatchEvent(STAT_CHANGED_EVENT, statName);
				}
			}
        }

		/// <summary>
		/// Each session is tested separately, with the new value on the left: GreaterThan with stat
		/// 50 replaces 40 but not 60, so it keeps a per-session maximum.
		/// </summary>
		public void SetStatIf(Operators operation, string statName, double stat)
		{
			Dictionary<string, double> statTable = GetStatTable(statName);
			List<string> keys = new List<string>(statTable.Keys);

			for (int i = 0; i < keys.Count; i++)
			{
				string key = keys[i];
				double currentStatValue = statTable[key];

				if (operators[operation](stat, currentStatValue))
				{
					statTable[key] = stat;
					CheckGoals(statName, key, statTable[key], stat - currentStatValue);



					KoEvents.DispatchEvent(STAT_CHANGED_EVENT, statName);
				}
			}
        }


		/// <summary>
		/// A goal fires whenever its comparison holds after a change, not only when the threshold
		/// is first crossed, so a goal that is not removed on fire repeats on every later change
		/// that still satisfies it.
		/// </summary>
		protected void CheckGoals(string statName, string sessionName, double statValue, double statDelta)
		{
			Dictionary<string, List<KoStatGoal>> sessions = null;
			if (statGoals.TryGetValue(statName, out sessions))
			{
				List<KoStatGoal> goals = null;
				if (sessions.TryGetValue(sessionName, out goals))
				{
					for (int i = 0; i < goals.Count; i++)
					{
						KoStatGoal goal = goals[i];

						if (goal.comparator(statValue, goal.value) == true)
						{
							KoStatEvent statEvent = new KoStatEvent();

							statEvent.stat = statName;
							statEvent.value = statValue;
							statEvent.delta = statDelta;
							statEvent.session = sessionName;
							statEvent.goalUID = goal.uid;
							statEvent.teir = goal.teir;

							if (goal.removeOnFire == true)
							{
								// Removed before its action runs; the decrement keeps the loop on
								// the item that shifted into this slot.
								goals.RemoveAt(i--);
							}

							goal.action(statEvent);
						}
					}
				}
			}
        }


		/// <summary>
		/// Returns the fallback when either the stat or the session is missing.
		/// </summary>
		public double GetStat(string sessionName, string statName, double fallback = 0)
		{
			double statValue = fallback;
			Dictionary<string, double> statValueSessions = null;
			if (statValues.TryGetValue(statName, out statValueSessions))
			{
				if (!statValueSessions.TryGetValue(sessionName, out statValue))
				{
					// TryGetValue sets the out value to 0 on failure, so the fallback has to be
					// restored here.
					statValue = fallback;
				}
			}

			return statValue;
		}



        /// <summary>
        /// Creates any missing stat or session container, resolves the comparator now, and returns
        /// the id RemoveGoal needs; goals are held only in memory and are not saved.
        /// </summary>
        public int RegisterGoal(string sessionName, string statName, double value, StatAction action, object owner, int teir = 0, Operators _operator = Operators.GreaterThanEqual, bool removeOnFire = false)
		{
			Dictionary<string, List<KoStatGoal>> statSessions = null;
			if (statGoals.TryGetValue(statName, out statSessions) == false)
			{
                statGoals.Add(statName, statSessions = new Dictionary<string, List<KoStatGoal>>());
			}


			List<KoStatGoal> statGoal = null;
			if (statSessions.TryGetValue(sessionName, out statGoal) == false)
			{
                statSessions.Add(sessionName, statGoal = new List<KoStatGoal>());
            }


			KoStatGoal goal = new KoStatGoal();
			goal.action = action;
			goal.value = value;
			goal.comparator = operators[_operator];
			goal.owner = owner;
            goal.teir = teir;
			goal.uid = goalUID++;
			goal.removeOnFire = removeOnFire;

			statGoal.Add (goal);

			return goal.uid;
        }

        /// <summary>
        /// The owner is compared by reference, and all stats and sessions are scanned.
        /// </summary>
        public bool RemoveGoal(object owner, int uid)
		{
			bool removed = false;
			foreach (Dictionary<string, List<KoStatGoal>> goalTable in statGoals.Values)
			{
				foreach (List<KoStatGoal> goalList in goalTable.Values)
				{
					for (int i = 0; i < goalList.Count; i++)
					{
						KoStatGoal goal = goalList[i];

						if (goal.owner == owner && goal.uid == uid)
						{
							goalList.RemoveAt(i--);
							removed = true;
                            continue;
						}
					}
				}
			}
			return removed;
        }

		/// <summary>
		/// Removes every goal registered with this owner across all stats and sessions; returns
		/// whether any was found.
		/// </summary>
		public bool RemoveGoals(object owner)
		{
			bool removed = false;
			foreach (Dictionary<string, List<KoStatGoal>> goalTable in statGoals.Values)
			{
				foreach (List<KoStatGoal> goalList in goalTable.Values)
				{
					for (int i = 0; i < goalList.Count; i++)
					{
						KoStatGoal goal = goalList[i];

						if (goal.owner == owner)
						{
							goalList.RemoveAt(i--);
							removed = true;
                            continue;
						}
					}
				}
			}
			return removed;
        }


		/// <summary>
		/// Stats whose only entries belong to non-persistent sessions are left out entirely,
		/// because a stat's table is added only when its first persistent value is copied.
		/// </summary>
		protected Dictionary<string, Dictionary<string, double>> GetPersistentStatTables()
		{
            var persistentStatValues = new Dictionary<string, Dictionary<string, double>>();

            statValues.ForEach((stat, table) =>
            {
                table.ForEach((session, value) =>
                {
                    if (nonPersistentSessions.Contains(session))
                        return;

                    if (!persistentStatValues.ContainsKey(stat))
                        persistentStatValues.Add(stat, new Dictionary<string, double>());

                    persistentStatValues[stat][session] = value;
                });
            });

            return persistentStatValues;
        }



		/// <summary>
		/// Looking up a stat creates it if needed, so incrementing or setting an unknown stat
		/// brings it into existence with the current sessions.
		/// </summary>
		protected Dictionary<string, double> GetStatTable(string statName)
		{
			Dictionary<string, double> statsBySession = null;

			// The stat doesn't exist yet, add it.
			if (statValues.TryGetValue(statName, out statsBySession) == false)
			{
                statValues.Add(statName, statsBySession = new Dictionary<string, double>());

                // This stat table needs values for all currently loaded session, so initialize it with zero.
				for (int i = 0; i < sessionCache.Count; i++)
                    statsBySession[sessionCache[i]] = 0;
            }

			return statsBySession;
        }
	}
}
