/*
 * Shows one wallet currency balance in a text label and animates changes toward the new balance.
 * Start or Reset reads the balance, writes it formatted, and subscribes to the increase and
 * decrease events that match Currency, plus the optional button click. OnDestroy or pool release
 * unsubscribes them again. Each change event builds a linear easing from the value currently on
 * screen to the wallet's current value, and Update advances it every frame until it ends.
 * Increases ease over one second and play the attached Animation, decreases over a tenth of a
 * second.
 */
using UnityEngine;
using UnityEngine.UI;

using aldetor.util;

namespace aldetor.ui
{
	public class CreditsUI : MonoBehaviour, IPoolingAware
    {
		public WalletManager.Currency Currency;
		public Text CreditsLabel;
        public TutorialAwareButton Button;
        public ShopHelper.ShopType ShopType;
        /// <summary>
        /// Drives the label text; null until the first change event and never cleared afterwards.
        /// </summary>
        private DoubleEasing credeitsEasing;

        private Animation animationComp;


        /// <summary>
        /// Balance read on Start or Reset; it only serves as the starting point of the first
        /// easing.
        /// </summary>
        private double oldVal;

        /// <summary>
        /// Guards registerHandlers so repeated Reset calls on a reused object do not subscribe the
        /// same handlers twice.
        /// </summary>
        private bool handlersRegistered;

        private void Awake()
        {
            // May be null: onValueIncreased checks for that, TriggerIconAnimation does not.
            animationComp = GetComponent<Animation>();
        }

		private void Start()
        {
            oldVal = WalletManager.Instance.GetCurrency(Currency);
			CreditsLabel.text = GameUtil.DoubleToFormatedString(oldVal);

            registerHandlers();
        }

        private void OnDestroy()
        {
            unregisterHandlers();
		}

        private void onButtonClicked(TutorialAwareButton _button)
        {
            // The shop stays closed until the tutorial has stored this key; the source passed
            // along is "HUD_" plus the currency name, e.g. "HUD_Credits".
            if (TutorialManager.Instance.ExistsTutorialKey("ENABLED_CRYSTAL_UI"))
            {
                ShopHelper.Instance.OpenShop(ShopType, "HUD_" + Currency);
            }
        }

        private void onValueDecreased()
        {
            double old = oldVal;

            // Starting from the running easing's current value lets a change that arrives
            // mid-animation continue from what is on screen, e.g. showing 150 while easing 100 to
            // 200, a new balance of 120 gives an easing from 150 to 120.
            if (credeitsEasing != null)
            {
                old = credeitsEasing.Current;
            }

            credeitsEasing = new DoubleEasing(old, WalletManager.Instance.GetCurrency(Currency), 0.1f, SplineEasing.Linear);
        }

		private void onValueIncreased(double _amount)
		{
            double old = oldVal;

            if (credeitsEasing != null)
            {
                old = credeitsEasing.Current;
			}

            // The target is re-read from the wallet, so _amount itself is not used for the
            // display.
            credeitsEasing = new DoubleEasing(old, WalletManager.Instance.GetCurrency(Currency), 1, SplineEasing.Linear);

            if (animationComp != null)
            {
				animationComp.Play();
            }
		}

        public void TriggerIconAnimation()
        {
            if (!animationComp.isPlaying)
            {
				animationComp.Play();
            }
        }

		private void Update()
        {
            // After EndReached the label is no longer rewritten, so the final value stays shown.
            if (credeitsEasing != null && !credeitsEasing.EndReached)
            {
                credeitsEasing.Increase(Time.deltaTime);
				CreditsLabel.text = GameUtil.DoubleToFormatedString(credeitsEasing.Current);
            }
        }

        /// <summary>
        /// Invoked when the pooled object is released; Reset subscribes again when it is reused.
        /// </summary>
        public void onObjectReleased(GameObject _releasedObject)
        {
            unregisterHandlers();
        }

        public void Reset()
        {
            oldVal = WalletManager.Instance.GetCurrency(Currency);
			CreditsLabel.text = GameUtil.DoubleToFormatedString(oldVal);

            registerHandlers();
        }

        private void registerHandlers()
        {
            if (!handlersRegistered)
            {
				handlersRegistered = true;

                // Only these three currencies get wallet events; for any other Currency value only
                // the button is subscribed.
                if (Currency == WalletManager.Currency.Credits)
                {
                    WalletManager.Instance.CreditsIncreased += onValueIncreased;
                    WalletManager.Instance.CreditsDecreased += onValueDecreased;
                }

                if (Currency == WalletManager.Currency.Crystals)
                {
                    WalletManager.Instance.DiamondsIncreased += onValueIncreased;
                    WalletManager.Instance.DiamondsDecreased += onValueDecreased;
                }

                if (Currency == WalletManager.Currency.DarkMatter)
                {
                    WalletManager.Instance.DarkMatterIncreased += onValueIncreased;
                    WalletManager.Instance.DarkMatterDecreased += onValueDecreased;
                }

                if (Button)
                {
                    Button.Clicked += onButtonClicked;
                }
			}
		}

        /// <summary>
        /// Removes all six wallet handlers whatever Currency is; removing a delegate that was never
        /// added leaves a C# event unchanged.
        /// </summary>
        private void unregisterHandlers()
		{
			WalletManager.Instance.CreditsIncreased -= onValueIncreased;
			WalletManager.Instance.CreditsDecreased -= onValueDecreased;
			WalletManager.Instance.DiamondsIncreased -= onValueIncreased;
			WalletManager.Instance.DiamondsDecreased -= onValueDecreased;
			WalletManager.Instance.DarkMatterIncreased -= onValueIncreased;
			WalletManager.Instance.DarkMatterDecreased -= onValueDecreased;

			if (Button)
			{
				Button.Clicked -= onButtonClicked;
			}

            handlersRegistered = false;
		}
	}
}
