/*
 * Lets the player settle a clash between local and remote user data by choosing to log out, use
 * the cloud data or use the local data. Show fills two texts from the Config, formatting the local
 * numbers through GameUtil while the remote values arrive already as strings, and wires the three
 * buttons. Each button, and the back button, passes one FacebookConflictResolution value to the
 * one-shot EndedCallback. Reset registers the back-button handler; onObjectReleased unregisters it
 * and clears the button listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using aldetor.util;

namespace aldetor.ui
{
    public class FacebookConflictScreen : IScreen, IPoolingAware
    {
        /// <summary>
        /// Values are explicit, and Logout is 0, so a default-initialised value of this type means
        /// Logout.
        /// </summary>
        public enum FacebookConflictResolution
        {
            Logout = 0,
            UseCloud = 1,
            UseLocal = 2
        }

        public Button UseCloudButton;
        public Button UseLocalButton;
        public Button LogoutButton;

        public LocalizableText LocalUserData;
        public LocalizableText RemoteUserData;


        /// <summary>
        /// Null until Init receives a Config; Show and callEndedCallback both do nothing while it
        /// is null.
        /// </summary>
        private Config config = null;

        public FacebookConflictScreen()
        {

        }

        //-------------------------------------------------------------------------------------------------
        public void onObjectReleased(GameObject _releasedObject)
        {
            // Reset
            UseCloudButton.onClick.RemoveAllListeners();
            UseLocalButton.onClick.RemoveAllListeners();
            LogoutButton.onClick.RemoveAllListeners();

            // Pairs with the registration in Reset; without it, the back button would still reach
            // a released screen.
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        //-------------------------------------------------------------------------------------------------
        private void OnDestroy()
        {
            // Unregisters on destroy as well, in case the object is destroyed without being
            // released first.
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        //-------------------------------------------------------------------------------------------------
        public void Reset()
        {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
        }

        //-------------------------------------------------------------------------------------------------
        private void onBackButton()
        {
            // Backing out counts as choosing Logout rather than as a neutral cancel.
            onLogout();
        }

        //-------------------------------------------------------------------------------------------------
        public override void Init(object _data)
        {
            config = _data as Config;
        }

        //-------------------------------------------------------------------------------------------------
        public override void Show(bool _firstTime)
        {
            // Without a Config nothing is filled or wired, so the buttons then do nothing.
            if (config != null)
            {
                // Local values are doubles formatted by GameUtil with false as the second
                // argument; remote values are passed through unchanged.
                LocalUserData.SetText(GameUtil.DoubleToFormatedString(config.LocalUserHighestSector, false), GameUtil.DoubleToFormatedString(config.LocalUserDimension, false));
                RemoteUserData.SetText(config.RemoteUserHighestSector, config.RemoteUserDimension);

                UseLocalButton.onClick.AddListener(onUseLocal);
                UseCloudButton.onClick.AddListener(onUseCloud);
                LogoutButton.onClick.AddListener(onLogout);
            }
        }

        //-------------------------------------------------------------------------------------------------
        private void callEndedCallback(FacebookConflictResolution _resolution)
        {
            // Taking and clearing the callback before calling it delivers only the first choice,
            // even if several buttons fire.
            if (config != null && config.EndedCallback != null)
            {
                Action<FacebookConflictResolution> callback = config.EndedCallback;
                config.EndedCallback = null;
                callback(_resolution);
            }
        }

        //-------------------------------------------------------------------------------------------------
        private void onLogout()
        {
            callEndedCallback(FacebookConflictResolution.Logout);
        }

        //-------------------------------------------------------------------------------------------------
        private void onUseCloud()
        {
            callEndedCallback(FacebookConflictResolution.UseCloud);
        }

        //-------------------------------------------------------------------------------------------------
        private void onUseLocal()
        {
            callEndedCallback(FacebookConflictResolution.UseLocal);
        }

        //-------------------------------------------------------------------------------------------------
        public override void FadeIn(Action _callback)
        {
            // No fade: the callback runs at once.
            _callback();
        }

        //-------------------------------------------------------------------------------------------------
        public override void FadeOut(Action _callback)
        {
            _callback();
        }

        //-------------------------------------------------------------------------------------------------
        public override SerializableData Serialize()
        {
            SerializableData data = new SerializableData(1);
            return data;
        }

        //-------------------------------------------------------------------------------------------------
        public override void Deserialize(SerializableData _data)
        {
        }



        //-------------------------------------------------------------------------------------------------
        public class Config
        {
            /// <summary>
            /// Receives exactly one resolution per Config, after which it is cleared.
            /// </summary>
            public Action<FacebookConflictResolution> EndedCallback;
            public double LocalUserHighestSector;
            public double LocalUserDimension;
            /// <summary>
            /// Remote values are strings shown as given, unlike the local doubles above.
            /// </summary>
            public string RemoteUserHighestSector;
            public string RemoteUserDimension;
        }
    }
}
