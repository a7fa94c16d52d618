using UnityEngine;
using System;
using System.Collections.Generic;

namespace aldetor.ui
{
	/// <summary>
	/// One per UI layer (Menu, UiFx, UiFxOverlay, Tutorial). Holds a stack of screens and a
	/// separate stack of overlays. Instances come from PooledObjectManager and are parented under
	/// this GameObject.
	/// A covered screen keeps only its stack entry (prefab, config, Serialize() data) and its
	/// instance goes back to the pool after its fade-out; when it is uncovered, a pooled instance
	/// gets Init(config), Deserialize(data), Show(false) and FadeIn. So every Show follows a fresh
	/// Reset/Init, as the screens that subscribe in Show and unsubscribe on release expect.
	/// The stacks change at once when a push or pop is called, so ScreenCount and CurrentScreen
	/// are up to date right after the call; the fades only decide when an instance goes back to
	/// the pool.
	/// </summary>
	public class ScreenController : MonoBehaviour
	{
		/// <summary>
		/// Stored as an int by ScreenCondition, so the order must stay.
		/// </summary>
		public enum ScreenType
		{
			Menu,
			UiFx,
			UiFxOverlay,
			Tutorial
		}

		private static Dictionary<ScreenType, ScreenController> instances = new Dictionary<ScreenType, ScreenController>();

		/// <summary>
		/// The layer this controller registers for in Awake.
		/// </summary>
		public ScreenType Type = ScreenType.Menu;

		private List<ScreenStackEntry> screens = new List<ScreenStackEntry>();
		private List<ScreenStackEntry> overlays = new List<ScreenStackEntry>();
		// Entries hold the prefab and its config until the current screen closes.
		private List<ScreenStackEntry> queuedScreens = new List<ScreenStackEntry>();
		// The prefab each open entry was made from, to make it again when it is uncovered.
		private Dictionary<ScreenStackEntry, IScreen> prefabs = new Dictionary<ScreenStackEntry, IScreen>();
		// One token per covered entry whose fade-out has not ended; a fade-out that ends after
		// its entry was uncovered (or covered again) finds another token and does nothing.
		private Dictionary<ScreenStackEntry, object> pendingCovers = new Dictionary<ScreenStackEntry, object>();

		/// <summary>
		/// Null while no controller of that type is awake.
		/// </summary>
		public static ScreenController GetByType( ScreenType _type )
		{
			ScreenController controller;
			if( instances.TryGetValue( _type, out controller ) )
			{
				return controller;
			}
			return null;
		}

		public static ScreenController MenuInstance
		{
			get
			{
				return GetByType( ScreenType.Menu );
			}
		}

		public static ScreenController UiFxInstance
		{
			get
			{
				return GetByType( ScreenType.UiFx );
			}
		}

		public static ScreenController UiFxOverlayInstance
		{
			get
			{
				return GetByType( ScreenType.UiFxOverlay );
			}
		}

		public static ScreenController TutorialInstance
		{
			get
			{
				return GetByType( ScreenType.Tutorial );
			}
		}

		/// <summary>
		/// Screens on the stack, overlays and queued screens not counted.
		/// </summary>
		public int ScreenCount
		{
			get
			{
				return screens.Count;
			}
		}

		/// <summary>
		/// The top of the screen stack, or null.
		/// </summary>
		public IScreen CurrentScreen
		{
			get
			{
				if( screens.Count == 0 )
				{
					return null;
				}
				return screens[screens.Count - 1].screen;
			}
		}

		/// <summary>
		/// The top of the overlay stack, or null.
		/// </summary>
		public IScreen CurrentOverlay
		{
			get
			{
				if( overlays.Count == 0 )
				{
					return null;
				}
				return overlays[overlays.Count - 1].screen;
			}
		}

		void Awake()
		{
			// The controller awoken last holds the slot, so a newly loaded scene's layer is the
			// one callers reach.
			instances[Type] = this;
		}

		void OnDestroy()
		{
			// Only clears the slot when it still points at this controller.
			ScreenController controller;
			if( instances.TryGetValue( Type, out controller ) && controller == this )
			{
				instances.Remove( Type );
			}
		}

		/// <summary>
		/// The Prefetchable id of the current screen, null when there is none. ScreenCondition
		/// compares it with WeakPrefetchableReference.PrefetchableId.
		/// </summary>
		public string GetCurrentScreenId()
		{
			IScreen current = CurrentScreen;
			if( current == null )
			{
				return null;
			}
			return current.GetScreenId();
		}

		/// <summary>
		/// Covers the current screen (its Serialize() is kept, then it fades out and is
		/// deactivated) and shows an instance of the prefab with Init(_config), Show(true) and
		/// FadeIn.
		/// </summary>
		public void PushScreen( IScreen _prefab, object _config = null )
		{
			if( _prefab == null )
			{
				Debug.LogError( "PushScreen without a screen prefab" );
				return;
			}

			IScreen screen = spawnScreen( _prefab );
			if( screen != null )
			{
				coverCurrentScreen();
				openScreen( screens, _prefab, screen, _config );
			}
		}

		public void PushScreen( WeakPrefetchableReference _reference, object _config )
		{
			IScreen prefab = loadScreen( _reference );
			if( prefab != null )
			{
				PushScreen( prefab, _config );
			}
		}

		/// <summary>
		/// Shows an instance of the prefab above the screens and the other overlays. Nothing below
		/// it is covered, serialized or hidden.
		/// </summary>
		public void PushOverlay( IScreen _prefab, object _config )
		{
			if( _prefab == null )
			{
				Debug.LogError( "PushOverlay without a screen prefab" );
				return;
			}

			IScreen screen = spawnScreen( _prefab );
			if( screen != null )
			{
				openScreen( overlays, _prefab, screen, _config );
			}
		}

		public void PushOverlay( WeakPrefetchableReference _reference, object _config )
		{
			IScreen prefab = loadScreen( _reference );
			if( prefab != null )
			{
				PushOverlay( prefab, _config );
			}
		}

		/// <summary>
		/// Shows the prefab at once when no screen is open; otherwise it waits until the current
		/// screen closes, and queued screens come in the order they were queued.
		/// </summary>
		public void QueueScreen( IScreen _prefab, object _config )
		{
			if( _prefab == null )
			{
				Debug.LogError( "QueueScreen without a screen prefab" );
				return;
			}

			if( screens.Count == 0 )
			{
				PushScreen( _prefab, _config );
				return;
			}

			ScreenStackEntry entry = new ScreenStackEntry();
			entry.screen = _prefab;
			entry.config = _config;
			queuedScreens.Add( entry );
		}

		/// <summary>
		/// Takes the top screen off the stack, then shows the next queued screen or, without one,
		/// brings back the screen below with Deserialize, Show(false) and FadeIn. The top screen
		/// fades out and goes back to the pool; _callback runs after that. With no screen open,
		/// _callback runs at once.
		/// </summary>
		public void PopScreen( Action _callback = null )
		{
			if( screens.Count == 0 )
			{
				if( _callback != null )
				{
					_callback();
				}
				return;
			}

			ScreenStackEntry top = screens[screens.Count - 1];
			screens.RemoveAt( screens.Count - 1 );
			prefabs.Remove( top );
			trackHide( top.screen );

			// The screen that takes the top place is settled before the closing screen's
			// callbacks run, so a push from inside _callback covers it like any other.
			// The screen below stays covered, with the data it was serialized with, while a
			// queued screen is shown over it.
			bool shownQueued = false;
			while( !shownQueued && queuedScreens.Count > 0 )
			{
				ScreenStackEntry queued = queuedScreens[0];
				queuedScreens.RemoveAt( 0 );
				IScreen screen = spawnScreen( queued.screen );
				if( screen != null )
				{
					openScreen( screens, queued.screen, screen, queued.config );
					shownQueued = true;
				}
			}
			if( !shownQueued && screens.Count > 0 )
			{
				restoreScreen( screens[screens.Count - 1] );
			}

			closeScreen( top.screen, _callback );
		}

		/// <summary>
		/// Takes the top overlay off its stack, fades it out and releases it; _callback runs after
		/// that. The screen stack is not touched. With no overlay open, _callback runs at once.
		/// </summary>
		public void PopOverlay( Action _callback = null )
		{
			if( overlays.Count == 0 )
			{
				if( _callback != null )
				{
					_callback();
				}
				return;
			}

			ScreenStackEntry top = overlays[overlays.Count - 1];
			overlays.RemoveAt( overlays.Count - 1 );
			prefabs.Remove( top );
			trackHide( top.screen );

			closeScreen( top.screen, _callback );
		}

		/// <summary>
		/// Releases every screen and overlay of this controller at once, without fades, and drops
		/// the queued screens, so the next push starts on an empty layer.
		/// </summary>
		public void ClearScreens()
		{
			queuedScreens.Clear();

			// The stacks are emptied before anything is released, so release handlers that pop
			// find nothing left to pop.
			List<ScreenStackEntry> oldOverlays = new List<ScreenStackEntry>( overlays );
			List<ScreenStackEntry> oldScreens = new List<ScreenStackEntry>( screens );
			overlays.Clear();
			screens.Clear();
			prefabs.Clear();
			pendingCovers.Clear();

			for( int i = oldOverlays.Count - 1; i >= 0; i-- )
			{
				trackHide( oldOverlays[i].screen );
				releaseScreen( oldOverlays[i].screen );
			}

			for( int i = oldScreens.Count - 1; i >= 0; i-- )
			{
				// Covered screens were reported hidden when they were covered; those whose
				// fade-out has not ended still hold their instance.
				if( i == oldScreens.Count - 1 )
				{
					trackHide( oldScreens[i].screen );
				}
				releaseScreen( oldScreens[i].screen );
				oldScreens[i].screen = null;
			}
		}

		/// <summary>
		/// Loads the referenced prefab synchronously through the AssetCache. Null, with an error,
		/// when it is not assigned or carries no IScreen.
		/// </summary>
		private IScreen loadScreen( WeakPrefetchableReference _reference )
		{
			if( _reference == null || !_reference.IsAssigned )
			{
				Debug.LogError( "Screen reference is not assigned" );
				return null;
			}

			AssetCache.Instance.EnsureSync( _reference );
			Prefetchable prefetchable = AssetCache.Instance.GetObject<Prefetchable>( _reference );
			IScreen prefab = null;
			if( prefetchable != null )
			{
				prefab = prefetchable.GetComponent<IScreen>();
			}

			if( prefab == null )
			{
				Debug.LogError( "No screen at " + _reference.Path );
			}
			return prefab;
		}

		/// <summary>
		/// Takes an instance of the prefab from the pool (which calls IPoolingAware.Reset), puts it
		/// under this controller on top of its siblings and gives it this controller.
		/// </summary>
		private IScreen spawnScreen( IScreen _prefab )
		{
			Prefetchable prefetchable = _prefab.GetComponent<Prefetchable>();
			if( prefetchable == null )
			{
				Debug.LogError( "Screen " + _prefab.name + " is not a Prefetchable" );
				return null;
			}

			GameObject go = PooledObjectManager.Instance.GetObject( prefetchable );
			if( go == null )
			{
				return null;
			}
			go.transform.SetParent( transform, false );
			go.transform.SetAsLastSibling();

			IScreen screen = go.GetComponent<IScreen>();
			screen.ScreenController = this;
			return screen;
		}

		/// <summary>
		/// Runs Init, Show(true) and FadeIn on a new instance. The entry is on the stack before
		/// Init runs, so the new screen is already current there.
		/// </summary>
		private void openScreen( List<ScreenStackEntry> _stack, IScreen _prefab, IScreen _screen, object _config )
		{
			ScreenStackEntry entry = new ScreenStackEntry();
			entry.screen = _screen;
			entry.config = _config;
			_stack.Add( entry );
			prefabs[entry] = _prefab;

			// Overlays stay drawn above the screens.
			for( int i = 0; i < overlays.Count; i++ )
			{
				if( overlays[i].screen != null )
				{
					overlays[i].screen.transform.SetAsLastSibling();
				}
			}

			_screen.Init( _config );
			_screen.Show( true );
			trackShow( _screen );
			// Nothing waits for a screen's fade-in.
			_screen.FadeIn( delegate
			{
			} );
		}

		/// <summary>
		/// Keeps the current screen's Serialize() in its entry, fades it out and then releases its
		/// instance, unless the entry was uncovered before the fade ended.
		/// </summary>
		private void coverCurrentScreen()
		{
			if( screens.Count == 0 )
			{
				return;
			}

			ScreenStackEntry entry = screens[screens.Count - 1];
			IScreen screen = entry.screen;
			if( screen == null )
			{
				return;
			}

			entry.serializedData = screen.Serialize();
			trackHide( screen );

			object token = new object();
			pendingCovers[entry] = token;
			screen.FadeOut( delegate
			{
				object current;
				if( pendingCovers.TryGetValue( entry, out current ) && current == token )
				{
					pendingCovers.Remove( entry );
					entry.screen = null;
					releaseScreen( screen );
				}
			} );
		}

		/// <summary>
		/// Gives the entry a pooled instance of its prefab again and runs Init with its config,
		/// Deserialize with the data kept when it was covered, Show(false) and FadeIn.
		/// </summary>
		private void restoreScreen( ScreenStackEntry _entry )
		{
			// A fade-out still running is cut short, so the screen comes back through the pool
			// like any other.
			pendingCovers.Remove( _entry );
			if( _entry.screen != null )
			{
				releaseScreen( _entry.screen );
				_entry.screen = null;
			}

			IScreen prefab;
			if( !prefabs.TryGetValue( _entry, out prefab ) || prefab == null )
			{
				return;
			}

			IScreen screen = spawnScreen( prefab );
			if( screen == null )
			{
				return;
			}

			_entry.screen = screen;
			screen.Init( _entry.config );
			if( _entry.serializedData != null )
			{
				screen.Deserialize( _entry.serializedData );
			}
			screen.Show( false );
			trackShow( screen );
			screen.FadeIn( delegate
			{
			} );
		}

		/// <summary>
		/// FadeOut, then release and _callback, once even if the screen calls back twice.
		/// </summary>
		private void closeScreen( IScreen _screen, Action _callback )
		{
			if( _screen == null )
			{
				if( _callback != null )
				{
					_callback();
				}
				return;
			}

			bool closed = false;
			_screen.FadeOut( delegate
			{
				if( closed )
				{
					return;
				}
				closed = true;

				releaseScreen( _screen );
				if( _callback != null )
				{
					_callback();
				}
			} );
		}

		private void releaseScreen( IScreen _screen )
		{
			// A screen destroyed with its scene has nothing left to release.
			if( _screen != null )
			{
				PooledObjectManager.Instance.ReleaseObject( _screen.gameObject );
			}
		}

		private void trackShow( IScreen _screen )
		{
			if( _screen != null )
			{
				UserBehaviourTracker.Instance.TrackShowScreen( _screen.GetScreenId() );
			}
		}

		private void trackHide( IScreen _screen )
		{
			if( _screen != null )
			{
				UserBehaviourTracker.Instance.TrackHideScreen( _screen.GetScreenId() );
			}
		}
	}
}
