using System;
using System.Collections.Generic;
using aldetor.ui;
using aldetor.util;
using UnityEngine;

namespace aldetor
{
    /// <summary>
    /// The game clock. DeltaTime is the frame time scaled by TimeFactor, which menus, the exit
    /// dialog and error screens set to 0 to stop play. NonPlayerDeltaTime is DeltaTime scaled once
    /// more by the non-player factor (ChronoStop slows enemies only), so a stopped game stops
    /// enemies too. Fades, waits, next-frame and realtime callbacks run on the unscaled frame time,
    /// so they finish while game time stands still.
    /// </summary>
    public class TimeManager : MonoBehaviour
    {
        /// <summary>
        /// Which clock a caller runs on (StateMachine.TimeSource).
        /// </summary>
        public enum TimeManagerSources
        {
            Player,
            NonPlayer,
        }

        private static TimeManager instance;

        /// <summary>
        /// Created on first access. AddComponent runs Awake, which sets instance and keeps the
        /// object across scenes.
        /// </summary>
        public static TimeManager Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject("TimeManager");
                    instance = go.AddComponent<TimeManager>();
                }
                return instance;
            }
        }

        public static float DeltaTime
        {
            get { return Time.deltaTime * Instance.timeFactor; }
        }

        public static float NonPlayerDeltaTime
        {
            get { return DeltaTime * Instance.nonPlayerTimeFactor; }
        }

        /// <summary>
        /// Only a flag for readers (auto fire, touch tutorial, time accounting); it does not change
        /// the factors.
        /// </summary>
        public static bool CutsceneActive
        {
            get { return Instance.cutsceneActive; }
        }

        private float timeFactor = 1f;
        private float nonPlayerTimeFactor = 1f;
        private bool cutsceneActive;

        private ValueEasing timeFactorEasing;
        private ValueEasing nonPlayerTimeFactorEasing;

        private readonly List<Action<float>> realtimeCallbacks = new List<Action<float>>();
        private List<KeyValuePair<int, Action>> nextFrameCallbacks = new List<KeyValuePair<int, Action>>();
        private List<KeyValuePair<float, Action>> waits = new List<KeyValuePair<float, Action>>();

        public float TimeFactor
        {
            get { return timeFactor; }
        }

        void Awake()
        {
            // Any later copy destroys itself so only the first instance remains.
            if ((instance != null) && (instance.GetInstanceID() != this.GetInstanceID()))
            {
                Destroy(gameObject);
            }
            else
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
        }

        void OnDestroy()
        {
            if (instance != null && instance.GetInstanceID() == GetInstanceID())
            {
                instance = null;
            }
        }

        /// <summary>
        /// Sets the factor at once and ends a running fade, so a stop (exit dialog, error screen)
        /// is not undone by a fade still easing back to 1.
        /// </summary>
        public void SetTimeFactor(float _factor)
        {
            timeFactorEasing = null;
            timeFactor = _factor;
        }

        public void FadeTimeFactor(float _target, float _duration, SplineEasing _easing)
        {
            timeFactorEasing = new ValueEasing(timeFactor, _target, _duration, _easing);
        }

        public void FadeNonPlayerTimeFactor(float _target, float _duration, SplineEasing _easing)
        {
            nonPlayerTimeFactorEasing = new ValueEasing(nonPlayerTimeFactor, _target, _duration, _easing);
        }

        public void SetCutsceneActive(bool _active)
        {
            cutsceneActive = _active;
        }

        /// <summary>
        /// Called after a menu screen or overlay was popped. Game time comes back only when no menu
        /// screen is left, so closing a screen that lies over another keeps the game stopped.
        /// </summary>
        public void HandleMenuScreenPopEvent()
        {
            if (ScreenController.MenuInstance == null || ScreenController.MenuInstance.ScreenCount == 0)
            {
                FadeTimeFactor(1.0f, 0.3f, SplineEasing.CubicOut);
            }
        }

        /// <summary>
        /// Runs the callback once, in the frame after this call.
        /// </summary>
        public void OnNextFrame(Action _callback)
        {
            nextFrameCallbacks.Add(new KeyValuePair<int, Action>(Time.frameCount, _callback));
        }

        /// <summary>
        /// Runs the callback once the given seconds of real time have passed.
        /// </summary>
        public void Wait(float _seconds, Action _callback)
        {
            waits.Add(new KeyValuePair<float, Action>(_seconds, _callback));
        }

        /// <summary>
        /// The callback gets the unscaled frame time every frame, also while game time is stopped.
        /// </summary>
        public void AddRealtimeCallback(Action<float> _callback)
        {
            realtimeCallbacks.Add(_callback);
        }

        void Update()
        {
            float dt = Time.deltaTime;

            if (timeFactorEasing != null)
            {
                timeFactorEasing.Increase(dt);
                timeFactor = timeFactorEasing.Current;
                if (timeFactorEasing.EndReached)
                {
                    timeFactorEasing = null;
                }
            }

            if (nonPlayerTimeFactorEasing != null)
            {
                nonPlayerTimeFactorEasing.Increase(dt);
                nonPlayerTimeFactor = nonPlayerTimeFactorEasing.Current;
                if (nonPlayerTimeFactorEasing.EndReached)
                {
                    nonPlayerTimeFactorEasing = null;
                }
            }

            for (int i = 0; i < realtimeCallbacks.Count; i++)
            {
                realtimeCallbacks[i](dt);
            }

            // Callbacks may queue new ones; those wait for their own next frame.
            if (nextFrameCallbacks.Count > 0)
            {
                List<KeyValuePair<int, Action>> pending = nextFrameCallbacks;
                nextFrameCallbacks = new List<KeyValuePair<int, Action>>();
                for (int i = 0; i < pending.Count; i++)
                {
                    if (pending[i].Key < Time.frameCount)
                    {
                        pending[i].Value();
                    }
                    else
                    {
                        nextFrameCallbacks.Add(pending[i]);
                    }
                }
            }

            if (waits.Count > 0)
            {
                List<KeyValuePair<float, Action>> running = waits;
                waits = new List<KeyValuePair<float, Action>>();
                for (int i = 0; i < running.Count; i++)
                {
                    float left = running[i].Key - dt;
                    if (left <= 0f)
                    {
                        running[i].Value();
                    }
                    else
                    {
                        waits.Add(new KeyValuePair<float, Action>(left, running[i].Value));
                    }
                }
            }
        }
    }
}
