/*
 * Transition step that runs when its scene starts. It clears EventBus's last events and the
 * AssetCache, then waits for Unity to unload unreferenced assets. After that it either switches
 * Lifecycle to a stored state or loads a stored scene, both read from InterSceneContext. A stored
 * state takes priority over a stored scene, and each key is cleared before use, so it applies only
 * once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace aldetor.util
{
	public class ClearScene : MonoBehaviour
	{
		private IEnumerator Start()
		{
			EventBus.Instance.ClearLastEvents();
			// Emptying the cache first drops its references, which lets UnloadUnusedAssets free
			// those assets.
			AssetCache.Instance.UnloadUnused();
			yield return Resources.UnloadUnusedAssets();
			if (InterSceneContext.Instance.Has("CLEAR_SCENE_NEXT_STATE"))
			{
				Lifecycle.LifecycleState nextState = InterSceneContext.Instance.Get<Lifecycle.LifecycleState>("CLEAR_SCENE_NEXT_STATE", Lifecycle.LifecycleState.None);
				InterSceneContext.Instance.Clear("CLEAR_SCENE_NEXT_STATE");
				Lifecycle.Instance.switchState(nextState);
			}
			else if (InterSceneContext.Instance.Has("CLEAR_SCENE_NEXT_SCENE"))
			{
				string nextScene = InterSceneContext.Instance.Get<string>("CLEAR_SCENE_NEXT_SCENE", string.Empty);
				InterSceneContext.Instance.Clear("CLEAR_SCENE_NEXT_SCENE");
				SceneManager.LoadSceneAsync(nextScene);
			}
			yield break;
		}
	}
}
