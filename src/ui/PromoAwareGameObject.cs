/*
 * Toggles two groups of objects from one condition list: AwareObjects are active when the
 * conditions hold, and NegativeAwareObjects when they don't. It evaluates at Start and again
 * whenever Reset is called. Pool release does nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using aldetor.conditions;

namespace aldetor.ui
{
    public class PromoAwareGameObject : MonoBehaviour, IPoolingAware
    {
        public GameConditionList conditions = new GameConditionList();
        public List<GameObject> AwareObjects = new List<GameObject>();
        public List<GameObject> NegativeAwareObjects = new List<GameObject>();

        public void onObjectReleased(GameObject _releasedObject)
        {
            
        }

        void Start()
        {
            Reset();
        }

        public void Reset()
        {
            // Evaluated with a null argument, so the conditions get no context object.
            var _conditionsFulfilled = conditions.Evaluate(null);
            for (int i = 0; i < AwareObjects.Count; i++)
            {
                AwareObjects[i].SetActive(_conditionsFulfilled);
            }
            for (int i = 0; i < NegativeAwareObjects.Count; i++)
            {
                NegativeAwareObjects[i].SetActive(!_conditionsFulfilled);
            }
        }
    }
}
