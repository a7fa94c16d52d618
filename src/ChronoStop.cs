/*
 * Slows non-player time for Duration seconds while showing an overlay screen. Activate pushes the
 * overlay, fades the non-player time factor toward 0.1 and arms a countdown. Update counts down
 * and, at zero, fades the factor back toward 1, pops the overlay if it is still on top, and
 * invokes the callback once. Reset subscribes to the ability manager's Reset event, which releases
 * this object to the pool. Release or destruction restores time, removes the overlay and
 * unsubscribes.
 */
using aldetor.ui;
using aldetor.util;
using UnityEngine;
using aldetor;
using aldetor.config;

namespace aldetor
{
    [RequireComponent(typeof(Prefetchable))]
    public class ChronoStop : IAbility, IPoolingAware
    {
        public float Duration;

        public IScreen FX;

        float timeElapsed;
    	
    	System.Action completionCallback;

    	public override void Activate (System.Action _callback)
    	{
            ScreenController.UiFxInstance.PushOverlay(FX, null);
            TimeManager.Instance.FadeNonPlayerTimeFactor(0.1f, 0.4f, SplineEasing.Linear);
    		completionCallback = _callback;
            // The countdown uses TimeManager.DeltaTime rather than the slowed non-player clock, so
            // the slowdown doesn't stretch its own duration.
            timeElapsed = Duration;
    	}

        public override void SetAbilityValue(double _val)
        {
        }

        public override double GetDefaultCritChance()
        {
            return 0;
        }
        public override double GetDefaultCritFactor()
        {
            return 0;
        }
        public override void SetCritStats(double _chance, double _factor)
        {
        }

        public override double GetFinalAbilityValue(double _val)
        {
            // Ignores the input and reports Duration.
            return Duration;
        }

        private void OnDestroy()
        {
            // Destruction runs the same cleanup as a pool release, so time and the overlay are
            // restored either way.
            onObjectReleased(null);
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
    		// just in case, release this stuff early.
            TimeManager.Instance.FadeNonPlayerTimeFactor(1f, 0.3f, SplineEasing.CubicOut);
            // Pops only when the top overlay has FX's screen id, so an overlay pushed later is
            // left in place.
            if (aldetor.ui.ScreenController.UiFxInstance != null && aldetor.ui.ScreenController.UiFxInstance.CurrentOverlay != null && aldetor.ui.ScreenController.UiFxInstance.CurrentOverlay.GetScreenId() == FX.GetScreenId())
            {
                aldetor.ui.ScreenController.UiFxInstance.PopOverlay(null);
            }
            // Pairs with the subscription in Reset.
            AbilityManager.Instance.Reset -= onAbilityReset;
        }

        public void Reset()
        {
            // Subscribed each time the object comes from the pool and removed on release, so the
            // handler is not added twice.
            AbilityManager.Instance.Reset += onAbilityReset;
        }

        private void onAbilityReset()
        {
            if (this.gameObject != null)
            {
                PooledObjectManager.Instance.ReleaseObject(this.gameObject);
            }
        }

        private void Update()
        {
            // A null callback means no countdown is armed, either before Activate or after it has
            // finished.
            if (completionCallback != null)
            {
                timeElapsed -= TimeManager.DeltaTime;
                if (timeElapsed <= 0)
                {
                    TimeManager.Instance.FadeNonPlayerTimeFactor(1f, 0.3f, SplineEasing.CubicOut);
                    if (aldetor.ui.ScreenController.UiFxInstance != null && aldetor.ui.ScreenController.UiFxInstance.CurrentOverlay != null && aldetor.ui.ScreenController.UiFxInstance.CurrentOverlay.GetScreenId() == FX.GetScreenId())
                    {
                        aldetor.ui.ScreenController.UiFxInstance.PopOverlay(null);
                    }
                    var tmp = completionCallback;
                    // Cleared before the call, so the completion runs only once even if the
                    // callback reactivates this ability.
                    completionCallback = null;
                    tmp();
                }
            }
        }
    }
}
