/*
 * Drives one reward box through fade-in, waiting for a click, a reveal clip and fade-out, with
 * clip ends detected in Update. A click runs the reward transaction and plays the reveal. Opened
 * is raised when the reveal clip ends, and FadedOut after FadeOut's clip ends. SetShipPart fills
 * in the icon, loaded through the asset cache, and the localized name.
 */
using aldetor.config;
using aldetor.util;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	[RequireComponent(typeof(Animation))]
	public class ShipPartRewardBoxUI : MonoBehaviour, IPoolingAware
	{
		public AnimationClip FadeInAnim;
		public AnimationClip ShowAnim;
		public AnimationClip FadeOutAnim;

		public Button Button;
		public Image Image;
		public Text Description;

		public enum State {
			None,
			FadeIn,
			WaitForClick,
			Show,
			WaitForClose,
			FadeOut
		}

		public event Action Opened;
		public event Action FadedOut;

		private State state;
		private bool eventsRegistered = false;

		private Animation animationComp;
		private ShipPartConfig shipPartConfig;
		private Action transaction;

		private void Awake()
		{
			animationComp = GetComponent<Animation> ();
		}

		public void onObjectReleased(GameObject _releasedObject)
		{
			Button.onClick.RemoveAllListeners ();
			eventsRegistered = false;
		}

		public void Reset()
		{
			state = State.None;
		}

		public void SetShipPart(ShipPartConfig _shipPart, Action _transaction)
		{
			shipPartConfig = _shipPart;
			transaction = _transaction;

			AssetCache.Instance.Ensure (_shipPart.PartIcon, () => {
				// The shipPartConfig check keeps a late icon load for a previously assigned part
				// from overwriting the current one after pooled reuse.
				if (Image && Image.isActiveAndEnabled && shipPartConfig == _shipPart) {
					Image.sprite = AssetCache.Instance.GetObject<Sprite> (_shipPart.PartIcon);
				}
			});

			Description.text = shipPartConfig.Name.LocalizedText;
		}

		public void FadeIn()
		{
			// Starts only from None, so repeated calls during an animation are ignored.
			if (state == State.None) {
				state = State.FadeIn;
				animationComp.Play (FadeInAnim.name);
			}
		}

		public void FadeOut()
		{
			// Unlike FadeIn, this starts from any state.
			state = State.FadeOut;
			animationComp.Play (FadeOutAnim.name);
		}

		private void Update()
		{
			if (!animationComp.isPlaying) {

				if (state == State.FadeIn) {
					state = State.WaitForClick;

					// The listener is added once per use and removed on pool release.
					if (!eventsRegistered) {
						Button.onClick.AddListener (onClick);
						eventsRegistered = true;
					}

				}

				if (state == State.Show) {
					state = State.WaitForClose;
					if (Opened != null) {
						Opened ();
					}
				}

				// State returns to None, so FadedOut is raised once after the clip ends.
				if (state == State.FadeOut) {
					state = State.None;
					if (FadedOut != null) {
						FadedOut ();
					}
				}
			}
		}

		private void onClick()
		{
			if (state == State.WaitForClick) {
				state = State.Show;
				animationComp.Play (ShowAnim.name);

				// The transaction runs at click time, before the reveal clip finishes and Opened
				// is raised.
				if (transaction != null) {
					transaction ();
				}
			}
		}
	}
}
