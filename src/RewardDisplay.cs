/*
 * Shows a reward's amount and currency icon, and switches its label colours and background sprite
 * between active and inactive looks. Every visual reference is optional and is null-checked before
 * use.
 */
using Quavarel;
using UnityEngine;
using UnityEngine.UI;


public class RewardDisplay : KoBaseMonoBehaviour
{
  public enum State
  {
    OnGoing,
    Claimable,
    Complete
  }

	protected const string ACHIEVEMENT_ENTRY_ONGOING = "achievement_entry_reward";

	[SerializeField]
	public GameObject softCurrencyIcon;
	[SerializeField]
	public GameObject hardCurrencyIcon;
	[SerializeField]
	public GameObject prestigeCurrencyIcon;


	[Header("Reward Labels")]
	[SerializeField]
	public Text valueLabel;
	[SerializeField]
	public Text rewardLabel;
	[SerializeField]
	public Color activeTextColor;
	[SerializeField]
	public Color inactiveTextColor;

	[Header("Background")]
	public Image background;
	public Sprite activeImage;
	public Sprite inactiveImage;

  public void SetReward(string value, RewardCategory rewardType)
  {
    SetCurrencyIcon(rewardType);

    if (valueLabel != null)
			valueLabel.text = value;
  }

    /// <summary>
    /// At most one icon is shown, the one matching the category; any other category, such as a cat
    /// tier, hides all three.
    /// </summary>
    public void SetCurrencyIcon(RewardCategory currencyType)
    {
        if (softCurrencyIcon != null)
            softCurrencyIcon.SetActive(currencyType == RewardCategory.SoftCurrency);

        if (hardCurrencyIcon != null)
            hardCurrencyIcon.SetActive(currencyType == RewardCategory.HardCurrency);

        if (prestigeCurrencyIcon != null)
            prestigeCurrencyIcon.SetActive(currencyType == RewardCategory.PrestigeCurrency);
    }

    /// <summary>
    /// Only Claimable gets the active look; OnGoing and Complete both use the inactive colours and
    /// sprite.
    /// </summary>
    public void SetActive(State state)
    {
        if (state == State.Claimable)
        {
            if (valueLabel != null)
                valueLabel.color = activeTextColor;
            if (rewardLabel != null)
                rewardLabel.color = activeTextColor;
            if (background)
               background.sprite = activeImage;
        }
        else
        {
            if (valueLabel != null)
                valueLabel.color = inactiveTextColor;
            if (rewardLabel != null)
                rewardLabel.color = inactiveTextColor;
            if (background)
                background.sprite = inactiveImage;
        }

    }



}
