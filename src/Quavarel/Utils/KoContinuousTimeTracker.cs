/*
 * Keeps a game clock that starts at DateTime's zero value, advances on each physics step and is
 * stored through the save system. Restoring it from a save or calling AddTimeSpan dispatches
 * TIME_ADJUSTED with the size of the jump so listeners can react. BeginLoad and OnEditorAwake both
 * reset it through Initialize.
 */
using Quavarel;
using Quavarel.Managers;
using Quavarel.Utils;
using System;
using System.Collections;
using UnityEngine;

namespace Quavarel.Utils
{
	[AutoImport(typeof(KoSerializationManager))]
	public class KoContinuousTimeTracker : KoLoadableManager<KoContinuousTimeTracker>, ILoadable, ISavableSystem
	{
		#region Constants
		public const string LOG_CATEGORY = "Time";
		#endregion

		#region Public Properties and Fields
		public const string TIME_ADJUSTED = "timeAdjusted";
		#endregion

		#region Protected Propterties and Fields
		protected const string LAST_ADJUSTED_TIME = "lastAdjustedTime";

		public DateTime AdjustedTime { get; private set; }

		/// <summary>
		/// The clock starts at new DateTime(), so this is the elapsed adjusted time; after 600
		/// steps of 0.02 seconds it reads 12 seconds.
		/// </summary>
		public TimeSpan AdjustedTimeSinceLaunch { get { return this.AdjustedTime - new DateTime(); } }
		#endregion

		#region ILoadable
		public IEnumerator BeginLoad()
		{
			this.Initialize();
			yield break;
		}

		public void ResetData()
		{
			this.AdjustedTime = new DateTime();
		}

		public LoadResponse GetLoadResponse()
		{
			return new LoadResponse{ success = true };
		}
		#endregion	

		#region Protected Methods
		protected void OnEditorAwake()
		{
			this.Initialize();
		}

		protected void Initialize()
		{
			this.ResetData();
		}

		#endregion

		#region ISavableSystem
		public void Save(KoSavingContext context)
		{
			context.SaveDateTime(LAST_ADJUSTED_TIME, this.AdjustedTime);
		}

		public void Load(KoLoadingContext context)
		{
			DateTime oldTime = this.AdjustedTime;
			this.AdjustedTime = context.LoadDateTime(LAST_ADJUSTED_TIME, new DateTime());
			// Sends the difference, not the new time; restoring 5 minutes while the clock reads 10
			// seconds sends 4 minutes 50 seconds.
			KoEvents.DispatchEvent(TIME_ADJUSTED, this.AdjustedTime - oldTime);
		}
		#endregion

		#region MonoBehaviour Methods
		protected void FixedUpdate()
		{
			// Runs only while FixedUpdate is called, so the clock stops when this component is
			// disabled.
			this.AdjustedTime = this.AdjustedTime.AddSeconds(Time.fixedDeltaTime);
		}
		#endregion

		#region Public Methods
		public void AddTimeSpan(TimeSpan timespan)
		{
			this.AdjustedTime = this.AdjustedTime + timespan;
			KoEvents.DispatchEvent(TIME_ADJUSTED, timespan);
		}
        #endregion

        bool ILoadable.IsLoaded { get {return this.IsLoaded;} set{this.IsLoaded=value;} }
    }
}
