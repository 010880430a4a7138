using System;
using Quavarel;

namespace Catastrophe
{
	/// <summary>A modifier of one stat that is computed on first use and again after a change that affects that stat.</summary>
	public class CachedModifier
	{
		private string mStatID;
		private Func<Modifier> mCompute;
		private Modifier mValue;
		private bool mDirty = true;

		public CachedModifier(string statID, Func<Modifier> compute)
		{
			mStatID = statID;
			mCompute = compute;
		}

		public Modifier GetValue()
		{
			if (mDirty)
			{
				mValue = mCompute();
				mDirty = false;
			}
			return mValue;
		}

		/// <summary>Marks the value stale when the change touches this stat (no event: always).</summary>
		public void CheckIfDirty(ModifierChangedEvent modifierChangedEvent)
		{
			if (modifierChangedEvent == null || modifierChangedEvent.IsModifierAffected(mStatID))
			{
				mDirty = true;
			}
		}
	}
}
