using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using System;


/// <summary>
/// Handles the displaying and operation of the duel intro panel.
/// </summary>
public class PanelDuel : UIPanelBase
{
    /// <summary>
    /// The path to the .atlas file which contains the cat's sprite.
    /// </summary>
    public const string CAT_IMAGE_PATH = "Art/UI Atlas/ui_atlas_portraits";
    
    /// <summary>
    /// The path to the .atlas file which contains the dog's sprite.
    /// </summary>
    public const string DOG_IMAGE_PATH = "Art/UI Atlas/ui_atlas_portraits";

    /// <summary>
    /// The animator attached to the duel intro prefab.
    /// </summary>
    public Animator animator;
    
    /// <summary>
    /// The image attached to the prefab used to display the cat's sprite.
    /// </summary>
    public Image catImage;
    
    /// <summary>
    /// The image attached to the prefab used to display the dog's sprite.
    /// </summary>
    public Image dogImage;

    /// <summary>
    /// The action to be triggered when the duel intro animation has finished.
    /// </summary>
    protected Action idleAction;

    /// <summary>
    /// Whether we've already triggered the idleAction or not.
    /// </summary>
    protected bool hasTriggeredIdleFunction;

    /// <summary>
    /// Have we begun animating out (pressed the close button).
    /// </summary>
    protected bool isAnimatingOut;

    /// <summary>
    /// How long the panel has been idling.
    /// </summary>
    protected float idleTime;

    /// <summary>
    /// The longest amount of time we'll wait to proceed to the fight before automatically starting the fight.
    /// </summary>
    protected float maxIdleTime;


    /// <summary>
    /// This list of arguments allows for customization of the duel panel:
    /// 1st, an Action is sent which is used to trigger the duel.
    /// 2nd, the sprite used to display the cat is specified as a string.
    /// 3rd, the sprite used to display the dog is specified as a string.
    /// </summary>
    /// <param name="args"></param>
    public override void OnInitialize(params object[] args)
    {
        base.OnInitialize(args);

        // Seconds to stay in Idle before the duel is started automatically.
        maxIdleTime = KoSingletonManager<StaticVariables>.Get.GetFloat("duelIntroIdleTime");
        
        // Arguments are positional; fewer than three throws, and a wrong type becomes null through
        // "as".
        idleAction = args[0] as Action;                                                      // the action to be called when the panel has settled and can be begin displaying content
        string catSprite = args[1] as string;                                                // the name of the sprite to be displayed in the cat's portion of the panel
        string dogSprite = args[2] as string;                                                // the name of the sprite to be displayed in the dog's portion of the panel
        
        // Cat and dog currently load from the same atlas path.
        Sprite specifiedCatSprite = KoAssetLoader.LoadSpriteFromAtlas(CAT_IMAGE_PATH, catSprite);
        Sprite specifiedDogSprite = KoAssetLoader.LoadSpriteFromAtlas(DOG_IMAGE_PATH, dogSprite);
        
        // If a sprite is missing, the prefab's own sprite stays and only an error is logged.
        if (specifiedCatSprite != null)
        {
            catImage.sprite = specifiedCatSprite;
        }
        else
        {
            Debug.LogErrorFormat("[PanelDuel] OnInitialize: Could not find the sprite \"{0}\"", catSprite);
        }
        
        if (specifiedDogSprite != null)
        {
            dogImage.sprite = specifiedDogSprite;
        }
        else
        {
            Debug.LogErrorFormat("[PanelDuel] OnInitialize: Could not find the sprite \"{0}\"", dogSprite);
        }
    }


    /// <summary>
    /// Triggers the idleAction as soon as the panel has reached its goal position.
    /// If the player doesn't initiate the duel in maxIdleTime seconds through clicking
    /// on the progress bar, then the duel will be started automatically.
    /// </summary>
    protected void Update()
    {
        // Only layer 0 is checked; the intro state must be named exactly "Idle".
        if (animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
        {
            // idleAction fires once per panel, on the first frame the animator reports Idle.
            if (!hasTriggeredIdleFunction)
            {
                hasTriggeredIdleFunction = true;

                if (idleAction != null)
                {
                    idleAction();
                }
            }

            // idleTime only grows while in Idle, so intro time does not count toward maxIdleTime.
            idleTime += Time.deltaTime;

            // The animator can still report Idle for a few frames after the Outro trigger;
            // isAnimatingOut stops Click being called on each of those frames, which would start
            // several close coroutines.
            if (idleTime >= maxIdleTime && !isAnimatingOut)
            {
                Click();
            }
        }
    }

    /// <summary>
    /// Plays the outro animation and wait for it to end before closing the panel.
    /// </summary>
    public void Click()
    {
        isAnimatingOut = true;
        animator.SetTrigger("Outro");

        // The 1.5 s delay is fixed and not read from the outro clip, so a longer clip would be cut
        // off by Close.
        StartCoroutine(DelayClose(1.5f));
    }

    /// <summary>
    /// Closes the panel after <paramref name="seconds"/>.
    /// </summary>
    /// <param name="seconds"></param>
    protected IEnumerator DelayClose(float seconds)
    {
        yield return new WaitForSeconds(seconds);

        Close();
    }
}
