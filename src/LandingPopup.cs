/*
 * Builds the landing screen by instantiating one tile prefab from Resources for each qualifying
 * LandingData. Each tile is parented under entityRoot, then initialized and refreshed. The static
 * autoOpenLandingEntity names a tile to click automatically, and it is cleared after
 * initialization, so it fires once. Refresh forwards to every tile, and OnTerminate clears the
 * static returnAction.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using Quavarel;
using Quavarel.UI;
using Quavarel.Managers;

using Catastrophe;


public class LandingPopup : UIPanelBase, IEventListener
{
	[SerializeField]
	protected Transform entityRoot;

	protected List<LandingEntityBase> entities = new List<LandingEntityBase>();

	public static string autoOpenLandingEntity;

	public static Action returnAction;

	public override void OnInitialize(object[] args)
	{
		base.OnInitialize (args);
		
		List<LandingData> allPossibleLanding    = CatPurchaseManager.Get.landingData;
		LandingEntityBase entityToAutoOpen = null;

		for( int i = 0; i < allPossibleLanding.Count; i++ )
		{
			LandingData data = allPossibleLanding[ i ];

			// Since && binds tighter than ||, an id matching autoOpenLandingEntity includes the
			// entry even when it is hidden or outside its time window.
			if( data != null && data.isVisible && ( data.Window == null || data.Window.IsActive( MainGame.GameNow ) ) || data.id == autoOpenLandingEntity )
			{
				GameObject prefab = Resources.Load<GameObject>( data.prefab );
				if( prefab != null )
				{
					GameObject instance             = Instantiate( prefab, Vector3.zero, Quaternion.identity ) as GameObject;
					instance.transform.SetParent( entityRoot, false );
					LandingEntityBase entity        = instance.GetComponent<LandingEntityBase>();


					entity.Initialize( data, this );
					entity.Refresh();
					
					entities.Add( entity );

					if( data.id == autoOpenLandingEntity )
					{
						entityToAutoOpen = entity;
					}
				}
				else
				{
					Debug.LogErrorFormat( "[LandingPopup] OnInitialize: Could not find prefab \"{0}\"", data.prefab );
				}
			}
		}

		if( entityToAutoOpen != null )
		{
			// The auto-click runs after the loop, so every tile already exists when the summon
			// popup opens.
			entityToAutoOpen.Click();
		}
		autoOpenLandingEntity = null;
	}

	public void Refresh()
	{
		for( int i = 0; i < entities.Count; i++ )
		{
			entities[ i ].Refresh();
		}
	}
	
	public override void OnTerminate()
	{
		returnAction = null;
		
		base.OnTerminate();
	}
}
