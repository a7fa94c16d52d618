/*
 * A MonoBehaviour that, in Awake, looks up an EventSystem among loaded objects and keeps it; the
 * field is null when none exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace aldetor.debug
{
    public class MonkeyTest : MonoBehaviour
    {
        private EventSystem syst;
        private float timeElapsed;

        private void Awake()
        {
            syst = FindObjectOfType<EventSystem>();
        }

        private void Start()
        {
        }

        private void Update()
        {
        }
    }
}
