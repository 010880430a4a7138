/*
 * Plays the gacha box reveal popup. OnInitialize passes the box data and the clicked UI object to
 * Init, which picks the matching box prefab. PeformAnimation spawns that prefab at the clicked
 * item, moves it to the centre while scaling it up, then plays the opening animation. When that
 * animation ends, EndOfAnyAnim plays the reward landing, and its completion closes the popup and
 * destroys the box. After a short grace period a skip kills the opening sound, clears the box's
 * tweaks and destroys it. In placement mode no tween starts, and Update repositions the box from
 * tuner offsets each frame.
 */
using Catastrophe;
using Quavarel;
using Spine;
using System;
using UnityEngine;
using AnimationState = Spine.AnimationState;
using Event = Spine.Event;

namespace Catastrophe
{
/// <summary>
/// One inspector row that pairs a gacha id with the box prefab Init spawns for it.
/// </summary>
[Serializable]
public class GachaPrefabLookup
{
    public string gachaID;
    public GameObject boxPrefab;
}
public class BoxRevealAnim : Quavarel.UI.UIPopupBase
{
    private const string cAnim_BoxNorseOpening = "Box_Opening";
    private const string cAnim_RewardLanding = "Reward_Landing";
    private const string cBone_CatCard = "Cat_Card";
    /// <summary>
    /// Init searches these rows in order, and the first row whose gachaID matches wins.
    /// </summary>
    public GachaPrefabLookup[] boxPrefabs;

    GameObject mUIStartPoint;

    GameObject mBackgroundBox;
    GameObject mBoxPrefab;
    /// <summary>
    /// Counts animation-end callbacks so EndOfAnyAnim reacts only to the first one. Init resets it
    /// to zero.
    /// </summary>
    int mEndOfAnimCount;

    public override void OnInitialize(params object[] args)
    {
        base.OnInitialize(args);

        // Skip input is ignored for the first quarter second, and Update counts this timer down.
        mAllowSkipTimer = .25f;
        mSkippedAlready = false;
        // args must hold a GachaBoxData at index 0 and the clicked GameObject at index 1, or the
        // casts throw.
        var id = (GachaBoxData)args[0];
        var uiLastItemClicked = (GameObject)args[1];
        Init(id, uiLastItemClicked);
    }
    void Init(GachaBoxData gachaBoxData, UnityEngine.GameObject uiLastItemClicked)
    {
        mEndOfAnimCount = 0;

        mUIStartPoint = uiLastItemClicked;
        mBoxPrefab = null;

        for(int i=0; i < boxPrefabs.Length; ++i)
        {
            if(boxPrefabs[i].gachaID == gachaBoxData.id)
            {
                mBoxPrefab = boxPrefabs[i].boxPrefab;
                break;
            }
        }
        // A missing id is only logged, and execution still continues into PeformAnimation.
        if (mBoxPrefab == null)
        {
            Debug.LogErrorFormat("Could not find {0} in the table of prefabs in PopupBoxReveal", gachaBoxData.id);
        }

        PeformAnimation();
    }

    public void DispatchSoundEvent(string AudioID, float delay = 0)
    {
        // The prefab's name selects the sound id. Unknown names log an error and keep this
        // CatBox05 default.
        PrefabID prefabID = PrefabID.CatBox05;
        switch (mBoxPrefab.name)
        {
            case "Box_Steel Root":
                prefabID = PrefabID.CatBox01;
                break;
            case "Box_Tech Root":
                prefabID = PrefabID.CatBox02;
                break;
            case "Box_Norse Root":
                prefabID = PrefabID.CatBox03;
                break;
            case "Box_Prestige Root":
                prefabID = PrefabID.CatBox04;
                break;
            case "Halloween_Box_Root":
            case "Box_Thanksgiving Root":
            case "Box_Gift Root":
                prefabID = PrefabID.CatBox05;
                break;
            default:
                Debug.LogError("BoxRevealAnim::PeformAnimation Unhandled case " + mBoxPrefab.name);
                break;
        }
        KoEvents.DispatchEvent( AudioID, prefabID, delay );
    }

    public void EndOfAnyAnim(AnimationState state, int trackIndex)
    {
        // The post-increment means the first call sees 0 and chains the landing animation. Later
        // calls match no case and do nothing.
        int iCase = mEndOfAnimCount++;
        switch (iCase)
        {
            case 0:
                {
                    // landing
                    DispatchSoundEvent("GACHA_CAT_REVEAL");
                    DispatchSoundEvent("GACHA_LASER_DOWN");
                    // Landing plays on the same box, and its completion calls
                    // OnAnimationCompleted, which closes the popup.
                    GOTweaker.TriggerAnimInSeconds(mBackgroundBox, 0,
                        cAnim_RewardLanding, false, null, OnAnimationCompleted, 0, false, eLayer.PopupLayer5);
                }
                break;
        }
    }

    public void OnAnimationCompleted(AnimationState state, int trackIndex)
    {        
        OnClickClose();
    }

    /// <summary>
    /// Shifts the start position by per-prefab offsets and sets the start scale. For an unknown
    /// name it logs an error and leaves the caller's values unchanged.
    /// </summary>
    void SetHackStartPosAndScale(string prefabName, ref Vector3 startPos, ref float startScale)
    {        
        switch (prefabName)
        {
            case "Box_Tech Root":
                startPos.x -= 0.04f;
                startPos.y += 1.5f;
                startScale = 0.73f;
                break;
            case "Box_Norse Root":
                startPos.x += 0.02f;
                startPos.y += 0.9f;
                startScale = 0.75f;
                break;
            case "Box_Steel Root":
                startPos.x += 0.02f;
                startPos.y += 1.67f;
                startScale = 0.8f;
                break;
            case "Box_Prestige Root":
                startPos.x += 0.06f;
                startPos.y += 0.81f;
                startScale = 0.7f;
                break;
            case "Box_Gift Root":
                startPos.x += 0.06f;
                startPos.y += 0.81f;
                startScale = 0.7f;
                break;
            case "Halloween_Box_Root":
                startPos.x += -0.26f;
                startPos.y += 1.6f;
                startScale = .74f;
                break;
            case "Box_Thanksgiving Root":
                startPos.x += -0.02f;
                startPos.y += 1.3f;
                startScale = 0.65f;
                break;
            default:
                Debug.LogError("BoxRevealAnim::PeformAnimation Unhandled case " + prefabName);
                break;
        }
    }
    public void PeformAnimation()
    {
        // The target is the world origin at z -100. The start takes this z, so the move changes
        // only x and y.
        Vector3 end = new Vector3(0, 0, -100);

        Vector3 start = mUIStartPoint.transform.position;
        float startScale = 1;
        SetHackStartPosAndScale(mBoxPrefab.name, ref start, ref startScale);
        start.z = end.z;

        float seconds = .08f;
        // This value is also used as a delay in seconds, at 0.08 s per world unit. For a start 10
        // units away it is 0.8, so the open sound and opening animation begin at 0.8 + 0.4 = 1.2
        // s.
        float arrivingDistance = (start - end).magnitude * seconds;
        float puffinDelay = 0.4f;

        mBackgroundBox = GameObject.Instantiate(mBoxPrefab, start, Quaternion.identity);

        mBackgroundBox.transform.localScale = Vector3.one * startScale;
        
        GOTweaker.ChangeLayerInSeconds(mBackgroundBox, 0, "Popups2", 0, eLayer.PopupLayer6 );

        // Placement mode leaves the box where it spawned so Update can position it from tuner
        // values.
        if ( QuickTuner.Get<bool>("placementMode", false) )
        {
            return;
        }

        GOTweaker.StartLater(mBackgroundBox, puffinDelay,
        new GOTweaker.GOTweakerMove(
                   start, end, arrivingDistance, true, GOTweaker.MoveStyle.AccAndDec, "box", eLayer.PopupLayer6 )
       );

        // The scale grows from startScale to one, starting after the same delay as the move.
        GOTweaker.StartLater(mBackgroundBox, puffinDelay,
            new GOTweaker.GOTweakerGrowScale(mBackgroundBox, Vector3.one * startScale, Vector3.one, .8f, eLayer.PopupLayer6)
        );

        DispatchSoundEvent("GACHA_OPEN", arrivingDistance + puffinDelay);

        GOTweaker.TriggerAnimInSeconds(mBackgroundBox, arrivingDistance + puffinDelay,
            cAnim_BoxNorseOpening, false, null, EndOfAnyAnim, 0, false, eLayer.PopupLayer6);
    }

    void OnSpineEvent(AnimationState state, int trackIndex, Event e)
    {
        Debug.LogWarningFormat("Unhandled OnSpineEvent: state={0}, index={1}, e={2}", state, trackIndex, e);
    }

    void DestroyBox()
    {
        if (mBackgroundBox)
        {
            GameObject.Destroy(mBackgroundBox);
            mBackgroundBox = null;
        }
    }
    float mAllowSkipTimer = 0;
    public void Update()
    {
        if (mAllowSkipTimer  > 0)
            mAllowSkipTimer -= Time.deltaTime;

        // In placement mode the per-prefab offsets only serve as defaults for xOffset and yOffset.
        // Because start begins at zero, start.x and start.y are exactly those offsets, added to
        // the clicked item's current position each frame.
        if (QuickTuner.Get<bool>("placementMode", false))
        {
            Vector3 start = Vector3.zero;
            float startScale = 1;
            SetHackStartPosAndScale(mBoxPrefab.name, ref start, ref startScale);

            Vector3 pos = mUIStartPoint.transform.position;

            pos.x += QuickTuner.Get<float>("xOffset", start.x);
            pos.y += QuickTuner.Get<float>("yOffset", start.y);

            if (mBackgroundBox != null)
            {
                mBackgroundBox.transform.position = pos;
                mBackgroundBox.transform.localScale = Vector3.one * startScale;
            }
        }
    }

    public void OnClickClose()
    {
        // The box is destroyed before the popup's own close animation runs.
        DestroyBox();

        AnimateAndClose();
    }
    public override void OnTerminate()
    {
        // The box is instantiated without a parent, so terminating the popup destroys it
        // separately.
        DestroyBox();
        base.OnTerminate();
    }

    bool mSkippedAlready = false;
    public void OnSkipAnimation()
    {
        // A skip is ignored during the grace period and after the first accepted skip.
        if (mAllowSkipTimer > 0)
        {
            return;
        }
        if (mSkippedAlready)
            return;

        mSkippedAlready = true;
        KoEvents.DispatchEvent("KILL_SOUND", "GACHA_OPEN");
        // Pending tweaks on the box are cleared before it is destroyed, and the reveal sound is
        // then dispatched directly.
        GOTweaker.ClearAllTweaks(mBackgroundBox, true);
        DestroyBox();

        DispatchSoundEvent("GACHA_CAT_REVEAL");
    }
    bool canReRoll;
    ActorID restrictedRollCat = ActorID.NONE;
}
}
