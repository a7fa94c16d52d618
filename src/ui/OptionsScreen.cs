/*
 * Settings overlay that binds toggles, volume sliders and a music-track picker to SettingsManager
 * and applies each change at once to the engine or AudioManager. Init loads the saved values into
 * the controls before adding listeners, so loading them does not trigger these handlers. Reset
 * clears the config, registers the back button and shows every sub-panel in SubUI;
 * onObjectReleased and OnDestroy undo that. Closing through the click catcher or the back button
 * syncs the settings and fires the one-shot close callback.
 */
using aldetor;
using aldetor.config;
using aldetor.util;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class OptionsScreen : IScreen, IPoolingAware
    {
        public Button ClickCatcher;
        public Toggle DisableDamageNumbersToggle;
        public Toggle DisableNotifications;
        public Toggle PreventSleepMode;
        public Toggle CapFPS;
        public Slider MusicSlider;
        public Slider SfxSlider;
        public MusicTrackSelection MusicTracks;
        /// <summary>
        /// Child panels whose onShow and onHide follow this screen's pooled lifecycle.
        /// </summary>
        public List<MenuSubUI> SubUI = new List<MenuSubUI>();

        private Config config;

        public void onObjectReleased(GameObject _releasedObject)
        {
            ClickCatcher.onClick.RemoveAllListeners();
            DisableDamageNumbersToggle.onValueChanged.RemoveAllListeners();
            DisableNotifications.onValueChanged.RemoveAllListeners();
            PreventSleepMode.onValueChanged.RemoveAllListeners();
            CapFPS.onValueChanged.RemoveAllListeners();
            MusicSlider.onValueChanged.RemoveAllListeners();
            SfxSlider.onValueChanged.RemoveAllListeners();
            MusicTracks.MusicChanged -= onMusicSelectionChanged;
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);

            for (int i = 0; i < SubUI.Count; i++)
            {
                // The bool cast uses Unity's object check, so a destroyed sub-panel still in the
                // list is skipped instead of being called.
                if ((bool)SubUI[i])
                {
                    SubUI[i].onHide();
                }
            }
        }

        /// <summary>
        /// Covers the case where the screen is destroyed without a pooled release, so the
        /// back-button callback is still removed and the sub-panels still unsubscribe.
        /// </summary>
        private void OnDestroy()
        {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);

            for (int i = 0; i < SubUI.Count; i++)
            {
                if ((bool)SubUI[i])
                {
                    SubUI[i].onHide();
                }
            }
        }

        public void Reset()
        {
            // Cleared so a callback from the previous use cannot fire before Init supplies the new
            // Config.
            config = null;
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);

            for (int i = 0; i < SubUI.Count; i++)
            {
                if ((bool)SubUI[i])
                {
                    SubUI[i].onShow();
                }
            }
        }

        private void onBackButton()
        {
            onCloseButton();
        }

        /// <summary>
        /// These listeners are added here rather than in Reset, and onObjectReleased removes them
        /// all. Init should therefore run once per pooled use, or every change handler would fire
        /// more than once.
        /// </summary>
        public override void Init(object _data)
        {
            config = _data as Config;

            ClickCatcher.onClick.AddListener(onCloseButton);

            DisableDamageNumbersToggle.isOn = SettingsManager.DisableDamageNumbers;
            DisableDamageNumbersToggle.onValueChanged.AddListener(onDisableDamageNumbersChanged);

            CapFPS.isOn = SettingsManager.CapFps;
            CapFPS.onValueChanged.AddListener(onCapFPSChanged);

            PreventSleepMode.isOn = SettingsManager.PreventSleepMode;
            PreventSleepMode.onValueChanged.AddListener(onPreventSleepModeChanged);

            // The notifications toggle exists only on Android. On other platforms it is hidden and
            // gets no listener.
            if (Application.platform == RuntimePlatform.Android)
            {
                DisableNotifications.isOn = SettingsManager.DisabledNotifications;
                DisableNotifications.onValueChanged.AddListener(onDisabledNotificationsChanged);
            }
            else
            {
                DisableNotifications.gameObject.SetActive(false);
            }

            MusicSlider.value = SettingsManager.Instance.MusicVolume;
            MusicSlider.onValueChanged.AddListener(onMusicSliderchanged);

            SfxSlider.value = SettingsManager.Instance.SFXVolume;
            SfxSlider.onValueChanged.AddListener(onSFXSliderChanged);

            MusicTracks.SetCurrentTrack(SettingsManager.Instance.CurrentBackgroundMusicId);
            MusicTracks.MusicChanged += onMusicSelectionChanged;
        }

        /// <summary>
        /// Turning the toggle on sets the target frame rate to 30, and turning it off sets 60.
        /// Either way the choice is also saved through SetCapFps.
        /// </summary>
        private void onCapFPSChanged(bool _val)
        {
            if (_val)
            {
                Application.targetFrameRate = 30;
            }
            else 
            {
                Application.targetFrameRate = 60;
            }
            SettingsManager.Instance.SetCapFps(_val);
        }


        private void onFacebookLikeButton()
        {
            FacebookHelper.Instance.OpenFacebokPage(true);
            onCloseButton();
        }

        private void onFbButton()
        {
            FacebookHelper.Instance.ShowFacebookPopup();
        }

        /// <summary>
        /// Plays the chosen track immediately, then saves it as the background music.
        /// </summary>
        private void onMusicSelectionChanged(MusicTrackConfig _musicTrackConfig)
        {
            AudioManager.Instance.PlayBackgroundMusic(_musicTrackConfig.Id);
            SettingsManager.Instance.SetBackgroundMusic(_musicTrackConfig);
        }

        /// <summary>
        /// Each volume change goes both to AudioManager, so it is heard at once, and to
        /// SettingsManager, so it is kept.
        /// </summary>
        private void onSFXSliderChanged(float _volume)
        {
            AudioManager.Instance.SFXVolume = _volume;
            SettingsManager.Instance.SFXVolume = _volume;
        }

        private void onMusicSliderchanged(float _volume)
        {
            AudioManager.Instance.MusicVolume = _volume;
            SettingsManager.Instance.MusicVolume = _volume;
        }

        /// <summary>
        /// Turning notifications back on also registers for them again; turning them off only saves
        /// the flag.
        /// </summary>
        private void onDisabledNotificationsChanged(bool _val)
        {
            SettingsManager.Instance.SetDisabledNotifications(_val);
            if (!_val)
            {
                NotificationUtil.RegisterForNoticiations();
            }
        }

        private void onDisableDamageNumbersChanged(bool _val)
        {
            SettingsManager.Instance.SetDisableDamageNumbers(_val);
        }

        /// <summary>
        /// NeverSleep keeps the display awake while the game runs; switching it off returns to the
        /// device's own timeout.
        /// </summary>
        private void onPreventSleepModeChanged(bool _val)
        {
            SettingsManager.Instance.SetPreventSleepMode(_val);
            if (_val == true)
            {
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
            }
            else
            {
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
            }
        }

        /// <summary>
        /// Sync runs on every close attempt, even when there is no callback or it has already been
        /// used.
        /// </summary>
        private void onCloseButton()
        {
            SettingsManager.Instance.Sync();
            if (config != null && config.CloseCallback != null)
            {
                var closeCallback = config.CloseCallback;
                config.CloseCallback = null;
                closeCallback();
            }
        }


        public override void Show(bool _firstTime)
        {

        }

        public override void FadeIn(Action _callback)
        {
            _callback();
        }

        public override void FadeOut(Action _callback)
        {
            _callback();
        }

        public override SerializableData Serialize()
        {
            return new SerializableData(1);
        }

        public override void Deserialize(SerializableData _data)
        {
        }

        public class Config
        {
            public Action CloseCallback;

            public Config()
            {

            }
        }

    }
}
