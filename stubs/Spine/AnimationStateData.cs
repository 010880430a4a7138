// Stand-in for spine-csharp's AnimationStateData: the skeleton data and the mix durations between animations (a mix only shortens the wait before a queued animation; nothing is drawn).
using System.Collections.Generic;

namespace Spine
{
    public class AnimationStateData
    {
        internal SkeletonData skeletonData;
        private readonly Dictionary<KeyValuePair<string, string>, float> mixes = new Dictionary<KeyValuePair<string, string>, float>();

        public AnimationStateData(SkeletonData skeletonData)
        {
            this.skeletonData = skeletonData;
        }

        public SkeletonData SkeletonData
        {
            get { return skeletonData; }
        }

        public void SetMix(string fromName, string toName, float duration)
        {
            mixes[new KeyValuePair<string, string>(fromName, toName)] = duration;
        }

        public float GetMix(Animation from, Animation to)
        {
            float duration;
            return mixes.TryGetValue(new KeyValuePair<string, string>(from.name, to.name), out duration) ? duration : 0f;
        }
    }
}
