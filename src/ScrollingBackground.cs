/*
 * Passes a single speed value to each listed infinite-scrolling object as its speed factor; Start
 * is empty.
 */
using aldetor.util;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor {
  [DisallowMultipleComponent]
  public class ScrollingBackground : MonoBehaviour {

    public List<InfiniteScrolling> scrollingObjects = new List<InfiniteScrolling>();

    void Start() {
    }

    public void SetSpeed(float _speed) {
      for (int i = 0; i < scrollingObjects.Count; i++) {
        scrollingObjects[i].SetSpeedFactor(_speed);
      }
    }
  }
}
