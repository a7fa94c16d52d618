/*
 * Shows a respawn overlay that follows the player ship on screen and runs the respawn through two
 * callbacks. Init stores the Config and restarts the timer. Update then waits PlayerSpawnDelay
 * seconds and fires ShowPlayerCallback. It next waits until the Animation component stops playing,
 * fires EndedCallback and stays in Completed.
 */
using System;
using aldetor.util;
using UnityEngine;

namespace aldetor.ui
{
    [RequireComponent(typeof(Animation))]
    public class PlayerRespawnScreen : IScreen, IPoolingAware
    {
        public float PlayerSpawnDelay;
        
        private Animation animationComp;
        private Config config;
        private State state;
        private float timeElapsed;
        private CachedCamera cahcedCam = new CachedCamera();
        
        private void Awake()
        {
            animationComp = GetComponent<Animation>();
        }

        /// <summary>
        /// Data that is not a Config leaves config null, so no callback fires and the state stays
        /// in FadeIn.
        /// </summary>
        public override void Init(object _data)
        {
            config = _data as Config;
            timeElapsed = 0;
            state = State.FadeIn;
        }

        public void onObjectReleased(GameObject _releasedObject)
        {

        }

        public class Config
        {
            public Action ShowPlayerCallback;
            public Action EndedCallback;
        }

        private enum State
        {
            FadeIn,
            FadeOut = 2,
            Completed = 3,
        }

        public void Reset()
        {
            config = null;
            state = State.FadeIn;
            timeElapsed = 0;
        }

        public override void Show(bool _firstTime)
        {
        }

        private void Update()
        {
            // While no ship exists, the overlay keeps its last position.
            if(PlayerShipHelper.PlayerShip!=null)
            {
                transform.position = cahcedCam.Main.WorldToScreenPoint(PlayerShipHelper.PlayerShip.transform.position);
            }
            switch (state)
            {
                case State.FadeIn:
                    timeElapsed += Time.deltaTime;
                    if (timeElapsed > PlayerSpawnDelay)
                    {
                        // Without a ShowPlayerCallback the state never advances, so the timer
                        // keeps growing and this check repeats every frame.
                        if (config != null && config.ShowPlayerCallback != null)
                        {
                            config.ShowPlayerCallback.Invoke();
                            state = State.FadeOut;
                        }
                    }
                    break;
            }
            // This check runs after the switch, so if no animation is playing, EndedCallback fires
            // in the same frame as ShowPlayerCallback. Completed then disables both branches.
            if (state == State.FadeOut && !animationComp.isPlaying)
            {
                if (config != null && config.EndedCallback != null) config.EndedCallback.Invoke();
                state = State.Completed;
            }
        }

        public override void FadeIn(Action _callback)
        {
            // Completes at once; a null callback throws.
            _callback.Invoke();
        }

        public override void FadeOut(Action _callback)
        {
            _callback.Invoke();
        }

        public override SerializableData Serialize()
        {
            return new SerializableData(1);
        }

        public override void Deserialize(SerializableData _data)
        {
        }
    }
}
