/*
 * Lets the player pick a music track from a list of button and track pairs. The current track's
 * button is disabled and all others are enabled. Picking a button raises MusicChanged with its
 * track. SetCurrentTrack marks the matching button, and if no entry has that id it falls back to
 * the first entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using aldetor.config;

namespace aldetor.ui
{
    public class MusicTrackSelection : MonoBehaviour
    {
        [Serializable]
        public struct TrackEntry
        {
            public Button Button;
            public MusicTrackConfig Music;
        }

        public List<TrackEntry> Config = new List<TrackEntry>();
        public event Action<MusicTrackConfig> MusicChanged;

        void Start()
        {
            for(int x = 0; x < Config.Count; x++)
            {
                // The copy is declared inside the loop, so each listener captures its own entry.
                TrackEntry config = Config[x];
                config.Button.onClick.AddListener(() =>
                {
                    onButtonClicked(config);
                });
            }
        }

        public void SetCurrentTrack(string _id)
        {
            bool found = false;
            for (int x = 0; x < Config.Count; x++)
            {
                // Disables only the entry whose id matches _id; if ids repeat, every matching
                // button is disabled.
                Config[x].Button.interactable = Config[x].Music.Id != _id;
                if (Config[x].Music.Id == _id)
                    found = true;
            }

            // Config must hold at least one entry here, or indexing it throws.
            if(!found)
                onButtonClicked(Config[0]);

        }

        public void onButtonClicked( TrackEntry _entry )
        {
            for(int x = 0; x < Config.Count; x++)
            {
                // Buttons are compared by reference, so only the clicked entry's button is
                // disabled.
                Config[x].Button.interactable = Config[x].Button != _entry.Button;

            }

            if (MusicChanged != null)
                MusicChanged(_entry.Music);
        }

        void Update()
        {

        }
    }
}
