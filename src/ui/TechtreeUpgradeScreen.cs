/*
 * Displays one tech tree entry's research state and lets the player start, speed up, claim or jump
 * to related research, with every state change going through a transaction applied by
 * TransactionDBManager. Init stores the Config and draws once. Reset, run when the instance is
 * reused from a pool, subscribes the handlers that onObjectReleased and OnDestroy remove, so the
 * two must alternate. Each frame, Update recomputes the warning groups and buttons from the
 * category's research timer, the age of the last server response and the clock difference to the
 * server. Closing the screen goes through callCloseCallback, which hands an entry id, or null, to
 * Config.ClosedCallback at most once.
 */
using System;
using aldetor.config;
using aldetor.brabemex;
using aldetor.transaction;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
	public class TechtreeUpgradeScreen : IScreen, IPoolingAware {
		public UnityEngine.UI.Button ClickCatcher;
		[HeaderAttribute ("Generic")]
		public TechtreeUpgradeInfoUI infoUI;
		public TechtreeUpgradeCostUI costUI;
		public TechtreeUpgradeProgressUI progressUI;
		public TutorialAwareButton UpgradeButton;
		public TutorialAwareButton ClaimButton;
		public TutorialAwareButton WatchButton;
		public GameObject WatchLoadingspinnerUI;
		public GameObject WatchTextUI;
		public TutorialAwareButton SpeedUpButton;
		public Text SpeedUpCostLabel;
		public GameObject CrystalUI;
		public GameObject FreeUI;
		[HeaderAttribute ("Confirm UI")]
		public Sprite DefaultButtonSprite;
		public Sprite ConfirmButtonSprite;
		public Vector2 ConfirmScale;
		public GameObject ConfirmUI;
		public UnityEngine.UI.Button ConfirmLayer;
		public Animation UpgradeAnimation;
		[HeaderAttribute ("Warning Groups")]
		public GameObject MaxedGroup;
		public GameObject ButtonGroup;
		public GameObject SpeedUpGroup;
		public GameObject SyncGroup;
		public GameObject NoInernetGroup;
		public GameObject TimeDiffGroup;
		public GameObject ResearchInProgressGroup;
		public UnityEngine.UI.Image CurrentResearchImage;
		public TutorialAwareButton CurrentResearchButton;
		public GameObject ParentResearchNeededGroup;
		public LocalizableText ParentResearchDescription;
		public UnityEngine.UI.Image ParentResearchImage;
		public TutorialAwareButton ParentResearchButton;
		public GameObject MineralsNeededGroup;
		public TutorialAwareButton MineralShopButton;
		public TutorialAwareButton EventButton;
		[HeaderAttribute ("Screens")]
		public IScreen TechtreeUpScreen;

		/// <summary>
		/// Set only by Init, and null if Init received anything but a Config; most handlers and
		/// updates check it and do nothing when it is null.
		/// </summary>
		private Config config;
		private bool isSyncing = false;
		/// <summary>
		/// True between the first and second tap of the speed-up button, while the button sits on
		/// the confirm layer.
		/// </summary>
		private bool confirmMode = false;
		/// <summary>
		/// Original parent of the speed-up button, saved on the first tap so onButtonDiscard can
		/// put it back; null outside confirm mode.
		/// </summary>
		private Transform speedUpParent;

		/// <summary>
		/// Runs the same teardown as pool release, so no handler stays attached to the Lifecycle,
		/// the ad helper or the child buttons after destruction.
		/// </summary>
		void OnDestroy( ) {
			onObjectReleased( null );
		}

		/// <summary>
		/// Removes the subscriptions Reset adds and lets the info and cost panels unhook their own;
		/// the parameter is not used, so OnDestroy can pass null.
		/// </summary>
		public void onObjectReleased (GameObject _releasedObject)
		{
			Lifecycle.Instance.UnregisterBackButtonCallback( onBackButton );
			ClickCatcher.onClick.RemoveAllListeners( );
			UpgradeButton.Clicked -= onUpgradeButton;
			ClaimButton.Clicked -= onClaimButton;
			WatchButton.Clicked -= onWatchButton;
			SpeedUpButton.Clicked -= onSpeedUpButton;
			CurrentResearchButton.Clicked -= onCurrentResearchButton;
			costUI.ResearchClicked -= onResearchClicked;
			EventButton.Clicked -= onEventButton;
			MineralShopButton.Clicked -= onMineralShopButton;
			ParentResearchButton.Clicked -= onParentResearchButton;

			infoUI.onHide( );
			costUI.onHide( );

			IronSrcHelper.Instance.Rewarded -= onAdReward;
		}

		/// <summary>
		/// Prepares a pooled instance for display: it cancels a leftover speed-up confirmation so
		/// the button returns to its parent, hides the confirm layer, then subscribes every
		/// handler. Each Reset without a matching onObjectReleased adds another subscription, and
		/// the handlers then run once per subscription.
		/// </summary>
		public void Reset ()
		{
			if ( confirmMode ) {
				onButtonDiscard( );
			}
			confirmMode = false;
			ConfirmUI.SetActive( false );
			ConfirmLayer.gameObject.SetActive( false );

			// connect events
			Lifecycle.Instance.RegisterBackButtonCallback( onBackButton );
			ClickCatcher.onClick.AddListener( onclickCatcher );
			UpgradeButton.Clicked += onUpgradeButton;
			ClaimButton.Clicked += onClaimButton;
			WatchButton.Clicked += onWatchButton;
			SpeedUpButton.Clicked += onSpeedUpButton;
			CurrentResearchButton.Clicked += onCurrentResearchButton;
			costUI.ResearchClicked += onResearchClicked;
			EventButton.Clicked += onEventButton;
			MineralShopButton.Clicked += onMineralShopButton;
			ParentResearchButton.Clicked += onParentResearchButton;

			infoUI.onShow( );
			costUI.onShow( );

			IronSrcHelper.Instance.Rewarded += onAdReward;
		}

		/// <summary>
		/// Closes the screen toward the first parent requirement of the next level that the ship
		/// has not reached. For example, if the next level needs parent A at level 3 and A is at
		/// level 2, the callback receives A's id; when the entry is maxed, every parent is met or
		/// there is no config, nothing happens.
		/// </summary>
		private void onParentResearchButton (TutorialAwareButton _tutorialAwareButton)
		{
			string parentId = null;
			if ( config != null ) {
				TechtreeEntryConfig techtreeEntryConfig = config.TechtreeConfig;
				int level = techtreeEntryConfig.GetLevel( TransactionDBManager.Instance.ShipData );
				bool maxedLevel = techtreeEntryConfig.IsMaxedLevel( level );
				string category = techtreeEntryConfig.Category.ToString( );
				bool hasEntry = TransactionDBManager.Instance.Statistics.timers.HasEntry( category );
				string id = TransactionDBManager.Instance.Statistics.timers.GetId( category );
				if ( !maxedLevel ) {
					TechtreeLevel levelData = techtreeEntryConfig.GetLevelData( level + 1 );
					for ( int i = 0 ; i < levelData.Parents.Count ; ++i ) {
						TechtreeParentsEntry entry = levelData.Parents[ i ];
						int parentLevel = entry.Parent.GetLevel( TransactionDBManager.Instance.ShipData );
						if ( parentLevel < entry.Level ) {
							parentId = entry.Parent.Id;
							break;
						}
					}
				}
			}
			if ( null != parentId ) {
				callCloseCallback( parentId );
			}
		}

		private void onMineralShopButton (TutorialAwareButton _tutorialAwareButton)
		{
			ShopHelper.Instance.OpenShop( ShopHelper.ShopType.Mineral, "TechtreeUpgrade" );
		}

		private void onEventButton (TutorialAwareButton _tutorialAwareButton)
		{
			// Opens the elite boss menu only when a MainMenu instance exists; this screen is not
			// closed.
			if ( MainMenu.Instance != null ) {
				MainMenu.Instance.ShowEliteBossMenu( null );
			}
		}

		/// <summary>
		/// Handles a finished rewarded ad while subscribed, and the string argument is not
		/// inspected. It applies a 30-minute speedup to this entry's category, marked as paid by an
		/// ad, shows the purchase effect, and once that closes lets claimFinished claim the
		/// research if the timer has run out.
		/// </summary>
		private void onAdReward (string _s)
		{
			int speedTime = 30 * 60; // 30 min
			aldetor.transaction.SpeedupResearchTransaction transac = new SpeedupResearchTransaction( config.TechtreeConfig.Category.ToString( ), speedTime );
			transac.SetAdWatched( );
			TransactionDBManager.Instance.ApplyTransaction( transac );
			var data = ShopHelper.Instance.CreateRewardConfig( );
			data.Intro = PremiumRewardScreen.IntroType.Purchase;
			data.SetSpeedup( speedTime, ( ) => {
			} );
			ShopHelper.Instance.ShowPremiumPurchasedFX( data, ( ) => {
				// update ui on close
				claimFinished( );
			} );
		}

		/// <summary>
		/// Claims automatically after a speedup, but only when the category timer belongs to this
		/// entry and has no time left; otherwise the screen keeps showing the remaining time.
		/// </summary>
		private void claimFinished ()
		{
			TechtreeEntryConfig techtreeEntryConfig = config.TechtreeConfig;
			string category = techtreeEntryConfig.Category.ToString( );
			bool hasEntry = TransactionDBManager.Instance.Statistics.timers.HasEntry( category );
			string id = TransactionDBManager.Instance.Statistics.timers.GetId( category );
			if ( hasEntry && id == techtreeEntryConfig.Id ) {
				System.DateTime now = System.DateTime.UtcNow;
				double remaining = TransactionDBManager.Instance.Statistics.timers.GetTimeLeft( category, now ).TotalSeconds;
				if ( remaining <= 0 ) {
					onClaimButton( null );
				}
			}
		}

		/// <summary>
		/// Forwards an id reported by the cost panel, closing this screen so the caller can show
		/// that entry.
		/// </summary>
		private void onResearchClicked (string _id)
		{
			callCloseCallback( _id );
		}

		/// <summary>
		/// Navigates to the entry that currently holds this category's research timer; nothing
		/// happens when the timer is idle or already belongs to this entry.
		/// </summary>
		private void onCurrentResearchButton (TutorialAwareButton _tutorialAwareButton)
		{
			if ( config != null ) {
				TechtreeEntryConfig techtreeEntryConfig = config.TechtreeConfig;
				string category = techtreeEntryConfig.Category.ToString( );
				bool hasEntry = TransactionDBManager.Instance.Statistics.timers.HasEntry( category );
				string id = TransactionDBManager.Instance.Statistics.timers.GetId( category );
				if ( hasEntry && id != techtreeEntryConfig.Id ) {
					callCloseCallback( id );
				}
			}
		}

		/// <summary>
		/// Seconds left on this category's timer as of now. Returns 0 when there is no config or
		/// when TechtreeConfig fails its explicit bool conversion; other methods treat values at or
		/// below zero as finished research.
		/// </summary>
		private double getRemainingTime ()
		{
			if ( config != null && ( bool ) config.TechtreeConfig ) {
				string category = config.TechtreeConfig.Category.ToString( );
				var now = System.DateTime.UtcNow;
				float remaining = ( float ) TransactionDBManager.Instance.Statistics.timers.GetTimeLeft( category, now ).TotalSeconds;
				return remaining;
			}
			return 0;
		}

		/// <summary>
		/// Crystal price for finishing the remaining research time: seconds times 0.00694, rounded
		/// up, and free at 600 s or less. For example, 1000 s gives 6.94, charged as 7; 601 s gives
		/// 4.17, charged as 5; 600 s costs 0.
		/// </summary>
		private double getSpeedUpCost ()
		{
			double remaining = getRemainingTime( );
			double cost = 0;
			if ( remaining > 0 ) {
				// ceiling to say 1.3 is 2 credits
				cost = System.Math.Ceiling( remaining * 0.00694f ); // roughly 1 crystal per 144 seconds
			}

			// forgive crystal costs of a remaining time smaller then 10 mins
			if ( remaining <= 600 ) {
				cost = 0;
			}
			return cost;

		}

		/// <summary>
		/// Requests the ad under the same placement name that updateButtons checks; the completion
		/// callback is empty because the reward arrives through onAdReward.
		/// </summary>
		private void onWatchButton (TutorialAwareButton _tutorialAwareButton)
		{
			IronSrcHelper.Instance.ShowAd( "ResearchSpeedup30", ( bool _compeleted ) => {
			} );
		}

		/// <summary>
		/// Two-tap purchase: the first tap lifts the button onto the confirm layer, and the second
		/// pays crystals for the whole remaining time. Tapping the confirm layer instead of the
		/// button cancels through onButtonDiscard.
		/// </summary>
		private void onSpeedUpButton (TutorialAwareButton _tutorialAwareButton)
		{
			// confirmation ui
			if ( !confirmMode ) {
				// move button
				speedUpParent = SpeedUpButton.gameObject.transform.parent;
				ConfirmLayer.gameObject.SetActive( true );
				ConfirmLayer.onClick.AddListener( onButtonDiscard );
				ConfirmUI.SetActive( true );
				// Keeping the world position leaves the button where it was on screen while it
				// moves above the confirm layer.
				SpeedUpButton.transform.SetParent( ConfirmLayer.transform, true );
				SpeedUpButton.Button.image.sprite = ConfirmButtonSprite;
				SpeedUpButton.transform.localScale = ConfirmScale;

				confirmMode = true;
			}
			else {

				// Restores the button before paying, so it is back in place whether the purchase
				// succeeds, fails CanApply or stops for lack of crystals.
				onButtonDiscard( );

				double cost = getSpeedUpCost( );
				double remaining = getRemainingTime( );
				// Shows only the shortfall; for example, a cost of 7 with 3 crystals asks for 4
				// more.
				if ( WalletManager.Instance.Crystals < cost ) {
					ShopHelper.Instance.ShowNotEnoughCrystalls( cost - WalletManager.Instance.Crystals );
				}
				else {

					// The speedup covers the full remaining seconds, so claimFinished can find the
					// timer done and claim once the effect closes.
					aldetor.transaction.SpeedupResearchTransaction transac = new SpeedupResearchTransaction( config.TechtreeConfig.Category.ToString( ), ( float ) remaining );
					transac.SetCurrencyCost( WalletManager.Currency.Crystals, cost );
					if ( TransactionDBManager.Instance.CanApply( transac ) ) {
						TransactionDBManager.Instance.ApplyTransaction( transac );
						var data = ShopHelper.Instance.CreateRewardConfig( );
						data.Intro = PremiumRewardScreen.IntroType.Purchase;
						data.SetSpeedup( remaining, ( ) => {
						} );
						ShopHelper.Instance.ShowPremiumPurchasedFX( data, ( ) => {
							// update ui on close
							claimFinished( );
						} );
					}
				}

			}
		}

		/// <summary>
		/// Undoes the confirm layout. It needs speedUpParent from the first tap and resets the
		/// scale to Vector3.one rather than to a saved value. Clearing the layer's listeners drops
		/// the discard hook added on that tap.
		/// </summary>
		private void onButtonDiscard ()
		{
			SpeedUpButton.transform.SetParent( speedUpParent, true );
			SpeedUpButton.Button.image.sprite = DefaultButtonSprite;
			SpeedUpButton.transform.localScale = Vector3.one;
			speedUpParent = null;
			ConfirmLayer.gameObject.SetActive( false );
			ConfirmLayer.onClick.RemoveAllListeners( );
			ConfirmUI.SetActive( false );
			confirmMode = false;
		}

		/// <summary>
		/// Claims this entry's finished research at the current UTC time, and is refused while the
		/// upgrade animation plays. After a successful apply the UI is redrawn and the animation
		/// starts, which blocks further claims, upgrades and closing until it ends.
		/// </summary>
		private void onClaimButton (TutorialAwareButton _tutorialAwareButton)
		{
			if ( !clickingAllowed( ) ) {
				return;
			}

			if ( config != null ) {
				TechtreeEntryConfig techtreeEntryConfig = config.TechtreeConfig;
				ClaimResearchTransaction transac = new ClaimResearchTransaction( techtreeEntryConfig.Category.ToString( ), techtreeEntryConfig.Id, System.DateTime.UtcNow );
				if ( TransactionDBManager.Instance.CanApply( transac ) ) {
					// apply transcation
					TransactionDBManager.Instance.ApplyTransaction( transac );
					// update UI
					updateUI( );
					// animate
					UpgradeAnimation.Play( );
                }
			}
		}

		/// <summary>
		/// Taps that claim, upgrade or close the screen are ignored while UpgradeAnimation is
		/// playing.
		/// </summary>
		private bool clickingAllowed( )
		{
			return ( !UpgradeAnimation.isPlaying );
		}

		/// <summary>
		/// Starts research toward the next level: for an entry at level 2 it reads level 3's data,
		/// times the research from now for that level's Duration and adds each listed cost.
		/// CanUpgrade, the maxed check and CanApply must all pass; otherwise nothing changes.
		/// </summary>
		private void onUpgradeButton (TutorialAwareButton _tutorialAwareButton)
		{
			if ( !clickingAllowed( ) ) {
				return;
			}

			if ( config != null ) {
				TechtreeEntryConfig techtreeEntryConfig = config.TechtreeConfig;

				if ( techtreeEntryConfig.CanUpgrade( TransactionDBManager.Instance.ShipData, TransactionDBManager.Instance.Inventory ) ) {
					int currentlyResearchedLevel = TransactionDBManager.Instance.ShipData.techtree.GetLevel( techtreeEntryConfig.Id );
					if ( !techtreeEntryConfig.IsMaxedLevel( currentlyResearchedLevel ) ) {
						int wishedResearchLevel = currentlyResearchedLevel + 1;
						TechtreeLevel techtreeLevel = techtreeEntryConfig.GetLevelData( wishedResearchLevel );

						// build transaction
						StartResearchTransaction transac = new StartResearchTransaction( techtreeEntryConfig.Category.ToString( ), techtreeEntryConfig.Id );
						transac.SetTiming( DateTime.UtcNow, techtreeLevel.Duration );
						for ( int i = 0 ; i < techtreeLevel.Costs.Count ; ++i ) {
							TechtreeCostEntry costEntry = techtreeLevel.Costs[ i ];
							transac.AddCost( costEntry.ItemType, costEntry.Amount );
						}
						// try to apply
						if ( TransactionDBManager.Instance.CanApply( transac ) ) {
							// apply transcation
							TransactionDBManager.Instance.ApplyTransaction( transac );
							// update UI
							updateUI( );
						}
					}
				}
			}
		}

		/// <summary>
		/// The callback is cleared before it runs, so repeated taps, or a handler that triggers
		/// another close, cannot invoke it twice. A null id means closing without a target entry.
		/// </summary>
		private void callCloseCallback (string _id)
		{
			if ( config != null && config.ClosedCallback != null ) {
				System.Action<string> closeCb = config.ClosedCallback;
				config.ClosedCallback = null; // ensure calling only once
				closeCb( _id );
			}
		}

		/// <summary>
		/// A background tap closes with no target, unless the upgrade animation is playing.
		/// </summary>
		private void onclickCatcher ()
		{
			if ( !clickingAllowed( ) ) {
				return;
			}

			callCloseCallback( null );
		}

		/// <summary>
		/// The hardware back button behaves like a background tap.
		/// </summary>
		private void onBackButton ()
		{
			onclickCatcher( );
		}

		/// <summary>
		/// Shows exactly one group, by priority: maxed level, then no internet, then clock drift,
		/// then another entry researching, then this entry researching (buttons), then a missing
		/// parent, then missing minerals, and otherwise the buttons.
		/// </summary>
		void updateWarnings ()
		{
			bool hasServerResponse = BrabeMexService.Instance.HasServerResponse;
			// Connected means a server response exists and LastServerResponse is under 10 minutes
			// in absolute value. The clock is trusted when it differs from server time by under 15
			// minutes, so a 20-minute drift shows TimeDiffGroup.
			bool hasInternet = hasServerResponse && Math.Abs( BrabeMexService.Instance.LastServerResponse.TotalMinutes ) < 10;
			bool timeDiffSafe = Math.Abs( BrabeMexService.Instance.ServerTimeDiff.TotalMinutes ) < 15;

			bool isMaxedLevel = false;
			bool isResearching = false;
			bool isCurrentResearch = false;
			bool needMinerals = false;
			bool needParent = false;
			bool isClaimable = false;
			if ( config != null ) {
				TechtreeEntryConfig techtreeEntryConfig = config.TechtreeConfig;
				int level = techtreeEntryConfig.GetLevel( TransactionDBManager.Instance.ShipData );
				isMaxedLevel = techtreeEntryConfig.IsMaxedLevel( level );
				string category = techtreeEntryConfig.Category.ToString( );
				bool hasEntry = TransactionDBManager.Instance.Statistics.timers.HasEntry( category );
				string id = TransactionDBManager.Instance.Statistics.timers.GetId( category );
				isCurrentResearch = hasEntry;
				isResearching = hasEntry && id != techtreeEntryConfig.Id;
				isCurrentResearch = hasEntry && id == techtreeEntryConfig.Id;

				// if the other is not researching, it might be finished but not claimed
				if ( hasEntry && id == techtreeEntryConfig.Id ) {
					double remaining = TransactionDBManager.Instance.Statistics.timers.GetTimeLeft( category, DateTime.UtcNow ).TotalSeconds;
					if ( remaining <= 0 ) {
						isClaimable = true;
						// A finished but unclaimed research must still offer the claim button, so
						// the maxed group is suppressed while the research waits to be claimed.
						isMaxedLevel = false;
					}
				}

				// set other research callback
				if ( isResearching ) {
					// Shows the icon of the other entry that holds the timer, loading the asset
					// synchronously first.
					TechtreeEntryConfig currentResearchConfig = TechtreeManager.Instance.GetById( id );
					if ( currentResearchConfig != null ) {
						AssetCache.Instance.EnsureSync( currentResearchConfig.Image );
						CurrentResearchImage.sprite = AssetCache.Instance.GetObject<Sprite>( currentResearchConfig.Image );
					}
				}

				if ( !isMaxedLevel ) {
					// Set diamond warning
					TechtreeLevel nextLevelData = techtreeEntryConfig.GetLevelData( level + 1 );
					// Any single cost the wallet cannot cover raises the minerals warning.
					for ( int i = 0 ; i < nextLevelData.Costs.Count ; ++i ) {
						TechtreeCostEntry costEntry = nextLevelData.Costs[ i ];
						if ( WalletManager.Instance.GetItemCount( costEntry.ItemType ) < costEntry.Amount ) {
							needMinerals = true;
							break;
						}
					}

					// Set parent data
					for ( int i = 0 ; i < nextLevelData.Parents.Count ; ++i ) {
						TechtreeParentsEntry parent = nextLevelData.Parents[ i ];
						int parentLevel = parent.Parent.GetLevel( TransactionDBManager.Instance.ShipData );
						// Only the first unmet parent is described, with its name and required
						// level.
						if ( parentLevel < parent.Level ) {
							needParent = true;
							ParentResearchDescription.SetText( parent.Parent.Name.LocalizedText, parent.Level.ToString( ) );
							AssetCache.Instance.EnsureSync( parent.Parent.Image );
							ParentResearchImage.sprite = AssetCache.Instance.GetObject<Sprite>( parent.Parent.Image );
							break;
						}
					}
				}
			}

			// SyncGroup is hidden on every pass.
			SyncGroup.SetActive( false );
			if ( isMaxedLevel ) {
				MaxedGroup.SetActive( true );
				NoInernetGroup.SetActive( false );
				TimeDiffGroup.SetActive( false );
				ButtonGroup.SetActive( false );
				ResearchInProgressGroup.SetActive( false );
				MineralsNeededGroup.SetActive( false );
				ParentResearchNeededGroup.SetActive( false );
			}
			else {
				MaxedGroup.SetActive( false );
				NoInernetGroup.SetActive( !hasInternet );
				TimeDiffGroup.SetActive( hasInternet && !timeDiffSafe );
				// Reads the states just set, so either connection warning hides every action
				// group.
				if ( NoInernetGroup.activeSelf || TimeDiffGroup.activeSelf ) {
					ButtonGroup.SetActive( false );
					ResearchInProgressGroup.SetActive( false );
					MineralsNeededGroup.SetActive( false );
					ParentResearchNeededGroup.SetActive( false );
				}
				else {
					if ( isResearching ) {
						ResearchInProgressGroup.SetActive( true );
						ButtonGroup.SetActive( false );
						MineralsNeededGroup.SetActive( false );
						ParentResearchNeededGroup.SetActive( false );
					}
					else {
						ResearchInProgressGroup.SetActive( false );
						if ( isCurrentResearch ) {
							ButtonGroup.SetActive( true );
							MineralsNeededGroup.SetActive( false );
							ParentResearchNeededGroup.SetActive( false );
						}
						else {
							// A missing parent takes precedence over missing minerals; the buttons
							// appear only when neither is missing.
							ParentResearchNeededGroup.SetActive( needParent );
							MineralsNeededGroup.SetActive( !needParent && needMinerals );
							ButtonGroup.SetActive( !needParent && !needMinerals );
						}
					}

				}
			}

		}

		/// <summary>
		/// Picks the claim, speed-up or upgrade button from the timer state, and hides all three
		/// when offline or when the clock drifts. The watch button shows a spinner until an ad is
		/// available and stays disabled while an ad is being watched.
		/// </summary>
		void updateButtons ()
		{
			bool adAviable = IronSrcHelper.Instance.IsAdAvailable( "ResearchSpeedup30" );
			WatchLoadingspinnerUI.SetActive( !adAviable );
			WatchTextUI.SetActive( adAviable );
			WatchButton.Button.interactable = adAviable && !IronSrcHelper.Instance.IsWatching;
			bool hasServerResponse = BrabeMexService.Instance.HasServerResponse;
			bool hasInternet = hasServerResponse && Math.Abs( BrabeMexService.Instance.LastServerResponse.TotalMinutes ) < 10;
			bool timeDiffSafe = Math.Abs( BrabeMexService.Instance.ServerTimeDiff.TotalMinutes ) < 15;
			if ( !timeDiffSafe || !hasInternet ) {
				SpeedUpGroup.gameObject.SetActive( false );
				ClaimButton.gameObject.SetActive( false );
				UpgradeButton.gameObject.SetActive( false );
			}
			else {
				if ( config != null ) {
					TechtreeEntryConfig techtreeEntryConfig = config.TechtreeConfig;
					string category = techtreeEntryConfig.Category.ToString( );
					bool hasEntry = TransactionDBManager.Instance.Statistics.timers.HasEntry( category );
					string id = TransactionDBManager.Instance.Statistics.timers.GetId( category );
					if ( hasEntry && id == techtreeEntryConfig.Id ) {
						DateTime now = DateTime.UtcNow;
						double remaining = TransactionDBManager.Instance.Statistics.timers.GetTimeLeft( category, now ).TotalSeconds;
						if ( remaining <= 0 ) {
							ClaimButton.gameObject.SetActive( true );
							UpgradeButton.gameObject.SetActive( false );
							SpeedUpGroup.gameObject.SetActive( false );
						}
						else {
							SpeedUpGroup.gameObject.SetActive( true );
							ClaimButton.gameObject.SetActive( false );
							UpgradeButton.gameObject.SetActive( false );
							// set cost
							double cost = getSpeedUpCost( );
							// CrystalUI or FreeUI is shown depending on whether the remaining time
							// still costs crystals.
							SpeedUpCostLabel.text = GameUtil.DoubleToFormatedString( cost, false );
							CrystalUI.SetActive( cost > 0 );
							FreeUI.SetActive( cost <= 0 );
						}
					}
					else if ( hasEntry ) {
						UpgradeButton.gameObject.SetActive( false );
						ClaimButton.gameObject.SetActive( false );
						SpeedUpGroup.gameObject.SetActive( false );
					}
					else {
						UpgradeButton.gameObject.SetActive( true );
						ClaimButton.gameObject.SetActive( false );
						SpeedUpGroup.gameObject.SetActive( false );
					}
				}
			}
		}

		/// <summary>
		/// Re-evaluated every frame, so the end of a countdown, connectivity changes and ad
		/// availability appear without any event.
		/// </summary>
		void Update ()
		{
			updateWarnings( );
			updateButtons( );
		}

		/// <summary>
		/// Full redraw: the progress panel replaces the cost panel while this entry holds the
		/// timer, and the cost panel is hidden at max level. It runs after Init and after each
		/// successful transaction, then refreshes the warnings and buttons.
		/// </summary>
		private void updateUI ()
		{
			if ( config != null ) {
				TechtreeEntryConfig techtreeEntryConfig = config.TechtreeConfig;
				infoUI.SetConfig( techtreeEntryConfig );
				int level = techtreeEntryConfig.GetLevel( TransactionDBManager.Instance.ShipData );
				bool hasEntry = TransactionDBManager.Instance.Statistics.timers.HasEntry( techtreeEntryConfig.Category.ToString( ) );
				string id = TransactionDBManager.Instance.Statistics.timers.GetId( techtreeEntryConfig.Category.ToString( ) );
				if ( hasEntry && id == techtreeEntryConfig.Id ) {
					costUI.gameObject.SetActive( false );
					progressUI.gameObject.SetActive( true );
					progressUI.SetConfig( techtreeEntryConfig );
				}
				else {
					progressUI.gameObject.SetActive( false );
					costUI.gameObject.SetActive( !techtreeEntryConfig.IsMaxedLevel( level ) );
					costUI.SetConfig( techtreeEntryConfig );
				}
				UpgradeButton.Button.interactable = !techtreeEntryConfig.IsMaxedLevel( level ) &&
					techtreeEntryConfig.CanUpgrade( TransactionDBManager.Instance.ShipData, TransactionDBManager.Instance.Inventory );
			}
			updateWarnings( );
			updateButtons( );
		}

		/// <summary>
		/// A non-Config argument leaves config null, so nothing entry-specific is drawn.
		/// </summary>
		public override void Init (object _data)
		{
			config = _data as Config;

			updateUI( );
		}

		public override void Show (bool _firstTime)
		{
		}

		/// <summary>
		/// There is no fade; the callbacks run immediately.
		/// </summary>
		public override void FadeIn (System.Action _callback)
		{
			_callback( );
		}

		public override void FadeOut (System.Action _callback)
		{
			_callback( );
		}

		/// <summary>
		/// Nothing is saved: Serialize returns a fixed SerializableData and Deserialize ignores its
		/// input.
		/// </summary>
		public override SerializableData Serialize ()
		{
			return new SerializableData( 1 );
		}

		public override void Deserialize (SerializableData _data)
		{
		}

		/// <summary>
		/// Passed to Init. ClosedCallback receives the entry id to open next, or null, and is
		/// cleared after its single call.
		/// </summary>
		public class Config {
			public TechtreeEntryConfig TechtreeConfig;
			public System.Action<string> ClosedCallback = null;
		}
	}
}
