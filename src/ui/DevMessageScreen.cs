using System;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    /// <summary>
    /// Shows one message from the developers. Any tap or back press ends it through
    /// Config.EndedCallback; the owner pops the screen.
    /// </summary>
    public class DevMessageScreen : IScreen, IPoolingAware
    {
        public class Config
        {
            public string Text;
            public Action EndedCallback;
        }

        public Button ClickCatcher;
        public Text MessageText;

        private Config config;

        public void onObjectReleased(GameObject _releasedObject)
        {
            ClickCatcher.onClick.RemoveAllListeners();
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        public void Reset()
        {
            config = null;
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
        }

        private void onBackButton()
        {
            onClickCatcher();
        }

        public override void Init(object _data)
        {
            config = _data as Config;
        }

        public override void Show(bool _firstTime)
        {
            if (config != null)
            {
                MessageText.text = config.Text;
            }
            ClickCatcher.onClick.AddListener(onClickCatcher);
        }

        /// <summary>
        /// Reports at most once, because the callback is cleared before it runs.
        /// </summary>
        private void onClickCatcher()
        {
            if (config != null && config.EndedCallback != null)
            {
                Action callback = config.EndedCallback;
                config.EndedCallback = null;
                callback();
            }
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
    }
}
