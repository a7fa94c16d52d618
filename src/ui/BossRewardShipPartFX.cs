/*
 * Shows a ship-part fragment reward card with an icon, a rarity glow, tier stars and a progress
 * bar that animates the new fragments into the part's tiers. SetShipPart must be called first to
 * fill the card and remember the amount. StartFx plays the fade-in, then Update switches to the
 * loop when that clip ends and starts the progress tween. TriggerFadeOut runs the transaction and
 * flies icon particles to the game-menu button; after the fade-out clip, Update reports Ended and
 * then Destroy through StateChanged. Fast-forward mode raises animation speed to 3 and cuts each
 * tween to a third.
 */
using aldetor.config;
using aldetor.util;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    [RequireComponent(typeof(UnityEngine.Animation))]
    public class BossRewardShipPartFX : LoopingFX, IPoolingAware
    {
        [Header("UI")]
        public Image Image;
        public Text ItemName;
        public Text ItemDescription;
        public LocalizableText ItemCount;
        public List<UnlockStar> Stars = new List<UnlockStar>();
        public ProgressBarWithText Progress;

        [Header("Rarity Glows")]
        public GameObject CommonGlow;
        public GameObject AdvancedGlow;
        public GameObject RareGlow;
        public GameObject EliteGlow;
        public GameObject UniqueGlow;

        [Header("Animations")]
        public AnimationClip FadeInAnim;
        public AnimationClip LoopAnim;
        public AnimationClip FadeOutAnim;

        [Header("Hud-Particle")]
        public Prefetchable Particle;
        public int MaxParticleCount;

        private Action transaction;
        private ShipPartConfig shipPart;
        private int amount;
        /// <summary>
        /// Fragments of this reward not yet shown on the bar; amountAdded counts those already
        /// shown, and the two always add up to amount.
        /// </summary>
        private int amountLeft;
        private int amountAdded;
        /// <summary>
        /// Tier whose band the bar currently shows; tweenProgress advances it each time a band
        /// fills with fragments still left.
        /// </summary>
        private int currentTier;
        private LoopingFXState state;
        private bool fastForwardMode = false;

        private Animation animationComp;

        public override event Action<LoopingFX> StateChanged;
        public override LoopingFXState State
        {
            get
            {
                return state;
            }
        }

        public void SetShipPart(ShipPartConfig _shipPart, double _amount, Action _transaction)
        {
            shipPart = _shipPart;
            transaction = _transaction;
            ItemName.text = _shipPart.Name.LocalizedText;
            AssetCache.Instance.Ensure(new List<IWeakReference> { _shipPart.PartIcon }, () =>
            {
                // The card may have been disabled or given another part before the icon finished
                // loading, so the sprite is set only if this instance still shows the same part.
                if (Image && Image.isActiveAndEnabled && shipPart == _shipPart)
                {
                    Image.sprite = AssetCache.Instance.GetObject<Sprite>(_shipPart.PartIcon);
                }
            });
            CommonGlow.SetActive(_shipPart.Rarity == ShipPartRarity.Common);
            AdvancedGlow.SetActive(_shipPart.Rarity == ShipPartRarity.Advanced);
            RareGlow.SetActive(_shipPart.Rarity == ShipPartRarity.Rare);
            EliteGlow.SetActive(_shipPart.Rarity == ShipPartRarity.Elite);
            UniqueGlow.SetActive(_shipPart.Rarity == ShipPartRarity.Unique);

            // The manager's count already includes this reward, so subtracting the amount gives
            // the count before it: 12 collected with a reward of 5 gives 7.
            int fragmentsAdded = ShipManager.Instance.GetCollectedFragments(_shipPart.Id) - (int)_amount;
            int currentTier = _shipPart.Modifier.GetTier(fragmentsAdded);
            this.currentTier = currentTier;
            for (int i = 0;i < Stars.Count;++i)
            {
                // Star i is lit when the tier is at least i, so tier 0 lights the first star.
                Stars[i].SetState(currentTier >= i);
            }

            int refFragmentCount = _shipPart.Modifier.GetFragmentsForTier(currentTier);
            int fragmentsRequired = _shipPart.Modifier.GetFragmentsForTier(currentTier + 1);

            // The bar shows progress inside the current tier's band: with band limits of 5 and 10
            // and 7 fragments, it shows 2 of 5.
            int current = fragmentsAdded - refFragmentCount;
            int max = fragmentsRequired - refFragmentCount;

            Progress.SetValues(current, max);

            amountLeft = (int)_amount;

            amount = (int)_amount;
            if (amount > 1)
            {
                ItemCount.SetText(amount.ToString());
                ItemCount.gameObject.SetActive(true);
            }
            else
            {
                ItemCount.gameObject.SetActive(false);
            }
            amountAdded = 0;
        }

        private void Awake()
        {
            animationComp = GetComponent<UnityEngine.Animation>();
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            
        }

        /// <summary>
        /// Returns the card to Ended and clears tweenInProgress, so the next fade-in can start its
        /// progress tween again.
        /// </summary>
        public void Reset()
        {
            state = LoopingFXState.Ended;
            tweenInProgress = false;
            fastForwardMode = false;
        }

        private void NotifyStateChange()
        {
            if (StateChanged != null)
            {
                StateChanged(this);
            }
        }

        public override void StartFx(bool _fastMode)
        {
            // The third argument of playAnimation is 3 when fast-forward mode is set and 1
            // otherwise; entering FadeIn is not announced to listeners.
            state = LoopingFXState.FadeIn;
            if (fastForwardMode)
            {
                playAnimation(animationComp, FadeInAnim, 3);
            }
            else
            {
                playAnimation(animationComp, FadeInAnim, 1);
            }
        }

        public override void TriggerFadeOut()
        {
            if (transaction != null)
            {
                transaction();
            }
            state = LoopingFXState.FadeOut;
            if(fastForwardMode)
            {
                playAnimation(animationComp, FadeOutAnim, 3);
            }
            else
            {
                playAnimation(animationComp, FadeOutAnim, 1);
            }
            // Loads the icon synchronously so GetObject returns the sprite for the particles right
            // away. The particle count is capped at MaxParticleCount, so 25 fragments with a cap
            // of 10 give 10 particles.
            AssetCache.Instance.EnsureSync(shipPart.PartIcon);
            int count = Mathf.Min(MaxParticleCount, amount);

            HudParticleManager.Instance.SpawnParticles(Particle, transform.position, count, HudPositionHelper.Type.GameMenuButton, AssetCache.Instance.GetObject<Sprite>(shipPart.PartIcon));
            NotifyStateChange();
        }

        /// <summary>
        /// Set when the first tween starts, so Update never starts a second chain during the same
        /// showing.
        /// </summary>
        bool tweenInProgress = false;
        /// <summary>
        /// Fills the bar one tier band at a time, calling itself from the tween callback until the
        /// reward is used up. Take band limits of 5, 10 and 20, 12 collected and a reward of 5. The
        /// first pass tweens from 2 to 5 of 5, lights the next star and moves up a tier. The second
        /// pass starts at 10, shows 0 to 2 of 10 and stops there.
        /// </summary>
        private void tweenProgress()
        {
            int curFragments = ShipManager.Instance.GetCollectedFragments(shipPart.Id) - amount + amountAdded;

            int refFragmentCount = shipPart.Modifier.GetFragmentsForTier(currentTier);
            int fragmentsRequired = shipPart.Modifier.GetFragmentsForTier(currentTier + 1);

            int current = curFragments - refFragmentCount;
            int max = fragmentsRequired - refFragmentCount;

            //keep track of the increment fragment count for currentTier
            int increment = Mathf.Min(amountLeft, max - current);
            amountLeft -= increment;
            amountAdded += increment;

            // The tween for one band takes 1 second, or about 0.33 seconds in fast-forward mode.
            float duration = 1.0f; 
            if (fastForwardMode)
            {
                duration = duration / 3;
            }

            Progress.TweenValues(current, current + increment, max, duration, () =>
            {
                // StateChanged is raised only when a band fills exactly and no fragments are left;
                // a pass that stops partway through a band raises nothing.
                if (current + increment == max)
                {
                    Stars[currentTier + 1].SetState(true);
                    Stars[currentTier + 1].Pulse();
                    if (amountLeft > 0)
                    {
                        currentTier++;
                        tweenProgress();
                    }
                    else
                    {
                        NotifyStateChange();
                    }
                }
            });
        }

        void Update()
        {
            // The end of the fade-in is found by polling isPlaying each frame; the card then
            // enters Loop and starts the progress tween.
            if (state == LoopingFXState.FadeIn && !animationComp.isPlaying)
            {
                state = LoopingFXState.Loop;
                if(fastForwardMode)
                {
                    playAnimation(animationComp, LoopAnim, 3);
                }
                else
                {
                    playAnimation(animationComp, LoopAnim, 1);
                }
                if (!tweenInProgress)
                {
                    tweenInProgress = true;
                    tweenProgress();
                }
            }
            // Ended and Destroy are announced back to back in the same frame, in that order, so
            // listeners see both.
            if (state == LoopingFXState.FadeOut && !animationComp.isPlaying)
            {
                state = LoopingFXState.Ended;
                NotifyStateChange();
                state = LoopingFXState.Destroy;
                NotifyStateChange();
            }
        }

        /// <summary>
        /// Only the first call has any effect; it sets speed 3 on every clip state of the Animation
        /// component at once, including one that is already playing.
        /// </summary>
        public override void SetFastForwardMode()
        {
            if (!fastForwardMode)
            {
                fastForwardMode = true;
                foreach (AnimationState ani in animationComp)
                {
                    ani.speed = 3.0f;
                }
            }
        }
    }
}
