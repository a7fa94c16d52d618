/*
 * Picks and shows the scrolling level background and the matching scene lighting and fog, and
 * eases the background's scroll speed every frame. A background change starts at
 * UpdateSectorBackground, which chooses a config from the current sector or the active event.
 * SwitchLevelBackground then waits for the AssetCache to load the needed assets before it builds
 * the objects and applies the config. Speed comes from two optional easings, a hyperspeed one and
 * a base one. Update multiplies them each frame and pushes the product to the plane and to the
 * background object.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using aldetor.config;
using aldetor.util;

namespace aldetor
{
    public class LevelBackgroundManager : MonoBehaviour
    {
		#region Singleton

		///////////////////////////////////////////////////////////////////////
		// Singleton
		///////////////////////////////////////////////////////////////////////

		private static LevelBackgroundManager instance;

		public static LevelBackgroundManager Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// A second copy destroys its own GameObject and leaves the existing instance in place.
		/// isAlive is set before that check, so the copy being destroyed still gets it reset in
		/// OnDestroy.
		/// </summary>
		private void Awake()
		{
			isAlive = true;
			if (instance != null && instance.GetInstanceID() != this.GetInstanceID())
			{
				GameObject.Destroy(this.gameObject);
				return;
			}
			instance = this;
		}

		/// <summary>
		/// Clears the static reference only when this object is the registered instance, so a
		/// destroyed duplicate leaves it alone. isAlive going false stops any asset-load callback
		/// still pending from touching this object.
		/// </summary>
		private void OnDestroy()
		{
			isAlive = false;
			if (instance != null && instance.GetInstanceID() == this.GetInstanceID()) {
				instance = null;
			}
		}

		#endregion//Singleton

		[Header("Prefabs")]
		public ScrollingBackgroundPlane ScrollingBackgroundPlane;

		/// <summary>
		/// Created once on the first switch and reused afterwards; only its materials and base
		/// speed change per config.
		/// </summary>
		private ScrollingBackgroundPlane scrollingBackgroundPlaneObj;
		/// <summary>
		/// Replaced on every switch: the old one is destroyed before the new prefab instance is
		/// created.
		/// </summary>
		private ScrollingBackground scrollingBackgroundObj;

		/// <summary>
		/// The config last applied, used to avoid picking the same background twice in a row.
		/// </summary>
		private LevelBackgroundConfig currentConfig;

		private ValueEasing hyperSpeedEasing;
		private ValueEasing baseSpeedEasing;

		private bool isAlive;
		private bool fastMode;

        void Start()
        {
			UpdateSectorBackground(() => { });
        }

		public void UpdateSectorBackground(System.Action _callback)
		{
			int sectorId = GameProgressManager.Instance.CurrentSector;
			switchLevelBackground(sectorId, _callback);
		}

		/// <summary>
		/// In the "eventBosses" scene the event's background is used. If no event config matches
		/// the stored event id, nothing is switched and _callback is not called.
		/// </summary>
		private void switchLevelBackground(int _sector, System.Action _callback)
		{
			if (SceneManager.GetActiveScene().name == "eventBosses")
			{
				string eventId = InterSceneContext.Instance.Get<string>("GAME_EVENT_ID", string.Empty);
				EventConfig eventConfig = EventConfigManager.Instance.GetById(eventId);
				if (eventConfig != null)
				{
					SwitchLevelBackground(eventConfig.GetEventBackground(), _callback);
				}				
			}
			else
			{ 
				// Sector ids below 1 fall back to sector 1.
				if (_sector < 1)
				{
					_sector = 1;
				}
				List<LevelBackgroundConfig> sectorConfigs = LevelBackgroundConfigManager.Instance.GetBySector(_sector);
				// With more than one candidate, the config now shown is removed so a different one
				// is chosen. For example, with configs A, B and C and A current, the pick is
				// between B and C. A single config is kept even if it is current.
				if (sectorConfigs.Count > 1)
				{
					for (int i = 0; i < sectorConfigs.Count; i++)
					{
						if (sectorConfigs[i] == currentConfig)
						{
							sectorConfigs.RemoveAt(i);
							break;
						}
					}
				}
				// Random.Range with int arguments excludes the upper bound, so tmp is a valid
				// index from 0 to Count-1.
				int tmp = Random.Range(0, sectorConfigs.Count);
				LevelBackgroundConfig config = sectorConfigs[tmp];
				SwitchLevelBackground(config, _callback);
			}
		}

		private void SwitchLevelBackground(LevelBackgroundConfig _config, System.Action _callback)
		{
			// One of the config's background prefabs is picked at random. It is loaded together
			// with both plane materials before anything is built.
			WeakScrollingBackgroundReference choosenBackgroundObject = _config.BackgroundObjects[UnityEngine.Random.Range(0, _config.BackgroundObjects.Count)];
			
			List<IWeakReference> references = new List<IWeakReference>() { choosenBackgroundObject,_config.BackgroundMaterial1 ,_config.BackgroundMaterial2 };
			AssetCache assetCache = AssetCache.Instance;
			assetCache.Ensure(references, () => {
				// The load completes asynchronously, so this object may already be destroyed by
				// then.
				if (!isAlive)
				{
					return;
				}
				if (!scrollingBackgroundPlaneObj)
				{
					scrollingBackgroundPlaneObj = Instantiate(ScrollingBackgroundPlane.gameObject, ScrollingBackgroundPlane.transform.position, ScrollingBackgroundPlane.transform.rotation).GetComponent<ScrollingBackgroundPlane>();
				}
				scrollingBackgroundPlaneObj.SetMaterials(_config.BackgroundMaterial1, _config.BackgroundMaterial2);
				scrollingBackgroundPlaneObj.SetBaseSpeed(_config.Speed);

				if (scrollingBackgroundObj)
				{
					Destroy(scrollingBackgroundObj.gameObject);
				}
				// currentConfig changes only once the assets are loaded, so the repeat check in
				// switchLevelBackground compares against what is actually shown.
				currentConfig = _config;
				ScrollingBackground bgContent = assetCache.GetObject<ScrollingBackground>(choosenBackgroundObject);
				scrollingBackgroundObj = Instantiate(bgContent.gameObject, bgContent.transform.position, bgContent.transform.rotation).GetComponent<ScrollingBackground>();
			
				//set light
				// Ambient
				RenderSettings.ambientSkyColor        = _config.AmbientLight.Sky;
				RenderSettings.ambientEquatorColor    = _config.AmbientLight.Equator;
				RenderSettings.ambientGroundColor     = _config.AmbientLight.Ground;
				RenderSettings.ambientIntensity       = _config.AmbientLight.Intensity;
				// Player
				Light playerLight = SceneLightManager.Instance.GetLight(SceneLightType.PlayerLight);
				if (playerLight != null)
				{
					playerLight.color     = _config.PlayerLight.Color;
					playerLight.intensity = _config.PlayerLight.Intensity;
				}
				// Enemy
				Light enemyLight = SceneLightManager.Instance.GetLight(SceneLightType.EnemyLight);
				if (enemyLight != null)
				{
					enemyLight.color = _config.EnemyLight.Color;
					enemyLight.intensity = _config.EnemyLight.Intensity;
				}
				// Environment
				Light environmentLight = SceneLightManager.Instance.GetLight(SceneLightType.EnvironmentLight);
				if (environmentLight != null)
				{
					environmentLight.color     = _config.EnvironmentLight.Color;
					environmentLight.intensity = _config.EnvironmentLight.Intensity;
				}		
				// Fog
				RenderSettings.fog = _config.Fog.Enabled;
				// Linear fog uses start and end distances; the exponential modes use density only.
				if (_config.Fog.Enabled)
				{ 
					RenderSettings.fogMode  = _config.Fog.Mode;
					RenderSettings.fogColor = _config.Fog.Color;
					if (_config.Fog.Mode == FogMode.Linear)
					{
						RenderSettings.fogStartDistance = _config.Fog.Start;
						RenderSettings.fogEndDistance = _config.Fog.End;
					}
					else
					{
						RenderSettings.fogDensity = _config.Fog.Density;
					}
				}		
				
				// Runs last, after the background, lights and fog are all in place.
				_callback();
			});
		}

		/// <summary>
		/// Dropping the hyperspeed easing makes Update treat that factor as 1 from the next frame
		/// on.
		/// </summary>
		public void KillTransition()
		{
			if(hyperSpeedEasing != null)
				hyperSpeedEasing = null;
		}

		/// <summary>
		/// The returned value becomes the third ValueEasing argument of the hyperspeed easings: 0.3
		/// in fast mode, 2.0 otherwise.
		/// </summary>
		private float getFadeSpeed(bool _fastMode)
		{
			if (_fastMode)
			{
				return 0.3f;
			}
			return 2.0f;
		}

		public void HyperspeedInAnim(bool _fastMode)
		{
			// Eases the hyperspeed factor from 1 up to 10. HyperspeedOutAnim runs the reverse,
			// from 10 back to 1.
			hyperSpeedEasing = new ValueEasing(1, 10, getFadeSpeed(_fastMode), SplineEasing.ExpoIn);
		}

		public void HyperspeedOutAnim(bool _fastMode)
		{
			hyperSpeedEasing = new ValueEasing(10, 1, getFadeSpeed(_fastMode), SplineEasing.ExpoOut);
		}

		void Update()
		{
			// The two factors multiply. For example, a hyperspeed value of 10 and a base value of
			// 0.5 give 5. With neither easing set, the factor stays at 1.
			float speedFactor = 1.0f;
			
			if(hyperSpeedEasing != null)
			{
				hyperSpeedEasing.Increase(TimeManager.DeltaTime);
				speedFactor *= hyperSpeedEasing.Current;
			}
				
			if (baseSpeedEasing != null)
			{
				baseSpeedEasing.Increase(TimeManager.DeltaTime);
				speedFactor *= baseSpeedEasing.Current;
			}

			if (scrollingBackgroundPlaneObj != null)
			{
				scrollingBackgroundPlaneObj.SpeedFactor = speedFactor;
			}

			if (scrollingBackgroundObj != null)
			{
				scrollingBackgroundObj.SetSpeed(speedFactor);
			}
		}

		/// <summary>
		/// Starts the new easing from the base factor's present value, so the speed doesn't jump.
		/// It reaches _factor linearly with 0.5 as the easing's third argument.
		/// </summary>
		public void SetSpeedFactor(float _factor)
		{
			float current = 1.0f;
			if (baseSpeedEasing != null)
			{
				current = baseSpeedEasing.Current;
			}
			baseSpeedEasing = new ValueEasing(current, _factor, 0.5f, SplineEasing.Linear);
		}
	}
}
