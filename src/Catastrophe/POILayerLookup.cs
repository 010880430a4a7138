/*
 * Turns an ActorPosition into the world position of its Transform in the shared ObjectStringLookup
 * table, logging an error and returning Vector3.zero when none is set.
 */
using UnityEngine;

namespace Catastrophe
{
	public class POILayerLookup : ObjectStringLookup<ActorPosition, Transform>
	{
		public static Vector3 GetVector( ActorPosition posID )
		{
			Transform trans = ObjectStringLookup<ActorPosition, Transform>.GetObj( posID );
			if( trans == null )
			{
				Debug.LogError( posID + " does not have a Transform set in " + typeof( POILayerLookup ) );
				return Vector3.zero;
			}
			return trans.position;
		}
	}
}
