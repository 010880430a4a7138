/*
 * Moves a shared tooltip panel to whichever Tooltip it is shown for and fills its title,
 * description and icon from that tooltip's data. The first Show records the panel's original
 * parent and position, which Hide restores. Update forces unit scale every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using Catastrophe;
using Quavarel;
using Quavarel.Managers;

public class PopupTooltip : KoBaseMonoBehaviour {
	[SerializeField]
	private Text title;
	[SerializeField]
	private Text desc;
	[SerializeField]
	private Image image;

	protected Tooltip tooltip;
	protected TooltipData data;
	private Transform oldParent;

	private bool isVisible;
	private Vector3 oldPosition = Vector3.zero;

	public void Update()
	{
		gameObject.transform.localScale = Vector3.one;
	}

	public void Show(Tooltip tooltip)
	{
		this.tooltip = tooltip;

		if(this.tooltip != null)
		{
			data = tooltip.Data;

			if(oldParent == null)
			{
				oldParent = transform.parent;
				oldPosition = transform.position;
			}

			SetAlignment(tooltip.alignment);

			// Parenting to the tooltip without keeping world position puts the panel at the
			// tooltip's location. Reparenting back while keeping world position then leaves it
			// there under its original parent.
			transform.SetParent(tooltip.transform, false);
			transform.SetParent(oldParent, true);

			if(data != null)
			{

				if(title != null)
				{
					// An empty field hides its text object instead of showing a blank line.
					if(string.IsNullOrEmpty(data.title))
					{
						title.gameObject.SetActive(false);
					}
					else
					{
						title.gameObject.SetActive(true);
						title.text = data.title;
					}
				}

				if(desc != null)
				{
					if(string.IsNullOrEmpty(data.desc))
					{
						desc.gameObject.SetActive(false);
					}
					else
					{
						desc.gameObject.SetActive(true);
						desc.text = data.desc;
					}
				}

				if (image != null)
				{
					Sprite sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/ui_atlas_dialogue", data.iconID) as Sprite;
					if (sprite != null)
					{
						image.sprite = sprite;
					}
				}
			}
		}

		isVisible = true;

		return;
	}

	public void Hide()
	{
		if(isVisible == true)
		{
			transform.position = oldPosition;

			isVisible = false;
		}
	}

	protected void SetAlignment(Tooltip.Alignment alignment)
	{
		return;
	}
}
