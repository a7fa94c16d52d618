/*
 * Each frame it copies Reference's world position but scales y by Factor. With Factor 0.5,
 * vertical movement is halved.
 */
using UnityEngine;

namespace aldetor.ui {
    public class ParallaxScroller : MonoBehaviour {
        public Transform Reference;
        public float Factor;


        void Update() {
            var pos = Reference.position;
            transform.position = new Vector3(pos.x, pos.y * Factor, pos.z);
        }
    }
}
