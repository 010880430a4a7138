using UnityEngine;
using Quavarel;
using Quavarel.Managers;

namespace Catastrophe
{
	/// <summary>
	/// Class takes the user's 
	/// First Swipe direction(if available) and stores it in an enum.
	/// </summary>
	public class SwipeDetector : KoBaseMonoBehaviour
	{
		private static SwipeDetector _instance = null;

		/// <summary>
		/// Store the current swipeState;
		/// </summary>
		private SwipeState mCurrSwipeState;

		/// <summary>
		/// the screen position the user first the pressed down on the screen.
		/// </summary>
		private Vector2 mSwipeStart;

		/// <summary>
		/// How long does the user have to swipe to activate this.
		/// </summary>
		private float mMinSwipeLength;

		private bool mCancelNextSwipe;

		/// <summary>
		/// Does nothing until GetState has created the detector, so a cancel requested before that
		/// is dropped.
		/// </summary>
		public static void CancelNextSwipe()
		{
			if (_instance != null)
			{
				_instance.mCancelNextSwipe = true;
			}
		}

		/// <summary>
		/// if the player presses on the screen, they are touching.
		/// when they let go we check position, and see the direction of their 
		/// swipe. if it is long enough, we take that as a swipe and not a touch and set our enum to the entry
		/// state
		/// </summary>
		public static SwipeState GetState()
		{
			SwipeState swipeState = SwipeState.NoTouch;

			// Created on first request; Awake runs inside AddComponent, so this first call returns
			// NoTouch.
			if (_instance == null)
			{
				GameObject go = new GameObject("SwipeDetector");
				_instance = go.AddComponent<SwipeDetector>();
			}

			if (_instance != null)
			{
				swipeState = _instance.mCurrSwipeState;
			}

			return swipeState;
		}

		protected override void Awake()
		{
			base.Awake();
			mCurrSwipeState = SwipeState.NoTouch;
			mMinSwipeLength = KoSingletonManager<StaticVariables>.Get.GetFloat("minSwipeLength");
		}

		// Update is called once per frame
		private void Update()
		{
			if (MainGame.CanChangeSideBarState())
			{
				// While side-bar changes are allowed this resets every frame, so a swipe result is
				// readable only during the frame the press is released.
				mCurrSwipeState = SwipeState.NoTouch;
				bool inputDown = (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began) || Input.GetMouseButtonDown(0);
				bool inputUp = (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended) || Input.GetMouseButtonUp(0);
				if (inputDown)
				{
					mCurrSwipeState = SwipeState.Touching;

					mSwipeStart = Input.touchCount > 0 ? Input.GetTouch(0).position : new Vector2(Input.mousePosition.x, Input.mousePosition.y);
				}
				else if (inputUp)
				{
					// The cancelled release reports NoTouch instead of a swipe, and the flag
					// clears for the next one.
					if (mCancelNextSwipe)
					{
						mCancelNextSwipe = false;
					}
					else
					{
						var mSwipeEnd = Input.touchCount > 0 ? Input.GetTouch(0).position : new Vector2(Input.mousePosition.x, Input.mousePosition.y);
						var mSwipeDelta = mSwipeEnd - mSwipeStart;

						// Distance is in screen pixels, measured against minSwipeLength.
						if (mSwipeDelta.magnitude >= mMinSwipeLength)
						{
							//determine what the swipe angle was...
							if (Mathf.Abs(mSwipeDelta.x) > Mathf.Abs(mSwipeDelta.y))
							{
								mCurrSwipeState = mSwipeDelta.x > 0 ? SwipeState.SwipeRight : SwipeState.SwipeLeft;
							}
							else
							{
								//if swipe was upwards
								mCurrSwipeState = mSwipeDelta.y > 0 ? SwipeState.SwipeUp : SwipeState.SwipeDown;
							}
						}
						else
						{
							// A release shorter than the minimum counts as TinySwipe rather than
							// NoTouch.
							mCurrSwipeState = SwipeState.TinySwipe;
						}
					}
				}
			}
		}
	}
}
