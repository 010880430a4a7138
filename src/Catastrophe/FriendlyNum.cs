/*
 * Formats a double as value text and scale text through MathTools, and keeps the last result so
 * that repeated requests for the same number skip the formatting. Each public CreateString or
 * CreateShortString call goes through CacheString. CacheString picks one of three MathTools
 * formatters, joins the two parts with a space, and records which value it formatted.
 */
using UnityEngine;

namespace Catastrophe
{
    public class FriendlyNum
    {
        double mCachedValue;
        string mCachedValueText;
        string mCachedScaleText;
        string mCachedCombinedText;
        bool mLongFormat;

        public FriendlyNum(bool longFormat)
        {
            // NaN never equals any double, not even NaN, so the first CacheString call always
            // formats. A NaN argument is reformatted on every call, and IsCached(NaN) is always
            // false.
            mCachedValue = double.NaN;
            mLongFormat = longFormat;
        }

        public FriendlyNum(double val, bool longFormat)
        {
            mCachedValue = double.NaN;
            mLongFormat = longFormat;
            CacheString(val);
        }

        public bool IsCached(double val)
        {
            return mCachedValue == val;
        }

        /// <summary>
        /// The cache is keyed on the value alone. If the value matches the last one, the stored
        /// texts are reused whatever shortString is, so CreateShortString(5) right after
        /// CreateString(5) returns the text made by the earlier formatter.
        /// </summary>
        void CacheString(double value, bool shortString = false)
        {
            if (value != mCachedValue)
            {
                if (shortString)
                {
                    MathTools.CreateFriendlyNumFloorString(value, out mCachedValueText, out mCachedScaleText);
                }
                else if (mLongFormat)
                {
                    MathTools.CreateFriendlyLongNumString(value, out mCachedValueText, out mCachedScaleText);
                }
                else
                {
                    MathTools.CreateFriendlyNumString(value, out mCachedValueText, out mCachedScaleText);
                }
                // If the value text were "1.5" and the scale text "M", the combined text would be
                // "1.5 M". A null or empty scale text leaves just "1.5".
                if (!string.IsNullOrEmpty(mCachedScaleText))
                {
                    mCachedCombinedText = mCachedValueText + " " + mCachedScaleText;
                }
                else
                {
                    mCachedCombinedText = mCachedValueText;
                }
                mCachedValue = value;
            }
        }

        public void CreateString(double value, out string valueText, out string scaleText)
        {
            CacheString(value, false);
            valueText = mCachedValueText;
            scaleText = mCachedScaleText;
        }

        public string CreateString(double value)
        {
            CacheString(value, false);
            return mCachedCombinedText;
        }

        public string CreateShortString(double value)
        {
            CacheString(value, true);
            return mCachedCombinedText;
        }
    }
}
