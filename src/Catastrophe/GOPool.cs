/*
 * Reuses instances of one prefab instead of creating and destroying them. Create takes the oldest
 * recycled instance and reactivates it, or instantiates a new one; either way it becomes active.
 * Recycle deactivates an active instance and moves it back for reuse, and RecycleInSeconds does
 * this after a delay through GOTweaker. Clear destroys every instance the pool holds.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Catastrophe
{
	public class GOPool
	{
		GameObject mPrefab;
		List<GameObject> mActive;
		List<GameObject> mRecycled;
		const int tweakID_Pool = 65;

		public GOPool( GameObject prefab )
		{
			mPrefab = prefab;
			mActive = new List<GameObject>();
			mRecycled = new List<GameObject>();
		}

		public GameObject Create( out bool recycled )
		{
			return Create( Vector3.zero, Quaternion.identity, out recycled );
		}

		public GameObject Create( Vector3 position, Quaternion rotation, out bool recycled )
		{
			GameObject go = null;
			recycled = mRecycled.Count > 0;

			// A reused instance keeps its last transform; position and rotation only apply to
			// newly created instances.
			if( recycled )
			{
				go = mRecycled[0];
				mActive.Add(go);
				mRecycled.RemoveAt(0);
				if( go!=null )
				{
					go.SetActive(true);
				}
				else
				{
					Debug.LogError( mPrefab.name + " GOPool has a deleted GameObject in it" );
				}
			}
			else
			{
				go = GameObject.Instantiate( mPrefab, position, rotation ) as GameObject;
				mActive.Add(go);
			}

			return go;
		}

		public void Prefill( int minSize )
		{
			// E.g. minSize 10 with 3 active and 2 recycled creates 5; a zero or negative count
			// creates none.
			int numCreated = minSize - (mRecycled.Count + mActive.Count );
			while( numCreated-- > 0 )
			{
				var go = GameObject.Instantiate( mPrefab ) as GameObject;
				mRecycled.Add( go );
				go.SetActive( false );
			}
		}

		public void RecycleInSeconds( GameObject go, float seconds, int tweakID = tweakID_Pool )
		{
			// The delayed action runs under tweakID, which is reported if the recycle fails.
			GOTweaker.PerformActionInSeconds( go, seconds, tweakID, delegate( GameObject go1 ) 
			{
				if( !Recycle( go1) )
				{
					Debug.LogError( "RecycleInSeconds failed with tweakID=" + tweakID );
				}
			} );
		}

		public bool Recycle( GameObject go )
		{
			bool ret = true;

			if( go!=null )
			{
				// Objects not handed out by Create, or already recycled, are refused and return
				// false.
				if( mActive.Contains( go ) )
				{
					string name = go.name;
					mActive.Remove(go);
					mRecycled.Add(go);
					// A destroyed object is still moved to the recycled list, but the call returns
					// false.
					if( go!=null )
					{
						go.SetActive(false);
					}
					else
					{
						Debug.LogError( name + " is deleted before GOPool could recycle" );
						ret = false;
					}
				}
				else
				{
					Debug.LogError( go.name + " is not in the active pool" );
					ret = false;
				}
			}
			else
			{
				Debug.LogError( "Trying to recycle a NULL gameobject" );
				ret = false;
			}

			return ret;
		}

		public void Clear()
		{
			for( int i = 0; i<mActive.Count; ++i )
			{
				GameObject.Destroy( mActive[i] );
			}

			for( int i = 0; i<mRecycled.Count; ++i )
			{
				GameObject.Destroy( mRecycled[i] );
			}

			mRecycled.Clear();
			mActive.Clear();
		}
	}
}
