/*
 * Turns an ActorPosition into the world position of its Transform, using a lookup instance of its
 * own; it logs and returns Vector3.zero when none is set.
 */
using UnityEngine;

namespace Catastrophe
{
	public class POILookup : ObjectLookup<ActorPosition, Transform, POILookup>
	{
		public static Vector3 GetVector( ActorPosition posID )
		{
			Transform trans = ObjectLookup<ActorPosition, Transform, POILookup>.GetObj( posID );
			if( trans == null )
			{
				Debug.LogError( posID + " does not have a Transform set in POILookup" );
				return Vector3.zero;
			}
			return trans.position;
		}
	}
}
