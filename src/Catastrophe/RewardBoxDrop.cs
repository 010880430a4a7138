/*
 * A dropped reward box that is collected either by a click or when destroyTime runs out. Once
 * collected, it slides toward GlobalUI's box target while fading, then destroys itself. Collection
 * only happens while GlobalUI's UI is enabled; until then the countdown path retries every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using Quavarel.Managers;

namespace Catastrophe
{
	class RewardBoxDrop: MonoBehaviour
	{
		[SerializeField]
		protected Image boxImage;

		private bool collected = false;
		private Vector2 boxPosition;
		private Vector2 targetPosition;
		public float destroyTime = 3f;
		public float animationLength = 1f;


		public void Start()
		{
		}

		public void Update ()
		{
			if (collected == true)
			{
				animationLength -= Time.deltaTime;
				// animationLength counts down from 1 to 0 as the t value, so the box starts at
				// boxPosition and ends at targetPosition; at 0.25 it is three quarters of the way.
				// Values above 1 are clamped, so the box holds still.
				gameObject.GetComponent<Rigidbody2D>().position = Vector2.Lerp(targetPosition, boxPosition, animationLength);

				Color tempColor = gameObject.GetComponent<Image>().color;
				// Alpha follows the same t, fading from opaque to invisible.
				float alphaLevel = Mathf.Lerp(0, 1, animationLength);
				tempColor.a = alphaLevel;
				gameObject.GetComponent<Image>().color = tempColor;

				if (animationLength <= 0)
				{
					Destroy (gameObject);
				}
			}
			else
			{
				destroyTime -= Time.deltaTime;

				if (destroyTime <= 0)
				{
					BoxCollected();
				}
			}
		}

		public void SetGachaLoot(string loot)
		{
			if(boxImage != null)
			{
			}
		}

		public void OnMouseUp()
		{
			
			if (collected == false)
			{
				BoxCollected();
			}
		}
		private void BoxCollected()
		{
			if (!KoSingletonManager<GlobalUI>.Get.IsUIDisabled)
			{
				// Gravity and velocity are cleared and the collider disabled, so physics and
				// further clicks don't disturb the scripted move.
				gameObject.GetComponent<Rigidbody2D>().gravityScale = 0;
				gameObject.GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
				boxPosition = gameObject.transform.position;
				gameObject.GetComponent<Collider2D>().enabled = false;
				targetPosition = KoSingletonManager<GlobalUI>.Get.GetBoxTargetPosition();
				collected = true;
			}
		}
	}
}
