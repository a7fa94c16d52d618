// Stand-in for Unity's AnimationState: one clip of an Animation component, with its play time and speed measured by Time.time.
namespace UnityEngine
{
    public class AnimationState
    {
        private AnimationClip clipValue;
        private float speedValue = 1f;
        private bool playing;
        private float anchorTime;
        private float anchorClock;

        internal AnimationState(string name, AnimationClip clip)
        {
            this.name = name;
            clipValue = clip;
        }

        public string name { get; set; }

        public AnimationClip clip
        {
            get { return clipValue; }
        }

        public float length
        {
            get { return clipValue != null ? clipValue.length : 0f; }
        }

        // Changing the speed of a running clip keeps its current time and goes on from there at the new rate.
        public float speed
        {
            get { return speedValue; }
            set
            {
                float now = time;
                anchorTime = now;
                anchorClock = Time.time;
                speedValue = value;
            }
        }

        public float time
        {
            get
            {
                update();
                return playing ? current() : anchorTime;
            }
            set
            {
                anchorTime = value;
                anchorClock = Time.time;
            }
        }

        internal bool IsPlaying
        {
            get
            {
                update();
                return playing;
            }
        }

        internal void Replace(AnimationClip clip)
        {
            clipValue = clip;
        }

        // A running clip goes on; a stopped one starts from its current time (0 after Stop or its end).
        internal void Start()
        {
            update();
            if (!playing)
            {
                playing = true;
                anchorClock = Time.time;
            }
        }

        internal void Stop()
        {
            playing = false;
            anchorTime = 0f;
            anchorClock = Time.time;
        }

        internal void Rewind()
        {
            anchorTime = 0f;
            anchorClock = Time.time;
        }

        private float current()
        {
            return anchorTime + (Time.time - anchorClock) * speedValue;
        }

        // The clip plays once: past its end (or before its start when running backwards) it stops and rewinds,
        // as Unity's default wrap mode does. A tiny tolerance absorbs the float steps of Time.time.
        private void update()
        {
            if (!playing)
            {
                return;
            }
            float t = current();
            if ((speedValue > 0f && t >= length - 1e-4f) || (speedValue < 0f && t <= 1e-4f))
            {
                Stop();
            }
        }
    }
}
