using System;
using System.Collections.Generic;
using aldetor.eventbus;
using aldetor.savegame;
using aldetor.statemachine;
using aldetor.transaction;
using aldetor.ui;
using UnityEngine;

namespace aldetor
{
	/// <summary>
	/// Lazily created singleton that runs the tutorial: it starts the tutorial CommandGroups of
	/// CommandGroupHelper, keeps the tutorial keys in the transaction DB (SetTutorialTransaction),
	/// holds the signals between groups and gates the tutorial-aware buttons. Registered as the
	/// "TUT" savegame manager for the one-off migration of the legacy file.
	/// </summary>
	public class TutorialManager : ISaveGameDataManager
	{
		private static TutorialManager instance = null;

		/// <summary>
		/// Runs one tutorial group at a time.
		/// </summary>
		private CommandGroupHandler tutorialHandler = new CommandGroupHandler();

		private readonly List<TutorialAwareUI> registeredUIs = new List<TutorialAwareUI>();
		private readonly List<TutorialAwareButton> registeredButtons = new List<TutorialAwareButton>();

		/// <summary>
		/// Callbacks waiting for a click on a tutorial id; each one is called once, on the next
		/// click of that id.
		/// </summary>
		private readonly Dictionary<string, List<Action>> buttonCallbacks = new Dictionary<string, List<Action>>();

		private readonly HashSet<string> signals = new HashSet<string>();

		private bool buttonsBlocked = false;

		private TutorialManager()
		{
			tutorialHandler.GroupCompleted += onTutorialCompleted;
			restoreState();
		}

		public static TutorialManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new TutorialManager();
				}

				return instance;
			}
		}

		#region ISaveGameDataManager

		public bool supportsRefresh()
		{
			return true;
		}

		public void RefreshData()
		{
			restoreState();
		}

		public void SaveData()
		{
			saveState();
		}

		public static SaveData_v01 ConvertSaveGame(object _obj)
		{
			return SaveData_v01.Convert(_obj);
		}

		private void restoreState()
		{
		}

		private void saveState()
		{
		}

		/// <summary>
		/// Moves the keys of the legacy "TUT" file into the tutorial data once. The file is marked
		/// deleted only once the transaction is applied.
		/// </summary>
		public void TryMigrateState()
		{
			if (!TransactionDBManager.Instance.Statistics.migration.IsMigrated("TUT") && SaveGameUtil.ExistsFile("TUT"))
			{
				SaveGameDataV3 state = SaveGameManager.Instance.GetState(this);
				SaveData_v01 data = ConvertSaveGame(state);
				MigrateTutorialTransaction transaction = new MigrateTutorialTransaction();
				foreach (KeyValuePair<string, object> entry in data.TutorialData)
				{
					transaction.AddTutorialValue(entry.Key, entry.Value);
				}
				if (TransactionDBManager.Instance.CanApply(transaction))
				{
					TransactionDBManager.Instance.ApplyTransaction(transaction);
					SaveGameUtil.MarkFileDeleted("TUT");
				}
			}
		}

		[Serializable]
		public class SaveData_v01 : SaveGameDataV3
		{
			public override int Version
			{
				get
				{
					return 1;
				}
			}

			public static SaveData_v01 Convert(object _obj)
			{
				return SaveGameUtil.ConvertSaveGame<SaveData_v01>(_obj, null);
			}

			public Dictionary<string, object> TutorialData = new Dictionary<string, object>();
		}

		#endregion

		#region Tutorial keys

		/// <summary>
		/// Values are bool, int or DateTime, the types SetTutorialTransaction can carry.
		/// </summary>
		public void SetTutorialKey(string _key, object _val)
		{
			SetTutorialTransaction transaction = new SetTutorialTransaction(_key, _val);
			TransactionDBManager.Instance.ApplyTransaction(transaction);
		}

		public T GetTutorialKey<T>(string _key, T _default)
		{
			return TransactionDBManager.Instance.TutorialData.GetTutorialKey<T>(_key, _default);
		}

		public bool ExistsTutorialKey(string _key)
		{
			return TransactionDBManager.Instance.TutorialData.ExistsTutorialKey(_key);
		}

		public bool ExistsTutorialKey<T>(string _key)
		{
			return TransactionDBManager.Instance.TutorialData.ExistsTutorialKey<T>(_key);
		}

		#endregion

		#region Signals

		public void SetSignal(string _signal)
		{
			signals.Add(_signal);
		}

		public void ClearSignal(string _signal)
		{
			signals.Remove(_signal);
		}

		public bool CheckSignal(string _signal)
		{
			return signals.Contains(_signal);
		}

		#endregion

		#region Tutorial groups

		/// <summary>
		/// Starts the first tutorial group whose conditions match, unless a tutorial group is
		/// already running or being loaded.
		/// </summary>
		public void TriggerTutorial()
		{
			if (tutorialHandler.State != CommandGroupHandler.HandlerState.NoGroupActive)
			{
				return;
			}

			CommandGroup group = CommandGroupHelper.Instance.GetNextTutorialGroup();
			if (group != null)
			{
				tutorialHandler.ActivateGroup(group, -1, () => { });
			}
		}

		/// <summary>
		/// A finished tutorial usually set the key the next one starts on, so the next matching
		/// group starts right away.
		/// </summary>
		private void onTutorialCompleted(CommandGroupHandler _handler)
		{
			TriggerTutorial();
		}

		/// <summary>
		/// Called on every level start, so the handler is removed first and stays registered once.
		/// Boss start conditions read the last BossHealthChangedEvent, so each one re-checks the
		/// tutorial groups.
		/// </summary>
		public void RegisterToGameEvents()
		{
			EventBus.Instance.Unregister<BossHealthChangedEvent>(onBossHealthChanged);
			EventBus.Instance.Register<BossHealthChangedEvent>(onBossHealthChanged);
		}

		private void onBossHealthChanged(BossHealthChangedEvent _event)
		{
			TriggerTutorial();
		}

		/// <summary>
		/// Kills the running tutorial group (its commands' OnKill pop popups, unblock buttons and
		/// record keys, as for a skipped sequence) and drops the signals, the button waits and the
		/// button block. Runs when a scene starts, whose tutorial begins afresh.
		/// </summary>
		public void Reset()
		{
			tutorialHandler.KillActiveGroup(() => { });
			buttonCallbacks.Clear();
			signals.Clear();
			buttonsBlocked = false;
		}

		#endregion

		#region Buttons and UI

		public void BlockButtons()
		{
			buttonsBlocked = true;
		}

		public void UnblockButtons()
		{
			buttonsBlocked = false;
		}

		/// <summary>
		/// Every button is allowed unless a tutorial blocked the buttons; then only the ids the
		/// tutorial waits for are.
		/// </summary>
		public bool IsButtonAllowed(string _id)
		{
			if (!buttonsBlocked)
			{
				return true;
			}

			return _id != null && buttonCallbacks.ContainsKey(_id);
		}

		public void RegisterButton(TutorialAwareButton _button)
		{
			if (!registeredButtons.Contains(_button))
			{
				registeredButtons.Add(_button);
				_button.TutorialClick += onTutorialClick;
			}
		}

		public void UnregisterButton(TutorialAwareButton _button)
		{
			if (registeredButtons.Remove(_button))
			{
				_button.TutorialClick -= onTutorialClick;
			}
		}

		public void RegisterUI(TutorialAwareUI _ui)
		{
			if (!registeredUIs.Contains(_ui))
			{
				registeredUIs.Add(_ui);
			}
		}

		public void UnregisteUI(TutorialAwareUI _ui)
		{
			registeredUIs.Remove(_ui);
		}

		/// <summary>
		/// The RectTransform of the first registered element with this id, or null.
		/// </summary>
		public RectTransform GetUIPosition(string _id)
		{
			if (string.IsNullOrEmpty(_id))
			{
				return null;
			}

			for (int i = 0; i < registeredUIs.Count; ++i)
			{
				if (registeredUIs[i] != null && registeredUIs[i].TutorialId == _id)
				{
					return registeredUIs[i].GetComponent<RectTransform>();
				}
			}

			return null;
		}

		public void HighlightTutorialUI(string _id, bool _highlight, bool _disableOnClick)
		{
			List<TutorialAwareUI> uis = getUIs(_id);
			for (int i = 0; i < uis.Count; ++i)
			{
				uis[i].SetHighlight(_highlight, _disableOnClick);
			}
		}

		public void ActivateTutorialUI(string _id)
		{
			List<TutorialAwareUI> uis = getUIs(_id);
			for (int i = 0; i < uis.Count; ++i)
			{
				uis[i].ActivateUI();
			}
		}

		/// <summary>
		/// A copy, because highlighting or activating may register or unregister elements.
		/// </summary>
		private List<TutorialAwareUI> getUIs(string _id)
		{
			List<TutorialAwareUI> res = new List<TutorialAwareUI>();
			if (string.IsNullOrEmpty(_id))
			{
				return res;
			}

			for (int i = 0; i < registeredUIs.Count; ++i)
			{
				if (registeredUIs[i] != null && registeredUIs[i].TutorialId == _id)
				{
					res.Add(registeredUIs[i]);
				}
			}

			return res;
		}

		public void WaitForTutorialButton(string _id, Action _callback)
		{
			if (_id == null)
			{
				return;
			}

			if (!buttonCallbacks.ContainsKey(_id))
			{
				buttonCallbacks.Add(_id, new List<Action>());
			}

			buttonCallbacks[_id].Add(_callback);
		}

		public void RemoveWaiTForButonCallback(string _id, Action _callback)
		{
			if (_id != null && buttonCallbacks.ContainsKey(_id))
			{
				buttonCallbacks[_id].Remove(_callback);
				if (buttonCallbacks[_id].Count == 0)
				{
					buttonCallbacks.Remove(_id);
				}
			}
		}

		/// <summary>
		/// A click on something that is not a TutorialAwareButton (a tapped chest) counts as a click
		/// of the button _id.
		/// </summary>
		public void SimulateButtonClick(string _id)
		{
			onTutorialClick(_id);
		}

		/// <summary>
		/// The waiting callbacks are taken out before they run, so each runs once and a callback
		/// may wait for the same id again.
		/// </summary>
		private void onTutorialClick(string _id)
		{
			if (_id == null || !buttonCallbacks.ContainsKey(_id))
			{
				return;
			}

			List<Action> callbacks = buttonCallbacks[_id];
			buttonCallbacks.Remove(_id);

			for (int i = 0; i < callbacks.Count; ++i)
			{
				callbacks[i]();
			}
		}

		#endregion
	}
}
