using System;
using System.Collections.Generic;
using aldetor.transaction;
using aldetor.ui;
using Facebook.Unity;
using UnityEngine;

namespace aldetor
{
    /// <summary>
    /// The game's wrapper around the Facebook SDK: init, sign-in, the signed-in user's name and
    /// picture, app events and user properties. Created on first access and kept across scenes.
    /// The user data (name and picture) is fetched after each sign-in; UserDataReceived fires once
    /// the picture request has finished, successful or not.
    /// </summary>
    public class FacebookManager : MonoBehaviour
    {
        private static FacebookManager instance;

        /// <summary>
        /// AddComponent runs Awake at once, which sets instance, so the getter returns the new
        /// component.
        /// </summary>
        public static FacebookManager Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject("FacebookManager");
                    go.AddComponent<FacebookManager>();
                }
                return instance;
            }
        }

        public event Action SignInStatusChanged;
        public event Action UserDataReceived;

        private bool isInitializing;
        private string userName;
        private Sprite userImage;
        private bool userDataAvailable;
        private WWW imageRequest;

        void Awake()
        {
            if (instance != null && instance.GetInstanceID() != this.GetInstanceID())
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
            DontDestroyOnLoad(gameObject);
        }

        void OnDestroy()
        {
            if (instance != null && instance.GetInstanceID() == this.GetInstanceID())
            {
                instance = null;
            }
        }

        public static string GetFBImageUrl(string _fbId)
        {
            return "https://graph.social.example/" + _fbId + "/picture";
        }

        public bool IsInitializing
        {
            get { return isInitializing; }
        }

        public bool IsLoggedIn
        {
            get { return FB.IsLoggedIn; }
        }

        /// <summary>
        /// Null while not signed in.
        /// </summary>
        public string AccessToken
        {
            get { return FB.AccessToken; }
        }

        public string UserName
        {
            get { return userName; }
        }

        /// <summary>
        /// Null until the picture has loaded, and after a failed load.
        /// </summary>
        public Sprite UserImage
        {
            get { return userImage; }
        }

        public bool UserDataAvailable
        {
            get { return userDataAvailable; }
        }

        /// <summary>
        /// Only the first call starts the SDK init; IsInitializing stays true until it completes.
        /// A player still signed in from an earlier session gets the user data fetched.
        /// </summary>
        public void Initialize()
        {
            if (!FB.IsInitialized && !isInitializing)
            {
                isInitializing = true;
                FB.Init(onInitComplete);
            }
        }

        private void onInitComplete()
        {
            isInitializing = false;

            if (FB.IsLoggedIn)
            {
                retrieveUserData();
            }
        }

        public void ActivateApp()
        {
            FB.ActivateApp();
        }

        /// <summary>
        /// The callback gets whether the player is signed in afterwards. SignInStatusChanged fires
        /// before it on a successful sign-in.
        /// </summary>
        public void LogIn(Action<bool> _callback)
        {
            FB.LogIn((bool _success) =>
            {
                if (_success)
                {
                    retrieveUserData();
                    notifySignInStatusChanged();
                }

                if (_callback != null)
                {
                    _callback(_success);
                }
            });
        }

        /// <summary>
        /// Takes effect at once: IsLoggedIn is false and the user data is gone when this returns.
        /// </summary>
        public void LogOut()
        {
            FB.LogOut();
            clearUserData();
            notifySignInStatusChanged();
        }

        private void notifySignInStatusChanged()
        {
            if (SignInStatusChanged != null)
            {
                SignInStatusChanged();
            }
        }

        private void clearUserData()
        {
            if (imageRequest != null)
            {
                imageRequest.Dispose();
                imageRequest = null;
            }
            userName = null;
            userImage = null;
            userDataAvailable = false;
        }

        private void retrieveUserData()
        {
            clearUserData();
            userName = FB.UserName;
            imageRequest = new WWW(GetFBImageUrl(FB.UserId));
        }

        /// <summary>
        /// The picture request is polled every frame.
        /// </summary>
        void Update()
        {
            if (imageRequest != null && imageRequest.isDone)
            {
                var texture = imageRequest.texture;
                if (texture != null)
                {
                    userImage = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                }
                imageRequest = null;
                userDataAvailable = true;

                if (UserDataReceived != null)
                {
                    UserDataReceived();
                }
            }
        }

        /// <summary>
        /// Sends the player's progress (highest sector, dimension) as user properties. Only for a
        /// signed-in player.
        /// </summary>
        public void UpdateUserProperties()
        {
            if (FB.IsLoggedIn)
            {
                var progress = TransactionDBManager.Instance.Statistics.progress;
                var properties = new Dictionary<string, object>()
                {
                    {"sector", progress.HighestSector},
                    {"dimension", progress.Dimension}
                };
                FB.UpdateUserProperties(properties);
            }
        }

        public void TrackEvent(string _name, Dictionary<string, object> _params, float? _value = null)
        {
            FB.LogAppEvent(_name, _value, _params);
        }

        // The Track* events below use the names TrackingUtility gives the same events for
        // TrackingManager.

        public void TrackAdView(string _context, bool _successful)
        {
            var data = new Dictionary<string, object>()
            {
                {"context", _context},
                {"successful", _successful}
            };
            TrackEvent("adView", data);
        }

        public void TrackCurrencyGiven(string _context, string _currency, float _amount)
        {
            var data = new Dictionary<string, object>()
            {
                {"context", _context},
                {"currency", _currency}
            };
            TrackEvent("cur_given", data, _amount);
        }

        public void TrackCurrencySpent(string _context, string _item, string _currency, float _amount)
        {
            var data = new Dictionary<string, object>()
            {
                {"context", _context},
                {"item", _item},
                {"currency", _currency}
            };
            TrackEvent("cur_spent", data, _amount);
        }

        public void TrackPurchase(float _amount, string _currency, string _pid, bool _isSandbox)
        {
            var data = new Dictionary<string, object>()
            {
                {"currency", _currency},
                {"pid", _pid},
                {"sandbox", _isSandbox}
            };
            TrackEvent("purchase", data, _amount);
        }

        public void TrackRating(RatingPopupScreen.RatingResult _result, int _count)
        {
            var data = new Dictionary<string, object>()
            {
                {"rating", _result.ToString()},
                {"count", _count}
            };
            TrackEvent("rating", data);
        }

        public void TrackBetaUpgrade(bool _succeed)
        {
            var data = new Dictionary<string, object>()
            {
                {"succeed", _succeed}
            };
            TrackEvent("betaUpgrade", data);
        }

        public void TrackDailyRaffle(int _day)
        {
            var data = new Dictionary<string, object>()
            {
                {"day", _day}
            };
            TrackEvent("dailyRaffle", data);
        }
    }
}
