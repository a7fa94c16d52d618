/*
 * Drives the game's top-level flow as one persistent MonoBehaviour that moves between
 * LifecycleState values through a fixed transition table. Start initializes core managers and
 * waits on the DSGVO screen. Only after acceptance does it request Boot, whose coroutine loads
 * saves and configs, writes first-start and session transactions, starts the remaining services
 * and then hands off to IdleReward or Level. switchState only validates a move and dispatches to a
 * queue method. Those methods set state themselves, often inside a GlobalTaskQueue task, and route
 * scene changes through "clearScene" with the target stored in InterSceneContext.
 * OnApplicationPause drives Suspended and Resume, and Update handles the back key and play-time
 * milestones.
 */
using aldetor;
using aldetor.util;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using aldetor.config;
using aldetor.gpsm;
using aldetor.ui;
using aldetor.transaction;
using aldetor.tracking;
using aldetor.objectives;
using aldetor.brabemex;
using aldetor.balancing;
using aldetor.savegame;
using System.Linq;
using System;

namespace aldetor
{
public class Lifecycle : MonoBehaviour
{
  /// <summary>
  /// Which moves between these states are accepted is defined only by setupAllowedTransitions, and
  /// None is the value held before Boot.
  /// </summary>
  public enum LifecycleState
  {
    None,
    Boot,
    IdleReward,
    Level,
    DimensionJump,
    Suspended,
    Resume,
    Advertisment,
    Shop,
    SyncDown,
    NewGame,
    Hangar,
    TimeWarp,
    BossDimension,
  }

  /// <summary>
  /// Set by the first Awake; later copies destroy their own GameObject, so Instance keeps pointing
  /// at the surviving object.
  /// </summary>
  private static Lifecycle instance;

  public static Lifecycle Instance { get { return instance; } }

  /// <summary>
  /// switchState never writes this; each queue method does, some at once and some only when their
  /// queued task runs, so right after a switch it can still hold the old state.
  /// </summary>
  private LifecycleState state;
  public LifecycleState State { get { return state; } }

  /// <summary>
  /// Captured on every pause, even when the Suspended switch is then rejected, and used by resume
  /// as the state to return to.
  /// </summary>
  private LifecycleState stateBeforeSuspend;

  /// <summary>
  /// Maps each state to the states switchState accepts next; a state with no key, such as NewGame,
  /// accepts no move at all.
  /// </summary>
  private Dictionary<LifecycleState, List<LifecycleState>> allowedTransitions = new Dictionary<LifecycleState, List<LifecycleState>>();

  private bool inStateTransition;

  public ui.IScreen BetaScreen;
  public ui.IScreen ExitGameScreen;
  public ui.IScreen DSVGOScreen;
  public ui.IScreen DSVGODeniedScreen;
  /// <summary>
  /// Holds an acceptance given before the transaction DB has any live transaction; boot writes it
  /// right after the init transaction, or drops it once the DB already records acceptance.
  /// </summary>
  public AcceptDSGVOTransaction queuedDSGVOTransaction = null;
  /// <summary>
  /// True once accepted on screen in this run; after a server recovery, boot uses it to write an
  /// acceptance that the recovered data lacks.
  /// </summary>
  public bool DSGVOAccepted = false;
  /// <summary>
  /// Set by trackSessionStart and read by trackSessionEnd to compute the session length in seconds.
  /// </summary>
  private DateTime sessionStartTime;

  private void setupAllowedTransitions()
  {
    allowedTransitions.Clear();
    // None leads only to Boot, so the first accepted switch must be Boot.
    allowedTransitions[LifecycleState.None] = new List<LifecycleState> { LifecycleState.Boot };
    allowedTransitions[LifecycleState.Boot] = new List<LifecycleState> { LifecycleState.IdleReward, LifecycleState.Level };
    allowedTransitions[LifecycleState.IdleReward] = new List<LifecycleState> { LifecycleState.Level, LifecycleState.Suspended, LifecycleState.Advertisment };
    allowedTransitions[LifecycleState.Level] = new List<LifecycleState> { LifecycleState.Suspended, LifecycleState.DimensionJump, LifecycleState.Advertisment, LifecycleState.Shop, LifecycleState.SyncDown, LifecycleState.Hangar, LifecycleState.TimeWarp, LifecycleState.BossDimension };
    // Suspended leads only to Resume, so every pause must pass through queueResumeTransition
    // before any other state is entered.
    allowedTransitions[LifecycleState.Suspended] = new List<LifecycleState> { LifecycleState.Resume };
    allowedTransitions[LifecycleState.Resume] = new List<LifecycleState> { LifecycleState.IdleReward, LifecycleState.Level, LifecycleState.BossDimension };
    allowedTransitions[LifecycleState.DimensionJump] = new List<LifecycleState> { LifecycleState.Level };
    allowedTransitions[LifecycleState.Advertisment] = new List<LifecycleState> { LifecycleState.IdleReward, LifecycleState.Level };
    allowedTransitions[LifecycleState.Shop] = new List<LifecycleState> { LifecycleState.Level, LifecycleState.BossDimension };
    // SyncDown leads only to Boot, the one way back into Boot after startup.
    allowedTransitions[LifecycleState.SyncDown] = new List<LifecycleState> { LifecycleState.Boot };
    allowedTransitions[LifecycleState.Hangar] = new List<LifecycleState> { LifecycleState.Level, LifecycleState.Suspended };
    allowedTransitions[LifecycleState.TimeWarp] = new List<LifecycleState> { LifecycleState.Level };
    allowedTransitions[LifecycleState.BossDimension] = new List<LifecycleState> { LifecycleState.Level, LifecycleState.Suspended, LifecycleState.Shop };
  }

  /// <summary>
  /// Checks the move against the row for the current state and, if allowed, runs the matching queue
  /// method; a rejected move is only logged and changes nothing. Example: in Level,
  /// switchState(Shop) runs queueShopTransition, while in Shop, switchState(Hangar) is rejected
  /// because Shop allows only Level and BossDimension.
  /// </summary>
  public void switchState(LifecycleState _newState)
  {

    if (allowedTransitions.ContainsKey(state) &&
          allowedTransitions[state].Contains(_newState))
    {
      Debug.Log("switching state " + state + " -> " + _newState);

      // Boot is the only target run as a coroutine on GlobalTaskQueue; state keeps its old value
      // until that coroutine sets Boot near its end.
      if (_newState == LifecycleState.Boot)
        GlobalTaskQueue.Instance.QueueCoroutine(queueBootTransition());

      if (_newState == LifecycleState.IdleReward)
        queueIdleRewardTransition();

      if (_newState == LifecycleState.Level)
        queueLevelTransition();

      if (_newState == LifecycleState.Suspended)
        queueSuspendedState();

      if (_newState == LifecycleState.Resume)
        queueResumeTransition();

      if (_newState == LifecycleState.DimensionJump)
        queueDimensionState();

      if (_newState == LifecycleState.Advertisment)
        queueAdvertismentTransition();

      if (_newState == LifecycleState.Shop)
        queueShopTransition();

      if (_newState == LifecycleState.SyncDown)
        queueSyncDownTransition();

      if (_newState == LifecycleState.Hangar)
        queueHangarState();

      if (_newState == LifecycleState.TimeWarp)
        queueTimeWarpState();

      if (_newState == LifecycleState.BossDimension)
        queueBossDimensionState();

    }
    else
    {
      Debug.Log("Not allowed transition from " + state + " -> " + _newState);
    }
  }

  /// <summary>
  /// Resets the session clock before sending the start event, so the next trackSessionEnd measures
  /// from this point.
  /// </summary>
  private void trackSessionStart()
  {
    sessionStartTime = DateTime.UtcNow;
    TrackingManager.Instance.TrackEvent("session_start", new SessionStartEvent());
  }

  private void trackSessionEnd()
  {
    // Seconds since the last trackSessionStart; a pause 330 s after it gives 330.0.
    var duration = DateTime.UtcNow.Subtract(sessionStartTime).TotalSeconds;
    var startEvent = new SessionEndEvent();
    startEvent.duration = duration;
    TrackingManager.Instance.TrackEvent("session_end", startEvent);
  }

  /// <summary>
  /// A second Lifecycle destroys itself here, so only the first one keeps handling lifecycle events
  /// across scene loads.
  /// </summary>
  private void Awake()
  {
    if (instance != null && instance.GetInstanceID() != GetInstanceID())
    {
      Destroy(this.gameObject);
      return;
    }
    instance = this;
    DontDestroyOnLoad(this.gameObject);

    // Filled here, before Start can call switchState.
    setupAllowedTransitions();
  }

  /// <summary>
  /// Looked up on each call because the loading bar belongs to whichever scene is loaded; when no
  /// bar is present the update is skipped.
  /// </summary>
  private void UpdateProgressBar(string _text, float _progress)
  {

    var loadingBar = FindObjectOfType<LoadingBar>();
    if (loadingBar != null)
      loadingBar.SimProgress(_text, _progress, 1f);
  }

  /// <summary>
  /// Shows the DSGVO screen and calls _callback only on acceptance. If the DB already records
  /// acceptance, the callback runs at once with no screen. Denying, or declining to quit, reopens
  /// the screen through a recursive call, so the flow loops until Accepted is chosen or the app
  /// quits.
  /// </summary>
  private void showDSGVOPopup(Action _callback)
  {

    var dsvgoAccepted = TransactionDBManager.Instance.Statistics.meta.DSVGOAccepted;

    if (dsvgoAccepted)
    {
      _callback();
      return;
    }

    var dsgvoConfig = new DSGVOScreen.Config();
    dsgvoConfig.ClosedCallback = _choice =>
    {
      ScreenController.MenuInstance.PopScreen();

      Debug.Log(_choice);
      if (_choice == DSGVOScreen.DSVGOChoice.Denied)
      {
        var denyConfig = new DSGVODeclinedScreen.Config();
        denyConfig.ClosedCallback = () =>
        {
          ScreenController.MenuInstance.PopScreen();
          showDSGVOPopup(_callback);
        };

        ScreenController.MenuInstance.PushScreen(DSVGODeniedScreen, denyConfig);
      }
      else if (_choice == DSGVOScreen.DSVGOChoice.CloseGame)
      {
        var exitConfig = new ui.ExitGameScreen.Config();
        exitConfig.EndedCallback = (_exit) =>
        {
          ScreenController.MenuInstance.PopScreen();
          if (_exit)
          {
            // close game
            Application.Quit();
          }
          else
          {
            showDSGVOPopup(_callback);
          }
        };

        ScreenController.MenuInstance.PushScreen(ExitGameScreen, exitConfig);
      }
      else if (_choice == DSGVOScreen.DSVGOChoice.Accepted)
      {
        DSGVOAccepted = true;
        var dsgvoTransaction = new AcceptDSGVOTransaction(true);
        // Zero live transactions is what boot treats as a first start, so the acceptance is held
        // in queuedDSGVOTransaction and written right after the init transaction.
        if (TransactionDBManager.Instance.LatestLiveTransaction > 0)
          TransactionDBManager.Instance.ApplyTransaction(dsgvoTransaction);
        else
          queuedDSGVOTransaction = dsgvoTransaction;

        _callback();
      }

    };

    ScreenController.MenuInstance.PushScreen(DSVGOScreen, dsgvoConfig);
  }

  /// <summary>
  /// Unity runs this as a coroutine. The four initializations run one after another, and the
  /// transaction DB must be ready before showDSGVOPopup reads its statistics; Boot is requested
  /// only from the acceptance callback.
  /// </summary>
  private IEnumerator Start()
  {
    yield return DeviceSpecificConfigManager.Instance.InitCo();
    yield return PreDefinedLocaManager.Instance.InitCo();
    yield return ItemManager.Instance.InitCo();
    yield return TransactionDBManager.Instance.Initialize();

    UserBehaviourTracker.Instance.TrackSessionStart("Clean Start");

    showDSGVOPopup(() =>
    {
      Branch.initSession(CallbackWithBranchUniversalObject);
      switchState(LifecycleState.Boot);
    });
  }

  /// <summary>
  /// Last pause value acted on; a repeated pause or resume callback with the same value doesn't
  /// suspend or resume twice.
  /// </summary>
  private bool suspended = false;


  private UnityEngine.Object t;

  /// <summary>
  /// The user-behaviour session calls at the top run on every callback, before the duplicate check,
  /// and a resume is tracked only once the DB is ready. The lifecycle part runs only when the pause
  /// value changes. A pause from a state whose row lacks Suspended, such as Boot, Shop or
  /// DimensionJump, is rejected by switchState. The later Resume is then rejected as well, because
  /// the state is not Suspended.
  /// </summary>
  private void OnApplicationPause(bool _pause)
  {

    if (_pause)
      UserBehaviourTracker.Instance.TrackSessionEnd();
    else if (TransactionDBManager.Instance.IsReady)
      UserBehaviourTracker.Instance.TrackSessionStart($"Resume:{state}");

    if (suspended == _pause) return;
    suspended = _pause;

    if (_pause)
    {
      stateBeforeSuspend = state;
      switchState(LifecycleState.Suspended);

      trackSessionEnd();
    }
    else
    {
      FacebookManager.Instance.UpdateUserProperties();
      switchState(LifecycleState.Resume);
    }
  }

  /// <summary>
  /// Back-key handlers; only the most recently registered one runs per press, so registering on
  /// open and unregistering on close gives stack behaviour. List.Remove drops only the first equal
  /// delegate.
  /// </summary>
  private List<Action> backButtonCallbacks = new List<Action>();

  public void RegisterBackButtonCallback(Action _action)
  {
    backButtonCallbacks.Add(_action);
  }

  public void UnregisterBackButtonCallback(Action _action)
  {
    backButtonCallbacks.Remove(_action);
  }

  private bool pauseMode = false;
  private bool skipOneFrame = false;

  /// <summary>
  /// Runs every frame. It checks the play-time milestone, then handles Escape, which Unity also
  /// reports for the Android back button. Escape is handled only when the tutorial allows the back
  /// button and no blocking loading canvas is up.
  /// </summary>
  void Update()
  {
    upgradeProgressTracking();

    if (Input.GetKeyUp(KeyCode.Escape) && TutorialManager.Instance.IsButtonAllowed("BACK_BUTTON"))
    {
      if (LoadingCanvas.Instance == null || !LoadingCanvas.Instance.IsBlocking)
      {

        if (backButtonCallbacks.Count > 0)
        {
          // The last entry wins; earlier handlers run only after the newer ones unregister.
          var action = backButtonCallbacks[backButtonCallbacks.Count - 1];
          action();
        }
        else if (state == LifecycleState.Level ||
                 state == LifecycleState.DimensionJump)
        {
          Debug.Log("No handler");
          // With no handler, the exit screen is offered only in Level or DimensionJump; in any
          // other state the key does nothing.
          var exitConfig = new ui.ExitGameScreen.Config();
          exitConfig.EndedCallback = (_exit) =>
          {
            if (_exit)
            {
              SaveGameManager.Instance.OnExit();
              // Called directly rather than through switchState, so the suspend and session-end
              // transactions are written before quitting, whatever the current state.
              queueSuspendedState();
              Application.Quit();
            }
            else
            {
              if (ScreenController.UiFxOverlayInstance != null)
                ScreenController.UiFxOverlayInstance.PopScreen();
              TimeManager.Instance.SetTimeFactor(1f);
            }
          };

          // Game time is frozen while the exit screen is open; cancelling sets the factor back to
          // 1.
          TimeManager.Instance.SetTimeFactor(0);
          if (ScreenController.UiFxOverlayInstance != null)
            ScreenController.UiFxOverlayInstance.PushScreen(ExitGameScreen, exitConfig);
        }
      }
    }
  }

  /// <summary>
  /// Return target for SwitchBackFromAdvertismentMode; Advertisment allows only IdleReward or Level
  /// next, so any other value makes the return a rejected switch.
  /// </summary>
  private LifecycleState stateBeforeAdvertisment;

  /// <summary>
  /// While Suspended, the table allows only Resume, so an ad request then goes through
  /// queueResumeTransition with the advertisment flag. Otherwise it is a normal switch, allowed
  /// from IdleReward and Level.
  /// </summary>
  public void SwitchToAdvertismentMode()
  {
    Debug.Log(string.Empty);
    if (state == LifecycleState.Suspended)
    {
      queueResumeTransition(true);
    }
    else
    {
      switchState(LifecycleState.Advertisment);
    }
  }

  public void SwitchBackFromAdvertismentMode()
  {
    Debug.Log("Switching back from advertisment state to " + stateBeforeAdvertisment);
    switchState(stateBeforeAdvertisment);
  }

  /// <summary>
  /// Called both through switchState and from resume; it records the current state as the return
  /// target before overwriting it.
  /// </summary>
  private void queueAdvertismentTransition()
  {
    stateBeforeAdvertisment = state;
    state = LifecycleState.Advertisment;
  }

  /// <summary>
  /// Shop keeps no return state; switchState from Shop accepts only Level or BossDimension.
  /// </summary>
  private void queueShopTransition()
  {
    state = LifecycleState.Shop;
  }

  /// <summary>
  /// Time of the last suspension; resume compares the elapsed seconds against it to decide on an
  /// idle reward.
  /// </summary>
  private CheatPreventingTimestamp suspendTime = new CheatPreventingTimestamp();

  /// <summary>
  /// Runs from switchState on pause and directly from the back-key exit. The suspend transaction is
  /// skipped while an idle reward is pending. Local notifications are scheduled on every suspend,
  /// and the session end is written only when the DB is ready.
  /// </summary>
  private void queueSuspendedState()
  {

    var gameCtx = GameContext.Instance;
    if (!gameCtx.PendingIdleReward)
    {
      var suspendTransaction = new SuspendTransaction_v2(DateTime.UtcNow);
      TransactionDBManager.Instance.ApplyTransaction(suspendTransaction);
    }

    suspendTime.UpdateTimeStamp();
    state = LifecycleState.Suspended;
    NotificationHelper.ScheduleLocalNotifications();

    if (TransactionDBManager.Instance.IsReady)
    {
      var sessionTransaction = new SessionTransaction(SessionTransaction.Type.SessionEnd);
      TransactionDBManager.Instance.ApplyTransaction(sessionTransaction);
    }
  }

  /// <summary>
  /// Writes a session start, refreshes services and then takes one of three paths. More than 150 s
  /// away with HighestSector at or past UnlockSector marks an idle reward and reloads through
  /// clearScene toward IdleReward. This path takes precedence over the advertisment flag: 200 s
  /// away past that sector goes to IdleReward even when an ad was requested. Otherwise the ad path
  /// or a plain return to stateBeforeSuspend follows.
  /// </summary>
  private void queueResumeTransition(bool _goToAdvertisment = false)
  {
    if (TransactionDBManager.Instance.IsReady)
    {
      var sessionTransaction = new SessionTransaction(SessionTransaction.Type.SessionStart);
      TransactionDBManager.Instance.ApplyTransaction(sessionTransaction);
    }
    BrabeMexVersionService.Instance.CheckVersions();

    trackSessionStart();
    aldetor.util.NotificationUtil.CancelAllNotifications();
    BrabeMexMQService.Instance.ResetCachedData();

    // Set before any branch, so switchState(stateBeforeSuspend) below checks the Resume row. Only
    // IdleReward, Level or BossDimension are accepted there; any other saved state is logged and
    // the state stays Resume.
    state = LifecycleState.Resume;

    if (suspendTime.GetSecondsTillNow() > 150 && GameProgressManager.Instance.HighestSector >= GlobalConfig.Instance.OfflineProgression.UnlockSector)
    {
      GameContext.Instance.SetPendingIdleReward();

      // Connects, then signs in silently at once if already connected, or from the connect
      // callback otherwise.
      if (GooglePlayPlugin.IsInstalled && GooglePlaySettingsManager.Instance.IsAutoSignIn)
      {
        GooglePlayPlugin.Instance.Connect();
        Action googleSingInAction = () => { GooglePlayPlugin.Instance.SignInSilent(); };

        if (GooglePlayPlugin.Instance.Connected)
          googleSingInAction();
        else
          GooglePlayPlugin.Instance.RegisterClientConnectCallback(googleSingInAction);
      }

      CanvasFader.Instance.FadeToBlack(0);
      // The state to enter after clearScene is passed through InterSceneContext; the load is
      // started without waiting for it.
      InterSceneContext.Instance.Set("CLEAR_SCENE_NEXT_STATE", LifecycleState.IdleReward);
      SceneManager.LoadSceneAsync("clearScene");
    }
    else if (_goToAdvertisment)
    {
      Debug.Log("going to advertisment state! state before was: " + stateBeforeSuspend);
      stateBeforeAdvertisment = stateBeforeSuspend;
      // queueAdvertismentTransition overwrites stateBeforeAdvertisment with the current state,
      // Resume here, so the next line restores the pre-suspend state as the return target.
      queueAdvertismentTransition();
      stateBeforeAdvertisment = stateBeforeSuspend;
    }
    else
    {
      switchState(stateBeforeSuspend);
    }
  }

  /// <summary>
  /// Receives the Branch session result requested in Start. Link properties are read only when no
  /// error was reported, and the universal object is forwarded whenever it is non-null.
  /// </summary>
  private void CallbackWithBranchUniversalObject(BranchUniversalObject buo, BranchLinkProperties linkProps, string error)
  {
    if (error != null)
      Debug.Log("## BRANCH ## Error : " + error);
    else if (linkProps.controlParams.Count > 0)
      Debug.Log("## BRANCH ## Deeplink params : " + buo.ToJsonString() + linkProps.ToJsonString());

    // A Branch link was tapped, launch the content.
    if (buo != null)
    {
      DeepLinkManager.Instance.HandleUniversalObject(buo);
    }
  }

  /// <summary>
  /// Order matters here. DB recovery and acceptance come first, then saves and event config, then
  /// first-start transactions before legacy-state migration. Services and configs follow with the
  /// loading bar, and last comes the switch to IdleReward or Level.
  /// </summary>
  public IEnumerator queueBootTransition()
  {
    // After a server recovery, the DB is reinitialized. An acceptance given on screen this run but
    // missing from the recovered data is written now. A queued acceptance is dropped when the DB
    // already has one, so the first-start block doesn't write it again.
    if (TransactionDBManager.Instance.CurrentState == TransactionDBManager.State.Server_Recovery)
    {
      yield return TransactionDBManager.Instance.Initialize();
      if (TransactionDBManager.Instance.LatestLiveTransaction > 0 && DSGVOAccepted &&
            !TransactionDBManager.Instance.Statistics.meta.DSVGOAccepted)
      {
        var dsgvoTransaction = new AcceptDSGVOTransaction(true);
        TransactionDBManager.Instance.ApplyTransaction(dsgvoTransaction);
      }

      if (TransactionDBManager.Instance.Statistics.meta.DSVGOAccepted && queuedDSGVOTransaction != null)
        queuedDSGVOTransaction = null;
    }

    yield return SaveGameManager.Instance.LoadAllCo();

    yield return EventConfigManager.Instance.InitCo();

    BrabeMexSavegameService.Instance.ClearConflict();
    BrabeMexFacebookService.Instance.ClearAccountConflict();
    BrabeMexGooglePlayService.Instance.ClearAccountConflict();
    BrabeMexGameDBService.Instance.ClearValidationError();

    // Zero live transactions marks a first start; the flag reaches scenes as IS_FIRST_START.
    var isFirstStart = false;
    if (TransactionDBManager.Instance.LatestLiveTransaction == 0)
    {
      isFirstStart = true;

      var installReferrer = "<none>";

      // The referrer label is picked with equal odds: Random.value below 0.5 gives the first
      // label, otherwise the second.
      var r = UnityEngine.Random.value;
      if (r < 0.5f)
      {
        installReferrer = "sale_v10_ref";
      }
      else
      {
        installReferrer = "sale_v10_test";
      }

      var installReferrerClickData = "<unknown>";

      // get install referrer and send to transaction database
      var platform = Application.platform.ToString();

      // On Android, a native helper class supplies click data when it reports a referrer;
      // elsewhere, or with none, the text stays "<unknown>".
      if (Application.platform == RuntimePlatform.Android)
      {
        AndroidJavaClass installReferrerClient = new AndroidJavaClass("com.altavo.branchsupport.InstallReferrerUtil");
        if (installReferrerClient.CallStatic<bool>("HasReferrer"))
        {
          installReferrerClickData = installReferrerClient.CallStatic<string>("GetReferrer");
        }
      }

      var initTransaction = new InitGameTransaction_v3(1, installReferrer, platform, installReferrerClickData);
      TransactionDBManager.Instance.ApplyTransaction(initTransaction);

      // Written right after the init transaction, so it follows it in the DB.
      if (queuedDSGVOTransaction != null)
        TransactionDBManager.Instance.ApplyTransaction(queuedDSGVOTransaction);

    }

    // Legacy save files, preloaded by LoadAllCo, are moved into the DB once, after the init transaction.
    GameContext.Instance.TryMigrateState();
    WalletManager.Instance.TryMigrateState();
    GameProgressManager.Instance.TryMigrateState();
    ShipManager.Instance.TryMigrateState();
    BoostManager.Instance.TryMigrateState();
    SettingsManager.Instance.TryMigrateState();
    TutorialManager.Instance.TryMigrateState();
    DailyRaffleManager.Instance.TryMigrateState();
    BrabeMexDevMsgService.Instance.TryMigrateState();
    BrabeMexUserService.Instance.TryMigrateState();

    // The ad-id transaction is written asynchronously once the id is retrieved, and only when
    // tracking is enabled.
    AdvertiserIdManager.Instance.RetrieveId(() =>
    {
      if (AdvertiserIdManager.Instance.TrackingEnabled)
      {
        var adIdTransaction = new TrackAdIdTransaction(AdvertiserIdManager.Instance.AdvertiserId);
        TransactionDBManager.Instance.ApplyTransaction(adIdTransaction);
      }
    });

    AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
    if (BrabeMexUserService.Instance.HasCredentials)
    {
      AppsFlyer.setCustomerUserID(BrabeMexUserService.Instance.UserId);
    }
    AppsFlyer.setAppID("YOUR_APP_ID");
    AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY");


    FirebaseTrackingManager.Instance.Initialize();
    FacebookManager.Instance.UpdateUserProperties();

    // Written on every boot, not only on a first start.
    var sessionStart = new SessionTransaction(SessionTransaction.Type.SessionStart);
    TransactionDBManager.Instance.ApplyTransaction(sessionStart);

    float progress = 0f;
    // Twenty-one equal increments. The last value shown, at the Facebook step, is 20/21, about
    // 0.95, and the final increment is never displayed.
    float inc = 1f / 21f;

    UpdateProgressBar("Starting ...", progress);

    progress += inc;
    aldetor.util.NotificationUtil.CancelAllNotifications();

    progress += inc;

    IronSource.Agent.setConsent(true);
    IronSource.Agent.init("YOUR_IRONSOURCE_APP_KEY", IronSourceAdUnits.REWARDED_VIDEO);

    UpdateProgressBar("Starting ...", progress);

    progress += inc;
    yield return new WaitForEndOfFrame();

    UpdateProgressBar("Starting ...", progress);

    // initializing configs
    progress += inc;
    yield return ShipPartManager.Instance.InitCo();

    yield return new WaitForEndOfFrame();

    // initializing
    yield return AchievementConfigManager.Instance.InitCo();
    yield return PremiumShopConfigManager.Instance.InitCo();

    yield return new WaitForEndOfFrame();

    yield return TechtreeManager.Instance.InitCo();

    yield return new WaitForEndOfFrame();

    if (SettingsManager.PreventSleepMode)
      Screen.sleepTimeout = SleepTimeout.NeverSleep;
    else
      Screen.sleepTimeout = SleepTimeout.SystemSetting;

    // 30 fps when capping is on, otherwise 60.
    if (SettingsManager.CapFps)
      Application.targetFrameRate = 30;
    else
      Application.targetFrameRate = 60;

    // init audio-manager
    UpdateProgressBar("Starting ...", progress);
    UpdateProgressBar("Starting ...", progress);
    progress += inc;
    yield return AudioManager.Instance.InitCo();

    yield return new WaitForEndOfFrame();

    UpdateProgressBar("Starting ...", progress);

    // setup sound volumes and play music
    progress += inc;
    // Saved volumes are applied before the music starts.
    var settingsManager = SettingsManager.Instance;
    var audioManager = AudioManager.Instance;

    audioManager.SFXVolume = settingsManager.SFXVolume;
    audioManager.MusicVolume = settingsManager.MusicVolume;

    audioManager.PlayBackgroundMusic(settingsManager.CurrentBackgroundMusicId);

    yield return new WaitForEndOfFrame();

    if (GooglePlayPlugin.IsInstalled)
    {

      // bind brabemex-google-play service
      BrabeMexGooglePlayService.Instance.Initialize();

      if (GooglePlaySettingsManager.Instance.IsAutoSignIn)
      {
        Debug.Log("### Connecting to  google play");
        GooglePlayPlugin.Instance.Connect();

        yield return new WaitForEndOfFrame();

        // When connected with auto sign-in on, the first run signs in interactively and records
        // FIRST_GOOGLE_SIGN_IN; later runs sign in silently.
        Action googleSingInAction = () =>
        {
          if (GooglePlayPlugin.Instance.Connected && GooglePlaySettingsManager.Instance.IsAutoSignIn)
          if (!TutorialManager.Instance.ExistsTutorialKey("FIRST_GOOGLE_SIGN_IN")) {
            TutorialManager.Instance.SetTutorialKey("FIRST_GOOGLE_SIGN_IN", true);
            GooglePlayPlugin.Instance.SignIn();
          } else {
             GooglePlayPlugin.Instance.SignInSilent();
          }
        };
        Debug.Log("### Checking for google play connection: " + GooglePlayPlugin.Instance.Connected);
        if (GooglePlayPlugin.Instance.Connected)
          googleSingInAction();
        else
          GooglePlayPlugin.Instance.RegisterClientConnectCallback(googleSingInAction);
      }
    }

    UpdateProgressBar("Starting ...", progress);

    progress += inc;

    yield return LevelBackgroundConfigManager.Instance.InitCo();

    yield return new WaitForEndOfFrame();
    UpdateProgressBar("Starting ...", progress);
    progress += inc;

    yield return SectorBalancing.Instance.InitCo();

    yield return new WaitForEndOfFrame();
    UpdateProgressBar("Starting ...", progress);
    progress += inc;

    yield return BoostManager.Instance.InitCo();

    yield return new WaitForEndOfFrame();
    UpdateProgressBar("Starting ...", progress);
    progress += inc;

    yield return DailyRaffleManager.Instance.InitCo();

    yield return new WaitForEndOfFrame();
    UpdateProgressBar("Starting ...", progress);
    progress += inc;

    yield return FlyingChestConfigManager.Instance.InitCo();

    yield return new WaitForEndOfFrame();
    UpdateProgressBar("Starting ...", progress);
    progress += inc;

    yield return ObjectivesManager.Instance.InitCo();

    yield return new WaitForEndOfFrame();
    UpdateProgressBar("Starting ...", progress);
    progress += inc;

    yield return PremiumShopManager.Instance.InitCo();

    yield return new WaitForEndOfFrame();
    UpdateProgressBar("Starting ...", progress);
    progress += inc;

    yield return PromotionManager.Instance.InitCo();

    yield return new WaitForEndOfFrame();
    UpdateProgressBar("Starting ...", progress);
    progress += inc;

    // initialize player ship manager
    yield return PlayerShipConfigManager.Instance.InitCo();

    yield return new WaitForEndOfFrame();
    UpdateProgressBar("Starting ...", progress);
    progress += inc;

    // initializing ship manager
    yield return new WaitForEndOfFrame();
    UpdateProgressBar("Starting ...", progress);
    progress += inc;
    yield return ShipManager.Instance.InitCo();

    yield return new WaitForEndOfFrame();
    UpdateProgressBar("Starting ...", progress);
    progress += inc;
    yield return CommandGroupHelper.Instance.InitCo();

    yield return new WaitForEndOfFrame();
    UpdateProgressBar("Starting ...", progress);
    progress += inc;

    yield return initDataManagersTask();

    yield return new WaitForEndOfFrame();
    UpdateProgressBar("Starting ...", progress);
    progress += inc;

    // bind facebook service
    var fbManager = FacebookManager.Instance;
    fbManager.Initialize();

    // Polls once per frame until the Facebook manager finishes, so the Brabemex Facebook service
    // binds only after it.
    while (fbManager.IsInitializing)
    {
      yield return new WaitForEndOfFrame();
    }

    // bind brabemex-facebook-service
    BrabeMexFacebookService.Instance.Initialize();

    UpdateProgressBar("Starting ...", progress);
    progress += inc;

    // Tracking setup ends with trackSessionStart, so the session clock starts at the end of boot.
    yield return initTrackingTask();

    InterSceneContext.Instance.Set("IS_FIRST_START", isFirstStart);
    inStateTransition = false;
    // Set here because this coroutine is the Boot handler; the next switchState then passes the
    // Boot row, which accepts IdleReward or Level.
    state = LifecycleState.Boot;

    BrabeMexVersionService.Instance.CheckVersions();

    // Players who have reached the offline-progression unlock sector start in IdleReward; others
    // fade to black for 0.5 s and then enter Level.
    if (GameProgressManager.Instance.HighestSector >= GlobalConfig.Instance.OfflineProgression.UnlockSector)
    {
      switchState(LifecycleState.IdleReward);
    }
    else
    {
      CanvasFader.Instance.FadeToBlack(0.5f, () => { switchState(LifecycleState.Level); });
    }
  }

  /// <summary>
  /// Waits one frame, then applies saved volumes and starts background music, the same steps the
  /// boot sequence runs inline.
  /// </summary>
  private IEnumerator initMusicTask()
  {


    yield return new WaitForEndOfFrame();

    // setup sound volumes and play music
    var settingsManager = SettingsManager.Instance;
    var audioManager = AudioManager.Instance;

    audioManager.SFXVolume = settingsManager.SFXVolume;
    audioManager.MusicVolume = settingsManager.MusicVolume;

    audioManager.PlayBackgroundMusic(settingsManager.CurrentBackgroundMusicId);
  }

  /// <summary>
  /// Waits a frame, then calls Initialize on the promotion manager, whose InitCo the boot sequence
  /// has already awaited.
  /// </summary>
  private IEnumerator initDataManagersTask()
  {
    // initializing data-manager
    yield return new WaitForEndOfFrame();

    var promoManager = PromotionManager.Instance;
    promoManager.Initialize();
  }

  /// <summary>
  /// Picks the test backend when the debug UI is shown and the live one otherwise. It then sets up
  /// the game context, the user, the tracking groups and the remaining Brabemex services and social
  /// managers in order.
  /// </summary>
  private IEnumerator initTrackingTask()
  {
    yield return new WaitForEndOfFrame();


    var brabeMexURL = "https://backend.example/test";
    if (!ClientInfoManager.Instance.ShowDebugUI)
    {
      brabeMexURL = "https://backend.example/live";
    }

    BrabeMexService.Instance.SetURL(brabeMexURL);

    var gameCtx = GameContext.Instance;

    // create user at brabemex
    gameCtx.Initialize();

    BrabeMexUserService.Instance.Initialize();
    // Registers only when no credentials are stored; existing users keep their id.
    if (!BrabeMexUserService.Instance.HasCredentials)
    {
      BrabeMexUserService.Instance.Register();
    }

    // activate app on facebook
    FacebookManager.Instance.ActivateApp();

    TrackingManager.Instance.SetABGroup(gameCtx.ABGroup);
    TrackingManager.Instance.SetInstallVersion(gameCtx.InstallVersion);

    // setup tracking
    BrabeMexTrackingService.Instance.Initialize();

    var devMsgService = BrabeMexDevMsgService.Instance;
    devMsgService.Initialize();

    var saveGameService = BrabeMexSavegameService.Instance;
    saveGameService.Initialize();

    var broadcastService = BrabeMexBroadcastService.Instance;
    broadcastService.Initialize();

    var gameDbService = BrabeMexGameDBService.Instance;
    gameDbService.Initialize();

    var messageQueueService = BrabeMexMQService.Instance;
    messageQueueService.Initialize();
    messageQueueService.ResetCachedData();

    var friendsManager = FriendsManager.Instance;
    friendsManager.Initialize();

    var mailboxManager = MailboxManager.Instance;
    mailboxManager.Initialize();

    trackSessionStart();
  }

  /// <summary>
  /// When the queued task runs, it flags the idle-reward scene as active and loads it through
  /// clearScene unless it is already active. It then sets the state, so state changes only when the
  /// task executes.
  /// </summary>
  private void queueIdleRewardTransition()
  {
    GlobalTaskQueue.Instance.AddDelayableTask(new DelayableTaskQueue.DelayableTask(() =>
    {
      InterSceneContext.Instance.Set("IDLE_REWARD_SCENE_ACTIVE", true);

      if (SceneManager.GetActiveScene().name != "idleReward")
      {
        InterSceneContext.Instance.Set("CLEAR_SCENE_NEXT_SCENE", "idleReward");
        SceneManager.LoadSceneAsync("clearScene");
      }

      state = LifecycleState.IdleReward;

      AudioManager.Instance.MuteMaster(false);

      RemoteAssetManager.Instance.UnloadAllBundles();

      return true;
    }));
  }

  /// <summary>
  /// Unlike the other targets, the sync scene is loaded directly rather than through clearScene. If
  /// it is already active, the state is set at once and the canvas fades to transparent over 0.5 s.
  /// </summary>
  private void queueSyncDownTransition()
  {
    if (SceneManager.GetActiveScene().name != "syncDownScene")
    {
      GlobalTaskQueue.Instance.AddDelayableTask(new DelayableTaskQueue.DelayableTask(() =>
      {
        SceneManager.LoadSceneAsync("syncDownScene");
        state = LifecycleState.SyncDown;

        return true;
      }));
    }
    else
    {
      state = LifecycleState.SyncDown;
      CanvasFader.Instance.FadeToTransparent(0.5f);
    }
  }

  /// <summary>
  /// Audio is unmuted at once. Outside "main", the load goes through clearScene in a task and the
  /// state changes when that task runs; inside it, the state is set immediately.
  /// </summary>
  private void queueLevelTransition()
  {
    AudioManager.Instance.MuteMaster(false);
    if (SceneManager.GetActiveScene().name != "main")
    {
      GlobalTaskQueue.Instance.AddDelayableTask(new DelayableTaskQueue.DelayableTask(() =>
      {
        InterSceneContext.Instance.Set("CLEAR_SCENE_NEXT_SCENE", "main");
        SceneManager.LoadSceneAsync("clearScene");

        state = LifecycleState.Level;

        return true;
      }));
    }
    else
    {
      state = LifecycleState.Level;
    }
  }

  /// <summary>
  /// The state is set when the task runs, but the scene load waits for the 0.5 s fade-to-black
  /// callback, so for that half second DimensionJump is already reported in the old scene.
  /// </summary>
  private void queueDimensionState()
  {
    GlobalTaskQueue.Instance.AddDelayableTask(new DelayableTaskQueue.DelayableTask(() =>
    {
      CanvasFader.Instance.FadeToBlack(0.5f, () =>
      {
        InterSceneContext.Instance.Set("CLEAR_SCENE_NEXT_SCENE", "jumpeffect");
        SceneManager.LoadSceneAsync("clearScene");
      });

      state = LifecycleState.DimensionJump;

      return true;
    }));
  }

  /// <summary>
  /// Same timing as queueDimensionState: the state changes first, and the scene loads after the
  /// fade.
  /// </summary>
  private void queueHangarState()
  {
    GlobalTaskQueue.Instance.AddDelayableTask(new DelayableTaskQueue.DelayableTask(() =>
    {
      CanvasFader.Instance.FadeToBlack(0.5f, () =>
      {
        InterSceneContext.Instance.Set("CLEAR_SCENE_NEXT_SCENE", "hangar");
        SceneManager.LoadSceneAsync("clearScene");
      });

      state = LifecycleState.Hangar;

      return true;
    }));
  }

  /// <summary>
  /// Same timing as queueDimensionState, with timeWarp as the scene after clearScene.
  /// </summary>
  private void queueTimeWarpState()
  {
    GlobalTaskQueue.Instance.AddDelayableTask(new DelayableTaskQueue.DelayableTask(() =>
    {
      CanvasFader.Instance.FadeToBlack(0.5f, () =>
      {
        InterSceneContext.Instance.Set("CLEAR_SCENE_NEXT_SCENE", "timeWarp");
        SceneManager.LoadSceneAsync("clearScene");
      });

      state = LifecycleState.TimeWarp;

      return true;
    }));
  }
  /// <summary>
  /// Fades and reloads only when eventBosses isn't the active scene, but the state is set either
  /// way; a switch from Shop while eventBosses is active changes only the state.
  /// </summary>
  private void queueBossDimensionState()
  {
    GlobalTaskQueue.Instance.AddDelayableTask(new DelayableTaskQueue.DelayableTask(() =>
    {

        if (SceneManager.GetActiveScene().name != "eventBosses")
        {
          CanvasFader.Instance.FadeToBlack(0.5f, () =>
          {
            InterSceneContext.Instance.Set("CLEAR_SCENE_NEXT_SCENE", "eventBosses");
            SceneManager.LoadSceneAsync("clearScene");
          });
        }
        state = LifecycleState.BossDimension;

      return true;
    }));
  }

  /// <summary>
  /// Returns the next play-time milestone in seconds, strictly above _time, on a grid that widens
  /// over time. Steps are 60 s up to 600, 300 s up to 1800, 900 s up to 10800, then 1800 s. The +1
  /// moves an exact grid point on: 60 gives ceil(61/60)=2, so 120; 600 gives 660; 1800 gives
  /// ceil(1801/300)=7, so 2100.
  /// </summary>
  private float getNextTrackingTime(float _time)
  {
    // between 00:00h and 00:10h => every minute tracking
    if (_time <= 600f)
    {
      var step = Mathf.CeilToInt((_time + 1) / 60f);
      return step * 60f;
    }
    // between 00:10h and 00:30h => every 5 minutes tracking
    if (_time <= 1800f)
    {
      var step = Mathf.CeilToInt((_time + 1) / 300f);
      return step * 300f;
    }
    // between 00:30h and 03:00h => every 15 minutes tracking
    if (_time <= 10800f)
    {
      var step = Mathf.CeilToInt((_time + 1) / 900f);
      return step * 900f;
    }
    // > 03:00h => every 30 minutes tracking
    else
    {
      var step = Mathf.CeilToInt((_time + 1) / 1800f);
      return step * 1800f;
    }
  }

  /// <summary>
  /// Called every frame from Update. The key holds the last milestone reached, 0 if none. When real
  /// play time passes the next milestone and the DB is ready, that milestone is written as the new
  /// key. Example: with key 0 and 75 s played, the target is 60, so 60 is stored and the next
  /// target is 120. Each write advances only one milestone.
  /// </summary>
  private void upgradeProgressTracking()
  {
    var prevValue = TutorialManager.Instance.GetTutorialKey("PROGRESS_TIME_TRACKING", 0);
    var playTime = (float)TransactionDBManager.Instance.Statistics.progress.RealPlayTime;
    var target = getNextTrackingTime(prevValue);

    if (playTime > target && TransactionDBManager.Instance.IsReady)
    {
      var tutorialTransaction = new SetTutorialTransaction("PROGRESS_TIME_TRACKING", (int)target);
      TransactionDBManager.Instance.ApplyTransaction(tutorialTransaction);
    }
  }
}
}
