// Stand-in for Unity's legacy Animation component: clips by name; Play(name) marks it playing for the clip's length (by Time.time and speed); nothing moves.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour, IEnumerable
    {
        // The serialized part, copied by Instantiate: the default clip, the clip list and the auto-play flag.
        [SerializeField] private AnimationClip m_Animation;
        [SerializeField] private List<AnimationClip> m_Animations = new List<AnimationClip>();
        [SerializeField] private bool m_PlayAutomatically = true;

        // Built from the clips on first use, like Unity's runtime states.
        private List<AnimationState> states;

        // The default clip, played by Play().
        public AnimationClip clip
        {
            get { return m_Animation; }
            set
            {
                m_Animation = value;
                if (value != null && states != null && find(value.name) == null)
                {
                    states.Add(new AnimationState(value.name, value));
                }
            }
        }

        public bool playAutomatically
        {
            get { return m_PlayAutomatically; }
            set { m_PlayAutomatically = value; }
        }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState state in allStates())
                {
                    if (state.IsPlaying)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public AnimationState this[string name]
        {
            get { return find(name); }
        }

        public bool Play()
        {
            return m_Animation != null && Play(m_Animation.name);
        }

        // Stops the other clips (they all share one layer here) and plays this one; a clip that is already
        // playing goes on, as in Unity. An unknown name plays nothing.
        public bool Play(string animation)
        {
            AnimationState target = find(animation);
            if (target == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!\n"
                    + "Please attach an animation clip with the name '" + animation + "' or call this function only for existing animations.");
                return false;
            }
            foreach (AnimationState state in allStates())
            {
                if (!ReferenceEquals(state, target))
                {
                    state.Stop();
                }
            }
            target.Start();
            return true;
        }

        // Stops every clip and rewinds it to its start.
        public void Stop()
        {
            foreach (AnimationState state in allStates())
            {
                state.Stop();
            }
        }

        // Every clip back to its start; playing clips go on playing from there.
        public void Rewind()
        {
            foreach (AnimationState state in allStates())
            {
                state.Rewind();
            }
        }

        // Registers the clip under newName (a copy of the clip when the name differs, as in Unity); an existing
        // state of that name gets the new clip.
        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null)
            {
                Debug.LogError("AddClip: the clip is null.");
                return;
            }
            AnimationClip added = clip;
            if (clip.name != newName)
            {
                added = new AnimationClip();
                added.name = newName;
                added.length = clip.length;
            }
            if (!m_Animations.Contains(added))
            {
                m_Animations.Add(added);
            }
            AnimationState existing = find(newName);
            if (existing != null)
            {
                existing.Replace(added);
            }
            else
            {
                states.Add(new AnimationState(newName, added));
            }
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState state = find(name);
            return state != null ? state.clip : null;
        }

        public IEnumerator GetEnumerator()
        {
            return new List<AnimationState>(allStates()).GetEnumerator();
        }

        // Meant for the frame loop (as Unity does when the component becomes active): plays the default clip
        // when playAutomatically is set.
        private void OnEnable()
        {
            if (m_PlayAutomatically)
            {
                Play();
            }
        }

        private void OnDisable()
        {
            Stop();
        }

        private List<AnimationState> allStates()
        {
            if (states == null)
            {
                states = new List<AnimationState>();
                foreach (AnimationClip c in m_Animations)
                {
                    if (c != null && findIn(states, c.name) == null)
                    {
                        states.Add(new AnimationState(c.name, c));
                    }
                }
                if (m_Animation != null && findIn(states, m_Animation.name) == null)
                {
                    states.Add(new AnimationState(m_Animation.name, m_Animation));
                }
            }
            return states;
        }

        private AnimationState find(string name)
        {
            return findIn(allStates(), name);
        }

        private static AnimationState findIn(List<AnimationState> list, string name)
        {
            foreach (AnimationState state in list)
            {
                if (state.name == name)
                {
                    return state;
                }
            }
            return null;
        }
    }
}
