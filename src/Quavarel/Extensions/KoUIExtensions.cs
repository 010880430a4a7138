/*
 * Extension helpers for Unity UI: picking dropdown options by their text, scrolling a ScrollRect
 * so a chosen child sits at the left, center or right (top, center or bottom) of the view, and
 * reading, writing and preserving layout sizes. The scroll helpers sum the sizes of the active
 * children before the target, shift that by the justification, and turn the result into a
 * normalized scroll position. ReparentWithGhost uses the layout helpers to leave a sized
 * placeholder in the old parent when an object moves.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Quavarel.Extensions
{
    /// <summary>
    /// Plain copy of the seven LayoutElement settings, so they can be compared and moved between
    /// objects.
    /// </summary>
    public struct LayoutElementData
    {
        #region fields

        public bool ignoreLayout;
        public float minWidth;
        public float minHeight;
        public float preferredWidth;
        public float preferredHeight;
        public float flexibleWidth;
        public float flexibleHeight;

        #endregion

        /// <summary>
        /// -1 matches LayoutElement's value for an unset size; ReparentWithGhost compares against
        /// this to decide whether the placeholder needs a LayoutElement at all.
        /// </summary>
        public static LayoutElementData empty
        {
            get
            {
                return new LayoutElementData
                {
                    ignoreLayout = false,
                    minWidth = -1,
                    minHeight = -1,
                    preferredWidth = -1,
                    preferredHeight = -1,
                    flexibleWidth = -1,
                    flexibleHeight = -1
                };
            }
        }
    }

    public static class KoUIExtensions
    {
        #region Dropdown

        /// <summary>
        /// Selects the first option whose text equals value exactly; with no match the dropdown's
        /// value is left unchanged.
        /// </summary>
        public static void SetValue(this Dropdown dropdown, string value)
        {
            if (dropdown == null)
                throw new System.NullReferenceException();

            List<Dropdown.OptionData> options = dropdown.options;

            for (int optionIndex = 0; optionIndex < options.Count; optionIndex++)
            {
                if (options[optionIndex].text == value)
                {
                    dropdown.value = optionIndex;
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the text of the selected option; an empty option list makes the index lookup
        /// throw.
        /// </summary>
        public static string GetValue(this Dropdown dropdown)
        {
            if (dropdown == null)
                throw new System.NullReferenceException();

            return dropdown.options[dropdown.value].text;
        }

        #endregion

        #region ScrollRect

        /// <summary>
        /// Looks up the position of transform among content's direct children; if it is not one of
        /// them, child 0 is used.
        /// </summary>
        public static void HorizontalCenterOnObject(this ScrollRect scrollRect, Transform transform, ScrollRectJustification justification = ScrollRectJustification.CENTER)
        {
            int childIndexToCenter = 0;

            for (int index = 0; index < scrollRect.content.childCount; index++)
            {
                if (scrollRect.content.GetChild(index).Equals(transform))
                {
                    childIndexToCenter = index;
                }
            }

            scrollRect.HorizontalCenterOnObjectAtIndex(childIndexToCenter, justification);
        }
        /// <summary>
        /// Centers horizontally the content on the given child index.
        /// </summary>
        /// <param name="scrollRect"></param>
        /// <param name="index">Pass negative values to center from the end.</param>
        /// <param name="justification"></param>
        public static void HorizontalCenterOnObjectAtIndex(this ScrollRect scrollRect, int index,
            ScrollRectJustification justification = ScrollRectJustification.CENTER)
        {
            // Counts back from the end: -1 becomes the last child, -2 the one before it.
            if (index < 0)
                index = scrollRect.content.childCount + index;

            RectTransform scrollRectTransform = (RectTransform)scrollRect.transform;
            RectTransform contentRectTransform = scrollRect.content;
            HorizontalOrVerticalLayoutGroup contentHVG = contentRectTransform.GetComponent<HorizontalOrVerticalLayoutGroup>();

            // Distance from content's left edge to the target's left edge, built from the widths
            // of the active children before it plus the layout group's spacing after each.
            float itemPosition = 0;

            // Inactive children take no space in a layout group, so they add neither width nor
            // spacing. Example: three active children of width 100 with spacing 10 before index 3
            // give 330.
            for (int itemIndex = 0; itemIndex < index; itemIndex++)
            {
                RectTransform rect = (RectTransform)contentRectTransform.GetChild(itemIndex);
                if (!rect.gameObject.activeInHierarchy)
                    continue;

                itemPosition += rect.rect.width;
                if (contentHVG != null)
                    itemPosition += contentHVG.spacing;
            }

            float itemSize = ((RectTransform)contentRectTransform.GetChild(index)).rect.width;

            // Turns the left edge into the content point that should land at the viewport's
            // center. With a 300-wide viewport and a 100-wide item at 330: LEFT gives 480 (item's
            // left edge at the viewport's left), CENTER 380, RIGHT 280 (item's right edge at the
            // viewport's right).
            switch (justification)
            {
                case ScrollRectJustification.LEFT:
                    itemPosition += scrollRectTransform.rect.width / 2;
                    break;

                case ScrollRectJustification.CENTER:
                    itemPosition += itemSize / 2;
                    break;

                case ScrollRectJustification.RIGHT:
                    itemPosition -= scrollRectTransform.rect.width / 2;
                    itemPosition += itemSize;
                    break;

                default:
                    Debug.LogError("Unused justification in HorizontalCenter. Defaulting to Center.");
                    itemPosition += itemSize / 2;
                    break;
            }

            // Normalized position 0 shows content's left end and 1 its right end. Continuing with
            // content 1000 wide and CENTER at 380: offset 380 - 150 = 230, scroll range 1000 - 300
            // = 700, position about 0.33. Points too close to either end clamp to 0 or 1; a point
            // exactly on a boundary matches no branch and leaves the scroll unchanged.
            if (itemPosition > scrollRectTransform.rect.width / 2 && itemPosition < contentRectTransform.rect.width - scrollRectTransform.rect.width / 2)
            {
                float offsetPosition = itemPosition - scrollRectTransform.rect.width / 2;
                float maxHorizontalScrollPosition = contentRectTransform.rect.width - scrollRectTransform.rect.width;

                scrollRect.horizontalNormalizedPosition = offsetPosition / maxHorizontalScrollPosition;
            }
            else if (itemPosition < scrollRectTransform.rect.width / 2)
            {
                scrollRect.horizontalNormalizedPosition = 0;
            }
            else if (itemPosition > contentRectTransform.rect.width - scrollRectTransform.rect.width / 2)
            {
                scrollRect.horizontalNormalizedPosition = 1;
            }
        }

        /// <summary>
        /// Vertical counterpart of HorizontalCenterOnObject; a transform that is not a direct child
        /// of content falls back to child 0.
        /// </summary>
        public static void VerticalCenterOnObject(this ScrollRect scrollRect, Transform transform, ScrollRectJustification justification = ScrollRectJustification.CENTER)
        {
            int childIndexToCenter = 0;

            for (int index = 0; index < scrollRect.content.childCount; index++)
            {
                if (scrollRect.content.GetChild(index).Equals(transform))
                {
                    childIndexToCenter = index;
                }
            }

            scrollRect.VerticalCenterOnObjectAtIndex(childIndexToCenter, justification);
        }
        /// <summary>
        /// Centers vertically the content on the given child index.
        /// </summary>
        /// <param name="scrollRect"></param>
        /// <param name="index">Pass negative values to center from the end.</param>
        /// <param name="justification"></param>
        public static void VerticalCenterOnObjectAtIndex(this ScrollRect scrollRect, int index,
            ScrollRectJustification justification = ScrollRectJustification.CENTER)
        {
            if (index < 0)
                index = scrollRect.content.childCount + index;

            RectTransform scrollRectTransform = (RectTransform)scrollRect.transform;
            RectTransform contentRectTransform = scrollRect.content;
            HorizontalOrVerticalLayoutGroup contentHVG = contentRectTransform.GetComponent<HorizontalOrVerticalLayoutGroup>();

            // Distance from content's top edge down to the target's top edge, from the heights of
            // active children before it plus the spacing after each.
            float itemPosition = 0;

            for (int itemIndex = 0; itemIndex < index; itemIndex++)
            {
                RectTransform rect = (RectTransform)contentRectTransform.GetChild(itemIndex);
                if (!rect.gameObject.activeInHierarchy)
                    continue;

                itemPosition += rect.rect.height;
                if (contentHVG != null)
                    itemPosition += contentHVG.spacing;
            }

            float itemSize = ((RectTransform)contentRectTransform.GetChild(index)).rect.height;

            // TOP puts the item's top edge at the viewport's top, BOTTOM its bottom edge at the
            // viewport's bottom, CENTER its middle at the viewport's middle.
            switch (justification)
            {
                case ScrollRectJustification.TOP:
                    itemPosition += scrollRectTransform.rect.height / 2;
                    break;

                case ScrollRectJustification.CENTER:
                    itemPosition += itemSize / 2;
                    break;

                case ScrollRectJustification.BOTTOM:
                    itemPosition += itemSize;
                    itemPosition -= scrollRectTransform.rect.height / 2;
                    break;

                default:
                    Debug.LogError("Unused justification in VerticalCenter. Defaulting to Center.");
                    itemPosition += itemSize / 2;
                    break;
            }

            // Vertical normalized position runs from 1 at the top to 0 at the bottom, so the ratio
            // is inverted: with a 400-high viewport, 1200-high content and a center point at 500,
            // offset 300 over a range of 800 gives 1 - 0.375 = 0.625.
            if (itemPosition > scrollRectTransform.rect.height / 2 && itemPosition < contentRectTransform.rect.height - scrollRectTransform.rect.height / 2)
            {
                float offsetPosition = itemPosition - scrollRectTransform.rect.height / 2;
                float maxVerticalScrollPosition = contentRectTransform.rect.height - scrollRectTransform.rect.height;

                scrollRect.verticalNormalizedPosition = 1 - offsetPosition / maxVerticalScrollPosition;
            }
            else if (itemPosition < scrollRectTransform.rect.height / 2)
            {
                scrollRect.verticalNormalizedPosition = 1;
            }
            else if (itemPosition > contentRectTransform.rect.height - scrollRectTransform.rect.height / 2)
            {
                scrollRect.verticalNormalizedPosition = 0;
            }
        }

        #endregion

        #region RectTransform

        /// <summary>
        /// With a LayoutElement present its own settings are copied as they stand, -1 included;
        /// otherwise LayoutUtility computes the effective sizes from the object's layout
        /// components, and ignoreLayout is reported as false.
        /// </summary>
        public static LayoutElementData GetLayoutData(this RectTransform rectTransform)
        {
            LayoutElement le = rectTransform.GetComponent<LayoutElement>();
            if (le)
                return new LayoutElementData
                {
                    ignoreLayout = le.ignoreLayout,
                    minWidth = le.minWidth,
                    minHeight = le.minHeight,
                    preferredWidth = le.preferredWidth,
                    preferredHeight = le.preferredHeight,
                    flexibleWidth = le.flexibleWidth,
                    flexibleHeight = le.flexibleHeight,
                };
            else
                return new LayoutElementData
                {
                    ignoreLayout = false,
                    minWidth = LayoutUtility.GetMinWidth(rectTransform),
                    minHeight = LayoutUtility.GetMinHeight(rectTransform),
                    preferredWidth = LayoutUtility.GetPreferredWidth(rectTransform),
                    preferredHeight = LayoutUtility.GetPreferredHeight(rectTransform),
                    flexibleWidth = LayoutUtility.GetFlexibleWidth(rectTransform),
                    flexibleHeight = LayoutUtility.GetFlexibleHeight(rectTransform),
                };
        }

        public static LayoutElementData GetLayoutData(this LayoutElement layout)
        {
            return new LayoutElementData
            {
                ignoreLayout = layout.ignoreLayout,
                minWidth = layout.minWidth,
                minHeight = layout.minHeight,
                preferredWidth = layout.preferredWidth,
                preferredHeight = layout.preferredHeight,
                flexibleWidth = layout.flexibleWidth,
                flexibleHeight = layout.flexibleHeight,
            };
        }

        /// <summary>
        /// Writes every field, so -1 values reset the matching LayoutElement settings to unset.
        /// </summary>
        public static void SetLayoutData(this LayoutElement layout, LayoutElementData data)
        {
            layout.ignoreLayout = data.ignoreLayout;
            layout.minWidth = data.minWidth;
            layout.minHeight = data.minHeight;
            layout.preferredWidth = data.preferredWidth;
            layout.preferredHeight = data.preferredHeight;
            layout.flexibleWidth = data.flexibleWidth;
            layout.flexibleHeight = data.flexibleHeight;
        }

        /// <summary>
        /// Reparents an object while leaving behind a copy of the RectTransform attatched to its original parent.
        /// </summary>
        /// <param name="rectTransform"></param>
        /// <param name="parent">The new parent to reparent this transform to.</param>
        /// <returns></returns>
        public static GameObject ReparentWithGhost(this RectTransform rectTransform, Transform parent)
        {
            // Created with a RectTransform so the cast below yields one.
            GameObject ghostObject = new GameObject(rectTransform.gameObject.name + "(Ghost)", typeof(RectTransform));

            // Read before SetParent, because reparenting with worldPositionStays true rewrites
            // localPosition and localScale to keep the world pose, while the placeholder must copy
            // the values the object had under its old parent.
            int siblingIndex = rectTransform.GetSiblingIndex();
            Vector2 sizeDelta = rectTransform.sizeDelta;
            Vector2 anchorMin = rectTransform.anchorMin;
            Vector2 anchorMax = rectTransform.anchorMax;
            Vector3 localPosition = rectTransform.localPosition;
            Vector3 localScale = rectTransform.localScale;
            Quaternion rotation = rectTransform.rotation;
            Transform currentParent = rectTransform.parent;
            LayoutElementData layoutData = rectTransform.GetLayoutData();

            rectTransform.SetParent(parent, true);

            RectTransform ghost = ghostObject.transform as RectTransform;
            // worldPositionStays false places it in the old parent's space, and the sibling index
            // puts it in the slot the moved object left, so a layout group keeps that gap.
            ghost.SetParent(currentParent, false);
            ghost.SetSiblingIndex(siblingIndex);
            ghost.anchorMin = anchorMin;
            ghost.anchorMax = anchorMax;
            ghost.sizeDelta = sizeDelta;
            ghost.localPosition = localPosition;
            ghost.localScale = localScale;
            // The saved world rotation is applied after parenting, so the placeholder matches the
            // moved object's rotation as it was.
            ghost.rotation = rotation;

            // Struct equality compares every field; the placeholder gets a LayoutElement only when
            // the sizes differ from the all-unset values.
            if (!layoutData.Equals(LayoutElementData.empty))
            {
                LayoutElement le = ghostObject.AddComponent<LayoutElement>();
                le.SetLayoutData(layoutData);
            }

            // Nothing here destroys the placeholder; removing it is left to the caller.
            return ghostObject;
        }

        #endregion
    }
}
