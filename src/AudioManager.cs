using System.Collections;
using System.Collections.Generic;
using aldetor.config;

namespace aldetor
{
    /// <summary>
    /// Holds the master mute, the SFX and music volumes and the background track. The music track
    /// configs are loaded in InitCo; nothing is played, the values are only kept.
    /// </summary>
    public class AudioManager
    {
        private static AudioManager instance;

        private AudioManager()
        {
        }

        public static AudioManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AudioManager();
                }
                return instance;
            }
        }

        private List<MusicTrackConfig> musicTracks = new List<MusicTrackConfig>();
        private MusicTrackConfig currentMusic;
        private bool masterMuted;
        private float sfxVolume = 1f;
        private float musicVolume = 1f;

        public IEnumerator InitCo()
        {
            var musicLoader = new AsyncConfigLoader<MusicTrackConfig>();
            yield return musicLoader.LoadCo();
            musicTracks = new List<MusicTrackConfig>(musicLoader.Data);
        }

        public float SFXVolume
        {
            get { return sfxVolume; }
            set { sfxVolume = value; }
        }

        public float MusicVolume
        {
            get { return musicVolume; }
            set { musicVolume = value; }
        }

        public void MuteMaster(bool _mute)
        {
            masterMuted = _mute;
        }

        /// <summary>
        /// Selects the track with this id. An unknown or null id (no track chosen yet in the
        /// settings) takes the first track, as MusicTrackSelection does for an unknown id.
        /// </summary>
        public void PlayBackgroundMusic(string _id)
        {
            currentMusic = null;
            for (int i = 0; i < musicTracks.Count; ++i)
            {
                if (musicTracks[i].Id == _id)
                {
                    currentMusic = musicTracks[i];
                    break;
                }
            }

            if (currentMusic == null && musicTracks.Count > 0)
            {
                currentMusic = musicTracks[0];
            }
        }
    }
}
