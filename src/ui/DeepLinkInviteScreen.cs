/*
 * Shows an invitation popup for another user and reports whether it was accepted. Init shows
 * placeholder texts from the Config, asks UserInfoManager for that user's info and tries to fill
 * the fields at once; if nothing is held yet, Update retries every frame until an entry appears. A
 * found entry with an fbId starts a WWW picture download that Update turns into a sprite; without
 * one, the default sprite is shown. Reset hooks the back button and both buttons and
 * onObjectReleased removes them, so the two must pair up for each use of the pooled object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections.Generic;

namespace aldetor.ui
{
    public class DeepLinkInviteScreen : IScreen, IPoolingAware
    {

        // GameObjects
        public Image Image;
        public Sprite DefaultImage;
        public GameObject LoadingSpinner;

        // Texts
        public Text Name;
        public Text HighestSector;
        public Text Power;

        // Buttons
        public Button ClickCatcher;
        public Button AcceptButton;


        //----- Members -----
        Config config = null;

        /// <summary>
        /// Pending picture download; while non-null, Update polls it, and it is cleared once its
        /// result is applied.
        /// </summary>
        WWW imageRequest = null;

        /// <summary>
        /// True when Init could not fill the fields, so Update keeps calling tryAutoFillData until
        /// it succeeds.
        /// </summary>
        bool retrieveData = false;



        // Use this for initialization
        public DeepLinkInviteScreen()
        {

        }

        //---------------------------------------------------------------------------------------
        public void onObjectReleased(GameObject _releasedObject)
        {
            // Undoes the hooks added in Reset; RemoveAllListeners also drops any other listener
            // attached to these buttons.
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.RemoveAllListeners();
            AcceptButton.onClick.RemoveAllListeners();
        }

        //---------------------------------------------------------------------------------------
        public void Reset()
        {
            // Clears state left from an earlier use of this pooled object before the hooks are
            // added again.
            imageRequest = null;
            retrieveData = false;

            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);


            ClickCatcher.onClick.AddListener(onClickCatcher);
            AcceptButton.onClick.AddListener(onAcceptbutton);
        }


        //-------------------------------------------------------------------------------------------------
        private void onAcceptbutton()
        {
            callClosedCallback(true);
        }

        //---------------------------------------------------------------------------------------
        void callClosedCallback(bool _val)
        {
            // The callback is taken and cleared before it runs, so it fires at most once per
            // Config even if accept, the click catcher and the back button all trigger; a null
            // config or callback makes the call do nothing.
            if (config != null && config.ClosedCallback != null)
            {
                Action<bool> callback = config.ClosedCallback;
                config.ClosedCallback = null;
                callback(_val);
            }
        }

        //---------------------------------------------------------------------------------------
        void onClickCatcher()
        {
            callClosedCallback(false);
        }

        //---------------------------------------------------------------------------------------
        private void onBackButton()
        {
            onClickCatcher();
        }

        //---------------------------------------------------------------------------------------
        public override void Init(object _data)
        {
            // A null or non-Config argument leaves config null, and the setup below is skipped
            // entirely.
            config = _data as Config;

            if (config != null)                
            {
                Name.text = config.UserName;
                // These placeholders stay until tryAutoFillData finds the user's entry.
                Power.text = "???";
                HighestSector.text = "???";
                Image.gameObject.SetActive(false);
                LoadingSpinner.SetActive(true);

                // Request the data
                UserInfoManager mgr = UserInfoManager.Instance;
                List<string> ids = new List<string>();
                ids.Add(config.UserId);
                // tryAutoFillData only reads what GetUserInfo already holds; if that is nothing
                // now, retrieveData stays true and Update keeps looking.
                mgr.RequestUserInfo(ids);

                // Try autofill
                retrieveData = !tryAutoFillData();
            }
        }

        //---------------------------------------------------------------------------------------
        bool tryAutoFillData()
        {
            // Returns false and changes nothing when no entry is held for the id; otherwise fills
            // all texts and chooses the picture source.
            UserInfoManager.SearchUserEntry entry = UserInfoManager.Instance.GetUserInfo(config.UserId);
            if (entry != null)
            {
                Name.text = entry.name;
                HighestSector.text = entry.highestSector.ToString();
                // Rounds power to one decimal, e.g. 12.345 becomes Round(123.45) = 123, then 12.3.
                Power.text = (Mathf.Round(entry.power * 10.0f) / 10.0f).ToString();
                if (imageRequest != null)
                {
                    // An older download is dropped so only the latest entry's picture reaches the
                    // Image.
                    imageRequest.Dispose();
                    imageRequest = null;
                }
                // With any older request cleared just above, this branch depends only on whether
                // the entry has an fbId.
                if (entry.fbId != null && imageRequest == null)
                {
                    Image.gameObject.SetActive(false);
                    LoadingSpinner.gameObject.SetActive(true);
                    imageRequest = new WWW(FacebookManager.GetFBImageUrl(entry.fbId));
                }
                else
                {
                    Image.sprite = DefaultImage;
                    Image.gameObject.SetActive(true);
                    LoadingSpinner.SetActive(false);
                }

                return true;
            }
            
            return false;
        }

        //---------------------------------------------------------------------------------------
        void Update()
        {
            // The && skips the lookup once retrieveData is false, so a found entry is applied only
            // once.
            if (retrieveData && tryAutoFillData())
            {
                retrieveData = false;
            }

            // isDone is true whether or not the download worked; when no texture comes back, the
            // Image is shown with the sprite it already holds.
            if (imageRequest != null && imageRequest.isDone)
            {
                Texture2D texture = imageRequest.texture;
                if (texture != null)
                {
                    // The sprite covers the whole texture, with its pivot at the centre.
                    Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    Image.sprite = sprite;
                }
                LoadingSpinner.SetActive(false);
                Image.gameObject.SetActive(true);
                // Clearing the request stops this block from running again on the next frame.
                imageRequest = null;
            }
        }

        public override void Show(bool _firstTime)
        {
        }
        /// <summary>
        /// No fade: the callback runs at once, so the caller continues within the same call.
        /// </summary>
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
            SerializableData data = new SerializableData(1);
            return data;
        }
        public override void Deserialize(SerializableData _data)
        {

        }


        // Data container
        public class Config
        {
            /// <summary>
            /// Called once with true on accept and false on dismiss, then cleared by
            /// callClosedCallback.
            /// </summary>
            public Action<bool> ClosedCallback;
            public string UserId;
            public string UserName;
        }
    }

}
