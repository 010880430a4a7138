using System;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
    /// <summary>
    /// Helpers for the game's objects and widgets: sorting layers, timers, labels, animators, scroll views.
    /// </summary>
    public static class UITools
    {
        /// <summary>Puts every renderer and canvas under an object on a sorting layer, at an order within it.</summary>
        public static void SetSpriteLayer(this GameObject go, string sortingLayerName, int sortingOrder = 0)
        {
            if (go == null)
                return;

            Renderer[] renderers = go.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].sortingLayerName = sortingLayerName;
                renderers[i].sortingOrder = sortingOrder;
            }

            Canvas[] canvases = go.GetComponentsInChildren<Canvas>(true);
            for (int i = 0; i < canvases.Length; i++)
            {
                canvases[i].overrideSorting = true;
                canvases[i].sortingLayerName = sortingLayerName;
                canvases[i].sortingOrder = sortingOrder;
            }
        }

        /// <summary>Splits a duration in seconds into whole hours, minutes and seconds.</summary>
        public static void EncodeTime(double totalSeconds, out int hours, out int minutes, out int seconds)
        {
            TimeSpan span = TimeSpan.FromSeconds(Math.Max(0, Math.Ceiling(totalSeconds)));
            hours = (int)span.TotalHours;
            minutes = span.Minutes;
            seconds = span.Seconds;
        }

        /// <summary>Sets a label's text; a missing label is reported with the name of its owner.</summary>
        public static void SetUIText(Text label, string text, string ownerName)
        {
            if (label != null)
            {
                label.text = text;
            }
            else
            {
                Debug.LogErrorFormat("[UITools] SetUIText: \"{0}\" has no label for \"{1}\"", ownerName, text);
            }
        }

        /// <summary>Turns every animator under an object on or off.</summary>
        public static void EnableAnimators(GameObject go, bool enabled)
        {
            if (go == null)
                return;

            Animator[] animators = go.GetComponentsInChildren<Animator>(true);
            for (int i = 0; i < animators.Length; i++)
            {
                animators[i].enabled = enabled;
            }
        }

        /// <summary>Scrolls a scroll view to a point of its extent: 0 is its start (left, top), 1 its end.</summary>
        public static void SetScrollViewExtent(this ScrollRect scrollRect, float extent)
        {
            if (scrollRect != null)
            {
                scrollRect.normalizedPosition = new Vector2(extent, 1f - extent);
            }
        }
    }
}
