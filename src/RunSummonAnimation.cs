/*
 * Popup that clears its in and out animations on initialize, then at Start plays "animation" once
 * on track 0 of every SkeletonAnimation in the scene, not only its own.
 */
using UnityEngine;
using Quavarel.UI;

public class RunSummonAnimation : UIPopupBase
{
    SkeletonAnimation[] skelAnims;

    protected override void Start ()
    {
        base.Start();
        RunAnimation();
    }

    public override void OnInitialize(params object[] args)
    {
        base.OnInitialize(args);

        inAnimation = null;
        outAnimation = null;
    }



    private void RunAnimation()
    {
        skelAnims = FindObjectsOfType<SkeletonAnimation>();
        string animName = "animation";
        bool animLoop = false;

        if(skelAnims!=null)
        {
            for (int i = 0; i < skelAnims.Length; i++)
            {
                skelAnims[i].state.SetAnimation(0, animName, animLoop);
            }
        }
    }
}
