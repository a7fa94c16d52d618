/*
 * Provides a persistent scene object that runs queued coroutines one after another and ticks a
 * delayable task queue every frame. The Instance getter creates the object on first use, and Awake
 * keeps the existing instance alive across scene loads. QueueCoroutine appends to a list that
 * coroutineWorker, started in Start, drains in FIFO order. It waits for each coroutine to finish
 * before taking the next one, while Update calls ProcessTasks on the delayable queue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace aldetor
{
    public class GlobalTaskQueue : MonoBehaviour
    {
        private static GlobalTaskQueue instance;

        public static GlobalTaskQueue Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject("GlobalTaskQueue");
                    instance = go.AddComponent<GlobalTaskQueue>();
                }
                return instance;
            }
        }

        aldetor.util.DelayableTaskQueue delayableTaskQueue = new aldetor.util.DelayableTaskQueue();

        void Awake()
        {
            // A second copy, such as one placed in a scene after Instance already created one,
            // destroys its own GameObject and leaves the existing instance in charge.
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

		void Start()
		{
			StartCoroutine(coroutineWorker());
		}

        List<IEnumerator> coroutines = new List<IEnumerator>();
        public void QueueCoroutine(IEnumerator _routine)
        {
            coroutines.Add(_routine);
        }

        public IEnumerator coroutineWorker()
        {
            while (true)
            {
                if (this.coroutines.Count > 0)
                {
                    IEnumerator coroutine = this.coroutines[0];
                    this.coroutines.RemoveAt(0);
                    // Yielding the enumerator makes Unity run it as a nested coroutine, so the
                    // worker resumes only after it completes and then still waits for the end of
                    // the frame.
                    yield return coroutine;
                }
                
                yield return new WaitForEndOfFrame();
            }
            
        }

        public void AddDelayableTask(aldetor.util.DelayableTaskQueue.DelayableTask _task)
        {
            this.delayableTaskQueue.AddDelayableTask(_task);
        }


        void Update()
        {
            this.delayableTaskQueue.ProcessTasks();
        }
    }
}
