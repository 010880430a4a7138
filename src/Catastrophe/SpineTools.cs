using System;
using System.Collections.Generic;
using UnityEngine;
using Spine;

namespace Catastrophe
{
    /// <summary>
    /// Methods for calculating Spine timings and event handlers
    /// </summary>
    public static class SpineTools
    {
        #region animation time calcs
        /// <summary>
        /// Counts events named triggerName across every event timeline of animName; returns 0 when
        /// the animation is missing or has no match.
        /// </summary>
        public static int CountTriggersInAnim( SkeletonAnimation skelAnim, string animName, string triggerName ) {
			int result = 0;
            Spine.Animation anim = skelAnim.state.Data.skeletonData.FindAnimation(animName);

            if (anim != null)
            {
                // navigate the animation's events
                foreach (Timeline timeline in anim.Timelines)
                {
                    Type timelineType = timeline.GetType();
                    // Exact type comparison, so a subclass of EventTimeline would not be counted.
                    if (timelineType == typeof(EventTimeline))
                    {
                        EventTimeline typedTimeLine = (EventTimeline)timeline;
                        // count events that match event name
                        for (int i = 0; i < typedTimeLine.Events.Length; i++)
                        {
                            if (typedTimeLine.Events[i].Data.name == triggerName)
                            {
                                result++;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same search as CountTriggersInAnim, but collects the time of each matching event in
        /// timeline order.
        /// </summary>
        public static List<float> ExtractTriggerTimesFromAnim(SkeletonAnimation skelAnim, string animName, string triggerName)
        {
            List<float> triggerTimes = new List<float>();
            int numFoundTriggers = 0;

            Spine.Animation anim = skelAnim.state.Data.skeletonData.FindAnimation(animName);

            // figure out times for the triggerName event
            if (anim != null)
            {
                // navigate the animation's events
                foreach (Timeline timeline in anim.Timelines)
                {
                    Type timelineType = timeline.GetType();
                    if (timelineType == typeof(EventTimeline))
                    {
                        EventTimeline typedTimeLine = (EventTimeline)timeline;

                        // cache times for the events that match event name
                        for (int i = 0; i < typedTimeLine.Events.Length; i++)
                        {
                            if (typedTimeLine.Events[i].Data.name == triggerName)
                            {
                                // frames and Events are parallel arrays, so frames[i] is the time
                                // of Events[i].
                                triggerTimes.Add(typedTimeLine.frames[i]);
								numFoundTriggers++;
                            }
                        }
                    }
                }
            }

            // Returns null rather than an empty list when nothing matched, so callers must check
            // for null.
            return numFoundTriggers > 0 ? triggerTimes : null;
        }
        #endregion

        #region animation duration calcs
        /// <summary>
        /// Returns -1 when the animation is missing, keeping that case distinct from a zero-length
        /// animation.
        /// </summary>
        public static float CalcAnimDuration( SkeletonAnimation skelAnim, string animName )
		{
			float duration = -1f;
			Spine.Animation anim = skelAnim.state.Data.skeletonData.FindAnimation(animName);
			if (anim != null)
			{
				duration = anim.duration;
			}
			return duration;
		}

		public static bool HasAnimation( SkeletonAnimation skelAnim, string animName )
		{
			Spine.Animation anim = skelAnim.state.Data.skeletonData.FindAnimation(animName);
			return anim != null;
		}
		#endregion

		//add event to a schard full of anims
		public static void AddEventHandlerToAllAnims(GameObject go, Spine.AnimationState.EventDelegate eventHandler)
		{
			// Inactive children are not included, so they get no handler.
			SkeletonAnimation[] skelAnims = go.transform.GetComponentsInChildren<SkeletonAnimation>();
			foreach (SkeletonAnimation skelAnim in skelAnims)
			{
				AddEventHandlerToAnim(skelAnim, eventHandler);
			}
		}

		//add event to a particular anim
		public static void AddEventHandlerToAnim(this SkeletonAnimation skelAnim, Spine.AnimationState.EventDelegate eventHandler)
		{
			// Handlers accumulate; adding the same delegate twice makes it fire twice per event.
			skelAnim.state.Event += eventHandler;		
		}

		//set the event handler of a particular anim: it replaces the handler set before
		static Dictionary<SkeletonAnimation, Spine.AnimationState.EventDelegate> sSetEventHandlers = new Dictionary<SkeletonAnimation, Spine.AnimationState.EventDelegate>();
		/// <summary>
		/// Only handlers added through this method are tracked and replaced; ones added with
		/// AddEventHandlerToAnim stay subscribed.
		/// </summary>
		public static void SetEventHandlerToAnim(this SkeletonAnimation skelAnim, Spine.AnimationState.EventDelegate eventHandler)
		{
			Spine.AnimationState.EventDelegate previous;
			if (sSetEventHandlers.TryGetValue(skelAnim, out previous))
			{
				// The previous handler is removed first so only one set handler stays active per
				// skeleton.
				skelAnim.state.Event -= previous;
			}
			skelAnim.state.Event += eventHandler;
			sSetEventHandlers[skelAnim] = eventHandler;
		}

		//find bone in a skeletonAnim
		public static Transform FindBone(Transform root, string boneName)
        {
            // Depth-first search by name: a child's whole subtree is searched before its next
            // sibling, and root itself is never compared.
            int numChildr = root.childCount;
            for (int i = 0; i < numChildr; ++i)
            {
                Transform child = root.GetChild(i);
                if (child.name == boneName)
                {
                    return child;
                }
                Transform result = FindBone(child, boneName);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

		//trigger animStr on the first skel anim, queuing followupAnim after it when not looping
		public static void TriggerAnim(this GameObject go, string animStr, bool loop = false, string followupAnim = null, Spine.AnimationState.StartEndDelegate endOfAnimFunc = null, float blendTime = 0f)
        {
			// Includes inactive children and always uses the first skeleton found.
			SkeletonAnimation[] skelAnims = go.GetComponentsInChildren<SkeletonAnimation>(true);
			if(skelAnims != null && skelAnims.Length > 0)
			{
				SkeletonAnimation skelAnim = skelAnims[0];

				//configure mix time for the incoming anim
				Spine.TrackEntry entry = skelAnim.state.GetCurrent(0);
				// With nothing playing on track 0 no mix is configured, so the new animation
				// starts without blending.
				if (entry != null)
				{
					// The mix is stored for this animation pair and stays in effect for later
					// transitions between the same two animations.
					skelAnim.state.Data.SetMix(entry.animation.name, animStr, blendTime);

					//if it's NOT looping, only advance to the next animation if it's not the last one in the list (no followup) and there is actually a followup anim specified
					if (!loop && !string.IsNullOrEmpty(followupAnim))
					{
						// A zero mix makes the followup take over without blending.
						skelAnim.state.Data.SetMix(animStr, followupAnim, 0);
					}
				}
				//we set the default mixing above, but we MUST overwrite it this way or else it's ignored
				Spine.TrackEntry newEntry = skelAnim.state.SetAnimation(0, animStr, loop);

				//if not looping, queue up the followup anim and set up a callback for when the animation ends
				if (!loop)
				{
					//if going to another animation, replace the incoming animation state's mix time with the default value after setting it, before we lose that mix
					//if not, we must overwrite the mix value above to ensure a smooth transition BETWEEN our animations but leave it at default for the last one

					if (!string.IsNullOrEmpty(followupAnim))
					{
						// The followup always loops and is queued to start after animStr finishes.
						skelAnim.state.AddAnimation(0, followupAnim, true, 0);
					}

					if (endOfAnimFunc != null)
					{
						// End is hooked only for non-looping animations.
						newEntry.End += endOfAnimFunc;
					}
				}
			}
		}

        //trigger animStr on the skel anim at skelAnimIndex, queuing followupAnim after it when not looping, USE THIS VARIATION if you have more than one skel anim on your cat
        public static void TriggerAnim(GameObject go, int skelAnimIndex, string animStr, bool loop, string followupAnim, Spine.AnimationState.StartEndDelegate endOfAnimFunc, float blendTime = 0f)
        {
            SkeletonAnimation[] skelAnims = go.GetComponentsInChildren<SkeletonAnimation>(true);
            if (skelAnims != null && skelAnims.Length > 0)
            {
                // skelAnimIndex must be less than the number of skeletons found, or the indexing
                // throws.
                SkeletonAnimation skelAnim = skelAnims[skelAnimIndex];

                //configure mix time for the incoming anim
                Spine.TrackEntry entry = skelAnim.state.GetCurrent(0);
                if (entry != null)
                {
                    skelAnim.state.Data.SetMix(entry.animation.name, animStr, blendTime);

                    //if it's NOT looping, only advance to the next animation if it's not the last one in the list (no followup) and there is actually a followup anim specified
                    if (!loop && !string.IsNullOrEmpty(followupAnim))
                    {
                        skelAnim.state.Data.SetMix(animStr, followupAnim, 0);
                    }
                }
                //we set the default mixing above, but we MUST overwrite it this way or else it's ignored
                Spine.TrackEntry newEntry = skelAnim.state.SetAnimation(0, animStr, loop);

                //if not looping, queue up the followup anim and set up a callback for when the animation ends
                if (!loop)
                {
                    //if going to another animation, replace the incoming animation state's mix time with the default value after setting it, before we lose that mix
                    //if not, we must overwrite the mix value above to ensure a smooth transition BETWEEN our animations but leave it at default for the last one

                    if (!string.IsNullOrEmpty(followupAnim))
                    {
                        skelAnim.state.AddAnimation(0, followupAnim, true, 0);
                    }

                    if (endOfAnimFunc != null)
                    {
                        newEntry.End += endOfAnimFunc;
                    }
                }
            }
        }

        //show a skeleton in its own colours (saturate) or greyed out, through the saturation of its material
        public static void SaturateSkeletonMaterial(this MeshRenderer meshRenderer, bool saturate)
        {
            if (meshRenderer != null)
            {
                // Reading material gives this renderer its own material copy, so other renderers
                // sharing the original are not affected.
                meshRenderer.material.SetFloat("_Saturation", saturate ? 1f : 0f);
            }
        }

        //find the first skeletonAnimation component on our gameObject or children.  assume that there's just one
        public static SkeletonAnimation FindSkelAnim(this GameObject go, int index = -1)
        {
            // Only active children are searched. A negative index means exactly one skeleton is
            // expected.
            SkeletonAnimation[] skelAnims = go.transform.GetComponentsInChildren<SkeletonAnimation>();

            if(skelAnims != null)
            {
                if(index < 0)
                {
                    string errString = string.Format("FindSkelAnim called on {0} that has {1} skelAnims, not 1", go.name, skelAnims.Length);

                    // More than one only warns and still returns the first.
                    if (skelAnims.Length > 1)
                    {
                        Debug.LogWarning(errString);
                    }
                    else if( skelAnims.Length == 0 )
                    {
                        Debug.LogError(errString);
                        return null;
                    }

                    return skelAnims[0];
                }
                else
                {
                    // An index past the end logs an error and returns null.
                    if(skelAnims.Length > index)
                    {
                        return skelAnims[index];
                    }

                    Debug.LogErrorFormat("FindSkelAnim called on {0} with index {1} that has {2} skelAnims", go.name, index, skelAnims.Length);
                }
            }

            return null;
        }

    }


    //end of namespace
}
