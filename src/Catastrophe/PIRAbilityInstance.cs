using System;

namespace Catastrophe
{
    /// <summary>
    /// An ability won from the blimp cat: it runs for its ability's duration from the time it was triggered, once.
    /// </summary>
    public class PIRAbilityInstance
    {
        public AbilityData data;
        public uint guid;
        public double value;
        public DateTime lastTriggeredTime;

        bool mStopped;

        public double Duration
        {
            get { return data != null ? data.effectDuration : 0.0; }
        }

        public bool IsActive
        {
            get { return !mStopped && (MainGame.GameNow - lastTriggeredTime).TotalSeconds < Duration; }
        }

        public void StopBuff()
        {
            mStopped = true;
        }
    }
}
