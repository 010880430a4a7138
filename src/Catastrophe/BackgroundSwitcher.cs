using System.Collections;
using UnityEngine;
using Quavarel;

namespace Catastrophe
{
	/// <summary>
	/// Switches the arena's background when a quest starts or ends: while it switches, the UI over the background
	/// (event header, quest buttons) waits. It also tells which platform prefab stands under the cats in this background.
	/// </summary>
	public class BackgroundSwitcher : KoBaseMonoBehaviour, IEventListener
	{
		[SerializeField] protected PrefabID platformID = PrefabID.FlyingPlatform3;
		[SerializeField] protected float switchDuration = 1f;

		public bool IsSwitching { get; protected set; }

		protected override void Start()
		{
			base.Start();

			KoEvents.RegisterEventListener("questStarted", this, OnBackgroundChanged);
			KoEvents.RegisterEventListener("questEnded", this, OnBackgroundChanged);
		}

		protected override void OnDestroy()
		{
			KoEvents.RemoveListener(this);
			base.OnDestroy();
		}

		public PrefabID GetPlatformID()
		{
			return platformID;
		}

		void OnBackgroundChanged(EventParamsInfo epi)
		{
			StopAllCoroutines();
			StartCoroutine(Switch());
		}

		IEnumerator Switch()
		{
			IsSwitching = true;
			yield return new WaitForSeconds(switchDuration);
			IsSwitching = false;
		}
	}
}
