/*
 * Caches a dialogue entity found in the scene each time its animator state is entered.
 */
using UnityEngine;

public class BlimpCatTutorial : StateMachineBehaviour
{
    [SerializeField]
    protected DialogueBlimpCatEntity dialogue;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Overwrites any inspector-assigned value, and is null when no such entity exists.
        dialogue = FindObjectOfType<DialogueBlimpCatEntity>();
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {

    }
}
