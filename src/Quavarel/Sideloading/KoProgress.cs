namespace Quavarel.Sideloading
{
    /// <summary>
    /// Progress through a number of steps.
    /// </summary>
    public struct KoProgress
    {
        public int currentStepIndex;
        public int totalSteps;

        /// <summary>
        /// The part done, from 0 to 1; nothing to do counts as done.
        /// </summary>
        public float Progress
        {
            get
            {
                if (totalSteps <= 0)
                {
                    return 1f;
                }
                float progress = (float)currentStepIndex / totalSteps;
                return progress < 0f ? 0f : (progress > 1f ? 1f : progress);
            }
        }
    }
}
