/*
 * Locks or unlocks a UI element while the core tutorial is incomplete, rechecking on dialogue
 * start and save events and once at Start. With no lockImage the whole object is hidden, otherwise
 * the lock image, icon and button are swapped.
 */
using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using System.Collections;
using UnityEngine;

public class TutorialLock : KoBaseMonoBehaviour, IEventListener
{
    [SerializeField]
    private Kind kind;
    /// <summary>
    /// UnlockedByID unlocks once any criterion dialogue is completed. UnlockedDuringFamily unlocks
    /// while the active dialogue's family matches any criterion.
    /// </summary>
    public enum Kind
    {
        UnlockedByID = 0,
        UnlockedDuringFamily = 1,
    }

    [Header("Remember to have this object enabled by default")]
    public string[] criteria;

    [SerializeField]
    private GameObject lockImage, buttonIcon;
    [SerializeField]
    private UnityEngine.UI.Button button;

    protected override void Awake()
    {
        base.Awake();

        KoEvents.RegisterEventListener("dialogueEntityStarted", this, new KoEvents.EventWithoutMessage(RefreshState));
        KoEvents.RegisterEventListener("dialogueCompletedAndSaved", this, new KoEvents.EventWithoutMessage(RefreshState));
    }

    protected override void Start()
    {
        RefreshState();
    }

    public void RefreshState()
    {
        // Coroutines cannot start on an inactive object, so the enumerator is stepped by hand. Its
        // WaitForSeconds is only yielded, not waited on, so the check runs at once. A hidden lock
        // can still reveal itself this way.
        if (!this.gameObject.activeInHierarchy)
        {
            IEnumerator refresh = DelayRefresh();
            while (refresh.MoveNext()) { }
            return;
        }

        StartCoroutine(DelayRefresh());
    }

    protected IEnumerator DelayRefresh()
    {
        yield return new WaitForSeconds(0.1f);

        bool isLocked = false;
        if (!CatDialogueManager.Get.IsCoreTutorialComplete)
        {
            // Locked is the default during the tutorial. The &= means any matching criterion
            // unlocks, and an empty criteria array stays locked.
            isLocked = true;
            KoDialogueData activeDialogueData = CatDialogueManager.Get.GetActiveDialogueData();

            for (int i = 0; i < this.criteria.Length; i++)
            {
                switch (this.kind)
                {
                    case Kind.UnlockedByID:
                        isLocked &= !CatDialogueManager.Get.IsDialogueCompleted(this.criteria[i]);
                        break;

                    case Kind.UnlockedDuringFamily:
                        isLocked &= activeDialogueData == null || activeDialogueData.family != this.criteria[i];
                        break;
                }
            }
        }

        if (!this.lockImage)
        {
            this.gameObject.SetActive(!isLocked);
        }
        else
        {
            if (this.button)
            {
                this.button.interactable = !isLocked;
            }

            this.lockImage.SetActive(isLocked);
            this.buttonIcon.SetActive(!isLocked);
        }
    }
}
