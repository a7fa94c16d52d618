/*
 * Buffers user-behaviour events as serialized records in an in-memory stream and periodically
 * ships the buffer, base64-encoded, as a transaction. A lazily created singleton registers a
 * realtime tick with TimeManager. Each tick counts frames for an FPS event and tries to flush.
 * Public Track methods are gated by ShouldTrack and append to the current stream. Tap tracking
 * pairs a down with the later up for the same finger.
 */
using UnityEngine;
using System.Collections.Generic;
using aldetor;
using aldetor.tracking;
using System.IO;
using System;

using aldetor.transaction;

public class UserBehaviourTracker
{
	private static UserBehaviourTracker instance = null;
	private MemoryStream memstream;
	private DataStream stream;

	private DateTime lastSerialization;

	// FPS tracking
	private float timecounter;
	private int fps;
	private float elapsedTime;

	private Dictionary<int, TouchInfo> touchCache = new Dictionary<int, TouchInfo>();

	private UserBehaviourTracker()
	{
		memstream = new MemoryStream( 0 );
		stream = new DataStream( memstream );

		lastSerialization = DateTime.UtcNow;

		TimeManager.Instance.AddRealtimeCallback( realTimeCallback );
	}

	public static UserBehaviourTracker Instance
	{
		get
		{
			if( instance == null )
			{
				instance = new UserBehaviourTracker();
			}
			return instance;
		}
	}

	/// <summary>
	/// Called every realtime tick with its delta. Once more than a second has accumulated, the tick
	/// count is reported as FPS and whole seconds are removed, keeping the fraction: 1.02 s leaves
	/// 0.02 s, and 2.5 s after a long stall leaves 0.5 s with a single FPS event.
	/// </summary>
	private void realTimeCallback( float _dt )
	{
		fps++;
		elapsedTime += _dt;
		if( elapsedTime > 1.0f )
		{
			TrackFPS( fps );
			while( elapsedTime > 1.0f )
			{
				elapsedTime--;
			}
			fps = 0;
		}

		if( memstream.Length > 0 )
		{
			sendTrackingData( false );
		}
	}

	private void sendTrackingData( bool _force )
	{
		// With no live transaction yet, nothing is sent, even when forced, and events keep
		// accumulating in the stream.
		if( TransactionDBManager.Instance.LatestLiveTransaction == 0 )
			return;

		// Flushes when forced, when more than 10 seconds have passed since the last flush, or once
		// the buffer reaches 1024 bytes.
		if( _force || DateTime.UtcNow.Subtract( lastSerialization ).TotalSeconds > 10.0 || memstream.Length >= 1024 )
		{
			string serializedTracking = serializeStream();
			UserBehaviourTransaction transaction = new UserBehaviourTransaction( serializedTracking );
			TransactionDBManager.Instance.ApplyTransaction( transaction );

			lastSerialization = DateTime.UtcNow;
		}
	}

	private string serializeStream()
	{
		// The stream is replaced before encoding, so events tracked afterwards go to the fresh
		// buffer.
		MemoryStream oldstream = memstream;
		memstream = new MemoryStream();
		stream = new DataStream( memstream );

		byte[] bytes = oldstream.ToArray();

		return Convert.ToBase64String( bytes );
	}

	private bool ShouldTrack
	{
		get
		{
			// Events are recorded only while the progress dimension is 1 or lower.
			return GameProgressManager.Instance.Dimension <= 1;
		}
	}

	private void trackEvent( UBEvent _event )
	{
		UBEventUtil.Serialize( stream, _event );
	}

	public void TrackSessionStart( string _context )
	{
		if( !ShouldTrack )
			return;

		UBSessionStartEvent_v2 evt = new UBSessionStartEvent_v2( DateTime.Now, _context, Screen.width, Screen.height );
		String ab = "<unknown>";
		if( GameContext.Instance != null )
		{
			ab = GameContext.Instance.ABGroup;
		}
		evt.setABGroup( ab );
		evt.SetPlatform( Application.platform.ToString() );
		evt.SetModel( SystemInfo.deviceModel );
		trackEvent( evt );
	}

	public void TrackSessionEnd()
	{
		if( !ShouldTrack )
			return;

		UBSessionEndEvent evt = new UBSessionEndEvent( DateTime.Now );
		trackEvent( evt );
		sendTrackingData( true );
	}

	public void TrackUIClick( string _name, Vector2 _uiPosition )
	{
		if( !ShouldTrack )
			return;

		UBUIClickEvent evt = new UBUIClickEvent( DateTime.Now, _name, _uiPosition );
		trackEvent( evt );
	}

	public void TrackTapDown( int _fingerId, Vector2 _uiPosition )
	{
		if( !ShouldTrack )
			return;

		TouchInfo ti = new TouchInfo();
		ti.pos = _uiPosition;
		ti.time = DateTime.Now;
		if( touchCache.ContainsKey( _fingerId ) )
		{
			touchCache[_fingerId] = ti;
		} else
		{
			touchCache.Add( _fingerId, ti );
		}
	}

	public void TrackTapUp( int _fingerId, Vector2 _uiPosition )
	{
		if( !ShouldTrack )
			return;

		// A tap-up whose tap-down was not recorded produces no event. The cache entry is kept
		// after the up, so a later up without a new down measures from the same start.
		if( touchCache.ContainsKey( _fingerId ) )
		{
			TouchInfo ti = touchCache[_fingerId];
			float duration = (float)DateTime.Now.Subtract( ti.time ).TotalSeconds;
			UBTapEvent evt = new UBTapEvent( ti.time, duration, ti.pos, _uiPosition );
			trackEvent( evt );
		}
	}

	public void TrackShowScreen( String _guid )
	{
		if( !ShouldTrack )
			return;

		UBShowScreenEvent evt = new UBShowScreenEvent( DateTime.Now, _guid );
		trackEvent( evt );
	}

	public void TrackHideScreen( String _guid )
	{
		if( !ShouldTrack )
			return;

		UBHideScreenEvent evt = new UBHideScreenEvent( DateTime.Now, _guid );
		trackEvent( evt );
	}

	public void TrackTutorialEvent( String _event )
	{
		if( !ShouldTrack )
			return;

		UBTutorialEvent evt = new UBTutorialEvent( DateTime.Now, _event );
		trackEvent( evt );
	}

	public void TrackBossCompleted( int _sector )
	{
		if( !ShouldTrack )
			return;

		UBBossCompletedEvent evt = new UBBossCompletedEvent( DateTime.Now, _sector );
		trackEvent( evt );
	}

	public void TrackBossFailed( int _sector, bool _escaped )
	{
		if( !ShouldTrack )
			return;

		UBBossFailedEvent evt = new UBBossFailedEvent( DateTime.Now, _sector, _escaped );
		trackEvent( evt );
	}

	public void TrackFPS( int _fps )
	{
		if( !ShouldTrack )
			return;

		UBFPSEvent evt = new UBFPSEvent( DateTime.Now, _fps );
		trackEvent( evt );
	}

	private struct TouchInfo
	{
		public Vector2 pos;
		public DateTime time;
	}
}
