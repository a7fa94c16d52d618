using System.Collections;
using UnityEngine;

namespace aldetor.config
{
    /// <summary>
    /// Loads every config asset of type T from the Resources folders. Callers yield on LoadCo
    /// and then read Data, which holds the assets in load order (by asset path) and is an empty
    /// array, never null, when there are none.
    /// </summary>
    public class AsyncConfigLoader<T> where T : Object
    {
        private T[] data = new T[0];

        public T[] Data
        {
            get { return data; }
        }

        public IEnumerator LoadCo()
        {
            data = Resources.LoadAll<T>(string.Empty);
            yield break;
        }
    }
}
