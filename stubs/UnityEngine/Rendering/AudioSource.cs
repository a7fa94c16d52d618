// Stand-in for Unity's AudioSource: keeps its clip and volume and records each PlayOneShot; nothing is heard.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;

        // Not in Unity: the clips passed to PlayOneShot, oldest first, for tests and logs to check.
        public readonly List<AudioClip> PlayedOneShots = new List<AudioClip>();

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
            {
                Debug.LogError("PlayOneShot was called with a null AudioClip.");
                return;
            }
            PlayedOneShots.Add(clip);
        }
    }
}
