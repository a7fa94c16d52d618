/*
 * Plays the wheel's spin and reset animations and tracks them with a small state machine polled in
 * Update. SpinWheel draws an entry, adds its clip to the Animation component on first use and
 * plays it. When playback stops, the state returns to Stopped and SpinEnded fires. Reset plays
 * ScaleDown; Update then zeroes the rotation and plays ScaleUp, returning to Stopped when that
 * ends.
 */
using System;
using UnityEngine;
using aldetor.data;

namespace aldetor.ui
{
    public class WheelUI : MonoBehaviour
    {
        public enum WheelUIState
        {
            Stopped,
            Spinning,
            ScaleDown,
            ScaleUp
        }

        public Animation animationComp;
        public WheelOfFortuneEntryList Entries = new WheelOfFortuneEntryList();
        public AnimationClip ScaleDown;
        public AnimationClip ScaleUp;
        public GameObject WheelObject;

        WheelUIState state = WheelUIState.Stopped;

        public event Action SpinEnded;

        public WheelUIState State
        {
            get
            {
                return state;
            }
        }

        public void Reset()
        {
            // Stop comes first so the scale-down replaces any clip still playing; the brief
            // Stopped value is overwritten two lines later.
            animationComp.Stop();
            state = WheelUIState.Stopped;
            animationComp.Play(ScaleDown.name);
            state = WheelUIState.ScaleDown;
        }

        public GenericRewardEntry SpinWheel(float _rnd)
        {
            config.WheelOfFortuneEntry _entry = Entries.Draw(_rnd);
            AnimationClip _anim = _entry.AnimationClip;
            // Clips are keyed by name, so entries whose clips share a name reuse the one added
            // first.
            if (animationComp.GetClip(_anim.name) == null)
            {
                animationComp.AddClip(_anim, _anim.name);
            }

            animationComp.Play(_anim.name);
            state = WheelUIState.Spinning;
            return _entry.Reward;
        }

        void Update()
        {
            if (state == WheelUIState.Spinning)
            {
                if (animationComp.isPlaying == false)
                {
                    // The state is set before SpinEnded fires, so a handler sees the wheel as
                    // Stopped and may start Reset or another spin.
                    state = WheelUIState.Stopped;
                    if (SpinEnded != null)
                    {
                        SpinEnded();
                    }
                }
            }

            if (state == WheelUIState.ScaleDown)
            {
                if (animationComp.isPlaying == false)
                {
                    // Rotation snaps back to identity between the two scale clips, so the next
                    // spin starts from the same angle.
                    WheelObject.transform.localRotation = Quaternion.identity;

                    animationComp.Play(ScaleUp.name);
                    state = WheelUIState.ScaleUp;
                }
            }

            if (state == WheelUIState.ScaleUp)
            {
                if (animationComp.isPlaying == false)
                {
                    state = WheelUIState.Stopped;
                }
            }
        }
    }
}
