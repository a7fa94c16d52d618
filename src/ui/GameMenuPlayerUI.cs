using aldetor.config;
using aldetor.brabemex;
using aldetor.transaction;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
    /// <summary>
    /// Manages non-custom graphics of the player UI on the game menu (name, userid, stats etc).
    /// </summary>
    public class GameMenuPlayerUI : MonoBehaviour, IPoolingAware {
        public RawImage Image;
        public GameObject NewBadge;
        public TutorialAwareButton EditNameButton;
        public TutorialAwareButton ShareButton;
        public TutorialAwareButton HangarButton;
        public GameObject HangarBadge;
        public TutorialAwareButton StatsButton;
        public TutorialAwareButton DoubleCreditsButton;
        public TutorialAwareButton DoubleDamageButton;

        public LocalizableText Name;
        public LocalizableText UserID;
        public Text HighestSector;
        public Text Power;

        public Prefetchable Ship;

        public IScreen HangarLockedScreen;
        public IScreen NoHangarDuringBossScreen;

        public IScreen DeeplinkOverlay;

        private RenderTexture renderTexture;
        private bool eventsRegistered;
        private GameMenuShip shipInstance;

#if PLATFORM_ANDROID
        private TouchScreenKeyboard keyboard;
#endif

        /// <summary>
        /// Animated ship will be released, but the reference is set to null.
        /// </summary>
        public void onObjectReleased(GameObject _releasedObject) {
            HangarButton.Clicked -= onHangarButton;
            StatsButton.Clicked -= onStatsButton;
            EditNameButton.Clicked -= onEditNameButton;
            DoubleCreditsButton.Clicked -= onPremiumBoostIcon;
            DoubleDamageButton.Clicked -= onPremiumBoostIcon;
            ShareButton.Clicked -= onShareButton;
            eventsRegistered = false;
            Image.texture = null;

            PooledObjectManager.Instance.ReleaseObject(shipInstance.gameObject);
            shipInstance = null;
        }

        private string getName() {
            return GameContext.Instance.PlayerName;
        }

        public void Reset() {
            if (!eventsRegistered) {
                HangarButton.Clicked += onHangarButton;
                StatsButton.Clicked += onStatsButton;
                EditNameButton.Clicked += onEditNameButton;
                DoubleCreditsButton.Clicked += onPremiumBoostIcon;
                DoubleDamageButton.Clicked += onPremiumBoostIcon;
                ShareButton.Clicked += onShareButton;
                eventsRegistered = true;

                if (renderTexture == null) {
                    var size = Image.rectTransform.rect.size;
                    Vector2 refRes = CanvasContext.GetCanvas<CanvasScaler>(CanvasContextType.MainMenu).referenceResolution;
                    float ratioW = Screen.width / refRes.x;
                    float ratioH = Screen.height / refRes.y;
                    float scale = Mathf.Max(ratioW, ratioH);
                    renderTexture = new RenderTexture((int) (size.x * scale), (int) (size.y * scale), 16);
                }

                Image.texture = renderTexture;

                var obj = PooledObjectManager.Instance.GetObject(Ship);
                shipInstance = obj.GetComponent<GameMenuShip>();
                var camera = shipInstance.Camera;
                camera.targetTexture = renderTexture;
            }

            // on deeplink share the profile shows, this restesthe name and user id.
            Name.SetText(getName());
            UserID.SetText(BrabeMexUserService.Instance.UserHandle);

            bool badgeVisible = false;
            badgeVisible |= ShipPartManager.Instance.HasNewPart(ShipPartType.Cockpit);
            badgeVisible |= ShipPartManager.Instance.HasNewPart(ShipPartType.Jet);
            badgeVisible |= ShipPartManager.Instance.HasNewPart(ShipPartType.Wing);
            NewBadge.SetActive(badgeVisible);
            HangarBadge.SetActive(badgeVisible);

            DoubleCreditsButton.Button.interactable = !TransactionDBManager.Instance.ShipData.boosts.HasPremiumBoost(PermanentPremiumBoostType.CreditsDoubler);
            DoubleDamageButton.Button.interactable = !TransactionDBManager.Instance.ShipData.boosts.HasPremiumBoost(PermanentPremiumBoostType.DamageDoubler);

            HighestSector.text = TransactionDBManager.Instance.Statistics.progress.HighestSector.ToString();

            // Power 
            float player_power = TransactionDBManager.Instance.Statistics.progress.HighestSector * 0.1f;
            player_power += TransactionDBManager.Instance.Statistics.progress.Dimension * 0.1f;
            player_power += TransactionDBManager.Instance.ShipData.boosts.PermanentBoostCount * 0.1f;
            Power.text = ((Mathf.RoundToInt(player_power * 10)) / 10f).ToString();
        }

        private void onShareButton(TutorialAwareButton _tutorialAwareButton) {
            var config = new DeeplinkShareInviteOverlay.Config();

            var parentScreen = gameObject.GetComponentInParent<IScreen>();
            if (parentScreen != null) {
                config.ClosedCallback = (_val) => {
                    parentScreen.ScreenController.PopOverlay();

                    if (_val) {
                        DeepLinkManager.Instance.ShareInviteCallback(BrabeMexUserService.Instance.UserId,
                            GameContext.Instance.PlayerName, (string _channel) => { });
                    }
                };
                parentScreen.ScreenController.PushOverlay(DeeplinkOverlay, config);
            }
        }

        private void onPremiumBoostIcon(TutorialAwareButton _tutorialAwareButton) {
            ShopHelper.Instance.OpenPromoShop(true, true);
        }

        private void onEditNameButton(TutorialAwareButton _tutorialAwareButton) {
#if PLATFORM_ANDROID
            keyboard = TouchScreenKeyboard.Open(getName());
#endif
        }

        private void onStatsButton(TutorialAwareButton _tutorialAwareButton) {
        }

        private void onHangarButton(TutorialAwareButton _tutorialAwareButton) {
            if (GameProgressManager.Instance.HighestSector >= GlobalConfig.Instance.ShipFragments.HangarUnlockSector) {
                if (LevelContext.Instance == null || LevelContext.Instance.State != LevelContext.ContextState.LevelEnemies) {
                    var parentScreen = gameObject.GetComponentInParent<IScreen>();

                    HangarLockedScreen.Config cfg = new HangarLockedScreen.Config();
                    cfg.CloseCallback = () => {
                        parentScreen.ScreenController.PopOverlay();
                    };
                    parentScreen.ScreenController.PushOverlay(NoHangarDuringBossScreen, cfg);
                } else {
                    Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Hangar);
                }
            } else {
                var parentScreen = gameObject.GetComponentInParent<IScreen>();
                HangarLockedScreen.Config cfg = new HangarLockedScreen.Config();
                cfg.CloseCallback = () => {
                    parentScreen.ScreenController.PopOverlay();
                };
                parentScreen.ScreenController.PushOverlay(HangarLockedScreen, cfg);
            }
        }

        private void Update() {
#if PLATFORM_ANDROID
            if (keyboard != null) {
                if (keyboard.wasCanceled) {
                    keyboard = null;
                } else if (keyboard.done) {
                    string name = keyboard.text;
                    if (name.Length > 30) {
                        name = name.Substring(0, 30);
                    }
                    if (name.Length > 0 && !string.IsNullOrEmpty(name)) {
                        SetPlayerNameTransaction transaction = new SetPlayerNameTransaction(name);
                        TransactionDBManager.Instance.ApplyTransaction(transaction);
                        Name.SetText(getName());
                    }
                    keyboard = null;
                }
            }
#endif
        }
    }
}
