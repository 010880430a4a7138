/*
 * Every Tooltip shares one table of rows, which FindTooltip loads from StaticData/Tooltips on
 * first use. Setting ToolTipID copies the row into Data with its title and description translated,
 * and Start does the same for an ID set in the inspector. A press shows the scene's PopupTooltip
 * for this tooltip, and a release hides it.
 */
using System.Collections.Generic;
using Quavarel;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Catastrophe
{
    /// <summary>
    /// Shows a tooltip (a row of StaticData/Tooltips, translated) beside this object while it is pressed.
    /// </summary>
    public class Tooltip : KoBaseMonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public const string TOOLTIP_RESOURCE_PATH = "StaticData/Tooltips";

        public enum Alignment
        {
            Top,
            Bottom,
            Left,
            Right,
        }

        /// <summary>
        /// Null until the first lookup, then kept for every later one.
        /// </summary>
        static Dictionary<string, TooltipData> sTooltips;

        public Alignment alignment = Alignment.Top;

        [SerializeField]
        protected string toolTipID;

        public TooltipData Data { get; protected set; }

        /// <summary>The tooltip's row; setting it loads the row and translates its texts.</summary>
        public string ToolTipID
        {
            get { return toolTipID; }
            set
            {
                toolTipID = value;
                // Cleared first, so an ID with no row leaves Data null and a press then shows
                // nothing.
                Data = null;

                TooltipData row = FindTooltip(value);
                if (row != null)
                {
                    // A new object rather than the cached row, so the translated texts don't
                    // overwrite the cached keys. Empty keys become null instead of being
                    // translated.
                    Data = new TooltipData
                    {
                        id = row.id,
                        title = string.IsNullOrEmpty(row.title) ? null : CatLocalizationManager.Get.Translate(row.title),
                        desc = string.IsNullOrEmpty(row.desc) ? null : CatLocalizationManager.Get.Translate(row.desc),
                        iconID = row.iconID
                    };
                }
            }
        }

        protected override void Start()
        {
            base.Start();
            // Skipped when ToolTipID was already set in code before Start, which avoids a second
            // lookup and translation.
            if (Data == null && !string.IsNullOrEmpty(toolTipID))
            {
                ToolTipID = toolTipID;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            PopupTooltip popup = FindObjectOfType<PopupTooltip>();
            if (popup != null && Data != null)
            {
                popup.Show(this);
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            PopupTooltip popup = FindObjectOfType<PopupTooltip>();
            // Hides on release even when this object's press showed nothing.
            if (popup != null)
            {
                popup.Hide();
            }
        }

        static TooltipData FindTooltip(string id)
        {
            if (sTooltips == null)
            {
                sTooltips = new Dictionary<string, TooltipData>();
                List<TooltipData> rows = KoAssetLoader.LoadJSONList<TooltipData>(TOOLTIP_RESOURCE_PATH, true, true);
                for (int i = 0; rows != null && i < rows.Count; i++)
                    sTooltips[rows[i].id] = rows[i];
            }

            TooltipData data;
            return (id != null && sTooltips.TryGetValue(id, out data)) ? data : null;
        }
    }
}
