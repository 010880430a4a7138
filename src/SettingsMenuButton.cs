/*
 * Settings menu toggle. While achievements are unclaimed, the Icon is swapped for an indicator,
 * clicks open achievements instead, and an open menu closes. Each open or close plays an animator
 * state and turns the Icon 180 degrees. Awake attaches an IfThisThenThat that shows or hides the
 * ad button contents.
 */
using UnityEngine;
using UnityEngine.UI;
using Catastrophe;

public class SettingsMenuButton : MonoBehaviour
{
    public Image Icon;

    public GameObject UnclaimedAchievement;

    public AchievementsButton achievementsButton;

    bool active = false;

    public Animator anim;

    Transform adButtonContents; 

    void Awake ()
	{
        InitAdButtonToggle();
    }

    void InitAdButtonToggle ()
	{
        string nameOfAdButtonContents = "AdButtonContents";
        // Looked up by name under this button; without it, the ad toggle is not set up and an
        // error is logged.
        adButtonContents = SpineTools.FindBone(transform, nameOfAdButtonContents);
       
        if (adButtonContents != null)
        {
            // mAddButtonContents lives as a child of the settings button,
            // lets add one more dude to control toggling it.
            IfThisThenThat ifTTT = adButtonContents.parent.gameObject.AddComponent<IfThisThenThat>();

            // The two conditions are opposites, so at any check exactly one of them holds and sets
            // the visibility.
            ifTTT.Set("adButtonOn", () =>
            {
                return PopupVideoAds.ShouldShowAdButton();
            }, () =>
            {
                adButtonContents.gameObject.SetActive(true);
            }, IfThisThenThat.RunMode.RunMany);

            ifTTT.Add("adButtonOff", () =>
            {
                return !PopupVideoAds.ShouldShowAdButton();
            }, () =>
            {
                adButtonContents.gameObject.SetActive(false);
            }, IfThisThenThat.RunMode.RunMany);
        }
        else
        {
            Debug.LogErrorFormat("Could not find the {0} child object under {1}", nameOfAdButtonContents, name);
        }
    }

	void Update ()
	{
		bool usrHasAchievements = AchievementsButton.AreThereUnclaimedAchievments();
		Icon.gameObject.SetActive(!usrHasAchievements);
		UnclaimedAchievement.SetActive(usrHasAchievements);

		// Polled every frame, so an open menu closes, with its icon turned back, as soon as
		// achievements appear.
		if (usrHasAchievements && active)
		{
			CollapseIfOpened();
		}
	}

	public void Clicked ()
	{
		if (AchievementsButton.AreThereUnclaimedAchievments())
		{
			achievementsButton.Achievements();
		}
		else if (!active)
		{
			anim.Play("settingsmenuOpen");

			Icon.transform.Rotate(0, 0, 180);
			active = true;
		}
		else
		{
			anim.Play("settingsmenuClose");

       		Icon.transform.Rotate(0, 0, 180);
			active = false;
		}
    }

    /// <summary>
    /// Resets only the flag, with no close animation or icon rotation; CollapseIfOpened does both.
    /// </summary>
    public void Collapse()
    {
        active = false;
    }

    public void CollapseIfOpened()
    {
        if (active)
        {
            anim.Play("settingsmenuClose");
            Icon.transform.Rotate(0, 0, 180);
            active = false;
        }
    }
}
