/*
 * Asset that pairs an AudioClip with a string id and returns that id from GetUUID.
 */
using UnityEngine;

namespace aldetor.config
{
    [CreateAssetMenu( menuName = "AldeTor/Music Track" )]
    public class MusicTrackConfig : ScriptableObject, HasUUID
    {
        [UUID] public string Id;

        public AudioClip Music;

        public string GetUUID()
        {
            return Id;
        }
    }
}
