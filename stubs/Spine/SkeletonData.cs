// Stand-in for spine-csharp's SkeletonData: the stand-in's one skeleton has an animation of any name asked for, lasting 1 second with no events, except the few in its table (the attacks' "Strike" and the summon effects' events the game waits for).
using System;
using System.Collections.Generic;

namespace Spine
{
    public class SkeletonData
    {
        internal static readonly SkeletonData StandIn = new SkeletonData();

        private const float Duration = 1f;

        /// <summary>
        /// Events of the animations that have some: animation name -> (event name, time in seconds).
        /// </summary>
        private static readonly Dictionary<string, KeyValuePair<string, float>[]> AnimationEvents = new Dictionary<string, KeyValuePair<string, float>[]>
        {
            { "Attack", new[] { new KeyValuePair<string, float>("Strike", 0.5f) } },
            { "Crit", new[] { new KeyValuePair<string, float>("Strike", 0.5f) } },
            { "Summon_FX_1", SummonEvents() },
            { "Summon_FX_2", SummonEvents() },
            { "Summon_FX_3", SummonEvents() },
            { "Summon_FX_4", SummonEvents() },
            { "Summon_FX_Hook_Up", new[] { new KeyValuePair<string, float>("Hook_Up", 0.5f) } },
        };

        private static KeyValuePair<string, float>[] SummonEvents()
        {
            // A summon stage either hooks up to the next stage or, as the last, shows the cat.
            return new[] { new KeyValuePair<string, float>("Hook_Up", 0.5f), new KeyValuePair<string, float>("Turn_On_Cat_Card_Asset", 0.6f) };
        }

        private readonly Dictionary<string, Animation> animations = new Dictionary<string, Animation>();

        public Animation FindAnimation(string animationName)
        {
            if (animationName == null)
            {
                throw new ArgumentNullException("animationName");
            }

            Animation animation;
            if (!animations.TryGetValue(animationName, out animation))
            {
                List<Timeline> timelines = new List<Timeline>();
                KeyValuePair<string, float>[] events;
                if (AnimationEvents.TryGetValue(animationName, out events))
                {
                    EventTimeline timeline = new EventTimeline(events.Length);
                    for (int i = 0; i < events.Length; i++)
                    {
                        timeline.SetFrame(i, events[i].Value, new Event(events[i].Value, new EventData(events[i].Key)));
                    }
                    timelines.Add(timeline);
                }
                animation = new Animation(animationName, timelines, Duration);
                animations[animationName] = animation;
            }
            return animation;
        }
    }
}
