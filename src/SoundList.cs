/*
 * Holds audio clips and picks one uniformly at random; PlayRandomSound plays it as a one-shot only
 * when PlaySound is set, a source is given and the list is not empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor
{
    [Serializable]
    public class SoundList
    {
        public bool PlaySound = false;

        public List<AudioClip> Sounds = new List<AudioClip>();

        /// <summary>
        /// Returns null for an empty list.
        /// </summary>
        public AudioClip GetRandomClip()
        {
            if (Sounds.Count > 0)
            {
                var idx = UnityEngine.Random.Range(0, Sounds.Count);
                return Sounds[idx];
            }

            return null;
        }

        public void PlayRandomSound(AudioSource _source)
        {
            if (PlaySound && _source != null && Sounds.Count > 0)
            {
                var idx = UnityEngine.Random.Range(0, Sounds.Count);
                var clip = Sounds[idx];
                _source.PlayOneShot(clip);
            }
        }
    }
}
