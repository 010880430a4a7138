/*
 * Shows a caged cat reward: a cage prefab with the cat's prefab attached drops onto the field, and
 * when unlocked it releases the cat and rises back off screen. The static Show, Unlock, Dismiss
 * and SetEquipCatFunc calls all act on the latest cage through _instance. Show must run before
 * Unlock, because Init creates the cleanup list that UnlockCage fills. UnlockCage runs timed
 * coroutines that unhook the cat, fly it to the cats button or a free field position, and then
 * either destroy or equip it. Clear-rewards and portal_out events destroy whatever UnlockCage
 * registered.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Quavarel;
using Spine;

namespace Catastrophe
{

    public class RewardCage : KoBaseMonoBehaviour, IEventListener
    {
        /// <summary>
        /// Set in Awake, so it always points at the most recently created cage; every static entry
        /// point routes through it.
        /// </summary>
        private static RewardCage _instance;


        private RewardCategory mRewardType;
        private GameObject mCageGO;
        private GameObject mCatGO;
        private GameObject mParent;
        private CatData mCatData;
        private Vector3 mOffScreenPos;
        private Vector3 mOnScreenPos;
        private Vector3 mCatabaseButtonPosition;
        /// <summary>
        /// Created in Init and filled only by UnlockCage with the cat and this cage object; CleanUp
        /// destroys and empties it.
        /// </summary>
        private List<GameObject> mDeleteTheseOnPortIn = null;
        /// <summary>
        /// Called only in the remain-on-field path, after the cat has reached its field position.
        /// </summary>
        private System.Action mEquipCatFunc;

        /// <summary>
        /// Reused on every unlock; the "catname" entry is overwritten each time before the
        /// notification text is built.
        /// </summary>
        private Dictionary<string, string> replacements = new Dictionary<string, string>();

        /// <summary>
        /// Stores the callback on the current instance only, so a cage that Show creates afterwards
        /// starts without it.
        /// </summary>
        public static void SetEquipCatFunc(System.Action equipCatFunc)
        {
            if (_instance != null)
            {
                _instance.mEquipCatFunc = equipCatFunc;
            }
        }


        public const string CLEAR_REWARDS_OFF_SCREEN = "CLEAR_REWARDS_OFF_SCREEN";
        const string CAGE_OPEN_ANIM_NAME1 = "Lock_Break";
        const string CAGE_OPEN_ANIM_NAME2 = "Lock_Break";

        const float PAUSE_BEFORE_FALLING = 0.5f;
        const float CAT_DROP_DURATION = 0.5f;
        const float CAT_MOVE_TO_CATABASE_DURATION = 1.0f;
        const float CAGE_RISE_DURATION = 0.5f;

        const float PAUSE_BEFORE_CATABASE = 0.3f;

        bool remainOnField = false;

        public static void Show(ActorID catID, RewardCategory rewardType, bool doesRemain = false)
        {
            GameObject newSelf = null;
            GameObject catCage = null;

            // A new cage and cat are built when none exists or the current one already holds a
            // cat. AddComponent runs Awake on an active object, which points _instance at the new
            // component, so InitGOs below targets the new pair.
            if (_instance == null || _instance.mCatGO != null)
            {
                newSelf = Instantiate(CatPrefabLoader.Get.LoadPrefabDirect(PrefabID.RewardCage)) as GameObject;
                newSelf.AddComponent<RewardCage>();
                catCage = Instantiate(CatPrefabLoader.Get.LoadPrefabDirect(catID)) as GameObject;// init cat child here
                if (_instance != null)
                {
                    _instance.InitGOs(newSelf, catCage);
                }
            }

            if (_instance != null)
            {
                _instance.Init(catID, rewardType, doesRemain);
            }
            else
            {
                Debug.LogErrorFormat("RewardCage script does not exist");
            }
        }

        public static void Show(IAwardable reward, bool doesRemain = false)
        {
            // Only the five cat tiers are handled; for these the reward's Item names the cat's
            // ActorID, and any other category is logged and ignored.
            RewardCategory rewardCategory = StringTools.ParseEnum<RewardCategory>(reward.Category);
            switch (rewardCategory)
            {
                case RewardCategory.CatTier1:
                case RewardCategory.CatTier2:
                case RewardCategory.CatTier3:
                case RewardCategory.CatTier4:
                case RewardCategory.CatTier5:
                    ActorID catID = StringTools.ParseEnum<ActorID>(reward.Item);
                    Show(catID, rewardCategory, doesRemain);
                    break;
                default:
                    Debug.LogError("RewardCage.Show unknown case " + rewardCategory);
                    break;
            }
        }

        public static void Unlock()
        {
            if (_instance != null)
            {
                _instance.UnlockCage();
            }
            else
            {
                Debug.LogWarningFormat("trying to unlock a cage when it doesn't exist");
            }
        }

        public static void Dismiss()
        {
            if (_instance != null)
            {
                _instance.DismissCage();
            }
            else
            {
                Debug.LogWarningFormat("trying to dismiss a cage when it doesn't exist");
            }
        }


        protected override void Awake()
        {
            base.Awake();
            _instance = this;

            // Local positions under the field anchor: 1500 units up parks the cage off screen, and
            // 230 is its resting height.
            mOffScreenPos = new Vector3(0.0f, 1500.0f, 0.0f);
            mOnScreenPos = new Vector3(0.0f, 230.0f, 0.0f);
            
            mCatabaseButtonPosition = new Vector3(0.0f, 0.0f, 0.0f);

            // Both events trigger the same cleanup, so leaving through the portal also removes a
            // released cat.
            KoEvents.RegisterEventListener(CLEAR_REWARDS_OFF_SCREEN, this, OnClearRewards);
            KoEvents.RegisterEventListener("portal_out", this, OnClearRewards);
        }

        protected override void OnDestroy()
        {
            CleanUp();
            base.OnDestroy();
        }

        private void InitGOs(GameObject cageGO, GameObject catGO)
        {
            mCageGO = cageGO;

            mCatGO = catGO;

            if (mCageGO == null)
            {
                Debug.LogError("cageGO is NULL");
            }
            if (mCatGO == null)
            {
                Debug.LogError("catGO is NULL");
            }
        }

        private void Init(ActorID catID, RewardCategory rewardType, bool doesRemain = false)
        {
            mCatData = CharacterManager.Get.GetCatData(catID);
            mRewardType = rewardType;

            mDeleteTheseOnPortIn = new List<GameObject>();

            remainOnField = doesRemain;

            // The anchor the cage hangs from depends on the screen width class: catPos20 on wide
            // screens, catPos19 otherwise.
            string posName = ActorPositions.IsWide() ? "catPos20" : "catPos19";

            // With catScale 2 the cat gets 1.5, which becomes (-1.5, 1.5, 1) below, so it is
            // mirrored like the cage.
            float localScale = mCatData.catScale * 0.75f;

            mParent = GameObject.Find(posName);
            mCageGO.transform.SetParent(mParent.transform, true);
            mCageGO.transform.localPosition = mOffScreenPos;
            // Negative x mirrors the cage, and every axis is scaled 80 times, giving (-80, 80,
            // 80).
            mCageGO.transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f) * 80.0f;


            // Falls back to the cage root when the rig has no Cat bone, so the cat still travels
            // with the cage.
            Transform hook = SpineTools.FindBone(mCageGO.transform, "Cat");
            if (hook == null)
            {
                Debug.LogWarning("Could not find bone Cat in " + mCageGO.name);
                hook = mCageGO.transform;
            }
            mCatGO.transform.SetParent(hook.transform, true);
            mCatGO.transform.localPosition = Vector3.zero;
            mCatGO.transform.localScale = new Vector3(-1.0f * localScale, localScale, 1.0f);

            // Cage renderers are placed on Layer16 with even sorting orders 0, 2, 4 and so on,
            // following child order.
            Renderer[] renderers = mCageGO.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; ++i)
            {
                renderers[i].sortingLayerName = "Layer16";
                renderers[i].sortingOrder = i * 2;
            }

            UITools.SetSpriteLayer(mCatGO, "Layer16", 1);

            GOTweaker.TriggerAnim(mCatGO, "Idle", true);

            KoEvents.DispatchEvent("CAGED_REWARD", mRewardType);

            GOTweaker.Move(mCageGO, mOffScreenPos, mOnScreenPos, 1.5f, true, true, GOTweaker.MoveStyle.AccAndDec, "cage", 59);

        }

        private void DismissCage()
        {
            // The object is destroyed after 1.5 s, the same length as the rise tween, so the cage
            // vanishes once it is off screen.
            GOTweaker.Move(mCageGO, mOnScreenPos, mOffScreenPos, 1.5f, true, true, GOTweaker.MoveStyle.AccAndDec, "cage2", 60);

            Destroy(gameObject, 1.5f);
        }

        public void OnCageFinishedOpening(Spine.AnimationState state, int trackIndex)
        {
        }

        private void UnlockCage()
        {
            GameObject catsButton = GameObject.Find("CatsButton");
            if (catsButton != null)
            {
                // The target is the cats button's world position, shifted down by the tunable
                // buttonY (default -0.5); if the button is missing, a fixed corner point is used
                // instead.
                mCatabaseButtonPosition = catsButton.transform.position;
                mCatabaseButtonPosition += new Vector3(0.0f, QuickTuner.Get<float>("buttonY", -0.5f), 0.0f);
            }
            else
            {
                mCatabaseButtonPosition = new Vector3(-7.0f, 5.0f, 0.0f);
            }

            KoEvents.DispatchEvent("RELEASED_REWARD", mRewardType);

            // Both calls play the same lock-break animation, on tracks 0 and 2.
            GOTweaker.TriggerAnim(mCageGO, 0, CAGE_OPEN_ANIM_NAME1, false, null, OnCageFinishedOpening);
            GOTweaker.TriggerAnim(mCageGO, 2, CAGE_OPEN_ANIM_NAME2, false);

            StartCoroutine(UnhookCatAndMoveCage(CAT_DROP_DURATION));

            

            bool isPenthouseFloor = false;
            ActorPosition freePos = ActorPosition.NotSet;

            if (remainOnField)
            {
               // A free field slot is searched only when the cat stays; otherwise freePos remains
               // NotSet and the cat flies to the button.
               freePos = MainGame.FindBestActorPos(mCatData.HasTrait(ActorTrait.Flying), out isPenthouseFloor);
            }


            // 0.5 + 0.5 + 0.3 gives 1.3 s before the cat moves, and equip or cleanup follows 1 s
            // later at 2.3 s, once the 1 s move has finished.
            float catMoveDelay = PAUSE_BEFORE_FALLING + CAT_DROP_DURATION + PAUSE_BEFORE_CATABASE;

            StartCoroutine(MoveCat(catMoveDelay, freePos));

            if (remainOnField)
            {
                StartCoroutine(EquipCatInSeconds(catMoveDelay + 1.0f));
            }
            else
            {
                StartCoroutine(CleanUpInSeconds(catMoveDelay + 1.0f));
            }


            replacements["catname"] = CatLocalizationManager.Get.Translate(mCatData.name);
            string notificationText = CatLocalizationManager.Get.Translate("cat_received_notification", replacements);
            NotificationQueue.Get.Enqueue(notificationText, 5f);

            // Objects are registered only here, so clear events before an unlock leave the cage in
            // place.
            mDeleteTheseOnPortIn.Add(mCatGO);
            mDeleteTheseOnPortIn.Add(gameObject);
        }

        protected IEnumerator EquipCatInSeconds(float seconds)
        {
            yield return new WaitForSeconds(seconds);

            if (mEquipCatFunc != null)
            {
                mEquipCatFunc();
            }
            yield return null;
        }

        protected IEnumerator CleanUpInSeconds(float seconds)
        {
            yield return new WaitForSeconds(seconds);

            CleanUp();

            yield return null;
        }

        protected IEnumerator UnhookCatAndMoveCage(float seconds)
        {
            yield return new WaitForSeconds(seconds);

            // Reparenting to the field anchor while keeping the world position leaves the cat
            // behind when the cage rises.
            mCatGO.transform.SetParent(mParent.transform, true);

            GOTweaker.Move(mCageGO, mOnScreenPos, mOffScreenPos, CAGE_RISE_DURATION, true, true, GOTweaker.MoveStyle.AccAndDec, "cage3", 61);

            yield return null;
        }

        protected IEnumerator MoveCat(float seconds, ActorPosition actorPos )
        {
            yield return new WaitForSeconds(seconds);

            Vector3 pos = mCatGO.transform.position;
            Vector3 destinationPos = mCatabaseButtonPosition;

            // A set field slot overrides the button target, sending a staying cat to its slot.
            if ( actorPos != ActorPosition.NotSet)
            {
                destinationPos = CatPosLookup.GetObj(actorPos).transform.position;
            }
           


            GOTweaker.Move(mCatGO, pos, destinationPos, CAT_MOVE_TO_CATABASE_DURATION, true, false, GOTweaker.MoveStyle.AccAndDec, "cage4", 62);

            yield return null;
        }



        private void OnClearRewards(EventParamsInfo epi)
        {
            CleanUp();
        }

        private void CleanUp()
        {
            // Clearing the list makes repeat calls harmless, for example an event followed by
            // OnDestroy.
            if (mDeleteTheseOnPortIn != null && mDeleteTheseOnPortIn.Count > 0)
            {
                for (int i = 0; i < mDeleteTheseOnPortIn.Count; ++i)
                {
                    Destroy(mDeleteTheseOnPortIn[i]);
                }
                mDeleteTheseOnPortIn.Clear();
            }
        }
    }

}
