/*
 * Pauses play and shows the ServerError screen when the game DB service reports a validation
 * error. This happens either when the error event fires, or when the level enters an enemy or boss
 * state while an earlier error is still flagged. Start and Update share the
 * registeredToLevelContext flag, so the StateChanged handler is attached once, as soon as a
 * LevelContext instance exists. OnDestroy detaches both handlers.
 */
using aldetor.ui;
using UnityEngine;

namespace aldetor
{
	public class GameDBContext : MonoBehaviour
	{
		public IScreen ServerError;

		private bool registeredToLevelContext = false;

		void Start()
		{
			transaction.BrabeMexGameDBService.Instance.ValidationError += onValidationError;

			if(!registeredToLevelContext && LevelContext.Instance != null)
			{
				LevelContext.Instance.StateChanged += onStateChanged;
				registeredToLevelContext = true;
			}
		}

		void OnDestroy()
		{
			transaction.BrabeMexGameDBService.Instance.ValidationError -= onValidationError;

			if(LevelContext.Instance != null)
			{
				LevelContext.Instance.StateChanged -= onStateChanged;
				registeredToLevelContext = false;
			}
		}

		private void onStateChanged(LevelContext.ContextState _contextState)
		{
			if(_contextState == LevelContext.ContextState.LevelEnemies || 
				_contextState == LevelContext.ContextState.BossIntro || 
				_contextState == LevelContext.ContextState.BossFight|| 
				_contextState == LevelContext.ContextState.BossWon || 
				_contextState == LevelContext.ContextState.BossLost)
			{
				if(transaction.BrabeMexGameDBService.Instance.HasValidationError)
				{
					onValidationError();
				}
			}
		}

		private void onValidationError()
		{
			TimeManager.Instance.SetTimeFactor(0);
			ScreenController.MenuInstance.PushScreen(ServerError, null);
		}

		void Update()
		{
			// Retried every frame because LevelContext may not exist yet when Start runs.
			if(!registeredToLevelContext && LevelContext.Instance != null)
			{
				LevelContext.Instance.StateChanged += onStateChanged;
				registeredToLevelContext = true;
			}
		}
	}
}
