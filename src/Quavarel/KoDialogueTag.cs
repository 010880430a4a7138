/*
 * Marks GameObjects with a text tag that other code can look up by name, comparing tags
 * case-insensitively. Each tag joins the static list and receives its per-text sequence number in
 * Start, so FindAllTags only finds tags whose Start has run. AddDialogueTag attaches a new tag
 * only when the object lacks one with the same text, and FindAllTags returns matches ordered by
 * that sequence number.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quavarel
{
    public class KoDialogueTag : KoBaseMonoBehaviour, IEquatable<string>, IEquatable<KoDialogueTag>
    {
        /// <summary>
        /// Counts how many tags with each text have started; the count before the increment becomes
        /// the next tag's number.
        /// </summary>
        private static Dictionary<HashedString, int> tagReferenceCounts = new Dictionary<HashedString, int>();
        public static List<KoDialogueTag> tags = new List<KoDialogueTag>();

        [SerializeField] private string dialogueTag = string.Empty;

        /// <summary>
        /// Zero-based order in which tags with the same text started, e.g. the third "door" tag to
        /// start gets 2; FindAllTags sorts by this value.
        /// </summary>
        public int tagNumber = 0;

        public string DialogueTag {
            get { return dialogueTag; }
            private set { dialogueTag = value; }
        }

        protected override void Start()
        {
            base.Start();

            // Empty tags are neither numbered nor listed.
            if (!string.IsNullOrEmpty(DialogueTag))
            {
                tagReferenceCounts.TryGetValue(DialogueTag, out tagNumber);
                tagReferenceCounts[DialogueTag] = tagNumber + 1;

                // Destroyed components compare equal to null under Unity's equality, so this step
                // drops them before the new tag is added.
                tags = tags.Where(item => item != null).ToList();
                tags.Add(this);
            }
        }

        public bool Equals(string tag)
        {
            bool isEqual = false;
            if (tag != null && DialogueTag != null)
            {
                isEqual = DialogueTag.ToLower().Equals(tag.ToLower());
            }

            return isEqual;
        }

        public bool Equals(KoDialogueTag tag)
        {
            bool isEqual = false;
            if (tag != null && tag.DialogueTag != null && DialogueTag != null)
            {
                isEqual = DialogueTag.ToLower().Equals(tag.DialogueTag.ToLower());
            }

            return isEqual;
        }

        public static bool HasDialogueTag(GameObject obj, string dialogueTag)
        {
            bool hasDialogueTag = false;
            if (obj)
            {
                // Only components on this object are checked, not those on its children.
                KoDialogueTag[] tags = obj.GetComponents<KoDialogueTag>();
                foreach (KoDialogueTag tag in tags)
                {
                    if (tag.Equals(dialogueTag))
                    {
                        hasDialogueTag = true;
                        break;
                    }
                }
            }

            return hasDialogueTag;
        }

        /// <summary>
        /// Returns null when the object is null or already carries the tag. The text is set right
        /// after AddComponent and before Start runs, so Start registers it.
        /// </summary>
        public static KoDialogueTag AddDialogueTag(GameObject obj, string dialogueTag)
        {
            KoDialogueTag result = null;
            if (obj && !HasDialogueTag(obj, dialogueTag))
            {
                KoDialogueTag newTag = obj.AddComponent<KoDialogueTag>();
                newTag.DialogueTag = dialogueTag;
                result = newTag;
            }

            return result;
        }

        public static IList<KoDialogueTag> FindAllTags(string dialogueTag, bool allowDuplicateObjects = false)
        {
            List<KoDialogueTag> allTags = new List<KoDialogueTag>();
            HashSet<GameObject> foundObjects = new HashSet<GameObject>();

            for (int i = 0; i < tags.Count; ++i)
            {
                KoDialogueTag tag = tags[i];
                if (tag && tag.Equals(dialogueTag))
                {
                    // By default this keeps one tag per GameObject, the first one met in list
                    // order.
                    if (allowDuplicateObjects || !foundObjects.Contains(tag.gameObject))
                    {
                        allTags.Add(tag);
                        foundObjects.Add(tag.gameObject);
                    }
                }
            }

            // sort the list by their tag number, so that for the same tag type, they will always return in the same order
            allTags.Sort(delegate(KoDialogueTag lhs, KoDialogueTag rhs) {
                return lhs.tagNumber.CompareTo(rhs.tagNumber);
            });

            return allTags;
        }

    }
}
