/*
 * A pooled HUD particle that flies from its spawn point to a HudPositionManager target, moved by
 * Update_internal calls from its owner rather than by Unity's Update. It starts along a launch
 * velocity and blends into a pull toward the target. It grows in scale and alpha during the first
 * phase. It raises EndReached when it arrives or when its target no longer exists.
 */
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class HudParticle : MonoBehaviour, IPoolingAware 
    {
        public event System.Action<HudParticle> EndReached;

        public Image Image;
        public CanvasGroup CanvasGroup;
        public float ScaleVariation = 1;
        public float GravityFadeDuration = 0.15f;

        [HideInInspector]
        public System.Action Callback;

        Vector3 speed;
        float gravity;
        float initDuration;
        float fadeDuration;

        HudPositionHelper.Type targetType;

        float timeElapsed;
        float rnd;
        int updateCounter;
        public void onObjectReleased(GameObject _releasedObject)
        {
            
        }

        public void Reset()
        {
            timeElapsed = 0;
            updateCounter = 0;
        }

        public void SetIcon(Sprite _sprite)
        {
            if (Image != null)
            {
                Image.sprite = _sprite;
            }
        }

        /// <summary>
        /// Pushing the target here is paired with PopFromTop in detroySelf.
        /// </summary>
        public void SetType(HudPositionHelper.Type _target)
        {
            targetType = _target;
            HudPositionManager.Instance.PushToTop(targetType);
        }

        public void SetSpeed(Vector3 _speed, float _gravity, float _initDuration, float _fadeDuration)
        {
            this.speed = _speed;
            this.gravity = _gravity;
            this.initDuration = _initDuration;
            this.fadeDuration = _fadeDuration;
            // rnd is this particle's final scale, picked at random between 1 and ScaleVariation;
            // with the default of 1, every particle ends at full size.
            rnd = Mathf.Lerp(1, ScaleVariation, UnityEngine.Random.value);
        }

        void detroySelf()
        {
            HudPositionManager.Instance.PopFromTop(targetType, true);
            if(EndReached != null)
            {
                EndReached(this);
            }         
        }

        public void Update_internal(float _dt)
        {
            updateCounter++;
            // If the target has gone, the particle ends at once instead of flying toward a stale
            // position.
            if (!HudPositionManager.Instance.Exists(targetType))
            {
                detroySelf();             
                return;
            }
            timeElapsed += _dt;
            
            Vector3 inInitVelocity = speed * _dt;

            Vector3 targetPos;
            if (HudPositionManager.Instance.GetPosition(targetType, out targetPos))
            {
                Vector3 targetVec = targetPos - transform.position;
                Vector3 inGravity = targetVec.normalized * gravity * _dt;

                float outFade = 0;
                // outFade blends the launch velocity into the target pull: it is 0 until
                // initDuration, then rises linearly to 1 at fadeDuration. With 0.15 and 1.0, it is
                // 0.5 at 0.575 seconds.
                if (timeElapsed >= fadeDuration)
                {
                    outFade = 1;
                }
                else if(timeElapsed >= initDuration)
                {
                    outFade = (timeElapsed - initDuration) / (fadeDuration-initDuration);
                }

                // Scale grows linearly to rnd over initDuration, and the CanvasGroup alpha follows
                // it, so the particle fades in as it grows.
                float scale = Mathf.Min(1, timeElapsed / initDuration) * rnd;
                transform.localScale = new Vector3(scale, scale, 1);
                if(CanvasGroup != null)
                {
                    CanvasGroup.alpha = scale;
                }

                Vector3 motion = Vector3.Lerp(inInitVelocity, inGravity, outFade);
                // Arrival means this frame's step would reach or pass the target. Requiring four
                // updates keeps a particle spawned close to its target from ending in its first
                // frames.
                if (motion.sqrMagnitude >= targetVec.sqrMagnitude && updateCounter >= 4)
                {
                    // Reached target
                    detroySelf();
                }
                else
                {
                    // In movement
                    transform.position += motion;
                }
            }
        }
    }
}
