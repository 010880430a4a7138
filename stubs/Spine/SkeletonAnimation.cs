// Stand-in for spine-unity's SkeletonAnimation (the old global-namespace component): it keeps a Spine.AnimationState over the stand-in's skeleton data and advances it by Time.deltaTime (times its timeScale) each frame; it draws nothing.
using Spine;
using UnityEngine;

public class SkeletonAnimation : MonoBehaviour
{
    public float timeScale = 1;

    private Spine.AnimationState animationState;

    public Spine.AnimationState state
    {
        get
        {
            if (animationState == null)
            {
                animationState = new Spine.AnimationState(new AnimationStateData(SkeletonData.StandIn));
            }
            return animationState;
        }
    }

    /// <summary>
    /// The name of the animation playing on track 0, or null when the track is empty.
    /// </summary>
    public string AnimationName
    {
        get
        {
            TrackEntry entry = state.GetCurrent(0);
            return (entry != null) ? entry.Animation.Name : null;
        }
    }

    protected virtual void Update()
    {
        state.Update(Time.deltaTime * timeScale);
    }
}
