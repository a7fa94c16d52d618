/*
 * Drives a 3D gift box through a small state machine. Open, Close and Wobble start the clips and
 * particle changes set for that step and move to a transitional state, and Update moves on to
 * Opened or Closed once every Animation of that step has stopped playing. Reset and SetOpen jump
 * straight to a pose by sampling clips at time zero and set the state without raising
 * StateChanged. Reopen and MarkUnlocked play effects without changing the state. Listeners follow
 * the box through StateChanged and can read State at any time.
 */
using System.Collections.Generic;
using aldetor.util;
using UnityEngine;

namespace aldetor
{
    public class ChristmasBox3D : AnimatedObjectWithCamera
    {
        public enum BoxState
        {
            Closed,
            Opening,
            Opened,
            Closing,
            Wobbling
        }
        
        /// <summary>
        /// One clip to play on one Animation component. The clip is started by name, so it has to
        /// be one of that component's clips.
        /// </summary>
        [System.Serializable]
        public class AnimationData
        {
            public Animation Object;
            public AnimationClip Clip;
        }
        
        [System.Serializable]
        public class ParticleData
        {
            public ParticleSystem Object;
            /// <summary>
            /// When true, processParticleData plays the system; when false, it stops it.
            /// </summary>
            public bool State; 
        }
        
        public TextMesh Price;
        public TextMesh PriceShadow;

        [Header("Reset")]
        public List<AnimationData> ResetAnimations = new List<AnimationData>();
        public List<ParticleData> ResetParticles = new List<ParticleData>();
        
        [Header("Opening")]
        public List<AnimationData> OpeningAnimations = new List<AnimationData>();
        public List<ParticleData> OpeningParticles = new List<ParticleData>();
        
        [Header("Reopen")] 
        public List<AnimationData> ReopenAnimations = new List<AnimationData>();
        public List<ParticleData> ReopenParticles = new List<ParticleData>();
        
        [Header("Opened")]
        public List<ParticleData> OpenedParticles = new List<ParticleData>();
        
        [Header("Closing")]
        public List<AnimationData> ClosingAnimations = new List<AnimationData>();
        public List<ParticleData> ClosingParticles = new List<ParticleData>();
        
        [Header("Wobble")]
        public List<AnimationData> WobbleAnimations = new List<AnimationData>();
        public List<ParticleData> WobbleParticles = new List<ParticleData>();

        [Header("Unlocked")]
        public List<AnimationData> UnlockedAnimations = new List<AnimationData>();
        public List<ParticleData> UnlockedParticles = new List<ParticleData>();
        
        /// <summary>
        /// Reset and SetOpen write this directly, and every other step goes through changeState, so
        /// only the latter notify listeners.
        /// </summary>
        private BoxState state;
        public event System.Action<BoxState> StateChanged;
        /// <summary>
        /// Sets the field before raising the event, so a listener that reads State inside the
        /// handler already sees the new value.
        /// </summary>
        private void changeState(BoxState _state)
        {
            state = _state;
            if (null != StateChanged)
            {
                StateChanged(_state);
            }
        }

        public BoxState State
        {
            get
            {
                return state;
            }
        }

        public void SetPrice(string _text)
        {
            if (Price != null)
            {
                Price.text = _text;
            }
            
            if (PriceShadow != null)
            {
                PriceShadow.text = _text;
            }
        }
        
        public void Reset()
        {
            if (Price != null)
            {
                Price.gameObject.SetActive(true);
            }
            
            if (PriceShadow != null)
            {
                PriceShadow.gameObject.SetActive(true);
            }
            for(int i = 0; i < ResetAnimations.Count; i++)
            {
                var data = ResetAnimations[i];
                // Sampling at time 0 puts the object in the clip's first frame without playing the
                // clip, so the box is back in its starting pose within the same frame.
                data.Clip.SampleAnimation(data.Object.gameObject, 0f);
            }
            
            for(int i = 0; i < ResetParticles.Count; i++)
            {
                // Stop halts emission and Clear removes particles that are already alive, so no
                // leftover effect stays visible after the reset.
                ResetParticles[i].Object.Stop();
                ResetParticles[i].Object.Clear();
            }
            state = BoxState.Closed;
        }

        public void SetOpen()
        {
            // The first frame of each closing clip is the pose that closing starts from. It serves
            // here as the open pose, so the opening sequence never runs.
            for(int i = 0; i < ClosingAnimations.Count; i++)
            {
                var data = ClosingAnimations[i];
                data.Clip.SampleAnimation(data.Object.gameObject, 0f);
            }
            processParticleData(OpenedParticles);
            state = BoxState.Opened;
        }

        /// <summary>
        /// Acts only on a closed box and leaves the state unchanged, so Open and Wobble are still
        /// accepted afterwards.
        /// </summary>
        public void MarkUnlocked()
        {
            if (state == BoxState.Closed)
            {
                processAnimationData(UnlockedAnimations);
                processParticleData(UnlockedParticles);
            }
            
        }
        
        public void Open()
        {
            if (state == BoxState.Closed)
            {
                processAnimationData(OpeningAnimations);
                processParticleData(OpeningParticles);
                changeState(BoxState.Opening);
            }
        }

        /// <summary>
        /// The state stays Opened, so Update has nothing to wait for after these effects.
        /// </summary>
        public void Reopen()
        {
            if (state == BoxState.Opened)
            {
                processAnimationData(ReopenAnimations);
                processParticleData(ReopenParticles);
            }
        }

        public void Close()
        {
            if (state == BoxState.Opened)
            {
                processAnimationData(ClosingAnimations);
                processParticleData(ClosingParticles);
                changeState(BoxState.Closing);
            }
        }

        public void Wobble()
        {
            if (state == BoxState.Closed)
            {
                processAnimationData(WobbleAnimations);
                processParticleData(WobbleParticles);
                changeState(BoxState.Wobbling);
            }
        }

        private void processAnimationData(List<AnimationData> _list)
        {
            for (int i = 0; i < _list.Count; i++)
            {
                var data = _list[i];
                data.Object.Play(data.Clip.name);
            }
        }

        private void processParticleData(List<ParticleData> _list)
        {
            for (int i = 0; i < _list.Count; i++)
            {
                var data = _list[i];
                if (data.State)
                {
                    data.Object.Play();
                }
                else
                {
                    data.Object.Stop();
                }
            }
        }

        /// <summary>
        /// Checks the whole Animation component rather than the one clip, so any other clip playing
        /// on it also holds the state. An empty list counts as done, so a step with no animations
        /// ends on the next Update.
        /// </summary>
        private bool animationsDone(List<AnimationData> _list)
        {
            for (int i = 0; i < _list.Count; i++)
            {
                var data = _list[i];
                if (data.Object.isPlaying)
                {
                    return false;
                }
            }
            return true;
        }
        
        public void HideLabel()
        {
            if (Price != null)
            {
                Price.gameObject.SetActive(false);
            }
            
            if (PriceShadow != null)
            {
                PriceShadow.gameObject.SetActive(false);
            }
        }

        void Update()
        {
            // Example: Open turns Closed into Opening. When every OpeningAnimations component has
            // stopped, this sets Opened and raises StateChanged(Opened), and after that Close or
            // Reopen are accepted.
            if (state == BoxState.Opening && animationsDone(OpeningAnimations))
            {
                changeState(BoxState.Opened);
            }
            if (state == BoxState.Closing && animationsDone(ClosingAnimations))
            {
                changeState(BoxState.Closed);
            }
            // A wobble returns to Closed, so Open and Wobble are allowed again once the wobble
            // clips end.
            if (state == BoxState.Wobbling && animationsDone(WobbleAnimations))
            {
                changeState(BoxState.Closed);
            }
        }
        
        
        
    }
}
