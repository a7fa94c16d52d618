using aldetor.ui;
using UnityEngine;

namespace aldetor.util
{
    public class TimedSceneSwitch : MonoBehaviour
    {
        public IScreen RewardScreen;
        public JumpEffectShip Ship;
        
        public float Duration;
        public string Scene;

        private float timeElapsed;
        private bool active;

        /// <summary>
        /// Runs the intro chain: ship effect, fade in, 2 second wait, fade to black, then switch to
        /// the level state.
        /// </summary>
        private void Start()
        {
            TutorialManager.Instance.Reset();
            
            active = true;

            Ship.Initialize(() =>
            {
                CanvasFader.Instance.FadeToTransparent(0.5f, () =>
                {
                    TimeManager.Instance.Wait(2.0f, () =>
                    {
                        CanvasFader.Instance.FadeToBlack(0.5f, () =>
                        {
                            Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Level);
                        });
                    });
                });
            });
        }

        private void Update()
        {
            // for some reason, Time.time is slowed down by velocity and not just on physics
            // so we calculate this ourselves to be as precise as possible
            timeElapsed += Time.deltaTime;
            // active only records when Duration has passed; the scene switch is driven by the
            // callback chain in Start, not by this timer.
            if (active && timeElapsed >= Duration)
            {
                active = false;
            }
        }
    }
}
