/*
 * Lets a GameObject add a dialogue tag through extension syntax, delegating to KoDialogueTag.
 */
using UnityEngine;

namespace Quavarel.Extensions
{
    public static class KoDialogueExtensions
    {
        public static KoDialogueTag AddDialogueTag(this GameObject obj, string dialogueTag)
        {
            return KoDialogueTag.AddDialogueTag(obj, dialogueTag);
        }
    }
}
