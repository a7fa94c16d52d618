/*
 * Holds one-shot callbacks keyed by event name and runs them when an animation event with that
 * name reaches onAnimationEvent.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class AnimationEventReceiver : MonoBehaviour
{

	Dictionary<string, List<Action>> callbacks = new Dictionary<string, List<Action>>();

	public void onAnimationEvent( string _event )
	{
		if( callbacks.ContainsKey( _event ) )
		{
			// The list is swapped for an empty one before invoking, so each callback runs once and
			// any callback registered during this loop waits for the next firing.
			List<Action> temp = callbacks[_event];
			callbacks[_event] = new List<Action>();
			for( int i = 0; i < temp.Count; ++i )
			{
				temp[i].Invoke();
			}
		}
	}

	public void WaitForEvent( string _event, Action _callback )
	{
		if( !callbacks.ContainsKey( _event ) )
		{
			callbacks.Add( _event, new List<Action>() );
		}
		callbacks[_event].Add( _callback );
	}
}
