/*
 * Bridges the game to an Android Java plugin for Google Play sign-in, connection, leaderboards and
 * achievements. The lazy singleton constructor creates a persistent GameObject carrying
 * GooglePlayReceiver, passes its name to the Java side so native code can send messages to it, and
 * subscribes to its events. Most members forward directly to the Java object. Connect callbacks
 * are held until the receiver reports a connection change, and sign-in changes are written to
 * GooglePlaySettingsManager before SignInStateChanged fires.
 */
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.gpsm
{
	public class GooglePlayPlugin
	{
		private static GooglePlayPlugin instance;
		private AndroidJavaObject pluginObject;
		private List<System.Action> connectStatusCallbacks = new List<System.Action> ();

		public GooglePlayPlugin ()
		{
			// The receiver object survives scene loads so messages from Java keep arriving; its
			// name is what SetUnityReceiverObject receives below.
			GameObject callbackObject = new GameObject ("GooglePlayPluginReceiver");
			GooglePlayReceiver rec = callbackObject.AddComponent<GooglePlayReceiver> ();
			rec.SignInStatusChanged += this.onSignInStatusChanged;
			rec.ConnectStatusChanged += this.onConnectStatusChanged;

			GameObject.DontDestroyOnLoad (callbackObject);

			// init java class
			AndroidJavaClass cls = new AndroidJavaClass ("com.aldetorgames.gplaysupport.GooglePlayPlugin");
			this.pluginObject = cls.CallStatic<AndroidJavaObject> ("GetInstance");
			this.pluginObject.Call ("SetUnityReceiverObject", callbackObject.name);
			this.pluginObject.Call("SetWebClientId", "YOUR_WEB_CLIENT_ID.apps.googleusercontent.com");
		}
			

		public static GooglePlayPlugin Instance {
			get {
				if (GooglePlayPlugin.instance == null) {
					GooglePlayPlugin.instance = new GooglePlayPlugin ();
				}
				return GooglePlayPlugin.instance;
			}
		}

		public void RegisterClientConnectCallback(System.Action _action)
		{
			// An already connected client runs the action immediately instead of queuing it.
			if (this.Connected)
			{
				_action();
			}
			else
			{
				this.connectStatusCallbacks.Add(_action);
			}
		}

		void onConnectStatusChanged()
		{
			// Swapping in a new list before running the actions means an action registered during
			// this loop, while still disconnected, lands in the fresh list for the next change.
			// Queued actions run after a failed connection too, because both receiver connect
			// messages lead here.
			List<System.Action> toExecute = this.connectStatusCallbacks;
			this.connectStatusCallbacks = new List<System.Action>();
			for (int i = 0; i < toExecute.Count; ++i)
			{
				toExecute[i]();
			}
		}


		public void Connect()
		{
			this.pluginObject.Call ("Connect");
		}

		public bool Connected
		{
			get { return this.pluginObject.Call<bool> ("IsConnected"); }
		}

		public bool Connecting
		{
			get { return this.pluginObject.Call<bool>("IsConnecting"); }
		}
			

		public void SignIn ()
		{
			this.pluginObject.Call ("SignIn");
		}

		public void SignInSilent ()
		{
			this.pluginObject.Call ("SignInSilent");
		}

		public void SignOut ()
		{
			// The stored preference is set to false before signing out, so IsAutoSignIn returns
			// false afterwards.
			aldetor.GooglePlaySettingsManager.Instance.SetSignedIn(false);
			this.pluginObject.Call ("SignOut");
		}

		public bool IsSignedIn {
			get {
				return this.pluginObject.Call<bool> ("IsSignedIn");
			}
		}

		public bool IsSigningIn
		{
			get { return this.pluginObject.Call<bool> ("IsSigningIn"); }
		}

		/// <summary>
		/// The static members use the separate utility class and do not touch Instance, so they
		/// work before the plugin object is created.
		/// </summary>
		public static bool IsInstalled 
		{
			get 
			{
				AndroidJavaClass cls = new AndroidJavaClass ("com.aldetorgames.gplaysupport.GPlayUtil");
				return cls.CallStatic<bool>("IsGooglePlayInstalled");
			}
		}

		public static bool CanBeInstalled 
		{
			get 
			{
				AndroidJavaClass cls = new AndroidJavaClass ("com.aldetorgames.gplaysupport.GPlayUtil");
				return cls.CallStatic<bool>("CanGooglePlayBeInstalled");
			}
		}

		public static void FixInstallation()
		{
			AndroidJavaClass cls = new AndroidJavaClass ("com.aldetorgames.gplaysupport.GPlayUtil");
			cls.CallStatic ("FixGooglePlay");
		}

		/// <summary>
		/// Gets the ID token.
		/// </summary>
		/// <value>The ID token.</value>
		public string IdToken {
			get { return this.pluginObject.Call<string> ("GetIdToken"); }
		}

		/// <summary>
		/// Gets the display name.
		/// </summary>
		public string DisplayName {
			get { return this.pluginObject.Call<string> ("GetName"); }
		}

		public event System.Action SignInStateChanged;
		void onSignInStatusChanged()
		{
			Debug.Log("Sign in status changed: " + this.IsSignedIn);
			// Every status change stores the current signed-in state, so IsAutoSignIn follows the
			// last reported outcome.
			aldetor.GooglePlaySettingsManager.Instance.SetSignedIn(this.IsSignedIn);
			if (this.SignInStateChanged != null)
			{
				this.SignInStateChanged ();
			}
		}


		// leaderboards
		public void SubmitLeaderboard (string _id, long _score)
		{
			this.pluginObject.Call ("SubmitLeaderboard", _id, _score);
		}

		public void ShowLeaderboards ()
		{
			this.pluginObject.Call ("ShowLeaderboards");
		}


		// achievements
		public void UnlockAchievement (string _id)
		{
			this.pluginObject.Call ("UnlockAchievement", _id);
		}

		public void ShowAchievements ()
		{
			this.pluginObject.Call ("ShowAchievements");
		}
	}

	/// <summary>
	/// Its public one-string methods are the message targets for the Java side; only notify uses
	/// the _text argument.
	/// </summary>
	public class GooglePlayReceiver : MonoBehaviour
	{
		// start api
		public void onAPIClientConnected (string _text)
		{		
			Debug.Log ("API connected!");
            this.onConnectStatusChanged(_text);
		}


		/// <summary>
		/// A failed connection raises the same ConnectStatusChanged event as a successful one.
		/// </summary>
		public void onAPIClientConnectionFailed (string _text)
		{
			Debug.Log ("API connection failed!");
            this.onConnectStatusChanged(_text);
		}


		// sign in
		public event System.Action SignInStatusChanged;
		public void onSignInStatusChanged (string _text)
		{
			if (this.SignInStatusChanged != null) {
				this.SignInStatusChanged ();
			}
		}

        public event System.Action ConnectStatusChanged;
        public void onConnectStatusChanged(string _text)
        {
            if (this.ConnectStatusChanged != null)
            {
                this.ConnectStatusChanged();
            }
        }


		public void notify (string _text)
		{
			Debug.Log ("Notified: " + base.gameObject.name + " " + _text);
		}
	}
}
