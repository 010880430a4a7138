/*
 * Shows a Spine cat that lets taps deal damage while the global "TapDamage" modifier is positive.
 * A "buffsReconstructed" event starts ShowAnimation, which loads the cat if needed, plays "Jump
 * in", idles while damage stays above zero, then plays "Jump out" and hides it. While active,
 * Tapped adds CalculateDamage to dealtDamage, capped at maxTaps taps per window, and GetDamage
 * hands the total to its caller and clears it.
 */
using Spine.Unity;
using UnityEngine;
using System.Collections;
using Quavarel;
using Quavarel.Managers;

namespace Catastrophe
{
    public class TapPanel : KoBaseMonoBehaviour, IEventListener
    {
        public const string TAP = "Ability_Tap";

        [SerializeField]
        protected Transform tapRoot;

        /// <summary>
        /// Stays null until the prefab callback runs, so TapAnimation can return null on the first
        /// reads.
        /// </summary>
        protected SkeletonAnimation _tapAnimation;
        protected SkeletonAnimation TapAnimation
        {
            get
            {
                if (this._tapAnimation == null)
                {
                    // Loading is asynchronous: this getter starts the load and returns the current
                    // field at once. The callback later parents the cat under tapRoot, scales its
                    // skeleton by 25 and moves its sprites to the "UI" layer.
                    CatPrefabLoader.Get.StartCoroutine(CatPrefabLoader.Get.LoadPrefab("FuryCatBack", (prefab) =>
                    {
                        var cat = Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
                        cat.transform.SetParent(this.tapRoot, false);
                        this._tapAnimation = cat.GetComponentInChildren<SkeletonAnimation>();
                        this._tapAnimation.transform.localScale = Vector3.one * 25f;

                        UITools.SetSpriteLayer(cat, "UI", 0);
                    }));
                }
                return _tapAnimation;
            }
        }

        /// <summary>
        /// Taps counted in the current window. ShowAnimation resets it to 0 about once per second.
        /// </summary>
        private int taps = 0;
        /// <summary>
        /// Damage added by taps and not yet collected by GetDamage.
        /// </summary>
        protected double dealtDamage = 0f;
        /// <summary>
        /// True from "Jump in" until "Jump out" finishes. Taps are ignored otherwise.
        /// </summary>
        protected bool isActive = false;

        protected override void Start()
        {
            base.Start();

            KoEvents.RegisterEventListener("buffsReconstructed", this, (e) =>
            {
                StartCoroutine(ShowAnimation());
            });
        }

        public void Tapped()
        {
            if (isActive)
            {
                //Play attack animation
                if (TapAnimation.AnimationName != "Attack")
                {
                    TapAnimation.state.SetAnimation(0, "Attack", false);
                }

                // Once taps reaches maxTaps, further taps still play the attack but add no damage
                // until the window resets. With maxTaps 5, only the first five taps in a second
                // count.
                if (taps < KoSingletonManager<StaticVariables>.Get.GetInt("maxTaps"))
                {
                    this.dealtDamage += this.CalculateDamage();
                    // The event fires only while the accumulated total is nonzero.
                    if (this.dealtDamage != 0)
                    {
                        KoEvents.DispatchEvent("ENEMY_TAPPED");
                    }
                }

                this.taps++;
            }
        }

        protected double CalculateDamage()
        {
            Modifier aggregatedDamage = KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers("TapDamage", null);
            if (KoSingletonManager<PlayerInfo>.Exists && KoSingletonManager<PlayerInfo>.Get.currentEnemyGroup != null)
            {
                // The modifier's compounding percent is multiplied by the current enemy group's
                // TotalHealth, so tap damage scales with group health. It is left unscaled when
                // there is no PlayerInfo or enemy group.
                aggregatedDamage.PercentCompounding *= KoSingletonManager<PlayerInfo>.Get.currentEnemyGroup.TotalHealth;
            }

            return aggregatedDamage.Result;
        }

        /// <summary>
        /// Returns the damage gathered since the last call and resets it, so each tap is collected
        /// only once.
        /// </summary>
        public double GetDamage()
        {
            var magic = this.dealtDamage;
            this.dealtDamage = 0;

            return magic;
        }

        protected IEnumerator ShowAnimation()
        {
            var endOfFrame = new WaitForEndOfFrame();

            // Reading TapAnimation here starts the load, then the coroutine waits frame by frame
            // for the callback to fill the field.
            if (this.CalculateDamage() > 0 && !this.isActive && this.TapAnimation == null)
            {
                while (this._tapAnimation == null) yield return endOfFrame;
            }

            if (this.CalculateDamage() > 0 && !this.isActive && this.TapAnimation != null)
            {
                this.TapAnimation.gameObject.SetActive(true);
                this.isActive = true;
                var t = 0f;

                // Each wait loop holds until AnimationName reads empty, which is how the code
                // detects that a non-looping animation has ended.
                this.TapAnimation.state.SetAnimation(0, "Jump in", false);
                while (!string.IsNullOrEmpty(this.TapAnimation.AnimationName)) yield return new WaitForEndOfFrame();

                // The loop runs until the modifier no longer yields positive damage. It restores
                // "Idle" whenever the track empties, for example after an "Attack".
                while (this.CalculateDamage() > 0)
                {
                    if (string.IsNullOrEmpty(this.TapAnimation.AnimationName))
                    {
                        this.TapAnimation.state.SetAnimation(0, "Idle", true);
                    }

                    // Accumulates frame time and resets the tap counter each time it reaches one
                    // second.
                    t += Time.deltaTime;
                    if (t >= 1)
                    {
                        this.taps = 0;
                        t = 0;
                    }

                    yield return endOfFrame;
                }

                this.TapAnimation.state.SetAnimation(0, "Jump out", false);
                while (!string.IsNullOrEmpty(this.TapAnimation.AnimationName)) yield return endOfFrame;

                this.isActive = false;
                this.TapAnimation.gameObject.SetActive(false);
            }
            yield break;
        }
    }
}
