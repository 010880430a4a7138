/*
 * Runs time-based changes on GameObjects: moves, scales, squashes, oscillations, colour fades,
 * delayed activation or destruction, layer changes, Spine animations and arbitrary callbacks. Each
 * static call finds or creates the object's tweaker through Find, which also creates the hidden
 * Runner, and adds a GOTweakerUpdate to that tweaker's list; the tweaker is returned so more
 * tweens can be chained on the same object. GlobalUpdate, guarded to run once a frame, walks every
 * tweaker and drops each tween whose Update reports it finished. Clearing by id or by object, and
 * ForgetAbout, take tweens out of the shared registry before they run again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe
{
	/// <summary>
	/// A small tween engine. Each GameObject that is tweaked has one GOTweaker holding its running tweens (moves, scales,
	/// colours, delayed activation, layer changes, animations, actions); the static methods add a tween to the object's
	/// tweaker and return it, so that more tweens can be chained. GlobalUpdate advances every tween once a frame: the main
	/// game calls it, and a hidden runner calls it on frames where nothing else did.
	/// A tween id groups tweens so that they can be cleared together.
	/// </summary>
	public class GOTweaker
	{
		#region Types
		/// <summary>
		/// Easing curves applied by AdjustExtent; Linear leaves the progress unchanged.
		/// </summary>
		public enum MoveStyle
		{
			Linear,
			Acceleration,
			Acceleration2,
			Deceleration,
			AccAndDec,
		}

		/// <summary>
		/// Which channels GraphicColorSetter writes: ColorOnly keeps the graphic's current alpha,
		/// AlphaOnly keeps its current RGB.
		/// </summary>
		public enum ColorSetterMode
		{
			ColorOnly,
			AlphaOnly,
			ColorAndAlpha,
		}

		public enum RectVar
		{
			Left,
		}

		/// <summary>Bits of the colour setter masks: which kinds of component a colour tween touches.</summary>
		public const uint COLOR_IMAGE = 4u;
		/// <summary>
		/// CollectSetters tags Text graphics with this bit and every other Graphic with
		/// COLOR_IMAGE; a mask selects a graphic when it shares that bit.
		/// </summary>
		public const uint COLOR_TEXT = 16u;
		/// <summary>
		/// Every bit is set, so both kinds are selected.
		/// </summary>
		public const uint COLOR_ALL = 0xffffffffu;

		/// <summary>Sets the colour of one component.</summary>
		public interface IColorSetter
		{
			Color Color { get; set; }
		}

		/// <summary>
		/// Wraps one UI Graphic; its setter skips a graphic that has been destroyed, so the other
		/// setters of the same tween are still written.
		/// </summary>
		class GraphicColorSetter : IColorSetter
		{
			Graphic mGraphic;
			ColorSetterMode mMode;

			public GraphicColorSetter(Graphic graphic, ColorSetterMode mode)
			{
				mGraphic = graphic;
				mMode = mode;
			}

			public Color Color
			{
				get { return mGraphic.color; }
				set
				{
					if (mGraphic == null)
					{
						return;
					}
					// The current colour is read first so the mode can keep the channels it does
					// not own: with AlphaOnly, a value of (1,0,0,0.5) on a white graphic gives
					// (1,1,1,0.5).
					Color current = mGraphic.color;
					switch (mMode)
					{
						case ColorSetterMode.ColorOnly:
							mGraphic.color = new Color(value.r, value.g, value.b, current.a);
							break;
						case ColorSetterMode.AlphaOnly:
							mGraphic.color = new Color(current.r, current.g, current.b, value.a);
							break;
						default:
							mGraphic.color = value;
							break;
					}
				}
			}
		}

		/// <summary>One tween: waits its delay, then runs for its duration (0 = one step).</summary>
		public abstract class GOTweakerUpdate
		{
			/// <summary>
			/// The tweened object; null until Add or a GOTweakerSequence fills in its own object.
			/// </summary>
			public GameObject go;
			public uint id;
			/// <summary>
			/// Seconds to wait before Begin; StartLater adds to it.
			/// </summary>
			public float delay;
			/// <summary>
			/// Seconds from Begin to the end; with 0 the first step past the delay applies t = 1
			/// and finishes.
			/// </summary>
			public float duration;
			/// <summary>
			/// Seconds run since the delay ran out, including the part of the frame left over after
			/// it.
			/// </summary>
			protected float mElapsed;
			bool mStarted;

			protected GOTweakerUpdate(GameObject go, float duration, uint id)
			{
				this.go = go;
				this.duration = duration;
				this.id = id;
			}

			/// <summary>Advances the tween; true when it is finished.</summary>
			public virtual bool Update(float dt)
			{
				// Unity's == treats a destroyed object as null, so tweens of destroyed objects
				// finish without touching them.
				if (go == null)
				{
					return true;
				}
				if (delay > 0)
				{
					delay -= dt;
					if (delay > 0)
					{
						return false;
					}
					// The time left over after the delay counts toward the tween: delay 0.1 and dt
					// 0.3 leave delay at -0.2, so 0.2 s goes into mElapsed. delay then stays at or
					// below zero, so this branch is skipped from then on.
					dt = -delay;
				}
				// Begin runs once, on the first step past the delay and before Apply, so
				// subclasses can capture start state or change duration there.
				if (!mStarted)
				{
					mStarted = true;
					Begin();
				}
				mElapsed += dt;
				// Progress is clamped to 0..1: with duration 2 and 0.5 s elapsed, t is 0.25.
				float t = duration > 0 ? Mathf.Clamp01(mElapsed / duration) : 1f;
				Apply(t);
				// Finishes on the step where t reaches 1, after Apply has written the end value.
				return t >= 1f;
			}

			protected virtual void Begin()
			{
			}

			protected abstract void Apply(float t);
		}

		/// <summary>
		/// Moves by the difference between from and to rather than to absolute positions, so it
		/// adds on top of other movement running at the same time.
		/// </summary>
		public class GOTweakerMove : GOTweakerUpdate
		{
			Vector3 mFrom;
			Vector3 mTo;
			bool mLocal;
			bool mSetStart;
			MoveStyle mStyle;
			Vector3 mLast;
			public string name;

			public GOTweakerMove(Vector3 from, Vector3 to, float duration, bool local, MoveStyle style, string name, uint id = 0)
				: this(null, from, to, duration, true, local, style, name, id)
			{
			}

			internal GOTweakerMove(GameObject go, Vector3 from, Vector3 to, float duration, bool setStart, bool local, MoveStyle style, string name, uint id)
				: base(go, duration, id)
			{
				mFrom = from;
				mTo = to;
				mSetStart = setStart;
				mLocal = local;
				mStyle = style;
				this.name = name;
			}

			protected override void Begin()
			{
				if (mSetStart)
				{
					// Only with setStart does the object jump to from; otherwise the move starts
					// wherever the object is and travels to minus from from there.
					SetPosition(go, mFrom, mLocal);
				}
				mLast = Vector3.zero;
			}

			protected override void Apply(float t)
			{
				Vector3 offset = (mTo - mFrom) * AdjustExtent(t, mStyle);
				// Applies only this step's change: from (0,0,0) to (10,0,0), linear, puts the
				// offset at 5 at t = 0.5 and at 10 at t = 1, so the second step adds 5.
				SetPosition(go, GetPosition(go, mLocal) + offset - mLast, mLocal);
				mLast = offset;
			}
		}

		/// <summary>
		/// Sets localScale outright each step, eased with mStyle, which stays Linear unless a
		/// subclass sets it.
		/// </summary>
		public class GOTweakerGrowScale : GOTweakerUpdate
		{
			protected Vector3 mFrom;
			protected Vector3 mTo;
			protected MoveStyle mStyle = MoveStyle.Linear;

			public GOTweakerGrowScale(GameObject go, Vector3 from, Vector3 to, float duration, uint id = 0)
				: base(go, duration, id)
			{
				mFrom = from;
				mTo = to;
			}

			protected override void Apply(float t)
			{
				go.transform.localScale = Vector3.Lerp(mFrom, mTo, AdjustExtent(t, mStyle));
			}
		}

		/// <summary>
		/// GrowScale with an easing curve chosen by the caller.
		/// </summary>
		public class GOTweakerMoveScale : GOTweakerGrowScale
		{
			public GOTweakerMoveScale(GameObject go, Vector3 from, Vector3 to, float duration, MoveStyle style, uint id = 0)
				: base(go, from, to, duration, id)
			{
				mStyle = style;
			}
		}

		/// <summary>Squashes (negative amount) or stretches an object vertically, keeping its volume roughly.</summary>
		public class GOTweakerSquashAndStretch : GOTweakerUpdate
		{
			Vector3 mBaseScale;
			float mFrom;
			float mTo;
			MoveStyle mStyle;

			public GOTweakerSquashAndStretch(GameObject go, Vector3 baseScale, float from, float to, float duration, MoveStyle style, uint id = 0)
				: base(go, duration, id)
			{
				mBaseScale = baseScale;
				mFrom = from;
				mTo = to;
				mStyle = style;
			}

			protected override void Apply(float t)
			{
				float amount = Mathf.Lerp(mFrom, mTo, AdjustExtent(t, mStyle));
				// An amount of 0.2 scales x by 0.8 and y by 1.2; z keeps the base scale.
				go.transform.localScale = new Vector3(mBaseScale.x * (1f - amount), mBaseScale.y * (1f + amount), mBaseScale.z);
			}
		}

		public class GOTweakerLerpColour : GOTweakerUpdate
		{
			Color mFrom;
			Color mTo;
			List<IColorSetter> mSetters;
			ColorSetterMode mMode;
			uint mMask;

			public GOTweakerLerpColour(GameObject go, float duration, Color from, Color to, ColorSetterMode mode, uint colorSetterMask, uint id = 0)
				: base(go, duration, id)
			{
				mFrom = from;
				mTo = to;
				mMode = mode;
				mMask = colorSetterMask;
			}

			protected override void Begin()
			{
				// Setters are collected when the delay ends, so graphics present at that moment
				// are used, inactive children included.
				mSetters = GetColorCache(go, mMode, mMask);
			}

			protected override void Apply(float t)
			{
				// Colour fades are not eased: t goes to Color.Lerp as it is.
				SetColor(mSetters, Color.Lerp(mFrom, mTo, t));
			}
		}

		/// <summary>Moves an object to and fro around where it is: offset + amplitude * sin(2 pi (phase + frequency * time)).</summary>
		public class GOTweakerOscillate : GOTweakerUpdate
		{
			float mPhase;
			float mFrequency;
			Vector3 mOffset;
			Vector3 mAmplitude;
			bool mLocal;
			Vector3 mLast;

			public GOTweakerOscillate(GameObject go, float magnitude, float frequency, float duration, Vector3 offset, Vector3 direction, uint id = 0)
				: this(go, duration, 0f, frequency, offset, direction * magnitude, true, id)
			{
			}

			internal GOTweakerOscillate(GameObject go, float duration, float phase, float frequency, Vector3 offset, Vector3 amplitude, bool local, uint id)
				: base(go, duration, id)
			{
				mPhase = phase;
				mFrequency = frequency;
				mOffset = offset;
				mAmplitude = amplitude;
				mLocal = local;
			}

			protected override void Apply(float t)
			{
				// Uses elapsed seconds rather than t, so frequency is in cycles per second:
				// frequency 2 completes a cycle every 0.5 s whatever the duration.
				Vector3 delta = mOffset + mAmplitude * Mathf.Sin(2f * Mathf.PI * (mPhase + mFrequency * mElapsed));
				if (t >= 1f)
				{
					// On the last step the offset goes to zero, which takes back the last applied
					// offset and leaves the object where other movement has put it.
					delta = Vector3.zero;
				}
				// As in GOTweakerMove, only the change since the last step is applied.
				SetPosition(go, GetPosition(go, mLocal) + delta - mLast, mLocal);
				mLast = delta;
			}
		}

		public class GOTweakerDestroy : GOTweakerUpdate
		{
			public GOTweakerDestroy(GameObject go, float delay, uint id = 0)
				: base(go, 0f, id)
			{
				this.delay = delay;
			}

			protected override void Apply(float t)
			{
				// Runs on the step the delay ends, as the duration is 0.
				UnityEngine.Object.Destroy(go);
			}
		}

		public class GOTweakerDeactivate : GOTweakerUpdate
		{
			/// <summary>
			/// False in this class, so it deactivates; GOTweakerActivate sets it true.
			/// </summary>
			protected bool mActive;

			public GOTweakerDeactivate(GameObject go, float delay, uint id = 0)
				: base(go, 0f, id)
			{
				this.delay = delay;
			}

			protected override void Apply(float t)
			{
				go.SetActive(mActive);
			}
		}

		class GOTweakerActivate : GOTweakerDeactivate
		{
			public GOTweakerActivate(GameObject go, float delay, uint id)
				: base(go, delay, id)
			{
				mActive = true;
			}
		}

		/// <summary>Plays a Spine animation after a delay; it lasts until the animation ends when waitForEnd is set.</summary>
		public class GOTweakerTriggerAnimInSeconds : GOTweakerUpdate
		{
			string mAnim;
			bool mLoop;
			string mFollowup;
			Spine.AnimationState.StartEndDelegate mCallback;
			float mBlendTime;
			bool mWaitForEnd;
			int mSkelAnimIndex;

			public GOTweakerTriggerAnimInSeconds(GameObject go, float delay, string anim, bool loop, string followup, Spine.AnimationState.StartEndDelegate callback, float blendTime, bool waitForEnd, int skelAnimIndex, uint id = 0)
				: base(go, 0f, id)
			{
				this.delay = delay;
				mAnim = anim;
				mLoop = loop;
				mFollowup = followup;
				mCallback = callback;
				mBlendTime = blendTime;
				mWaitForEnd = waitForEnd;
				mSkelAnimIndex = skelAnimIndex;
			}

			protected override void Begin()
			{
				// A negative index uses the SpineTools overload that takes no skeleton index.
				if (mSkelAnimIndex < 0)
				{
					SpineTools.TriggerAnim(go, mAnim, mLoop, mFollowup, mCallback, mBlendTime);
				}
				else
				{
					SpineTools.TriggerAnim(go, mSkelAnimIndex, mAnim, mLoop, mFollowup, mCallback, mBlendTime);
				}
				// Only a non-looping animation that must be waited on gets a duration: the tween
				// then lasts as long as the animation, measured on the given skeleton or the first
				// one for a negative index, which also holds back a GOTweakerSequence until it
				// ends. With too few skeletons the duration stays 0 and the tween ends on this
				// step.
				if (mWaitForEnd && !mLoop)
				{
					SkeletonAnimation[] skelAnims = go.GetComponentsInChildren<SkeletonAnimation>(true);
					if (skelAnims.Length > Math.Max(mSkelAnimIndex, 0))
					{
						duration = Mathf.Max(0f, SpineTools.CalcAnimDuration(skelAnims[Math.Max(mSkelAnimIndex, 0)], mAnim));
					}
				}
			}

			protected override void Apply(float t)
			{
			}
		}

		/// <summary>A tween that does one thing once its delay is over.</summary>
		class GOTweakerAction : GOTweakerUpdate
		{
			Action<GameObject> mAction;

			public GOTweakerAction(GameObject go, float delay, uint id, Action<GameObject> action)
				: base(go, 0f, id)
			{
				this.delay = delay;
				mAction = action;
			}

			protected override void Apply(float t)
			{
				mAction(go);
			}
		}

		/// <summary>A tween of any value: the function gets the eased progress each frame.</summary>
		class GOTweakerFunc : GOTweakerUpdate
		{
			Action<GameObject, float> mApply;

			public GOTweakerFunc(GameObject go, float duration, uint id, Action<GameObject, float> apply)
				: base(go, duration, id)
			{
				mApply = apply;
			}

			protected override void Apply(float t)
			{
				// Gets the plain progress t; callers ease it themselves, as AdjustRect does with
				// its style.
				mApply(go, t);
			}
		}

		/// <summary>Runs its tweens one after the other.</summary>
		class GOTweakerSequence : GOTweakerUpdate
		{
			List<GOTweakerUpdate> mTweens;
			int mIndex;

			public GOTweakerSequence(GameObject go, uint id, List<GOTweakerUpdate> tweens)
				: base(go, 0f, id)
			{
				mTweens = tweens;
				for (int i = 0; i < mTweens.Count; i++)
				{
					// Child tweens built without an object run on the sequence's object.
					if (mTweens[i].go == null)
					{
						mTweens[i].go = go;
					}
				}
			}

			/// <summary>
			/// Steps the current child; when it finishes, the next one starts in the same call with
			/// dt 0, so a run of tweens with no delay and no duration all complete on one frame.
			/// The sequence finishes after its last child.
			/// </summary>
			public override bool Update(float dt)
			{
				while (mIndex < mTweens.Count)
				{
					if (!mTweens[mIndex].Update(dt))
					{
						return false;
					}
					mIndex++;
					dt = 0f;
				}
				return true;
			}

			protected override void Apply(float t)
			{
			}
		}

		/// <summary>Calls GlobalUpdate on the frames where the game did not.</summary>
		class Runner : MonoBehaviour
		{
			/// <summary>
			/// GlobalUpdate's frame check makes this call do nothing on frames where the game has
			/// already called it.
			/// </summary>
			void LateUpdate()
			{
				GlobalUpdate(Time.deltaTime);
			}
		}
		#endregion

		#region Registry
		/// <summary>
		/// Shared by all tweakers, one per GameObject: created by Find and removed by ForgetAbout
		/// or once the object is found destroyed.
		/// </summary>
		static Dictionary<GameObject, GOTweaker> sTweakers = new Dictionary<GameObject, GOTweaker>();
		/// <summary>
		/// Frame of the last GlobalUpdate, so only the first call in a frame advances the tweens.
		/// </summary>
		static int sLastUpdateFrame = -1;
		static Runner sRunner;

		GameObject mGO;
		List<GOTweakerUpdate> mTweens = new List<GOTweakerUpdate>();

		GOTweaker(GameObject go)
		{
			mGO = go;
		}

		static GOTweaker Find(GameObject go)
		{
			GOTweaker tweaker;
			if (!sTweakers.TryGetValue(go, out tweaker))
			{
				tweaker = new GOTweaker(go);
				sTweakers[go] = tweaker;
			}
			// The runner is created on first use and kept across scene loads with
			// DontDestroyOnLoad; if it has been destroyed, it is created again.
			if (sRunner == null)
			{
				GameObject runnerGO = new GameObject("GOTweakerRunner");
				UnityEngine.Object.DontDestroyOnLoad(runnerGO);
				sRunner = runnerGO.AddComponent<Runner>();
			}
			return tweaker;
		}

		GOTweaker Add(GOTweakerUpdate tween)
		{
			// Tweens built without an object take this tweaker's object; returning this lets the
			// calls chain.
			if (tween.go == null)
			{
				tween.go = mGO;
			}
			mTweens.Add(tween);
			return this;
		}

		/// <summary>Advances every tween by dt seconds, once a frame.</summary>
		public static void GlobalUpdate(float dt)
		{
			if (sLastUpdateFrame == Time.frameCount)
			{
				return;
			}
			sLastUpdateFrame = Time.frameCount;

			bool anyGone = false;
			// Iterates over copies because tweens and actions run here may add tweakers or remove
			// tweens.
			foreach (GOTweaker tweaker in new List<GOTweaker>(sTweakers.Values))
			{
				// A destroyed object's tweaker is skipped, so its tweens never run again; the
				// entry itself is removed below.
				if (tweaker.mGO == null)
				{
					anyGone = true;
					continue;
				}
				List<GOTweakerUpdate> tweens = new List<GOTweakerUpdate>(tweaker.mTweens);
				for (int i = 0; i < tweens.Count; i++)
				{
					// The Contains check skips a tween that an earlier tween in this pass has
					// already cleared.
					if (tweaker.mTweens.Contains(tweens[i]) && tweens[i].Update(dt))
					{
						tweaker.mTweens.Remove(tweens[i]);
					}
				}
			}

			if (anyGone)
			{
				// Keys whose objects were destroyed are dropped together with their tweakers.
				foreach (GameObject go in new List<GameObject>(sTweakers.Keys))
				{
					if (go == null)
					{
						sTweakers.Remove(go);
					}
				}
			}
		}
		#endregion

		#region Helpers
		static Vector3 GetPosition(GameObject go, bool local)
		{
			return local ? go.transform.localPosition : go.transform.position;
		}

		static void SetPosition(GameObject go, Vector3 position, bool local)
		{
			if (local)
			{
				go.transform.localPosition = position;
			}
			else
			{
				go.transform.position = position;
			}
		}

		/// <summary>Eases a progress between 0 and 1.</summary>
		public static float AdjustExtent(float t, MoveStyle style)
		{
			// Input outside 0..1 is clamped first. At t = 0.5, Acceleration gives 0.25,
			// Acceleration2 0.125, Deceleration 0.75 and AccAndDec 0.5; at t = 0.25, AccAndDec
			// gives 0.15625.
			t = Mathf.Clamp01(t);
			switch (style)
			{
				case MoveStyle.Acceleration:
					return t * t;
				case MoveStyle.Acceleration2:
					return t * t * t;
				case MoveStyle.Deceleration:
					return 1f - (1f - t) * (1f - t);
				case MoveStyle.AccAndDec:
					return t * t * (3f - 2f * t);
				default:
					return t;
			}
		}

		/// <summary>
		/// Builds the hierarchy path root first, joined by slashes: Canvas/Panel/Button for a
		/// button under a panel under a canvas.
		/// </summary>
		public static string FullGOName(Transform transform)
		{
			string name = transform.name;
			for (Transform parent = transform.parent; parent != null; parent = parent.parent)
			{
				name = parent.name + "/" + name;
			}
			return name;
		}

		public static List<IColorSetter> GetColorCache(GameObject go, ColorSetterMode mode, uint colorSetterMask)
		{
			return CollectSetters(go, mode, colorSetterMask, true);
		}

		static List<IColorSetter> CollectSetters(GameObject go, ColorSetterMode mode, uint colorSetterMask, bool includeChildren)
		{
			List<IColorSetter> result = new List<IColorSetter>();
			// With includeChildren, inactive children are searched as well.
			foreach (Graphic graphic in includeChildren ? go.GetComponentsInChildren<Graphic>(true) : go.GetComponents<Graphic>())
			{
				// Text graphics count as text, every other Graphic as an image.
				uint kind = graphic is Text ? COLOR_TEXT : COLOR_IMAGE;
				if ((colorSetterMask & kind) != 0)
				{
					result.Add(new GraphicColorSetter(graphic, mode));
				}
			}
			return result;
		}

		/// <summary>The colour of the first component that the mask selects (white when none).</summary>
		public static Color FindCol(GameObject go, uint colorSetterMask)
		{
			List<IColorSetter> setters = GetColorCache(go, ColorSetterMode.ColorAndAlpha, colorSetterMask);
			return setters.Count > 0 ? setters[0].Color : Color.white;
		}

		public static void SetColor(List<IColorSetter> setters, Color color)
		{
			for (int i = 0; i < setters.Count; i++)
			{
				setters[i].Color = color;
			}
		}

		public static void SetColor(GameObject go, Color color, bool includeChildren = true, uint colorSetterMask = COLOR_ALL)
		{
			// Writes colour and alpha at once, straight away and without a tween.
			SetColor(CollectSetters(go, ColorSetterMode.ColorAndAlpha, colorSetterMask, includeChildren), color);
		}
		#endregion

		#region Static tweens
		public static GOTweaker StartLater(GameObject go, float delay, GOTweakerUpdate tween)
		{
			return Find(go).StartLater(delay, tween);
		}

		public static GOTweaker Sequence(GameObject go, uint id, List<GOTweakerUpdate> tweens)
		{
			return Find(go).Sequence(id, tweens);
		}

		public static GOTweaker Move(GameObject go, Vector3 from, Vector3 to, float duration, bool setStart, bool local, MoveStyle style, string name, uint id = 0)
		{
			return Find(go).Move(from, to, duration, setStart, local, style, name, id);
		}

		public static GOTweaker GrowScale(GameObject go, Vector3 from, Vector3 to, float duration, uint id = 0)
		{
			return Find(go).GrowScale(from, to, duration, id);
		}

		public static GOTweaker Oscillate(GameObject go, float duration, float phase, float frequency, Vector3 offset, Vector3 amplitude, bool local = true, uint id = 0)
		{
			return Find(go).Oscillate(duration, phase, frequency, offset, amplitude, local, id);
		}

		public static GOTweaker LerpColour(GameObject go, float duration, Color from, Color to, ColorSetterMode mode, uint colorSetterMask, uint id = 0)
		{
			return Find(go).LerpColour(duration, from, to, mode, colorSetterMask, id);
		}

		public static GOTweaker PulseColour(GameObject go, float duration, Color color, ColorSetterMode mode, uint colorSetterMask = COLOR_ALL, uint id = 0)
		{
			return Find(go).PulseColour(duration, color, mode, colorSetterMask, id);
		}

		public static GOTweaker ChangeLayerInSeconds(GameObject go, float delay, string sortingLayerName, int sortingOrder = 0, uint id = 0)
		{
			return Find(go).ChangeLayerInSeconds(delay, sortingLayerName, sortingOrder, id);
		}

		/// <summary>Moves only the renderers of one kind (the canvases: their sorting) to a sorting layer after a delay.</summary>
		public static GOTweaker ChangeLayerInSeconds(GameObject go, float delay, string sortingLayerName, RenderedComponentType componentType, uint id = 0)
		{
			// The change happens when the delay ends, on whatever renderers the object has then.
			// CANVAS and ALL override the canvases' sorting; MESH_RENDERER takes only
			// MeshRenderers, SPRITE_RENDERER any other Renderer and ALL every Renderer. Unlike the
			// other overload, the sorting order is left as it is.
			return Find(go).Add(new GOTweakerAction(go, delay, id, target =>
			{
				if (componentType == RenderedComponentType.CANVAS || componentType == RenderedComponentType.ALL)
				{
					foreach (Canvas canvas in target.GetComponentsInChildren<Canvas>(true))
					{
						canvas.overrideSorting = true;
						canvas.sortingLayerName = sortingLayerName;
					}
				}
				foreach (Renderer renderer in target.GetComponentsInChildren<Renderer>(true))
				{
					if (componentType == RenderedComponentType.ALL
						|| (componentType == RenderedComponentType.MESH_RENDERER && renderer is MeshRenderer)
						|| (componentType == RenderedComponentType.SPRITE_RENDERER && !(renderer is MeshRenderer)))
					{
						renderer.sortingLayerName = sortingLayerName;
					}
				}
			}));
		}

		public static GOTweaker TriggerAnimInSeconds(GameObject go, float delay, string anim, bool loop, string followup = null, Spine.AnimationState.StartEndDelegate callback = null, float blendTime = 0f, bool waitForEnd = false, uint id = 0)
		{
			return Find(go).TriggerAnimInSeconds(delay, anim, loop, followup, callback, blendTime, waitForEnd, id);
		}

		public static void TriggerAnim(GameObject go, string anim, bool loop = false, string followup = null, Spine.AnimationState.StartEndDelegate callback = null)
		{
			SpineTools.TriggerAnim(go, anim, loop, followup, callback);
		}

		public static void TriggerAnim(GameObject go, int skelAnimIndex, string anim, bool loop, string followup = null, Spine.AnimationState.StartEndDelegate callback = null)
		{
			SpineTools.TriggerAnim(go, skelAnimIndex, anim, loop, followup, callback);
		}

		/// <summary>Sets the speed of the object's animators.</summary>
		public static void SetAnimSpeed(GameObject go, float speed)
		{
			foreach (Animator animator in go.GetComponentsInChildren<Animator>(true))
			{
				animator.speed = speed;
			}
		}

		public static GOTweaker SetActiveInSeconds(GameObject go, float delay, bool active, uint id = 0)
		{
			// Both kinds have duration 0, so the state is set on the step the delay ends.
			return Find(go).Add(active ? new GOTweakerActivate(go, delay, id) : new GOTweakerDeactivate(go, delay, id));
		}

		public static GOTweaker DestroyInSeconds(GameObject go, float delay)
		{
			// Uses tween id 0, so ClearAllTweaksWithID with id 0 cancels it.
			return Find(go).Add(new GOTweakerDestroy(go, delay));
		}

		public static GOTweaker PerformActionInSeconds(GameObject go, float delay, int id, Action<GameObject> action)
		{
			// The int id is cast to uint, so -1 becomes 4294967295.
			return Find(go).Add(new GOTweakerAction(go, delay, (uint)id, action));
		}

		/// <summary>Clears the position tweens of the id and puts the object at the position.</summary>
		public static void SetPos(GameObject go, Vector3 position, bool local, uint id = 0)
		{
			GOTweaker tweaker;
			if (sTweakers.TryGetValue(go, out tweaker))
			{
				// Only moves and oscillations with this id are removed, id 0 by default; other ids
				// and other kinds of tween keep running from the new position.
				tweaker.mTweens.RemoveAll(tween => tween.id == id && (tween is GOTweakerMove || tween is GOTweakerOscillate));
			}
			SetPosition(go, position, local);
		}

		/// <summary>Tweens one edge of a RectTransform from one offset to another.</summary>
		public static GOTweaker AdjustRect(GameObject go, float from, float to, RectVar rectVar, float duration, MoveStyle style, uint id = 0)
		{
			return Find(go).Add(new GOTweakerFunc(go, duration, id, (target, t) =>
			{
				RectTransform rect = target.transform as RectTransform;
				if (rect != null)
				{
					Vector2 offsetMin = rect.offsetMin;
					// The left offset is eased by style: from 0 to 100 with AccAndDec it is 50 at
					// t = 0.5.
					offsetMin.x = Mathf.Lerp(from, to, AdjustExtent(t, style));
					rect.offsetMin = offsetMin;
				}
			}));
		}

		public static GOTweaker ClearAllTweaks(GameObject go, bool includeChildren = false)
		{
			return ClearTweaks(go, includeChildren, null);
		}

		public static GOTweaker ClearAllTweaksWithID(GameObject go, uint id, bool includeChildren = false)
		{
			return ClearTweaks(go, includeChildren, id);
		}

		static GOTweaker ClearTweaks(GameObject go, bool includeChildren, uint? id)
		{
			List<GameObject> targets = new List<GameObject>() { go };
			if (includeChildren)
			{
				// Inactive children are included, and the object's own Transform is returned here
				// too.
				foreach (Transform child in go.GetComponentsInChildren<Transform>(true))
				{
					targets.Add(child.gameObject);
				}
			}
			foreach (GameObject target in targets)
			{
				GOTweaker tweaker;
				if (sTweakers.TryGetValue(target, out tweaker))
				{
					// With no id every tween goes; with an id, only the tweens carrying that id.
					tweaker.mTweens.RemoveAll(tween => !id.HasValue || tween.id == id.Value);
				}
			}
			// Returns the object's tweaker, creating one if there was none, so new tweens can be
			// chained straight after clearing.
			return Find(go);
		}

		/// <summary>Drops the object's tweaker (and its children's) with all their tweens.</summary>
		public static void ForgetAbout(GameObject go, bool includeChildren = true)
		{
			// A destroyed object still has a reference, which this check lets through so its entry
			// is removed; Unity's != below then skips searching a destroyed object's children.
			if (ReferenceEquals(go, null))
			{
				return;
			}
			sTweakers.Remove(go);
			if (includeChildren && go != null)
			{
				foreach (Transform child in go.GetComponentsInChildren<Transform>(true))
				{
					sTweakers.Remove(child.gameObject);
				}
			}
		}

		/// <summary>Destroys the object, drops its tweens and clears the reference.</summary>
		public static void DestroyGO(ref GameObject go)
		{
			if (go != null)
			{
				ForgetAbout(go);
				UnityEngine.Object.Destroy(go);
			}
			// The caller's variable is set to null even when the object was already destroyed.
			go = null;
		}
		#endregion

		#region Chained tweens
		public GOTweaker StartLater(float delay, GOTweakerUpdate tween)
		{
			// Adds to the tween's own delay: a tween with delay 0.2 started 0.5 later waits 0.7 s.
			tween.delay += delay;
			return Add(tween);
		}

		public GOTweaker Sequence(uint id, List<GOTweakerUpdate> tweens)
		{
			// The sequence carries the id, so clearing that id drops all of its children at once.
			return Add(new GOTweakerSequence(mGO, id, tweens));
		}

		public GOTweaker Move(Vector3 from, Vector3 to, float duration, bool setStart, bool local, MoveStyle style, string name, uint id = 0)
		{
			return Add(new GOTweakerMove(mGO, from, to, duration, setStart, local, style, name, id));
		}

		public GOTweaker GrowScale(Vector3 from, Vector3 to, float duration, uint id = 0)
		{
			return Add(new GOTweakerGrowScale(mGO, from, to, duration, id));
		}

		public GOTweaker MoveScale(Vector3 from, Vector3 to, float duration, MoveStyle style, uint id = 0)
		{
			return Add(new GOTweakerMoveScale(mGO, from, to, duration, style, id));
		}

		public GOTweaker Oscillate(float duration, float phase, float frequency, Vector3 offset, Vector3 amplitude, bool local = true, uint id = 0)
		{
			return Add(new GOTweakerOscillate(mGO, duration, phase, frequency, offset, amplitude, local, id));
		}

		public GOTweaker ZRotate(float duration, float fromAngle, float toAngle, bool local, uint id = 0)
		{
			return Add(new GOTweakerFunc(mGO, duration, id, (target, t) =>
			{
				// The angle is interpolated linearly, and the x and y rotations are set to zero.
				Quaternion rotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(fromAngle, toAngle, t));
				if (local)
				{
					target.transform.localRotation = rotation;
				}
				else
				{
					target.transform.rotation = rotation;
				}
			}));
		}

		public GOTweaker LerpColour(float duration, Color from, Color to, ColorSetterMode mode, uint colorSetterMask, uint id = 0)
		{
			return Add(new GOTweakerLerpColour(mGO, duration, from, to, mode, colorSetterMask, id));
		}

		/// <summary>Goes to the colour and back to the colour the object had, in the given time.</summary>
		public GOTweaker PulseColour(float duration, Color color, ColorSetterMode mode, uint colorSetterMask = COLOR_ALL, uint id = 0)
		{
			// The colour to return to is read now, when the call is made, from the first selected
			// graphic, or white if there is none.
			Color original = FindCol(mGO, colorSetterMask);
			Add(new GOTweakerLerpColour(mGO, duration * 0.5f, original, color, mode, colorSetterMask, id));
			// The return half waits half the duration, so with duration 1 the colour goes out over
			// 0 to 0.5 s and back over 0.5 to 1 s.
			return StartLater(duration * 0.5f, new GOTweakerLerpColour(mGO, duration * 0.5f, color, original, mode, colorSetterMask, id));
		}

		/// <summary>Moves the object's renderers to a sorting layer and order after a delay.</summary>
		public GOTweaker ChangeLayerInSeconds(float delay, string sortingLayerName, int sortingOrder = 0, uint id = 0)
		{
			return Add(new GOTweakerAction(mGO, delay, id, target =>
			{
				foreach (Renderer renderer in target.GetComponentsInChildren<Renderer>(true))
				{
					renderer.sortingLayerName = sortingLayerName;
					// Every renderer gets the same sorting order.
					renderer.sortingOrder = sortingOrder;
				}
			}));
		}

		public GOTweaker TriggerAnimInSeconds(float delay, string anim, bool loop, string followup = null, Spine.AnimationState.StartEndDelegate callback = null, float blendTime = 0f, bool waitForEnd = false, uint id = 0)
		{
			// Index -1 uses the SpineTools overload that takes no skeleton index.
			return Add(new GOTweakerTriggerAnimInSeconds(mGO, delay, anim, loop, followup, callback, blendTime, waitForEnd, -1, id));
		}
		#endregion
	}
}
