// Stand-in for spine-csharp's Animation, Timeline and EventTimeline: an animation's name, duration and the times of its events (it animates no bones).
using System.Collections.Generic;

namespace Spine
{
    public class Animation
    {
        internal string name;
        internal float duration;
        internal List<Timeline> timelines;

        public Animation(string name, List<Timeline> timelines, float duration)
        {
            this.name = name;
            this.timelines = timelines;
            this.duration = duration;
        }

        public string Name
        {
            get { return name; }
        }

        public float Duration
        {
            get { return duration; }
        }

        public List<Timeline> Timelines
        {
            get { return timelines; }
        }
    }

    /// <summary>
    /// Has no members here, so nothing can be applied to a skeleton; spine-csharp's timelines apply
    /// their keys to one.
    /// </summary>
    public interface Timeline
    {
    }

    public class EventTimeline : Timeline
    {
        internal float[] frames;
        private Event[] events;

        public EventTimeline(int frameCount)
        {
            frames = new float[frameCount];
            events = new Event[frameCount];
        }

        public float[] Frames
        {
            get { return frames; }
        }

        public Event[] Events
        {
            get { return events; }
        }

        public void SetFrame(int frameIndex, float time, Event e)
        {
            frames[frameIndex] = time;
            events[frameIndex] = e;
        }
    }
}
