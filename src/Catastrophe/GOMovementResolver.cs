/*
 * Collects position and rotation changes for one GameObject and applies them together in
 * CommitMovement, so several callers in a frame can combine their effects. Callers add relative
 * offsets and Euler rotations, which sum, and may set one absolute position, local or world.
 * CommitMovement writes the result to the transform and then resets the stored changes, making the
 * current local position the base for the next round.
 */
using UnityEngine;

namespace Catastrophe
{
	public class GOMovementResolver
	{
		GameObject mGO;
		Vector3 mOffset;
		Vector3 mEulerOffset;
		Vector3 mPos;

		Vector3 mLastLocalPos;
		bool mLocalPositionSet;
		bool mWorldPositionSet;
		bool mUpdateTransform;
		bool mUpdateRotation;
		int mLastID;

		public GOMovementResolver( GameObject go )
		{
			mGO = go;
			Reset();
		}

		public GameObject GO { get{ return mGO; } }

		void Reset()
		{
			mOffset = Vector3.zero;
			mEulerOffset = Vector3.zero;
			mLocalPositionSet = false;
			mWorldPositionSet = false;
			mUpdateTransform = false;
			mUpdateRotation = false;
			// Used as the base position when offsets are committed without an absolute position.
			mLastLocalPos = mGO.transform.localPosition;
			mLastID = -1;
		}

		public void Clear()
		{
			Reset();
		}

		public void CommitMovement()
		{
			if( mUpdateTransform || mUpdateRotation )
			{
				if( mUpdateTransform )
				{
					if( mLocalPositionSet )
					{
						mGO.transform.localPosition = mPos;
					}
					else if( mWorldPositionSet )
					{
						mGO.transform.position = mPos;
					}
					else
					{
						// With no absolute position, restores the position captured at the last
						// reset, so transform moves made by other code in the meantime are
						// overwritten.
						mGO.transform.localPosition = mLastLocalPos;
					}
					// Offsets are applied in local space after the base position, e.g. SetLocalPos
					// (1,0,0) plus two AddOffset (0,2,0) gives (1,4,0).
					mGO.transform.localPosition = mGO.transform.localPosition + mOffset;
				}

				if( mUpdateRotation )
				{
					// Multiplying on the right applies the summed rotation about the object's own
					// axes.
					mGO.transform.localRotation = mGO.transform.localRotation * Quaternion.Euler( mEulerOffset );
				}
				Reset();
			}
		}

		public void AddOffset( Vector3 offset )
		{
			mOffset += offset;
			mUpdateTransform = true;
		}
		public void AddEulerRot( Vector3 rot )
		{
			mEulerOffset += rot;
			mUpdateRotation = true;
		}

		public Vector3 GetEulerRot()
		{
			// Returns the current world angles, without any rotation still waiting to be
			// committed.
			return mGO.transform.eulerAngles;
		}

		public void SetLocalPos( Vector3 pos, int id )
		{
			// Only the first position set before a commit counts; later ones only log, with the
			// ids of both callers.
			if( !mLocalPositionSet && !mWorldPositionSet )
			{
				mPos = pos;
				mLocalPositionSet = true;
				mUpdateTransform = true;
				mLastID = id;
			}
			else
			{
				string debug = "More than one tweaker is setting the position on " + mGO.name;
				debug += "\nlast id=" + mLastID + " and new id=" + id;
				Debug.LogWarning( debug );
			}
		}

		public void SetWorldPos( Vector3 pos, int id )
		{
			if( !mLocalPositionSet && !mWorldPositionSet )
			{
				mPos = pos;
				mWorldPositionSet = true;
				mUpdateTransform = true;
				mLastID = id;
			}
			else
			{
				string debug = "More than one tweaker is setting the position on " + mGO.name;
				debug += "\nlast id=" + mLastID + " and new id=" + id;
				Debug.LogError( debug );
			}
		}

		public void SetPos( Vector3 pos, bool local, int id )
		{
			if( local )
				SetLocalPos( pos, id );
			else
				SetWorldPos( pos, id );
		}

	};
}
