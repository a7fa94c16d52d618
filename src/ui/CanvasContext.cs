/*
 * Keeps a static registry mapping each canvas type to the first object that registered it in
 * Awake; later ones of the same type are only logged. GetCanvas returns null for an unregistered
 * type.
 */
using UnityEngine;
using System.Collections.Generic;

namespace aldetor.ui
{
	public class CanvasContext : MonoBehaviour
	{
		private static Dictionary<CanvasContextType, GameObject> context = new Dictionary<CanvasContextType, GameObject>();
		public CanvasContextType Type;

		public static T GetCanvas<T>( CanvasContextType _type ) where T : class
		{
			if( context.ContainsKey( _type ) )
			{
				return context[_type].GetComponent<T>();
			}
			return null;
		}

		void Awake()
		{
			if( !context.ContainsKey( Type ) )
			{
				context.Add( Type, gameObject );
			} else
			{
				Debug.LogError( "Duplicate Canvas of Type: " + Type );
			}
		}

		void OnDestroy()
		{
			// The identity check keeps a destroyed duplicate from removing the registered canvas.
			if( context.ContainsKey( Type ) && context[Type] == gameObject )
			{
				context.Remove( Type );
			}
		}
	}
}
