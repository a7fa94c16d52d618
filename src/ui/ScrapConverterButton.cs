/*
 * Opens the scrap converter as an overlay on the screen that contains this button. The enclosing
 * IScreen is looked up at click time, and the overlay's config closes the overlay by popping it
 * from that screen. Nothing opens when no IScreen is found above the button.
 */
using UnityEngine;

namespace aldetor.ui {
    public class ScrapConverterButton : BoosterShopSubUI {
	    public TutorialAwareButton Button;
        public IScreen Overlay;

        public override void OnConfirmDiscard() {
        }

        public override void OnReset() {
            this.Button.Clicked += this.onButton;
        }

        private void onButton(TutorialAwareButton _tutorialAwareButton) {
            var thisScreen = this.gameObject.GetComponentInParent<IScreen>();
            if(thisScreen != null) {
                var config = new ScrapConverterScreen.Config();
                config.ClosedCallback = () => {
                    thisScreen.ScreenController.PopOverlay(null);
                };
                thisScreen.ScreenController.PushOverlay(this.Overlay, config);
            }
        }

        public override void OnObjectReleased() {
            this.Button.Clicked -= this.onButton;
        }
    }
}
