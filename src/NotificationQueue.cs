/*
 * Shows queued text messages one at a time through an animator, each for its own duration. Enqueue
 * adds a message and its duration to two queues kept in step. Update starts the next message only
 * when the label is empty and the animator's base layer is in Idle, and DelayAnimateOut takes the
 * matching duration, triggers the exit animation and clears the label.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Quavarel.Managers;
using UnityEngine.UI;
using Quavarel;

public class NotificationQueue : KoSingletonManager<NotificationQueue>
{
    #region Serialized Member Variables
    [SerializeField]
    protected Animator animator;
    [SerializeField]
    protected Text textLabel;
    #endregion Serialized Member Variables

    #region Protected Variables
    protected Queue<string> messageQueue = new Queue<string>();
    protected Queue<float> messageDuration = new Queue<float>();
    #endregion Protected Variables

    #region Unity Overrides
    protected override void Awake()
    {
        base.Awake();
        // An empty label means no message is showing, which Update requires before it takes the
        // next one.
        textLabel.text = null;
    }

    protected void Update()
    {
        if(messageQueue.Count > 0 && string.IsNullOrEmpty(textLabel.text))
        {
            // The label is cleared when AnimateOut fires, so the next message still waits for the
            // animator to return to Idle.
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            {
                textLabel.text = messageQueue.Dequeue();
                animator.SetTrigger("AnimateIn");
                StartCoroutine(DelayAnimateOut());
            }
        }
    }
    #endregion Unity Overrides

    #region Protected Methods
    protected IEnumerator DelayAnimateOut()
    {
        yield return new WaitForSeconds(messageDuration.Dequeue());
        animator.SetTrigger("AnimateOut");
        textLabel.text = null;
    }
    #endregion Protected Methods

    #region Public Methods
    public void Enqueue(string message, float duration = 3.0f)
    {
        messageQueue.Enqueue(message);
        messageDuration.Enqueue(duration);
    }
    #endregion Public Methods
}
