// Stand-in for spine-csharp's AnimationState and TrackEntry (the 3.0-era runtime): it keeps the current entry and the queued ones per track and, as time advances, fires Start when an entry starts, Event when its time passes an event of its animation, Complete each time it reaches its duration (loops repeat) and End (on the state and on the entry) when it is replaced or, not looping and with nothing queued, when it reaches its end and the track empties.
using System;
using System.Collections.Generic;

namespace Spine
{
    /// <summary>
    /// This stub lets an entry report only End. In spine-csharp, a TrackEntry also raises its own
    /// Start, Event and Complete, and has members such as TimeScale that this stub lacks.
    /// </summary>
    public class TrackEntry
    {
        internal Animation animation;
        internal bool loop;
        internal float delay, time, lastTime = -1f, endTime;
        internal TrackEntry next;

        public event AnimationState.StartEndDelegate End;

        internal void OnEnd(AnimationState state, int trackIndex)
        {
            if (End != null)
            {
                End(state, trackIndex);
            }
        }

        public Animation Animation
        {
            get { return animation; }
        }

        public bool Loop
        {
            get { return loop; }
            set { loop = value; }
        }

        public float Time
        {
            get { return time; }
            set { time = value; }
        }

        public float EndTime
        {
            get { return endTime; }
            set { endTime = value; }
        }

        public override string ToString()
        {
            return animation.name;
        }
    }

    public class AnimationState
    {
        public delegate void StartEndDelegate(AnimationState state, int trackIndex);

        public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);

        public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

        public event StartEndDelegate Start;
        public event StartEndDelegate End;
        public event EventDelegate Event;
        public event CompleteDelegate Complete;

        private readonly AnimationStateData data;
        private readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public AnimationState(AnimationStateData data)
        {
            this.data = data;
        }

        public AnimationStateData Data
        {
            get { return data; }
        }

        public TrackEntry GetCurrent(int trackIndex)
        {
            return (trackIndex < tracks.Count) ? tracks[trackIndex] : null;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            TrackEntry entry = NewEntry(animationName, loop);
            SetCurrent(trackIndex, entry);
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            TrackEntry entry = NewEntry(animationName, loop);
            TrackEntry last = GetCurrent(trackIndex);
            if (last == null)
            {
                SetCurrent(trackIndex, entry);
                return entry;
            }

            while (last.next != null)
            {
                last = last.next;
            }
            last.next = entry;
            if (delay <= 0f)
            {
                delay = Math.Max(delay + last.endTime - data.GetMix(last.animation, entry.animation), 0f);
            }
            entry.delay = delay;
            return entry;
        }

        /// <summary>
        /// Here Update both advances time and raises Event and Complete. In spine-csharp, Update
        /// only advances the tracks and switches to queued entries, while events and Complete are
        /// raised from Apply(Skeleton), which this stub does not have. The delta is also used
        /// unscaled, since neither the state nor an entry has a TimeScale here.
        /// </summary>
        public void Update(float delta)
        {
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackEntry current = tracks[i];
                if (current == null)
                {
                    continue;
                }

                float lastTime = current.lastTime;
                current.time += delta;
                float time = current.time;
                float endTime = current.endTime;
                current.lastTime = time;

                FireEvents(i, current, lastTime, time);

                if (tracks[i] == current && endTime > 0f &&
                    (current.loop ? (lastTime >= 0f && lastTime % endTime > time % endTime) : (lastTime < endTime && time >= endTime)))
                {
                    if (Complete != null)
                    {
                        Complete(this, i, (int)(time / endTime));
                    }
                }

                if (tracks[i] != current)
                {
                    continue;
                }
                if (current.next != null)
                {
                    if (current.time >= current.next.delay)
                    {
                        current.next.time = current.time - current.next.delay;
                        SetCurrent(i, current.next);
                    }
                }
                else if (!current.loop && current.time >= endTime)
                {
                    tracks[i] = null;
                    current.OnEnd(this, i);
                    if (End != null)
                    {
                        End(this, i);
                    }
                }
            }
        }

        private TrackEntry NewEntry(string animationName, bool loop)
        {
            Animation animation = data.skeletonData.FindAnimation(animationName);
            return new TrackEntry { animation = animation, loop = loop, endTime = animation.duration };
        }

        private void SetCurrent(int trackIndex, TrackEntry entry)
        {
            while (tracks.Count <= trackIndex)
            {
                tracks.Add(null);
            }

            TrackEntry current = tracks[trackIndex];
            tracks[trackIndex] = entry;
            if (current != null)
            {
                current.OnEnd(this, trackIndex);
            }
            if (current != null && End != null)
            {
                End(this, trackIndex);
            }
            if (tracks[trackIndex] == entry && Start != null)
            {
                Start(this, trackIndex);
            }
        }

        private void FireEvents(int trackIndex, TrackEntry entry, float lastTime, float time)
        {
            if (Event == null)
            {
                return;
            }

            float duration = entry.endTime;
            if (entry.loop && duration > 0f && lastTime >= 0f)
            {
                // Both times within one pass of the animation; a wrap fires the rest of the pass, then the start of the next.
                float lastInPass = lastTime % duration;
                float timeInPass = time % duration;
                if (lastInPass > timeInPass)
                {
                    FireEventsBetween(trackIndex, entry, lastInPass, duration);
                    lastInPass = -1f;
                }
                lastTime = lastInPass;
                time = timeInPass;
            }
            FireEventsBetween(trackIndex, entry, lastTime, time);
        }

        private void FireEventsBetween(int trackIndex, TrackEntry entry, float after, float upTo)
        {
            foreach (Timeline timeline in entry.animation.timelines)
            {
                EventTimeline events = timeline as EventTimeline;
                for (int f = 0; events != null && f < events.frames.Length; f++)
                {
                    if (events.frames[f] > after && events.frames[f] <= upTo && Event != null && tracks[trackIndex] == entry)
                    {
                        Event(this, trackIndex, events.Events[f]);
                    }
                }
            }
        }
    }
}
