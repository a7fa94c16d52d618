// Stand-in for Unity's ParticleSystem: Play marks it playing for its duration (by Time.time and playbackSpeed) unless it loops; no particles exist.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        // Unity 5's (since deprecated) per-system settings. Placeholder defaults: a one-second burst that does not loop.
        public float duration = 1f;
        public bool loop;
        public bool playOnAwake = true;

        [SerializeField] private float m_PlaybackSpeed = 1f;

        private bool playing;
        private float anchorElapsed;
        private float anchorClock;

        public float playbackSpeed
        {
            get { return m_PlaybackSpeed; }
            set
            {
                rebase();
                m_PlaybackSpeed = value;
            }
        }

        public bool isPlaying
        {
            get
            {
                update();
                return playing;
            }
        }

        public bool IsAlive(bool withChildren = true)
        {
            if (isPlaying)
            {
                return true;
            }
            if (withChildren)
            {
                foreach (ParticleSystem child in children())
                {
                    if (child.isPlaying)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // A system that is already playing goes on; a stopped one starts from the beginning.
        public void Play(bool withChildren = true)
        {
            update();
            if (!playing)
            {
                playing = true;
                anchorElapsed = 0f;
                anchorClock = Time.time;
            }
            if (withChildren)
            {
                foreach (ParticleSystem child in children())
                {
                    child.Play(false);
                }
            }
        }

        public void Stop(bool withChildren = true)
        {
            playing = false;
            anchorElapsed = 0f;
            anchorClock = Time.time;
            if (withChildren)
            {
                foreach (ParticleSystem child in children())
                {
                    child.Stop(false);
                }
            }
        }

        // There are no particles to remove.
        public void Clear(bool withChildren = true)
        {
        }

        // Meant for the frame loop (as Unity does on activation): plays when playOnAwake is set.
        private void OnEnable()
        {
            if (playOnAwake)
            {
                Play(false);
            }
        }

        private void OnDisable()
        {
            Stop(false);
        }

        private float elapsed()
        {
            return anchorElapsed + (Time.time - anchorClock) * m_PlaybackSpeed;
        }

        private void rebase()
        {
            if (playing)
            {
                anchorElapsed = elapsed();
                anchorClock = Time.time;
            }
        }

        // Ends a non-looping run once its duration has passed (a tiny tolerance absorbs float steps of Time.time).
        private void update()
        {
            if (playing && !loop && elapsed() >= duration - 1e-4f)
            {
                playing = false;
                anchorElapsed = 0f;
                anchorClock = Time.time;
            }
        }

        private ParticleSystem[] children()
        {
            ParticleSystem[] all = gameObject.GetComponentsInChildren<ParticleSystem>();
            return System.Array.FindAll(all, p => !ReferenceEquals(p, this));
        }
    }
}
