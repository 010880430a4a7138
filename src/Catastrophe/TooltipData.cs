using System;

namespace Catastrophe
{
    /// <summary>
    /// A row of StaticData/Tooltips: what a tooltip shows (title and description localization keys, and an icon).
    /// </summary>
    [Serializable]
    public class TooltipData
    {
        public string id;
        public string title;
        public string desc;
        public string iconID;
    }
}
