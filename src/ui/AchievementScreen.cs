using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    /// <summary>
    /// Pooled screen with one AchievementEntryUI row per achievement, in SortOrder. The click
    /// catcher or the back key closes it through the config's ClosedCallback, once.
    /// </summary>
    public class AchievementScreen : IScreen, IPoolingAware
    {
        public class Config
        {
            public Action ClosedCallback;
        }

        public Button ClickCatcher;

        public Transform Content;

        public Prefetchable AchievementEntry;

        private Config config;

        private List<AchievementEntryUI> entries = new List<AchievementEntryUI>();

        public void onObjectReleased(GameObject _releasedObject)
        {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.RemoveAllListeners();

            // Rows go back to the pool with the screen, so the next use starts from an empty list.
            cleanupEntries();
        }

        public void Reset()
        {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.AddListener(onClickCatcher);
        }

        private void onClickCatcher()
        {
            if (config != null && config.ClosedCallback != null)
            {
                Action callback = config.ClosedCallback;
                config.ClosedCallback = null;
                callback();
            }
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
            cleanupEntries();

            var achievements = AchievementConfigManager.Instance.Achievements;
            for (int i = 0; i < achievements.Count; i++)
            {
                GameObject entryObj = PooledObjectManager.Instance.GetObject(AchievementEntry);
                entryObj.transform.SetParent(Content, false);

                AchievementEntryUI entry = entryObj.GetComponent<AchievementEntryUI>();
                entry.SetConfig(achievements[i]);
                entry.Show();

                entries.Add(entry);
            }
        }

        /// <summary>
        /// Hide detaches each row's take button and releases its icon before the row is released.
        /// </summary>
        private void cleanupEntries()
        {
            for (int i = 0; i < entries.Count; i++)
            {
                entries[i].Hide();
                PooledObjectManager.Instance.ReleaseObject(entries[i].gameObject);
            }

            entries.Clear();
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
