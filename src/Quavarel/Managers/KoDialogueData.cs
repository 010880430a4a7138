/*
 * Holds one dialogue's configuration as public fields: text and sprite keys, blocking roots,
 * start-up delays, requirement listener settings, event names and transform overrides. Ordering
 * compares ids with string CompareTo. Equality is by reference, yet the hash code comes from id,
 * so two distinct objects sharing an id are unequal but hash alike.
 */
namespace Quavarel.Managers
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;

	public class KoDialogueData : IComparable<KoDialogueData>, IComparable
	{
		public string id;
		public string family;
		public int priority;
		public string analyticsDescription;

		public int stepNumber;
		/// <summary>
		/// DefaultValue from System.ComponentModel does not initialise the field; these bools start
		/// false and the string fields below start null, so readers test with IsNullOrEmpty.
		/// </summary>
		[DefaultValue(false)] public bool shouldSaveFamily;
		[DefaultValue(false)] public bool shouldRemoveSecondaryBlockers;
		[DefaultValue(false)] public bool isLastInFamily;

		[DefaultValue("")] public string titleID;
		[DefaultValue("")] public string descID;
		[DefaultValue("")] public string spriteID;
		[DefaultValue("")] public string atlas;
		[DefaultValue("")] public string prototypeID;

		[DefaultValue(0)] public int blockingIndex;

		[DefaultValue(false)] public bool hasBlackground;

		public List<string> blockingRoots;
		public List<string> secondaryBlockingRoots;

		public int initializeDelayFrames;
		public float initializeDelaySeconds;

		/// <summary>
		/// Starts true, unlike the other bools in this class.
		/// </summary>
		public bool selfTriggering = true;

		/// <summary>
		/// Initialised here so loops over these lists see an empty list, not null, when no data
		/// sets them.
		/// </summary>
		public List<string> requiredIDs = new List<string>();
		public List<string> requiredVolatileIDs = new List<string>();
		public List<string> excludedIDs = new List<string>();

		public List<Utils.KoActionListenerInit> requirementInits =
			new List<Utils.KoActionListenerInit>();

		public List<string> eventOnSpawn = new List<string>();
		public List<string> eventOnClose = new List<string>();

		public string meta1;
		public string meta2;
		public string meta3;
		public KoRectTransformOverride windowTransformOverride = new KoRectTransformOverride();
		public KoRectTransformOverride pointerTransformOverride = new KoRectTransformOverride();

		public override string ToString()
		{
			return String.Format("[KoDialogueData] {0}", id);
		}

		public int CompareTo(KoDialogueData other)
		{
			// Needs a non-null id on this instance; the comparison is culture-sensitive.
			return this.id.CompareTo(other.id);
		}

    public int CompareTo(object other)
    {
      KoDialogueData otherData = other as KoDialogueData;

      if (otherData == null)
      {
        // Any non-KoDialogueData argument, null included, is rejected here rather than ordered.
        throw new NotSupportedException();
      }

      return this.id.CompareTo(otherData.id);
    }

		public override bool Equals (object obj)
		{
			return object.ReferenceEquals(this, obj);
		}

			
		public override int GetHashCode ()
		{			
			return this.id.GetHashCode();
		}
	}
}
